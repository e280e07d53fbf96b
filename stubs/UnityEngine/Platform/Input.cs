// Stand-in for the Unity engine (UnityEngine.dll): Input, fed by tests (no touches, keys or buttons unless fed);
// a key set between frames is down/up during the next frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static Touch[] touchList = new Touch[0];
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly Dictionary<KeyCode, int> downAt = new Dictionary<KeyCode, int>(), upAt = new Dictionary<KeyCode, int>();
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static Vector3 mousePosition { get; set; }
        public static Vector3 acceleration { get; set; }

        public static Touch[] touches { get { return (Touch[])touchList.Clone(); } }
        public static int touchCount { get { return touchList.Length; } }

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return At(downAt, key); }
        public static bool GetKeyUp(KeyCode key) { return At(upAt, key); }
        public static bool GetMouseButton(int button) { return held.Contains(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return At(downAt, KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return At(upAt, KeyCode.Mouse0 + button); }

        public static float GetAxis(string axisName)
        {
            float v;
            return axes.TryGetValue(axisName, out v) ? v : 0f;
        }

        public static void SetTouches(params Touch[] t) { touchList = t ?? new Touch[0]; }
        public static void SetAxis(string axisName, float v) { axes[axisName] = v; }

        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && held.Add(key)) downAt[key] = Time.frameCount + 1;
            else if (!pressed && held.Remove(key)) upAt[key] = Time.frameCount + 1;
        }

        public static void SetMouseButton(int button, bool pressed) { SetKey(KeyCode.Mouse0 + button, pressed); }

        private static bool At(Dictionary<KeyCode, int> d, KeyCode key)
        {
            int f;
            return d.TryGetValue(key, out f) && f == Time.frameCount;
        }

        public static void Reset()
        {
            downAt.Clear();
            upAt.Clear();
            held.Clear();
            axes.Clear();
            touchList = new Touch[0];
            mousePosition = Vector3.zero;
            acceleration = Vector3.zero;
        }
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
