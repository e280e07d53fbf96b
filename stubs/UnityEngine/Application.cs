// Stand-in for the Unity engine (UnityEngine.dll): Application, with paths and platform from the host.
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(Host.PersistentDataPath);
                return Host.PersistentDataPath;
            }
        }

        public static string dataPath
        {
            get { return Path.Combine(Host.PersistentDataPath, "Data"); }
        }

        public static RuntimePlatform platform
        {
            get { return Host.Platform; }
        }

        public static SystemLanguage systemLanguage
        {
            get { return Host.Language; }
        }

        public static bool isEditor
        {
            get { return false; }
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        public static int targetFrameRate { get; set; } = -1;

        public static void OpenURL(string url)
        {
            Host.OpenedUrls.Add(url);
        }

        public static void Quit()
        {
            // Unlike in Unity, play goes on: OnApplicationQuit is sent once, and later calls do
            // nothing until Host.Reset.
            if (Host.QuitRequested) return;
            Host.QuitRequested = true;
            Host.Broadcast("OnApplicationQuit", null);
        }

        /// <summary>
        /// No file is written, unlike Unity.
        /// </summary>
        public static void CaptureScreenshot(string filename)
        {
        }

        public static AsyncOperation LoadLevelAsync(int index)
        {
            return SceneManagement.SceneManager.LoadSceneAsync(Host.SceneName(index));
        }
    }
}
