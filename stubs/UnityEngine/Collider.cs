// Stands in for UnityEngine.Collider, BoxCollider, Physics and QueryTriggerInteraction: no physics
// engine; colliders are boxes in their transform's space and OverlapBox tests them.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal = 0, Ignore = 1, Collide = 2
    }

    public class Collider : Component
    {
        [SerializeField] private bool isEnabled = true;
        [SerializeField] private bool trigger;

        public bool enabled { get { return isEnabled; } set { isEnabled = value; } }
        public bool isTrigger { get { return trigger; } set { trigger = value; } }

        internal virtual Vector3 LocalCenter { get { return Vector3.zero; } }
        internal virtual Vector3 LocalSize { get { return Vector3.one; } }

        /// <summary>World-space box around the collider, grown by rotation.</summary>
        public Bounds bounds { get { return Bounds.FromLocalBox(transform, LocalCenter, LocalSize); } }
    }

    public class BoxCollider : Collider
    {
        [SerializeField] private Vector3 boxCenter = Vector3.zero;
        [SerializeField] private Vector3 boxSize = Vector3.one;

        /// <summary>In the object's local space.</summary>
        public Vector3 center { get { return boxCenter; } set { boxCenter = value; } }
        public Vector3 size { get { return boxSize; } set { boxSize = value; } }

        internal override Vector3 LocalCenter { get { return boxCenter; } }
        internal override Vector3 LocalSize { get { return boxSize; } }
    }

    public class Physics
    {
        /// <summary>Colliders here always follow their transforms, so there is nothing to sync.</summary>
        public static void SyncTransforms() { }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask)
        {
            return OverlapBox(center, halfExtents, orientation, layerMask, QueryTriggerInteraction.UseGlobal);
        }

        /// <summary>Enabled colliders on live objects in the mask whose boxes touch the given box.</summary>
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            Vector3[] query = {
                orientation * new Vector3(halfExtents.x, 0f, 0f),
                orientation * new Vector3(0f, halfExtents.y, 0f),
                orientation * new Vector3(0f, 0f, halfExtents.z) };
            List<Collider> hits = new List<Collider>();
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore) continue;
                Transform t = c.transform;
                Vector3 h = c.LocalSize * 0.5f, o = t.TransformPoint(c.LocalCenter);
                Vector3[] box = {
                    t.TransformPoint(c.LocalCenter + new Vector3(h.x, 0f, 0f)) - o,
                    t.TransformPoint(c.LocalCenter + new Vector3(0f, h.y, 0f)) - o,
                    t.TransformPoint(c.LocalCenter + new Vector3(0f, 0f, h.z)) - o };
                if (Overlap(center, query, o, box)) hits.Add(c);
            }
            return hits.ToArray();
        }

        /// <summary>Separating-axis test of two boxes given by centre and half-axis vectors.</summary>
        private static bool Overlap(Vector3 ca, Vector3[] a, Vector3 cb, Vector3[] b)
        {
            List<Vector3> axes = new List<Vector3>(a);
            axes.AddRange(b);
            foreach (Vector3 u in a)
                foreach (Vector3 v in b)
                {
                    Vector3 cross = Vector3.Cross(u, v);
                    // Edges that are (nearly) parallel give no separating axis of their own.
                    if (cross.sqrMagnitude > 1e-6f * u.sqrMagnitude * v.sqrMagnitude) axes.Add(cross);
                }
            Vector3 d = cb - ca;
            foreach (Vector3 axis in axes)
            {
                if (axis.sqrMagnitude == 0f) continue;
                float ra = 0f, rb = 0f;
                foreach (Vector3 u in a) ra += System.Math.Abs(Vector3.Dot(u, axis));
                foreach (Vector3 v in b) rb += System.Math.Abs(Vector3.Dot(v, axis));
                if (System.Math.Abs(Vector3.Dot(d, axis)) > ra + rb) return false;
            }
            return true;
        }
    }
}
