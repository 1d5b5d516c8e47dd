// Stand-in for Unity's 2D physics: plain circles and axis-aligned boxes moved in fixed steps, with
// damping, elastic contacts, trigger and collision messages and line casts. Only what the game calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode2D { Force, Impulse }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
    }

    public class Rigidbody2D : Component
    {
        public float mass = 1;
        public float linearDamping;
        public Vector2 linearVelocity;
        internal Vector2 force;

        public void AddForce(Vector2 f, ForceMode2D mode = ForceMode2D.Force)
        {
            if (mode == ForceMode2D.Impulse) linearVelocity += f / mass;
            else force += f;
        }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
        /// <summary>
        /// Only the collider's own object is searched, whereas Unity's attachedRigidbody also
        /// returns a Rigidbody2D on a parent object.
        /// </summary>
        public Rigidbody2D attachedRigidbody => GetComponent<Rigidbody2D>();
        /// <summary>
        /// The offset is added unscaled and unrotated, and boxes stay axis-aligned. In Unity both
        /// follow the transform's scale and rotation.
        /// </summary>
        internal Vector2 Center => (Vector2)transform.position + offset;
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        internal float WorldRadius => radius * Math.Max(Math.Abs(transform.localScale.x), Math.Abs(transform.localScale.y));
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);
        internal Vector2 Half => new Vector2(size.x * Math.Abs(transform.localScale.x) / 2, size.y * Math.Abs(transform.localScale.y) / 2);
    }

    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
        public Vector2 relativeVelocity { get; internal set; }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 point;
    }

    public static class Physics2D
    {
        private const float ContactSlop = 0.01f;
        private static readonly HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();
        private static CircleCollider2D probe;

        internal static void Clear() => touching.Clear();

        private static List<Collider2D> Colliders() => Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled).ToList();

        internal static void Step(float dt)
        {
            var bodies = Object.FindObjectsOfType<Rigidbody2D>();
            foreach (var rb in bodies)
            {
                rb.linearVelocity += rb.force / rb.mass * dt;
                rb.force = Vector2.zero;
                rb.linearVelocity *= 1f / (1f + dt * rb.linearDamping);
            }
            float fastest = bodies.Select(b => b.linearVelocity.magnitude).DefaultIfEmpty(0).Max();
            int substeps = Math.Clamp((int)MathF.Ceiling(fastest * dt / 0.05f), 1, 50);
            var colliders = Colliders();
            var enters = new Dictionary<(Collider2D, Collider2D), Vector2>();
            for (int s = 0; s < substeps; s++)
            {
                foreach (var rb in bodies) rb.transform.position += (Vector3)(rb.linearVelocity * (dt / substeps));
                for (int i = 0; i < colliders.Count; i++)
                    for (int j = i + 1; j < colliders.Count; j++)
                        if (!colliders[i].isTrigger && !colliders[j].isTrigger) Solve(colliders[i], colliders[j], enters);
            }
            // Triggers touch while they overlap; solid pairs from the step they meet until they part.
            var now = new HashSet<(Collider2D, Collider2D)>(enters.Keys);
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    var (a, b) = (colliders[i], colliders[j]);
                    bool trigger = a.isTrigger || b.isTrigger;
                    if ((trigger || touching.Contains((a, b))) && Overlap(a, b, out _, out _, trigger ? 0 : ContactSlop)) now.Add((a, b));
                }
            // Trigger messages are sent even when neither side has a Rigidbody2D, and Stay and
            // OnCollisionExit2D messages are never sent. Unity needs a Rigidbody2D on one side and
            // sends both.
            foreach (var (a, b) in touching.Except(now).ToList())
                if (a.isTrigger || b.isTrigger) { Send(a, "OnTriggerExit2D", b); Send(b, "OnTriggerExit2D", a); }
            foreach (var (a, b) in now.Except(touching).ToList())
                if (a.isTrigger || b.isTrigger) { Send(a, "OnTriggerEnter2D", b); Send(b, "OnTriggerEnter2D", a); }
            foreach (var ((a, b), rel) in enters)
                if (!touching.Contains((a, b)))
                {
                    Send(a, "OnCollisionEnter2D", new Collision2D { collider = b, relativeVelocity = rel });
                    Send(b, "OnCollisionEnter2D", new Collision2D { collider = a, relativeVelocity = rel });
                }
            touching.Clear();
            touching.UnionWith(now);
        }

        private static void Send(Collider2D to, string message, object arg)
        {
            if (to.destroyed) return;
            foreach (var c in to.gameObject.components.OfType<MonoBehaviour>().ToArray()) EngineHost.Message(c, message, arg);
        }

        /// <summary>Overlap of two colliders: the normal points from a to b, depth is how far they overlap.</summary>
        private static bool Overlap(Collider2D a, Collider2D b, out Vector2 normal, out float depth, float slop = 0)
        {
            normal = Vector2.zero; depth = 0;
            if (a is BoxCollider2D && b is CircleCollider2D)
            {
                bool hit = Overlap(b, a, out normal, out depth, slop);
                normal = -normal;
                return hit;
            }
            // Two boxes never overlap here, so they pass through each other, whereas in Unity they
            // collide.
            if (a is not CircleCollider2D circle) return false;
            Vector2 delta;
            float reach;
            if (b is CircleCollider2D other)
            {
                delta = other.Center - circle.Center;
                reach = circle.WorldRadius + other.WorldRadius;
            }
            else
            {
                var box = (BoxCollider2D)b;
                Vector2 half = box.Half, c = circle.Center, rel = c - box.Center;
                var closest = new Vector2(Mathf.Clamp(rel.x, -half.x, half.x), Mathf.Clamp(rel.y, -half.y, half.y));
                if (closest.x == rel.x && closest.y == rel.y)
                {
                    // The centre is inside the box: out through the nearest side.
                    float dx = half.x - Math.Abs(rel.x), dy = half.y - Math.Abs(rel.y);
                    normal = dx < dy ? new Vector2(-Math.Sign(rel.x), 0) : new Vector2(0, -Math.Sign(rel.y));
                    depth = Math.Min(dx, dy) + circle.WorldRadius;
                    return true;
                }
                delta = closest - rel;
                reach = circle.WorldRadius;
            }
            float dist = delta.magnitude;
            if (dist >= reach + slop) return false;
            normal = dist > 1e-6f ? delta / dist : new Vector2(0, 1);
            depth = reach - dist;
            return true;
        }

        private static void Solve(Collider2D a, Collider2D b, Dictionary<(Collider2D, Collider2D), Vector2> enters)
        {
            if (!Overlap(a, b, out var n, out float depth) || depth <= 0) return;
            Rigidbody2D ra = a.attachedRigidbody, rb = b.attachedRigidbody;
            float ia = ra != null ? 1 / ra.mass : 0, ib = rb != null ? 1 / rb.mass : 0;
            if (ia + ib == 0) return;
            Vector2 va = ra != null ? ra.linearVelocity : Vector2.zero, vb = rb != null ? rb.linearVelocity : Vector2.zero;
            enters.TryAdd((a, b), va - vb);
            if (ra != null) ra.transform.position -= (Vector3)(n * (depth * ia / (ia + ib)));
            if (rb != null) rb.transform.position += (Vector3)(n * (depth * ib / (ia + ib)));
            float approach = Vector2.Dot(vb - va, n);
            if (approach >= 0) return;
            // Elastic: the closing speed along the normal is reversed, shared out by mass.
            float j = -2 * approach / (ia + ib);
            if (ra != null) ra.linearVelocity -= n * (j * ia);
            if (rb != null) rb.linearVelocity += n * (j * ib);
        }

        public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask)
        {
            var candidates = Colliders().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0).ToList();
            if (probe == null)
            {
                probe = new GameObject("probe", true).AddComponent<CircleCollider2D>();
                probe.radius = 0;
            }
            // The line is sampled every 0.02 units, and the first candidate in list order that
            // covers a sample wins, with that sample as the point. Unity returns the exact first
            // surface point, along with its normal and distance.
            int steps = Math.Max(1, (int)MathF.Ceiling((end - start).magnitude / 0.02f));
            for (int i = 0; i <= steps; i++)
            {
                probe.transform.position = start + (end - start) * ((float)i / steps);
                foreach (var c in candidates)
                    if (Overlap(probe, c, out _, out _)) return new RaycastHit2D { collider = c, point = probe.transform.position };
            }
            return default;
        }
    }
}
