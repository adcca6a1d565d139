// Stand-in for the Unity engine: SceneManager; scenes have names and no contents.
using System.Linq;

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
        private static string activeScene = "SampleScene";
        private static string sceneToLoad;

        public static Scene GetActiveScene() => new Scene(activeScene);

        /// <summary>
        /// At the end of the current frame every root object not kept with DontDestroyOnLoad is
        /// destroyed, then the named scene is the active one.
        /// </summary>
        public static void LoadScene(string sceneName) => sceneToLoad = sceneName;

        internal static void EndFrame()
        {
            if (sceneToLoad == null)
            {
                return;
            }

            foreach (var root in GameObject.All.Where(o => o.transform.parent == null && !o.keptOnLoad).ToList())
            {
                Object.Destroy(root);
            }

            Object.FlushDestroyed();
            activeScene = sceneToLoad;
            sceneToLoad = null;
        }
    }
}
