// Stand-in for UnityEngine.Application: platform facts, the log event, URLs and scene loading.
namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static bool isPlaying { get { return true; } }
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static int targetFrameRate { get; set; } = -1;

        // No browser here: the request is written to the log.
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }

        // Loads the scene at the start of the next frame.
        public static void LoadLevel(string name) { EngineHost.RequestLoad(name); }

        internal static void Raise(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }
    }
}
