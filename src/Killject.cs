/*
 * Update runs AlwaysLoop every frame. Loop and the damage decay run only for copies inside a
 * window around the camera's levelPoint, while the player lives and the game is not paused. Hits
 * reach Shoot through particle collisions and through overlaps with the player's shoot boxes,
 * which the player's shoot clocks rate-limit. Subclasses override Shoot, Loop and Die.
 */
using UnityEngine;
using System;

// Monster, Default logic
/// <summary>
/// Base enemy. Hits raise damage, which swells the renderer and drives the shader until it
/// drains.
/// </summary>
abstract public class Killject : Runject
{
    protected Player player;

    protected float damage;

    private Vector3 baseScale;
    /// <summary>
    /// Per-axis scale at full damage; Plug overrides it.
    /// </summary>
    protected Vector3 damageScale = Vector3.one * 1.2f;
    public bool solid;
    public Vector3 hitVel;
    public ParticleSystem DeathEffect;
    public int DeathParticleCount;
    public ParticleSystem DeathEffect2;
    public int Death2Count;
    public ParticleSystem DeathEffect3;
    public int Death3Count;
    public ParticleSystem HitEffect;
    public int HitCount;
    public Renderer renderer;
    public Transform DeathPosition;

    [NonSerialized]
    public int events;
    protected CameraMan cam;

    private int shootframe;
    private int downshootframe;

    protected override void Init()
    {
        base.Init();
        player = Player.Get();
        cam = CameraMan.Get();
        events = 0;
        if (renderer != null)
        {
            // Captured once, so the swelling always lerps from the original scale.
            baseScale = renderer.transform.localScale;
        }
        if (DeathPosition == null)
        {
            // Death effects fall back to the object's own position.
            DeathPosition = transform;
        }
    }

    public bool Contains(Vector3 point)
    {
        // Flattens z so that only the 2D bounds matter.
        point.z = 0;
        return collider2D.bounds.Contains(point);
    }

    public virtual void Shoot(GameObject other)
    {

    }

    private bool blasted;

    void OnParticleCollision(GameObject other)
    {
        Shoot(other);
    }

    void OnTriggerStay2D(Collider2D other)
    {
        // Each shoot clock value counts once: a hit lands only when the clock has advanced past
        // the last value recorded.
        if (other == player.Shootbox && player.GUN && player.ShootClock > shootframe)
        {
            Shoot(other.gameObject);
            shootframe = player.ShootClock;
        }
        if (other == player.DownShootBox && player.JUMP && player.DownShootClock > downshootframe)
        {
            Shoot(other.gameObject);
            downshootframe = player.DownShootClock;
        }
    }

    public virtual void Blast()
    {

    }

    protected void Hit()
    {
        // Each hit adds 1; Update drains 0.3 per active frame and clamps the result to 0..1.5.
        damage++;

        if (HitEffect != null)
        {
            ParticleCollision col = HitEffect.GetComponent<ParticleCollision>();
            col.Play(col.bornClip, transform.position, 1);
        }
    }

    public void DeathEffects()
    {
        // Each configured effect is moved to DeathPosition and emits its count; if it has a
        // ParticleCollision, it also plays a sound and shakes the camera by its shockwave.
        if (DeathEffect != null)
        {
            DeathEffect.transform.position = DeathPosition.position;
            DeathEffect.Emit(DeathParticleCount);
            ParticleCollision col = DeathEffect.GetComponent<ParticleCollision>();
            if (col != null)
            {
                col.Play(col.bornClip, transform.position, 1);
                cam.Explode(col.BornShockwave);
            }
        }
        if (DeathEffect2 != null)
        {
            DeathEffect2.transform.position = DeathPosition.position;
            DeathEffect2.Emit(Death2Count);
            ParticleCollision col = DeathEffect2.GetComponent<ParticleCollision>();
            if (col != null)
            {
                col.Play(col.bornClip, transform.position, 1);
                cam.Explode(col.BornShockwave);
            }
        }
        if (DeathEffect3 != null)
        {
            DeathEffect3.transform.position = DeathPosition.position;
            DeathEffect3.Emit(Death3Count);
            ParticleCollision col = DeathEffect3.GetComponent<ParticleCollision>();
            if (col != null)
            {
                col.Play(col.bornClip, transform.position, 1);
                cam.Explode(col.BornShockwave);
            }
        }
    }

    public virtual void Die()
    {
        // Effects play before the object is destroyed, while DeathPosition is still valid.
        DeathEffects();

        Destroy(gameObject);
    }
    void Update()
    {
        AlwaysLoop();
        if (copy && !player.dead && !Player.Paused)
        {
            // Active window: from ScreenEdge+19 left of levelPoint to 57 right of it.
            if (transform.position.x > cam.levelPoint.x - (player.ScreenEdge + 19))
            {
                if (transform.position.x < cam.levelPoint.x + 57)
                {
                    Loop();
                    // Example: two hits give damage 2, the drain leaves 1.7 and the clamp 1.5, so
                    // the shader gets 1 and the scale reaches full damageScale. Material and scale
                    // are touched only when the value changed.
                    float pre = damage;
                    damage -= 0.3f;
                    damage = Mathf.Clamp(damage, 0, 1.5f);
                    if (damage != pre && renderer != null)
                    {
                        renderer.material.SetFloat("_Damage", Mathf.Clamp01(damage * 2));
                        renderer.transform.localScale = Vector3.Lerp(baseScale, new Vector3(baseScale.x * damageScale.x, baseScale.y * damageScale.y, baseScale.z * damageScale.z), Mathf.Clamp01(damage));
                    }
                }
            }
        }
        events = 0;
    }

    protected virtual void AlwaysLoop()
    {
    }

    protected virtual void Loop()
    {

    }
}
