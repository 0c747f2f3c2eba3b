// Stand-in for UnityEngine.SceneManagement: scene loading shares the engine's loader.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(string name) { this.name = name; }
        public string name { get; }
    }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName) { EngineHost.RequestLoad(sceneName); }
        public static Scene GetActiveScene() { return new Scene(EngineHost.activeScene); }
    }
}
