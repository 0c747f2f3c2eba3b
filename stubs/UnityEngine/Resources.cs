// Stand-in for UnityEngine.Resources and TextAsset: assets registered by the host, text files shipped as data.
using System;
using System.IO;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly string content;

        public TextAsset(string text) { content = text; }

        public string text { get { return content; } }
        public override string ToString() { return content; }
    }

    public static class Resources
    {
        public static Object Load(string path) { return Load<Object>(path); }

        // A registered asset, else (for text) the file Resources/<path>.json or .txt beside the program.
        public static T Load<T>(string path) where T : Object
        {
            if (EngineHost.resources.TryGetValue(path, out Object asset) && asset is T found && found) return found;
            if (!typeof(T).IsAssignableFrom(typeof(TextAsset))) return null;
            foreach (string ext in new[] { ".json", ".txt" })
            {
                string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ext);
                if (File.Exists(file)) return (T)(Object)new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
            }
            return null;
        }
    }
}
