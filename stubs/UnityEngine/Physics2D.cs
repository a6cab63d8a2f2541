// Stand-in for Unity's 2D physics, plain: box colliders as axis-aligned boxes on their transforms, trigger and
// contact messages between overlapping colliders each frame, and kinematic Rigidbody2D moves. No forces.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public Vector2 size = Vector2.one, offset;
        public bool isTrigger;
        public Bounds bounds
        {
            get
            {
                var s = transform.lossyScale;
                var c = transform.position + new Vector3(offset.x * s.x, offset.y * s.y);
                return new Bounds(c, new Vector3(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y), 0));
            }
        }
        internal bool Overlaps(Collider2D o)
        {
            Bounds a = bounds, b = o.bounds;
            return a.min.x <= b.max.x && a.max.x >= b.min.x && a.min.y <= b.max.y && a.max.y >= b.min.y;
        }
        internal bool Contains2D(Vector3 p)
        {
            var b = bounds;
            return p.x >= b.min.x && p.x <= b.max.x && p.y >= b.min.y && p.y <= b.max.y;
        }
    }
    public class BoxCollider2D : Collider2D { }

    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
    }

    public class Rigidbody2D : Component
    {
        public bool isKinematic;
        /// <summary>
        /// Moves the transform at once. Unity's MovePosition takes effect during the next physics
        /// step.
        /// </summary>
        public void MovePosition(Vector2 position) => transform.position = new Vector3(position.x, position.y, transform.position.z);
    }

    public static class Physics2D
    {
        static readonly HashSet<int> ignored = new HashSet<int>();
        static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            int key = Mathf.Min(layer1, layer2) * 32 + Mathf.Max(layer1, layer2);
            if (ignore) ignored.Add(key); else ignored.Remove(key);
        }
        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => ignored.Contains(Mathf.Min(layer1, layer2) * 32 + Mathf.Max(layer1, layer2));

        internal static List<Collider2D> Active() => Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled).ToList();

        /// <summary>Colliders under one root move together, so they never touch each other.</summary>
        internal static void Simulate()
        {
            var all = Active();
            var now = new HashSet<(Collider2D, Collider2D)>();
            var calls = new List<(GameObject, string, object)>();
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                {
                    Collider2D a = all[i], b = all[j];
                    if (a.transform.root == b.transform.root || GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer) || !a.Overlaps(b)) continue;
                    // Trigger pairs get only OnTriggerStay2D, on every frame they overlap, and no
                    // rigidbody is needed. Unity also sends OnTriggerEnter2D and OnTriggerExit2D,
                    // and it needs a Rigidbody2D on one side.
                    if (a.isTrigger || b.isTrigger)
                    {
                        calls.Add((a.gameObject, "OnTriggerStay2D", b));
                        calls.Add((b.gameObject, "OnTriggerStay2D", a));
                    }
                    else
                    {
                        now.Add((a, b));
                        // Solid pairs get OnCollisionEnter2D once. OnCollisionStay2D and
                        // OnCollisionExit2D, which Unity sends, never come.
                        if (touching.Contains((a, b))) continue;
                        calls.Add((a.gameObject, "OnCollisionEnter2D", new Collision2D { collider = b, otherCollider = a }));
                        calls.Add((b.gameObject, "OnCollisionEnter2D", new Collision2D { collider = a, otherCollider = b }));
                    }
                }
            touching = now;
            foreach (var (go, message, arg) in calls)
                if (go) Host.SendToObject(go, message, arg);
        }
    }
}
