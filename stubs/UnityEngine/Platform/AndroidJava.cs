// Stand-in for the Unity engine (UnityEngine.dll): Android Java bridge; static calls reach the device stand-in (AndroidDevice).
using System;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        public AndroidJavaObject(string className, params object[] args)
        {
        }

        public void CallStatic(string methodName, params object[] args) { AndroidDevice.Call(methodName, args); }
        public T CallStatic<T>(string methodName, params object[] args) { return (T)AndroidDevice.Call(methodName, args); }
        /// <summary>
        /// GetStatic reads no Java field in this stub; it gives default(T) or a blank object,
        /// unlike Unity.
        /// </summary>
        public T GetStatic<T>(string fieldName) { return Blank<T>(); }

        private static T Blank<T>()
        {
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject("") : default(T);
        }

        public IntPtr GetRawObject() { return IntPtr.Zero; }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }

    public static class AndroidJNI
    {
        public static IntPtr NewGlobalRef(IntPtr obj) { return obj; }
    }
}
