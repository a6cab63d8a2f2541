/*
 * Enemy ship that pins itself just left of the camera's bullet boundary, then tracks the player's
 * height in a formation shared through the static active list, firing on a frame schedule. Past
 * the next checkpoint it accelerates off to the right. Its sprite comes from its vertical speed,
 * and it splashes when crossing y 0.
 */
using UnityEngine;
using System.Collections.Generic;

public class TrackerShip : Killject
{
    public static List<TrackerShip> active = new List<TrackerShip>();
    public static float Spacing = 2;

    private int Health = 3;
    float flyIn = 3;

    private Vector3 startPos;

    public ParticleSystem ps;

    float exitX;

    float yvel;

    bool engaged;

    public AudioSource Enter;
    public AudioSource Exit;

    ParticleCollision col;

    bool locked;

    int mod;

    public Sprite[] Sprites;
    public SpriteRenderer sr;

    float escapevel;

    bool exited;
    protected override void Init()
    {
        base.Init();
        active.Clear();
        solid = true;
        startPos = transform.position;
        col = ps.GetComponent<ParticleCollision>();
        locked = player.camera.locked;
        foreach (POI checkpoint in player.checkpoints)
        {
            if (checkpoint.transform.position.x > transform.position.x)
            {
                exitX = checkpoint.transform.position.x;
                break;
            }
        }

        sr = renderer as SpriteRenderer;
        // Doubles the firing interval outside Nightmare mode.
        mod = MenuCam.Mode == GameMode.Nightmare ? 1 : 2;
    }

    public override void Shoot(GameObject other)
    {
        Hit();
        Health--;
    }

    public override void Die()
    {
        base.Die();
        Player.ShipKilled = true;
        // Removing the ship shifts the slots of the ships after it.
        active.Remove(this);
    }

    bool firing;

    protected override void Loop()
    {
        if (Health <= 0)
        {
            Die();
            return;
        }

        if (transform.position.x > exitX)
        {
            // we are exiting
            if (!exited)
            {
                exited = true;
                Exit.Play();
            }
            escapevel++;
            sr.sprite = Sprites[2];
            transform.position += Vector3.right * escapevel * Player.DeltaTime;
        }
        else
        {
            float bound = player.camera.BulletBoundary - 2;
            Vector3 pos = transform.position;
            if (transform.position.x < bound)
            {
                Vector3 fixpos = transform.position;
                fixpos.x = bound;
                transform.position = fixpos;
                // Joins the formation only once, on first reaching the boundary.
                if (!engaged)
                {
                    engaged = true;
                    Enter.Play();
                    active.Add(this);
                }
            }

            if (engaged)
            {
                Vector3 newpos = transform.position;
                // Not the PD kind
                int ind = active.IndexOf(this);
                // Target height: with Spacing 2 and three ships, slots 0, 1 and 2 sit at -1.5, 0.5
                // and 2.5 around the player's center.
                float loc = player.Center.y + (ind * Spacing - active.Count / 2f);
                // Eases toward the target over roughly 0.3 seconds, speed capped at 30, keeping
                // its velocity in yvel.
                newpos.y = Mathf.SmoothDamp(newpos.y, loc, ref yvel, 0.3f, 30, Player.DeltaTime);

                float err = Mathf.Abs(newpos.y - loc);

                // firing latches on once the ship is within 5 units and is never turned off.
                if (err < 5)
                {
                    firing = true;
                }

                transform.position = newpos;
                if (!locked || Mathf.Abs(transform.position.y - player.camera.lockedpoint) < 9.5f)
                {
                    // Fires every 16 frames (32 outside Nightmare); odd slots are offset by half
                    // an interval so neighbours alternate.
                    if ((player.frame + (ind % 2) * 8 * mod) % (16 * mod) == 0 && firing)
                    {
                        ps.transform.position = newpos;
                        ps.Emit(1);
                        col.Play(col.bornClip, transform.position, 1);
                    }
                }

                if (Splash.Instance != null)
                {
                    // pos holds the height from before this frame's move, so a sign change means
                    // crossing y 0.
                    if (Mathf.Sign(pos.y) != Mathf.Sign(transform.position.y))
                    {
                        Vector3 vel = new Vector3(player.hvel * Player.DeltaTime, yvel / player.maxVel * 1.5f);
                        Splash.Instance.Make(transform.position.x + 0.7f, 2, vel);
                    }
                }
            }

            // Sprite pick: yvel -10 gives ang -0.25 and frame 0.375, so with three sprites the
            // index is 1; speeds of ±20 or more reach the first or last sprite.
            float ang = Mathf.Clamp(yvel / 20, -1, 1);
            float mask = Mathf.Sign(ang);
            ang = mask * ang * ang;

            float frame = Mathf.Clamp(ang / 2 + 0.5f, 0, 0.99f);

            sr.sprite = Sprites[Mathf.FloorToInt(frame * Sprites.Length)];
        }
    }
}
