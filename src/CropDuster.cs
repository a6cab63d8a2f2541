/*
 * Enemy plane that is held at the camera's bullet boundary while it weaves vertically along a
 * cosine path, firing one particle each quarter cycle. Past the first checkpoint to its right it
 * flies off rightward; when Health runs out it falls under gravity instead. Init finds that exit
 * checkpoint and sets Health from the game mode.
 */
using UnityEngine;

public class CropDuster : Killject
{
    public int Health = 5;
    float speed;
    float flyIn = 3;
    float angleOffset = -90;

    public float frequency;
    public float amplitude;
    private Vector3 startPos;

    bool crashing;

    public ParticleSystem ps;
    public ParticleSystem LiveTrail;
    public ParticleSystem LiveTrail2;
    public AudioSource Enter;
    public AudioSource Exit;
    public AudioSource Crash;

    public ParticleSystem DeathTrail;

    float exitX;

    ParticleCollision col;

    Animator animator;

    Vector3 crash;

    protected override void Init()
    {
        base.Init();
        solid = true;
        startPos = transform.position;
        col = ps.GetComponent<ParticleCollision>();
        // Starting crash velocity; the exit branch reuses the same vector.
        crash = new Vector3(17, 15);

        if (MenuCam.Mode != GameMode.Nightmare)
        {
            // Outside Nightmare mode Health becomes 3, so fewer hits bring it down.
            Health = 3;
        }

        // The first checkpoint in list order that lies to the right is taken; with none, exitX
        // stays 0.
        foreach (POI checkpoint in player.checkpoints)
        {
            if (checkpoint.transform.position.x > transform.position.x)
            {
                exitX = checkpoint.transform.position.x;
                break;
            }
        }

        animator = GetComponent<Animator>();
    }

    public override void Shoot(GameObject other)
    {
        Hit();
        Health--;
    }

    float lastFire;

    bool exited;

    bool entered;

    protected override void Loop()
    {
        if (crashing)
        {
            animator.SetBool("Crashing", crashing);
            crash -= player.gravity / 2 * Vector3.up;
            crash += Vector3.right * Player.DeltaTime;
            transform.position += crash * Player.DeltaTime;
        }
        else
        {
            if (transform.position.x > exitX)
            {
                if (!exited)
                {
                    Exit.Play();
                    exited = true;
                }
                animator.SetFloat("Slope", 0);
                // Exiting drops vertical speed and adds one unit of rightward speed each frame, so
                // it accelerates away.
                crash.y = 0;
                crash += Vector3.right;
                transform.position += crash * Player.DeltaTime;
            }
            else
            {
                float bound = player.camera.BulletBoundary - 1;
                if (transform.position.x < bound)
                {
                    if (!entered)
                    {
                        Enter.Play();
                        entered = true;
                    }
                    speed = player.hvel;
                    Vector3 fixpos = transform.position;
                    fixpos.x = bound;
                    transform.position = fixpos;
                }
                Vector3 pos = transform.position;
                // Phase from distance travelled: with amplitude 4 and frequency 1, moving 4 units
                // right advances the phase by one radian.
                float x = ((transform.position.x - startPos.x) / amplitude) * frequency;
                // +1 when spawned above the camera's lockedpoint and -1 below, mirroring the wave.
                float mask = Mathf.Sign(startPos.y - player.camera.lockedpoint);
                // closeness falls from 1 at phase 0 to 0 at phase pi and is squared, so the swing
                // starts at half the visible tiles and eases to amplitude after half a cycle.
                float closeness = 1 - Mathf.Clamp01(x / (Mathf.PI));
                closeness *= closeness;
                float amp = Mathf.Lerp(amplitude, player.camera.PID.VisibleVerticalTiles / 2, closeness);
                pos.y = startPos.y + Mathf.Cos(x) * amp * mask;

                animator.SetFloat("Slope", -Mathf.Sin(x) * mask);

                pos.x += Player.DeltaTime * speed;
                transform.position = pos;

                float freq = Mathf.PI / 2;
                // lastFire snaps to the last multiple of pi/2 that was passed, so one shot fires
                // per quarter cycle, placed at the path point for that phase and rounded to a tile
                // center.
                if (x > lastFire + freq)
                {
                    lastFire = Mathf.Floor(x / freq) * freq;

                    Vector3 newpos = new Vector3(lastFire / frequency * amplitude + startPos.x, startPos.y + Mathf.Cos(lastFire) * amp * mask, transform.position.z);
                    newpos.y = Mathf.Floor(newpos.y) + 0.5f;
                    if (Mathf.Abs(newpos.y - player.camera.lockedpoint) < 10)
                    {
                        ps.transform.position = newpos;
                        ps.Emit(1);
                        col.Play(col.bornClip, transform.position, 1);
                    }
                }

                // Health is only checked on this path, so a plane past exitX does not crash.
                if (Health <= 0)
                {
                    crashing = true;
                    Crash.Play();
                    DeathEffects();
                    DeathTrail.Play();
                    LiveTrail.Stop();
                    LiveTrail2.Stop();
                }
            }
        }
    }
}
