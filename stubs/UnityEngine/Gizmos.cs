// Stands in for UnityEngine.Gizmos: editor-only scene drawing; there is no editor view to draw into.
namespace UnityEngine
{
    public sealed class Gizmos
    {
        public static Color color { get; set; } = new Color(1f, 1f, 1f, 1f);

        /// <summary>Nothing to draw into outside the editor.</summary>
        public static void DrawWireMesh(Mesh mesh, Vector3 position, Quaternion rotation, Vector3 scale) { }
    }
}
