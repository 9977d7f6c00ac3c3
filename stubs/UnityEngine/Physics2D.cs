// Stand-in for the Unity engine's 2D physics (UnityEngine): axis-aligned boxes, gravity, landing, trigger and
// collision messages, layer ignoring and raycasts.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyConstraints2D { None = 0, FreezeRotation = 4, FreezeAll = 7 }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float gravityScale = 1;
        public RigidbodyConstraints2D constraints;
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        internal Vector2 center => new Vector2(transform.position.x + offset.x * transform.localScale.x, transform.position.y + offset.y * transform.localScale.y);
        internal Vector2 half => new Vector2(size.x * Math.Abs(transform.localScale.x), size.y * Math.Abs(transform.localScale.y)) / 2;
        internal float top => center.y + half.y;
        internal float bottom => center.y - half.y;

        // The body it moves with: its own Rigidbody2D or a parent's.
        internal Rigidbody2D body
        {
            get
            {
                for (Transform t = transform; t; t = t.parent)
                    if (t.GetComponent<Rigidbody2D>() is Rigidbody2D rb) return rb;
                return null;
            }
        }

        internal bool Overlaps(BoxCollider2D o) =>
            Math.Abs(center.x - o.center.x) < half.x + o.half.x - 1e-4f && Math.Abs(center.y - o.center.y) < half.y + o.half.y - 1e-4f;
    }

    public class Collision2D
    {
        public readonly GameObject gameObject;
        public Transform transform => gameObject.transform;
        internal Collision2D(Collider2D other) { gameObject = other.gameObject; }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider;
    }

    public static class Physics2D
    {
        static readonly HashSet<(int, int)> ignored = new HashSet<(int, int)>();
        static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        internal static void Reset()
        {
            ignored.Clear();
            touching.Clear();
        }

        // The scripts only ever switch a pair of layers off.
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
        {
            // The ignore argument is not read: false still adds the pair, while in Unity it
            // restores collisions between the two layers.
            ignored.Add((layer1, layer2));
            ignored.Add((layer2, layer1));
        }

        static List<BoxCollider2D> Colliders() => Engine.Objects().SelectMany(g => g.components.OfType<BoxCollider2D>()).Where(c => c.enabled).ToList();

        static bool Touch(BoxCollider2D a, BoxCollider2D b) => !ignored.Contains((a.gameObject.layer, b.gameObject.layer)) && a.Overlaps(b);

        // Moves the bodies, lands them on solid boxes, then sends the trigger and collision messages.
        internal static void Step(float dt)
        {
            List<BoxCollider2D> colliders = Colliders();
            Dictionary<BoxCollider2D, Rigidbody2D> bodies = colliders.ToDictionary(c => c, c => c.body);
            foreach (Rigidbody2D rb in Engine.Objects().Select(g => g.GetComponent<Rigidbody2D>()).Where(rb => rb).ToList())
            {
                if (rb.constraints == RigidbodyConstraints2D.FreezeAll) continue;
                rb.velocity.y += -9.81f * rb.gravityScale * dt;
                var own = rb.gameObject.components.OfType<BoxCollider2D>().Where(c => c.enabled && !c.isTrigger).ToList();
                var before = own.Select(c => c.bottom).ToList();
                rb.transform.position += (Vector3)(rb.velocity * dt);
                // Only downward movement is resolved, by landing on a box's top; rising or
                // sideways overlaps are never pushed apart as Unity's solver would do.
                if (rb.velocity.y > 0) continue;
                for (int i = 0; i < own.Count; i++)
                    foreach (BoxCollider2D o in colliders)
                        if (!o.isTrigger && bodies[o] != rb && before[i] >= o.top - 1e-4f && Touch(own[i], o))
                        {
                            rb.transform.position += Vector3.up * (o.top - own[i].bottom);
                            rb.velocity.y = 0;
                        }
            }

            // No OnTriggerExit2D, OnCollisionStay2D or OnCollisionExit2D message is ever sent
            // here, unlike Unity.
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    BoxCollider2D a = colliders[i], b = colliders[j];
                    Rigidbody2D ba = bodies[a], bb = bodies[b];
                    if ((!ba && !bb) || ba == bb || !Touch(a, b)) continue;
                    now.Add((a, b));
                    bool enter = !touching.Contains((a, b));
                    if (a.isTrigger || b.isTrigger)
                    {
                        if (enter) { Engine.Send(a.gameObject, "OnTriggerEnter2D", b); Engine.Send(b.gameObject, "OnTriggerEnter2D", a); }
                        Engine.Send(a.gameObject, "OnTriggerStay2D", b);
                        Engine.Send(b.gameObject, "OnTriggerStay2D", a);
                    }
                    else if (enter)
                    {
                        Engine.Send(a.gameObject, "OnCollisionEnter2D", new Collision2D(b));
                        Engine.Send(b.gameObject, "OnCollisionEnter2D", new Collision2D(a));
                    }
                }
            touching = now;
        }

        // The nearest solid box on the ray, within the distance, whose layer is in the mask.
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            RaycastHit2D hit = new RaycastHit2D();
            float nearest = float.MaxValue;
            // Triggers are skipped, while Unity's raycasts hit triggers unless
            // Physics2D.queriesHitTriggers is turned off.
            foreach (BoxCollider2D c in Colliders().Where(c => !c.isTrigger && (layerMask & (1 << c.gameObject.layer)) != 0))
            {
                float near = 0, far = distance;
                Vector2 min = c.center - c.half, max = c.center + c.half;
                for (int axis = 0; axis < 2; axis++)
                {
                    float o = axis == 0 ? origin.x : origin.y, d = axis == 0 ? direction.x : direction.y;
                    float lo = axis == 0 ? min.x : min.y, hi = axis == 0 ? max.x : max.y;
                    if (Math.Abs(d) < 1e-9f) { if (o < lo || o > hi) far = -1; continue; }
                    float t1 = (lo - o) / d, t2 = (hi - o) / d;
                    near = Math.Max(near, Math.Min(t1, t2));
                    far = Math.Min(far, Math.Max(t1, t2));
                }
                if (near <= far && near < nearest) { nearest = near; hit.collider = c; }
            }
            return hit;
        }
    }
}
