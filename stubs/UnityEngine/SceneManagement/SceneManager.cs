// A plain stand-in for Unity's SceneManager: scenes are not written here, so a load creates nothing; it
// ends the old scene (all but the objects kept with DontDestroyOnLoad) and records the new one.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }

        // The scene's top-level objects; those kept with DontDestroyOnLoad belong to another scene.
        public GameObject[] GetRootGameObjects() => EngineLoop.objects.FindAll(go => go.transform.parent == null && !go.keptOnLoad).ToArray();
    }

    public static class SceneManager
    {
        private static Scene active;
        private static AsyncOperation loading;

        public static Scene GetActiveScene() => active;

        public static void LoadScene(int sceneBuildIndex)
        {
            active.buildIndex = sceneBuildIndex;
            EngineLoop.EndScene();
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            loading = new AsyncOperation(sceneBuildIndex);
            return loading;
        }

        // Called once a frame: the load's progress runs to 0.9, then the scene activates.
        internal static void Tick()
        {
            if (loading == null)
            {
                return;
            }
            if (loading.progress < 0.9f)
            {
                loading.progress = Mathf.Min(0.9f, loading.progress + 0.3f);
                return;
            }
            AsyncOperation done = loading;
            loading = null;
            LoadScene(done.sceneIndex);
            done.progress = 1f;
            done.isDone = true;
        }

        internal static void Reset()
        {
            active = default;
            loading = null;
        }
    }
}

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal readonly int sceneIndex;

        internal AsyncOperation(int sceneIndex)
        {
            this.sceneIndex = sceneIndex;
        }

        public float progress { get; internal set; }

        public bool isDone { get; internal set; }
    }
}
