/*
 * Saw enemy that cycles its sprites and, once its Health is gone or it is launched, flies on its
 * own velocity with gravity, plus buoyancy and drag in water. Shoot picks a launch direction from
 * the source that hit it. Launch either starts the flight or, while flying, adds to the velocity.
 * Flight ends when the saw falls well below the camera.
 */
using UnityEngine;

public class Saw : Killject
{
    private int Health = 3;

    private const float power = 5;

    public ParticleCollisionEvent[] collisionEvents;
    public ParticleSystem trail;

    SpriteRenderer spriterenderer;
    int scount;

    [System.NonSerialized]
    public bool launched;

    Vector3 vel;

    Vector3 pos;

    public Sprite[] sprites;

    int cur;

    bool oldwater;

    bool offscreen;

    protected override void Init()
    {
        base.Init();
        collisionEvents = new ParticleCollisionEvent[16];
        trail.Stop();
        pos = transform.position;
        spriterenderer = renderer as SpriteRenderer;
        scount = sprites.Length;
        // Starts on the current side of the surface, so no splash fires on the first frame.
        oldwater = Splash.Instance != null && pos.y < -1;
    }

    public void Launch(Vector3 dir, float multiplier = 1)
    {
        if (!launched)
        {
            Player.SawDislodged = true;

            launched = true;
            // Zeroing Health keeps Loop on the flying path.
            Health = 0;
            vel = dir * multiplier;
            trail.Play();

            renderer.sortingLayerName = "Near Particles";
            renderer.sortingOrder = 99;

            // A kinematic body lets Loop move the saw with MovePosition.
            Rigidbody2D rigid = gameObject.AddComponent<Rigidbody2D>();
            rigid.isKinematic = true;
        }
        else
        {
            if (dir.x != 0)
            {
                // A horizontal push while flying first raises x speed to at least 17.
                vel.x = Mathf.Max(vel.x, 17);
            }
            vel += dir;
        }
    }

    public override void Shoot(GameObject other)
    {
            // Hits count when the player is left of the saw, or when whether the player is above
            // the saw differs from the flip setting.
            if (player.Center.x < transform.position.x || (player.Center.y > transform.position.y) != player.flip)
            {
                Hit();

                Health--;

                if (Health <= 0 || launched)
                {
                    if (other == player.bulletSys.gameObject || other == player.downBulletSys.gameObject)
                    {
                        ParticleSystem ps = other.GetComponent<ParticleSystem>();
                        if (ps == player.downBulletSys)
                        {
                            Launch(new Vector3(0, -power * (player.flip ? -1.5f : 1.5f)), 3);
                        }
                        else
                        {
                            // Below 0 with a Splash present, a gun shot sends the saw faster to
                            // the right and downward instead of up.
                            Launch(new Vector3(power * (Splash.Instance != null && transform.position.y < 0 ? 1.75f : 1), power * (Splash.Instance != null && transform.position.y < 0 ? -1 : 1)), 3);
                        }
                    }
                    else if (other == player.Shootbox.gameObject)
                    {
                        Launch(new Vector3(power, power), 3);
                    }
                    else if (other == player.DownShootBox.gameObject)
                    {
                        Launch(new Vector3(0, -power * (player.flip ? -1.5f : 1.5f)), 3);
                    }
                }
            }
    }

    protected override void Loop()
    {
        // The frame counter wraps through the sprite array by modulo.
        spriterenderer.sprite = sprites[(++cur) % scount];
        if (Health <= 0 || launched)
        {
            if (!offscreen)
            {
                Player.FarSaw = Mathf.Max(transform.position.x, Player.FarSaw);

                if (vel.y < 0)
                {
                    // Only a falling saw can leave, once it is 19 below levelPoint; it then
                    // disables its collider, renderer and trail and stops moving.
                    if (transform.position.y < cam.levelPoint.y - 19)
                    {
                        offscreen = true;
                        gameObject.GetComponent<Collider2D>().enabled = false;
                        this.renderer.enabled = false;
                        trail.Stop();
                        return;
                    }
                }

                // Below y -1 with a Splash present counts as water: gravity is inverted and x
                // speed keeps 95% per frame.
                bool water = Splash.Instance != null && pos.y < -1;
                vel.y -= player.gravity * (water ? -1 : 1);
                if (water)
                {
                    vel.x *= 0.95f;
                }
                if (water != oldwater)
                {
                    // Crossing the surface in either direction splashes once.
                    Splash.Instance.Make(transform.position.x, 3, vel * 0.05f);
                }
                oldwater = water;

                pos += vel * Player.DeltaTime;
                gameObject.GetComponent<Rigidbody2D>().MovePosition(pos);
            }
        }
    }
}
