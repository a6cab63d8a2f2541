/*
 * Each frame, flattens every live particle to z = 0 and kills particles on one side of y = 0: with
 * invert false, those at or below 0; with invert true, those above 0. It does this by zeroing
 * their lifetime and velocity.
 */
using UnityEngine;

public class bubblepop : MonoBehaviour {

    ParticleSystem.Particle[] particles;
    ParticleSystem ps; 
    public bool invert = false;//not slick at all.

	// Use this for initialization
	void Start () {
        ps = GetComponent<ParticleSystem>();
        // The buffer is sized once from maxParticles, and GetParticles fills at most that many.
        particles = new ParticleSystem.Particle[ps.maxParticles];
	}
	
	// Update is called once per frame
	void Update () {
        int count = ps.GetParticles(particles);
        Coord c = Coord.zero;
        for (int i = 0; i < count; i++)
        {
            ParticleSystem.Particle p = particles[i];
            Vector3 pos = p.position;
            pos.z = 0;
            p.position = pos;
            if ((p.position.y > 0) == invert)
            {
                p.lifetime = 0;
                p.velocity = Vector3.zero;
            }
            particles[i] = p;
        }

        ps.SetParticles(particles, count);
	}
}
