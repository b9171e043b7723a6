// Stand-in for the Unity engine: UnityEngine.SceneManagement (host-registered scene builders) and UnityEngine.UI.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(string name)
        {
            this.name = name;
        }

        public string name { get; }
    }

    public static class SceneManager
    {
        /// <summary>Inside a frame the switch happens at the end of that frame; outside, at once.</summary>
        public static void LoadScene(string sceneName)
        {
            Engine.LoadScene(sceneName);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return Engine.LoadSceneAsync(sceneName);
        }

        public static Scene GetActiveScene()
        {
            return new Scene(Engine.ActiveSceneName);
        }
    }
}

namespace UnityEngine.UI
{
    internal static class Placeholder
    {
    }
}
