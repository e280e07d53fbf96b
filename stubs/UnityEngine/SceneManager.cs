// Stand-in for the Unity engine (UnityEngine.dll): UnityEngine.SceneManagement, scenes from the host's scene list.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal string sceneName;

        public string name
        {
            get { return sceneName; }
        }
    }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName)
        {
            Host.RequestLoad(sceneName, null);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            AsyncOperation op = new AsyncOperation();
            Host.RequestLoad(sceneName, op);
            return op;
        }

        public static Scene GetActiveScene()
        {
            Scene s = new Scene();
            s.sceneName = Host.activeScene;
            return s;
        }
    }
}
