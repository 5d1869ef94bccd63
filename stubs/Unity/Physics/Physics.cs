// Stand-in for UnityEngine.Physics, Collider, BoxCollider, Rigidbody and RaycastHit (Unity engine physics):
// queries are computed against the world-space axis-aligned bounds of the enabled colliders of active objects.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        internal Collider m_Collider;
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider => m_Collider;
        public Rigidbody rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;
        public Transform transform { get { Rigidbody rb = rigidbody; return rb != null ? rb.transform : m_Collider != null ? m_Collider.transform : null; } }
    }

    public class Collider : Component
    {
        bool m_Enabled = true;
        public bool isTrigger;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        /// <summary>World-space axis-aligned box around the collider (empty for a plain Collider).</summary>
        public Bounds bounds
        {
            get
            {
                Transform t = transform;
                Quaternion q = t.rotation;
                Vector3 h = Vector3.Scale(LocalSize * 0.5f, t.lossyScale);
                Vector3 ax = q * new Vector3(h.x, 0f, 0f), ay = q * new Vector3(0f, h.y, 0f), az = q * new Vector3(0f, 0f, h.z);
                Vector3 e = new Vector3(Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x), Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y), Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
                return new Bounds(t.TransformPoint(LocalCenter), e * 2f);
            }
        }
        internal virtual Vector3 LocalCenter => Vector3.zero;
        internal virtual Vector3 LocalSize => Vector3.zero;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        internal override Vector3 LocalCenter => center;
        internal override Vector3 LocalSize => size;
    }

    /// <summary>Keeps its values; Physics.Simulate moves non-kinematic bodies by their velocity (and gravity).</summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool isKinematic;
        public bool useGravity = true;
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public static bool queriesHitTriggers = true;
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        /// <summary>Advances every non-kinematic Rigidbody by one step (the frame loop calls it after FixedUpdate).</summary>
        public static void Simulate(float step)
        {
            foreach (Rigidbody rb in Object.FindObjectsOfType<Rigidbody>())
            {
                // Only velocity and gravity move a body here. No contacts between colliders are
                // resolved, and no drag or mass is applied. Unity's Simulate does resolve
                // collisions, so bodies here fall through floors.
                if (rb.isKinematic) continue;
                if (rb.useGravity) rb.velocity += gravity * step;
                rb.transform.position += rb.velocity * step;
            }
        }

        static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction q)
        {
            bool triggers = q == QueryTriggerInteraction.Collide || q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers;
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
                if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && (triggers || !c.isTrigger)) yield return c;
        }

        // Sweeps a sphere (radius 0: a ray) along the unit direction against the collider's box grown by the radius.
        // A start inside the grown box counts only when allowStartInside (it then hits at distance 0, as Unity's *CastAll).
        internal static bool Cast(Collider c, Vector3 origin, Vector3 dir, float radius, float maxDistance, bool allowStartInside, ref RaycastHit hit)
        {
            // Rotated boxes are tested here as the world-aligned box that encloses them. Unity
            // tests the oriented box itself, so a ray that passes near the corner of a rotated box
            // can hit here and miss in Unity.
            Bounds b = c.bounds;
            if (b.size == Vector3.zero && !(c is BoxCollider)) return false;
            b.Expand(radius * 2f);
            if (b.Contains(origin))
            {
                if (!allowStartInside) return false;
                hit = new RaycastHit { m_Collider = c, point = Vector3.zero, normal = -dir, distance = 0f };
                return true;
            }
            if (!b.RayEntry(origin, dir, out float d) || d > maxDistance) return false;
            Vector3 p = origin + dir * d, n = Vector3.zero;
            Vector3 lo = b.min, hi = b.max;
            float best = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float dl = Math.Abs(p[i] - lo[i]), dh = Math.Abs(p[i] - hi[i]);
                if (dl < best && dir[i] > 0f) { best = dl; n = Vector3.zero; n[i] = -1f; }
                if (dh < best && dir[i] < 0f) { best = dh; n = Vector3.zero; n[i] = 1f; }
            }
            hit = new RaycastHit { m_Collider = c, point = p - n * radius, normal = n, distance = d };
            return true;
        }

        static List<RaycastHit> CastAll(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, QueryTriggerInteraction q, bool allowStartInside)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            Vector3 dir = direction.normalized;
            if (dir == Vector3.zero) return hits;
            RaycastHit hit = default;
            foreach (Collider c in Candidates(layerMask, q))
                if (Cast(c, origin, dir, radius, maxDistance, allowStartInside, ref hit)) hits.Add(hit);
            return hits;
        }

        static bool Nearest(List<RaycastHit> hits, out RaycastHit hitInfo)
        {
            hitInfo = default;
            foreach (RaycastHit h in hits) if (hitInfo.collider == null || h.distance < hitInfo.distance) hitInfo = h;
            return hits.Count > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Nearest(CastAll(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(origin, direction, out _, maxDistance, layerMask, queryTriggerInteraction);
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => CastAll(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, false).ToArray();

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(start, end - start, out hitInfo, (end - start).magnitude, layerMask, queryTriggerInteraction);
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Linecast(start, end, out _, layerMask, queryTriggerInteraction);

        /// <summary>Colliders the sphere already overlaps at the start are not reported, as in Unity.</summary>
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Nearest(CastAll(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);
        /// <summary>Colliders the sphere overlaps at the start come back at distance 0, point zero, normal against the sweep.</summary>
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => CastAll(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction, true).ToArray();
    }
}
