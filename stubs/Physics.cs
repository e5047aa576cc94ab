// Stand-in for the Unity engine's physics (UnityEngine): axis-aligned box and sphere colliders,
// raycasts, overlap tests and rigidbodies that move by their velocity and stop on contact.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        public bool enabled = true;

        internal Vector3 Center => transform.position + LocalCenter;
        internal abstract Vector3 LocalCenter { get; }

        /// <summary>Distance and normal where the ray enters; no hit from inside.</summary>
        internal abstract bool Raycast(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal);
        internal abstract Vector3 ClosestPoint(Vector3 point);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override Vector3 LocalCenter => center;

        internal override bool Raycast(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            // Box bounds come from position and size alone, ignoring the transform's rotation and
            // scale, which Unity applies to a BoxCollider.
            Vector3 min = Center - size / 2f, max = Center + size / 2f;
            float[] o = { origin.x, origin.y, origin.z }, d = { direction.x, direction.y, direction.z };
            float[] lo = { min.x, min.y, min.z }, hi = { max.x, max.y, max.z };
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            int axis = 0;
            for (int i = 0; i < 3; i++)
            {
                if (MathF.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) { distance = 0f; normal = Vector3.zero; return false; }
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                if (MathF.Min(t1, t2) > near) { near = MathF.Min(t1, t2); axis = i; }
                far = MathF.Min(far, MathF.Max(t1, t2));
            }
            float[] n = new float[3];
            n[axis] = d[axis] > 0f ? -1f : 1f;
            normal = new Vector3(n[0], n[1], n[2]);
            distance = near;
            return near >= 0f && near <= far;
        }

        internal override Vector3 ClosestPoint(Vector3 point) => Vector3.Max(Center - size / 2f, Vector3.Min(Center + size / 2f, point));
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override Vector3 LocalCenter => center;

        internal override bool Raycast(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            Vector3 toOrigin = origin - Center;
            float b = Vector3.Dot(toOrigin, direction), c = toOrigin.sqrMagnitude - radius * radius;
            float disc = b * b - c;
            distance = -b - MathF.Sqrt(MathF.Max(disc, 0f));
            normal = (origin + direction * distance - Center).normalized;
            return c > 0f && disc >= 0f && distance >= 0f;
        }

        internal override Vector3 ClosestPoint(Vector3 point)
        {
            Vector3 offset = point - Center;
            return offset.magnitude <= radius ? point : Center + offset.normalized * radius;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore }

    public struct ContactPoint
    {
        public Vector3 normal;
    }

    public class Collision
    {
        internal ContactPoint[] contacts;

        public Collider collider { get; internal set; }
        public int contactCount => contacts.Length;
        public ContactPoint GetContact(int index) => contacts[index];
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
        public bool useGravity = true;
        public Vector3 linearVelocity;
    }

    public static class Physics
    {
        private static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();

        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        private static IEnumerable<Collider> Colliders(int layerMask) =>
            Object.FindObjectsByType<Collider>().Where(c => c.enabled && ((1 << c.gameObject.layer) & layerMask) != 0);

        private static List<RaycastHit> Cast(IEnumerable<Collider> colliders, Vector3 origin, Vector3 direction, float maxDistance)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            direction = direction.normalized;
            foreach (Collider c in colliders)
            {
                if (c.Raycast(origin, direction, out float distance, out Vector3 normal) && distance <= maxDistance)
                    hits.Add(new RaycastHit { point = origin + direction * distance, normal = normal, distance = distance, collider = c });
            }
            // Hits are sorted nearest first, while Unity promises no order for RaycastNonAlloc
            // results.
            return hits.OrderBy(h => h.distance).ToList();
        }

        /// <summary>
        /// The trigger argument is ignored, since this stub has no trigger colliders.
        /// </summary>
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<RaycastHit> hits = Cast(Colliders(layerMask), origin, direction, maxDistance);
            int count = Math.Min(hits.Count, results.Length);
            hits.CopyTo(0, results, 0, count);
            return count;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) =>
            Colliders(layerMask).Where(c => Vector3.Distance(c.ClosestPoint(position), position) <= radius).ToArray();

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (ignore) { ignored.Add((collider1, collider2)); ignored.Add((collider2, collider1)); }
            else { ignored.Remove((collider1, collider2)); ignored.Remove((collider2, collider1)); }
        }

        internal static void Step(float deltaTime)
        {
            foreach (Rigidbody body in Object.FindObjectsByType<Rigidbody>())
            {
                if (body.isKinematic) continue;
                if (body.useGravity) body.linearVelocity += gravity * deltaTime;
                Vector3 move = body.linearVelocity * deltaTime;
                Collider[] own = body.gameObject.components.OfType<Collider>().ToArray();
                IEnumerable<Collider> others = Colliders(~0).Where(c => c.gameObject != body.gameObject && !own.Any(o => ignored.Contains((o, c))));
                // The sweep is a single ray from the transform's position, so the body's own
                // collider shape plays no part, unlike Unity, which tests the whole shape.
                List<RaycastHit> hits = move.sqrMagnitude > 0f ? Cast(others, body.transform.position, move, move.magnitude) : new List<RaycastHit>();
                if (hits.Count == 0)
                {
                    body.transform.position += move;
                    continue;
                }
                body.transform.position = hits[0].point;
                // A hit stops the body dead at the ray's hit point with zero velocity, where Unity
                // resolves the contact with bounce and friction.
                body.linearVelocity = Vector3.zero;
                Collision collision = new Collision { collider = hits[0].collider, contacts = new[] { new ContactPoint { normal = hits[0].normal } } };
                // Only the moving body's components get OnCollisionEnter, while Unity also sends
                // it to the object that was hit.
                foreach (Component c in body.gameObject.components.ToArray()) Engine.Send(c, "OnCollisionEnter", collision);
            }
        }
    }
}
