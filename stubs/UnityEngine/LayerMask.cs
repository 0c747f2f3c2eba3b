// Stands in for UnityEngine.LayerMask: the project's fixed layer table.
namespace UnityEngine
{
    public struct LayerMask
    {
        private static readonly string[] layers = {
            "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
            "Obstacles", "Roof", "UI_World", "HighScoreSnapshot"
        };

        /// <summary>The layer index of a name, or -1 for an unknown name.</summary>
        public static int NameToLayer(string layerName)
        {
            return System.Array.IndexOf(layers, layerName);
        }
    }
}
