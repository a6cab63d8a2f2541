/*
 * Runs a minigun player each frame through GunLoop. It reads input, then fires either a forward
 * stream (GUN) or a downward stream (JUMP, only while airborne and outside the jump animation
 * state). It then drives sounds, camera shake, animator parameters and velocity. Firing is
 * rate-limited by lastBullet counting down from bulletFrequency, and holding JUMP turns gravity
 * into thrust whose sign follows flip.
 */
using UnityEngine;

public class Minigun : Player
{
    protected float chainLoc;
    public float avel;

    int flashfreq;
	bool readydash;
	int dashreadycool;

    int groundframes;
    int shootframes;
    int downshootframes;
    int airframes;
    int jumpframes;


    protected int bulletFrequency = 4;
    protected float helicopterMod = -1f;
    protected float HopMod = 5f;
    public int JumpCoolFrames = 10;

    protected static int air = Animator.StringToHash("Base.air");
    protected static int forward_air = Animator.StringToHash("Base.forward_air");
    protected static int jump = Animator.StringToHash("Base.Jump");

    public override string GunName
    {
        get { return "Minigun"; }
    }
    protected override void GunLoop()
    {
        ExclusiveInput();
        if (JUMP)
            onlyshoot = false;
        AnimatorStateInfo animInfo = animator.GetCurrentAnimatorStateInfo(0);
        groundframes++;
        if (!ground)
        {
            groundframes = 0;
            airframes++;
        }
        else
            airframes = 0;
        animator.SetBool("airborne", airframes > 1);
        if (talky.State == Talky.TalkyState.None)
        {
            // changed lets a shot go out immediately, ignoring the cooldown. With bulletFrequency
            // 4, lastBullet is set to 4 and decremented once per frame, so a shot fires every
            // fourth frame.
            if (lastBullet <= 0 || changed)
            {
                if (GUN || JUMP)
                {
                    changed = false;
                    lastBullet = bulletFrequency;
                    if (JUMP)
                    {
                        if(!ground && animInfo.nameHash != jump)
                        {
                            makeCasing();
                            Fire(downBulletSys);
                            curshot = (curshot + 1) % shootsounds;
                            AudioSource thisShot = shots[curshot];
                            shotpitch += .1f;
                            thisShot.pitch = shotpitch;
                            thisShot.Play();
                            // Stops the source three slots ahead in the shots ring.
                            shots[(curshot + 3) % shootsounds].Stop();
                            DownShootClock++;
                            downshootframes = 2;
                        }
                    }
                    else if (GUN)
                    {
                        Fire(bulletSys);
                        makeCasing();
                        
                        if (flashfreq++ % 2 == 0 && flash != null)
                            flash.Emit(1);
                        curshot = (curshot + 2) % shootsounds;
                        AudioSource thisShot = shots[curshot];
                        thisShot.pitch = shotpitch = 1;
                        thisShot.Play();
                        shots[(curshot + 4) % shootsounds].Stop();
                        ShootClock++;
                        shootframes = 2;
                    }
                }
            }
        }

        if (lastBullet > 0)
            lastBullet--;
        // Pitch decays by .05/bulletFrequency per frame (.0125 at 4) while each downward shot adds
        // .1. Sustained down fire therefore nets +.05 per shot until the 1.25 clamp.
        shotpitch = Mathf.Clamp(shotpitch - .05f / bulletFrequency, .5f, 1.25f);

        
        bool firing = GUN || JUMP;
        if (firing && animInfo.nameHash != jump)
            camera.Shake(GUN);

        if (ground)
        {
            if (!kick.isPlaying) kick.Play();
        }
        else kick.Pause();

        animator.SetFloat("Shoot", firing ? 1 : 0);
        if (JUMP) jumpframes = 2;
        animator.SetBool("Jump", jumpframes > 0);
        // Setting 2 then decrementing keeps Jump true for one frame after release.
        jumpframes--;
        
        animator.SetBool("Gun", GUN);
        
        // Exponential smoothing that takes 10% of the new vertical velocity each frame.
        avel = avel * .9f + vel.y * .1f;
        animator.SetFloat("Vel", avel);

        chainLoc -= vel.y * DeltaTime * .1f * (flip ? -1 : 1);
        chainLoc = Mathf.Clamp(chainLoc, -1, 1);
        // Maps chainLoc's -1..1 range to -0.01..0.99.
        animator.SetFloat("Chain", (1 + chainLoc) / 2f - 0.01f);
        float hmod = Splash.Instance != null && Center.y < 0 ? -1 : 1;
        // With JUMP held and flip false, the factor is -1 × 5 (2.5 on a ramp), reversing gravity.
        // The larger HopMod factor applies only after more than JumpCoolFrames grounded frames,
        // because groundframes resets in the air.
        vel += Vector3.down * gravity * (JUMP ? (flip ? 1 : -1) * (groundframes > JumpCoolFrames ? HopMod * (ramp ? .5f : 1f) : 1) : hmod);
		flipper.transform.localScale = new Vector3 (1, flip ? -1 : 1, 1);
    }
}
