// Stands in for UnityEngine.Renderer, MeshRenderer, LineRenderer, MeshFilter and Mesh: nothing is
// drawn; renderers keep their materials and report world bounds from their transform.
namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        /// <summary>Local bounds of the vertices.</summary>
        public Bounds bounds { get; set; } = new Bounds(Vector3.zero, Vector3.one);
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField] private Mesh mesh;

        public Mesh sharedMesh { get { return mesh; } set { mesh = value; } }
    }

    public class Renderer : Component
    {
        [SerializeField] private Material shared;
        [SerializeField] private bool isEnabled = true;
        private bool ownsShared;

        public bool enabled { get { return isEnabled; } set { isEnabled = value; } }

        /// <summary>The material asset, shared with other renderers.</summary>
        public Material sharedMaterial
        {
            get { return shared; }
            set { shared = value; ownsShared = false; }
        }

        /// <summary>This renderer's own copy of its material, made on first use.</summary>
        public Material material
        {
            get
            {
                if (!ownsShared && shared != null)
                {
                    shared = new Material(shared) { name = shared.name + " (Instance)" };
                    ownsShared = true;
                }
                return shared;
            }
        }

        /// <summary>World-space box around the mesh (a unit cube without one), grown by rotation.</summary>
        public Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                Bounds local = filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.one);
                return Bounds.FromLocalBox(transform, local.center, local.size);
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public sealed class LineRenderer : Renderer
    {
        [SerializeField] private float widthAtStart = 1f, widthAtEnd = 1f;

        public float startWidth { get { return widthAtStart; } set { widthAtStart = value; } }
        public float endWidth { get { return widthAtEnd; } set { widthAtEnd = value; } }
    }
}
