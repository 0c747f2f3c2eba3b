// Stands in for UnityEngine.Texture, Texture2D, RenderTexture and TextureFormat: no pixels are
// drawn, textures keep their sizes.
namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32 = 4, ARGB32 = 5
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }

        /// <summary>Counts the uploads made with Apply.</summary>
        public uint updateCount { get; protected set; }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        public void ReadPixels(Rect source, int destX, int destY) { ReadPixels(source, destX, destY, true); }

        /// <summary>Reads from RenderTexture.active (the screen when none); out-of-range reads are logged as errors.</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            RenderTexture from = RenderTexture.active;
            int srcW = from != null ? from.width : Screen.width, srcH = from != null ? from.height : Screen.height;
            if (source.x < 0 || source.y < 0 || source.x + source.width > srcW || source.y + source.height > srcH
                || destX < 0 || destY < 0 || destX + source.width > width || destY + source.height > height)
                Debug.LogError("Trying to read pixel out of bounds");
        }

        public void Apply() { updateCount++; }
    }

    public class RenderTexture : Texture
    {
        /// <summary>The texture that ReadPixels reads from.</summary>
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }
    }
}
