using UnityEngine;

public class Turret : Killject {
	Animator anim;
	public ParticleSystem bullet_sys;
	public ParticleSystem explode_sys;

	public ParticleCollision col;

	private int fire=40;
	private int Health=3;
	public float rotation=45f;

	public float hq=-1.1f;
	public float vq=1.1f;

	bool dead=false;

	/// <summary>
	/// Init caches the child Animator and the ParticleCollision component on the bullet system, and
	/// Loop uses both.
	/// </summary>
	protected override void Init() {
		base.Init();

		anim = GetComponentInChildren<Animator>();
		col = bullet_sys.GetComponent<ParticleCollision>();
	}

	void OnParticleCollision(GameObject other){
		Hit();
		Health--;
	}

	/// <summary>
	/// Loop counts the kill once through the dead flag and then calls Die. Touching the player
	/// kills them. Otherwise it fires one bullet every 40 player frames, with a Fire animation and
	/// a sound.
	/// </summary>
	protected override void Loop () {
		if (Health<=0) {
			if (!dead) {
				dead=true;
				Player.TurretsKilled++;
			}
			Die();
			return;
		}

		if (collider2D.bounds.Intersects(player.collider2D.bounds)) {
			player.Die(false);
		}

		// The frame > 0 check keeps the turret from firing on frame 0.
		if (player.frame>0 && player.frame%fire==0) {
			anim.SetTrigger("Fire");
			// hq and vq scale the collider's half-extents, so the defaults of -1.1 and 1.1 put the
			// muzzle just outside the top-left corner.
			bullet_sys.transform.position = collider2D.bounds.center+new Vector3(hq*collider2D.bounds.extents.x,vq*collider2D.bounds.extents.y,0f);
			bullet_sys.transform.rotation = Quaternion.Euler(0f,0f,rotation);

			bullet_sys.Emit(1);
			col.Play(col.bornClip,transform.position,1f);
		}
	}
}
