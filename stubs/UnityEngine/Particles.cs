// Stand-in for Unity's ParticleSystem, plain: particles are points that move at their velocity and age each
// frame; a playing system emits emissionRate per second; with collision enabled, a live particle inside a
// Collider2D's box (not a trigger: the collision module ignores triggers) dies and OnParticleCollision goes to both objects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct ParticleCollisionEvent
    {
        public Vector3 intersection { get; internal set; }
        public Vector3 normal { get; internal set; }
        public Vector3 velocity { get; internal set; }
        public Component colliderComponent { get; internal set; }
    }

    public class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public Color color { get; set; }
            public float size { get; set; }
            public float lifetime { get; set; }
            public float startLifetime { get; set; }
            public uint randomSeed { get; set; }
        }
        [Serializable] public sealed class CollisionModule
        {
            public bool enabled;
            /// <summary>Layer mask of the colliders that particles hit.</summary>
            public int collidesWith = -1;
        }

        public float startSpeed = 5, startSize = 1, startLifetime = 5, emissionRate, gravityModifier;
        public int maxParticles = 1000;
        public Color startColor = Color.white;
        public CollisionModule collision = new CollisionModule();
        [NonSerialized] readonly List<Particle> live = new List<Particle>();
        [NonSerialized] readonly List<ParticleCollisionEvent> events = new List<ParticleCollisionEvent>();
        [NonSerialized] readonly List<GameObject> eventObjects = new List<GameObject>();
        [NonSerialized] bool playing, paused;
        [NonSerialized] float emitDebt;
        [NonSerialized] uint seed;

        public bool isPlaying => playing && !paused;
        public bool isPaused => paused;
        public bool isStopped => !playing;
        public float time { get; set; }
        public int particleCount => live.Count;

        public void Play() { playing = true; paused = false; }
        public void Stop() { playing = false; paused = false; }
        public void Pause() { paused = true; }
        public void Clear() => live.Clear();
        /// <summary>
        /// Emits with no shape module and no randomness. Every particle starts at the transform's
        /// position and moves along its up axis at startSpeed. Unity's default shape spreads the
        /// directions over a cone.
        /// </summary>
        public void Emit(int count)
        {
            var dir = transform.rotation * Vector3.up;
            for (int i = 0; i < count; i++)
                Emit(new Particle { position = transform.position, velocity = dir * startSpeed, color = startColor, size = startSize, lifetime = startLifetime, startLifetime = startLifetime, randomSeed = seed++ });
        }
        public void Emit(Particle particle)
        {
            if (live.Count < maxParticles) live.Add(particle);
        }
        public int GetParticles(Particle[] particles)
        {
            int n = Mathf.Min(particles.Length, live.Count);
            live.CopyTo(0, particles, 0, n);
            return n;
        }
        public void SetParticles(Particle[] particles, int size)
        {
            live.Clear();
            for (int i = 0; i < size && i < particles.Length; i++) if (particles[i].lifetime > 0) live.Add(particles[i]);
        }
        public int GetSafeCollisionEventSize() => events.Count;
        public int GetCollisionEvents(GameObject go, ParticleCollisionEvent[] collisionEvents)
        {
            int n = 0;
            for (int i = 0; i < events.Count && n < collisionEvents.Length; i++)
                if (eventObjects[i] == go) collisionEvents[n++] = events[i];
            return n;
        }

        void Simulate(float dt)
        {
            if (paused) return;
            time += dt;
            if (playing && emissionRate > 0)
            {
                emitDebt += emissionRate * dt;
                int n = Mathf.FloorToInt(emitDebt);
                emitDebt -= n;
                Emit(n);
            }
            for (int i = live.Count - 1; i >= 0; i--)
            {
                var p = live[i];
                p.lifetime -= dt;
                p.velocity += Vector3.down * 9.81f * gravityModifier * dt;
                p.position += p.velocity * dt;
                if (p.lifetime <= 0) live.RemoveAt(i); else live[i] = p;
            }
        }

        internal static void SimulateAll()
        {
            var systems = Object.FindObjectsOfType<ParticleSystem>();
            var colliders = Physics2D.Active();
            var calls = new List<(GameObject, GameObject)>();
            foreach (var ps in systems)
            {
                ps.Simulate(Time.deltaTime);
                ps.events.Clear();
                ps.eventObjects.Clear();
                if (!ps.collision.enabled) continue;
                for (int i = ps.live.Count - 1; i >= 0; i--)
                {
                    var p = ps.live[i];
                    var hit = colliders.FirstOrDefault(c => c && !c.isTrigger && (ps.collision.collidesWith & (1 << c.gameObject.layer)) != 0 && c.Contains2D(p.position));
                    if (hit == null) continue;
                    ps.live.RemoveAt(i);
                    ps.events.Add(new ParticleCollisionEvent { intersection = p.position, velocity = p.velocity, normal = -p.velocity.normalized, colliderComponent = hit });
                    ps.eventObjects.Add(hit.gameObject);
                    if (!calls.Contains((hit.gameObject, ps.gameObject))) calls.Add((hit.gameObject, ps.gameObject));
                }
            }
            foreach (var (target, system) in calls)
            {
                // Messages go out whenever the collision module is enabled. Unity sends
                // OnParticleCollision only when the module's sendCollisionMessages is set, and by
                // default it bounces particles instead of removing them.
                if (target) Host.SendToObject(target, "OnParticleCollision", system);
                if (system) Host.SendToObject(system, "OnParticleCollision", target);
            }
        }
    }
}
