// Stand-in for the Unity engine's scene loading (UnityEngine.SceneManagement): a load takes effect at
// the end of the frame, running the builder that the host registered under the scene's name.
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => Engine.pendingScene = sceneName;
    }
}
