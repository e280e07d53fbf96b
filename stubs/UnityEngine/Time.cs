// Stand-in for the Unity engine (UnityEngine.dll): Time, advanced by the host's fixed frame step.
namespace UnityEngine
{
    public static class Time
    {
        internal static float levelStart;

        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float realtimeSinceStartup
        {
            // This gives unscaledTime here, not Unity's wall-clock time since startup.
            get { return unscaledTime; }
        }

        public static float timeSinceLevelLoad
        {
            get { return time - levelStart; }
        }
    }
}
