// Stands in for UnityEngine.Bounds: an axis-aligned box.
namespace UnityEngine
{
    public struct Bounds
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; }
        public Vector3 extents { get { return size * 0.5f; } }
        public Vector3 min { get { return center - extents; } }
        public Vector3 max { get { return center + extents; } }

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.size = size;
        }

        public void Encapsulate(Bounds bounds)
        {
            Vector3 lo = min, hi = max, blo = bounds.min, bhi = bounds.max;
            SetMinMax(new Vector3(System.Math.Min(lo.x, blo.x), System.Math.Min(lo.y, blo.y), System.Math.Min(lo.z, blo.z)),
                      new Vector3(System.Math.Max(hi.x, bhi.x), System.Math.Max(hi.y, bhi.y), System.Math.Max(hi.z, bhi.z)));
        }

        internal void SetMinMax(Vector3 lo, Vector3 hi)
        {
            center = (lo + hi) * 0.5f;
            size = hi - lo;
        }

        /// <summary>World AABB of a local box seen through a transform (all eight corners).</summary>
        internal static Bounds FromLocalBox(Transform t, Vector3 localCenter, Vector3 localSize)
        {
            Vector3 lo = Vector3.zero, hi = Vector3.zero;
            for (int i = 0; i < 8; i++)
            {
                Vector3 c = t.TransformPoint(new Vector3(
                    localCenter.x + localSize.x * ((i & 1) == 0 ? -0.5f : 0.5f),
                    localCenter.y + localSize.y * ((i & 2) == 0 ? -0.5f : 0.5f),
                    localCenter.z + localSize.z * ((i & 4) == 0 ? -0.5f : 0.5f)));
                if (i == 0) { lo = c; hi = c; continue; }
                lo = new Vector3(System.Math.Min(lo.x, c.x), System.Math.Min(lo.y, c.y), System.Math.Min(lo.z, c.z));
                hi = new Vector3(System.Math.Max(hi.x, c.x), System.Math.Max(hi.y, c.y), System.Math.Max(hi.z, c.z));
            }
            Bounds b = new Bounds();
            b.SetMinMax(lo, hi);
            return b;
        }
    }
}
