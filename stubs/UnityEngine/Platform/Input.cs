// Stand-in for the Unity engine (UnityEngine.dll): Input (no touches, keys or buttons pressed; the pointer where a test puts it).
namespace UnityEngine
{
    public static class Input
    {
        /// <summary>
        /// This is settable here, unlike Unity's read-only mousePosition; all other input always
        /// reads as idle.
        /// </summary>
        public static Vector3 mousePosition { get; set; }
        public static Vector3 acceleration { get { return Vector3.zero; } }

        public static Touch[] touches { get { return new Touch[0]; } }
        public static int touchCount { get { return 0; } }

        public static bool GetKey(KeyCode key) { return false; }
        public static bool GetKeyDown(KeyCode key) { return false; }
        public static bool GetKeyUp(KeyCode key) { return false; }
        public static bool GetMouseButton(int button) { return false; }
        public static bool GetMouseButtonDown(int button) { return false; }
        public static bool GetMouseButtonUp(int button) { return false; }
        public static float GetAxis(string axisName) { return 0f; }
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }
}
