// Stand-in for UnityEngine.SceneManagement: the namespace is only imported, so it holds one empty type.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
    }
}
