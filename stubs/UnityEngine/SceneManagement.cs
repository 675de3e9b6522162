// Stand-in for Unity's scene management (engine not rebuilt): scenes are builders registered with Player.
namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Only the name is kept, whereas Unity's Scene also offers members such as buildIndex and
    /// isLoaded.
    /// </summary>
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { name = Player.activeScene };

        public static void LoadScene(string sceneName) => Player.pendingScene = sceneName;

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation { scene = sceneName };
            Player.loads.Add(op);
            return op;
        }
    }
}

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal string scene;
        public float progress { get; internal set; }
        public bool isDone { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
    }
}
