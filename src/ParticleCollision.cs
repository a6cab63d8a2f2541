using UnityEngine;

/// <summary>
/// Sits on a particle system's object: the sound and camera shock of its particles.
/// </summary>
public class ParticleCollision : MonoBehaviour {
	/// <summary>
	/// Pitch for every Play; Player.Place resets it to 1.
	/// </summary>
	public static float pitch = 1;
	public static bool finalCoin;

	public AudioClip bornClip;
	/// <summary>
	/// Magnitude handed to CameraMan.Explode when a death effect goes off.
	/// </summary>
	public float BornShockwave;

	public void Play(AudioClip clip, Vector3 position, float volume) {
		AudioSource source = GetComponent<AudioSource>();
		source.pitch = pitch;
		source.volume = volume;
		source.PlayOneShot(clip);
	}

	public void clear() {
		GetComponent<ParticleSystem>().Clear();
	}
}
