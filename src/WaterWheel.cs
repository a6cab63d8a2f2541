/*
 * Spins a wheel when the player's bullets hit it. Shoot reads the collision events of the player's
 * two bullet systems, filters them, and adds angular velocity from the tangential part of each
 * hit. Loop adds the velocity to a rotation in degrees and decays the velocity by 2% per frame. It
 * also drives the grind sound from speed, clicks on each whole-degree crossing, and updates damage
 * shading, scale and the animated sprite. A static counter gives the child renderers distinct
 * sorting orders on the first frame.
 */
using System;
using UnityEngine;

public class WaterWheel : Killject {
	public AudioSource Grind;
	public AudioSource Click;

	public SpriteRenderer[] wheels;

	public ParticleCollision Hitsound;

	private float anglevel;
	public float StartRotation=0f;
	private float rotation;

	public Sprite[] Sprites;

	ParticleCollisionEvent[] collisionEvents=new ParticleCollisionEvent[16];

	private int index;

	protected override void Init() {
		base.Init();

		damageScale = new Vector3(1.2f,1f,1f);

		solid=true;
		rotation = StartRotation;

		wheelnum=0;
		assigned=false;
	}


	public override void Shoot(GameObject other) {
		if (other == player.bulletSys.gameObject ||
			other == player.downBulletSys.gameObject) {
			bool flip = player.flip;

			ParticleSystem ps = other.GetComponent<ParticleSystem>();
			int count = ps.GetSafeCollisionEventSize();
			// The buffer only grows, so it can hold every event the system reports.
			if (collisionEvents.Length<count) {
				collisionEvents = new ParticleCollisionEvent[count];
			}
			int num = ps.GetCollisionEvents(gameObject,collisionEvents);

			for (int i=0;i<num;i++) {
				Vector3 intersection = collisionEvents[i].intersection;

				// Hits from the forward system that land right of the player always count. Other
				// hits count only when flip matches whether the hit lies above the player.
				if (!(other == player.bulletSys.gameObject && player.transform.position.x<intersection.x)) {
					if (flip!=intersection.y>player.transform.position.y) {
						continue;
					}
				}

				Hitsound.Play(Hitsound.bornClip,intersection,1f);
				Hit();
				Vector3 normal = intersection-transform.position;

				Vector3 velo=other == player.bulletSys.gameObject ? // up / down
					Vector3.right :
						(collisionEvents[i].velocity.y>0f ? Vector3.up : Vector3.down);
				// Rotating the normal by 90 degrees gives the tangent. A rightward hit directly
				// below the centre has a normal of (0,-1) and a tangent of (1,0), so it adds
				// 45*DeltaTime.
				anglevel += Vector3.Dot(new Vector3(-normal.y,normal.x).normalized,velo)*45f*Player.DeltaTime;
			}
		}
	}

	public static int wheelnum=0;
	private bool assigned;

	protected override void Loop () {
		if (!assigned) {
			assigned=true;
			SpriteRenderer[] r = GetComponentsInChildren<SpriteRenderer>();
			foreach (SpriteRenderer s in r) {
				s.sortingOrder = wheelnum++;
			}
		}

		float lastInt = rotation;

		rotation += anglevel;

		if (anglevel!=0f) {
			if (!Grind.isPlaying) {
				Grind.time=UnityEngine.Random.value*Grind.clip.length;
				Grind.Play();
			}
			Grind.volume = Mathf.Clamp01(Mathf.Abs(anglevel)/10f);
			Grind.pitch = 1f+Mathf.Clamp01(Mathf.Abs(anglevel)/30f)/12f;
		}
		else {
			if (Grind.isPlaying) {
				Grind.Stop();
			}
		}

		// A rotation that moves from 3.9 to 4.2 crosses a whole degree and plays one click.
		if (Mathf.FloorToInt(lastInt)!=Mathf.FloorToInt(rotation)) {
			Click.Play();
		}

		anglevel *= 0.98f;

		transform.rotation = Quaternion.Euler(0f,0f,rotation);

		index++;

		foreach (SpriteRenderer r in wheels) {
			r.material.SetFloat("_Damage",damage);
			r.transform.localScale = Vector3.Lerp(Vector3.one,damageScale,Mathf.Clamp01(damage));
			// Dividing index by 2 advances the sprite every second frame.
			r.sprite = Sprites[index/2%Sprites.Length];
		}
	}
}
