/*
 * Aims a particle emitter at a predicted player position each frame with a PID controller, and
 * emits one particle per frame. Init picks the air or water particle system by emitter height when
 * a Splash instance exists, and shortens lifetimes outside Nightmare mode. TargetAngle leads the
 * player by their horizontal velocity times an estimated flight time. Loop snaps to the target on
 * its first call, then steers through clamped, friction-damped angular velocity. Shoot lowers
 * health, and Loop calls Die once health reaches zero.
 */
using System;
using UnityEngine;
using Random=UnityEngine.Random;

public class TrackingTurret : Killject {
	public float Agility;
	public ParticleSystem ps;
	public ParticleSystem airPs;
	public ParticleSystem waterPs;
	public Transform emit;
	public float fireRate=0.1f;
	public float particleAngleOffset=-90f;
	private Quaternion off;

	public AudioSource Buzz;

	private float anglevel;
	private float errSum;
	private float lastErr;
	private int Health = 3;
	private bool running = false;

	private float kp=40f;
	private float ki=1f;
	private float kd=1000f;
	private float maxAccel=0.003f;
	public float friction=0.99f;


	protected override void Init() {
		base.Init();

		off = Quaternion.Euler(0f,0f,particleAngleOffset);

		if (copy) {			
			Buzz.Play();

			if (MenuCam.Mode != GameMode.Nightmare) {
				ps.startLifetime = waterPs.startLifetime = airPs.startLifetime = 0.4f;
			}

			if (Splash.Instance!=null) {
				if (emit.position.y>=0f) {
					ps=airPs;
				}
				else {
					ps=waterPs;
				}
			}
		}
	}

	public float TargetAngle {
		get {
			Vector3 cent = player.Center;
			// The estimated flight time is the distance divided by the sum of the player's
			// horizontal speed and the particle speed scaled by the x component of the aim
			// direction.
			float dist = Vector3.Distance(cent,emit.position)/(player.hvel+ps.startSpeed*Mathf.Abs((cent-emit.position).normalized.x));
			float horiz = player.hvel*dist;
			Vector3 loc = cent+horiz*Vector3.right;
			Vector3 dir = loc-emit.position;

			Debug.DrawLine(loc,loc+Vector3.up);

			return Mathf.Atan2(dir.y,dir.x);
		}
	}

	public override void Shoot(GameObject other) {
		Hit();
		Health--;
	}

	protected override void Loop() {
		if (!running) {
			running = true;
			emit.rotation = Quaternion.Euler(0f,0f,TargetAngle/Mathf.PI*180f);
		}

		// This converts degrees to radians, because the PID terms and TargetAngle work in radians.
		float angle = emit.rotation.eulerAngles.z/180f*Mathf.PI;
		float diff = RMath.SignedAngle(TargetAngle-angle);

		errSum += diff;
		float deriv = diff - lastErr;

		float accel = (kp*diff+ki*errSum+kd*deriv)*Player.DeltaTime;

		// The step is clamped in magnitude, so an accel of -0.01 adds only -0.003.
		anglevel += Mathf.Min(Mathf.Abs(accel),maxAccel)*Mathf.Sign(accel);
		anglevel *= friction;

		lastErr = diff;

		angle += anglevel;

		Buzz.pitch = Mathf.Clamp01(Mathf.Abs(anglevel)*10f)+1f;

		emit.rotation = Quaternion.Euler(0f,0f,angle/Mathf.PI*180f);
		ps.transform.position = emit.position;
		ps.transform.rotation = off*emit.rotation;
		ps.Emit(1);

		if (Health<=0) {
			Die();
			return;
		}
	}
}
