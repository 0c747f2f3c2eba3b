// Stands in for UnityEngine.Material and Shader: shader properties kept by name.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        /// <summary>
        /// Every name gives a new Shader here. In Unity, Shader.Find returns null when no shader of
        /// that name exists.
        /// </summary>
        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }
    }

    public class Material : Object
    {
        private Dictionary<string, object> properties = new Dictionary<string, object>();

        public Shader shader { get; set; }

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : string.Empty;
        }

        /// <summary>A copy of the source's shader and properties.</summary>
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            properties = new Dictionary<string, object>(source.properties);
        }

        private T Get<T>(string name)
        {
            object v;
            return properties.TryGetValue(name, out v) && v is T ? (T)v : default(T);
        }

        public Color color { get { return properties.ContainsKey("_Color") ? Get<Color>("_Color") : new Color(1f, 1f, 1f, 1f); } set { properties["_Color"] = value; } }
        public Texture mainTexture { get { return Get<Texture>("_MainTex"); } set { properties["_MainTex"] = value; } }

        public void SetFloat(string name, float value) { properties[name] = value; }
        public float GetFloat(string name) { return Get<float>(name); }
        public void SetInt(string name, int value) { properties[name] = (float)value; }
        public int GetInt(string name) { return (int)Get<float>(name); }
        public void SetVector(string name, Vector4 value) { properties[name] = value; }
        public void SetTextureScale(string name, Vector2 value) { properties[name + "_ST"] = value; }
        public Vector2 GetTextureScale(string name) { return properties.ContainsKey(name + "_ST") ? Get<Vector2>(name + "_ST") : new Vector2(1f, 1f); }
    }
}
