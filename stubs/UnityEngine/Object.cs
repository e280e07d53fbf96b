// Stand-in for the Unity engine (UnityEngine.dll): Object, with Unity's null semantics for destroyed objects.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objName = "";

        public string name
        {
            get { Component c = this as Component; return c != null && (object)c.go != null ? c.go.name : objName; }
            set { Component c = this as Component; if (c != null && (object)c.go != null) c.go.name = value; else objName = value; }
        }

        public HideFlags hideFlags { get; set; }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        internal static bool Alive(Object o)
        {
            return (object)o != null && !o.destroyed;
        }

        public static implicit operator bool(Object o)
        {
            return Alive(o);
        }

        public static bool operator ==(Object a, Object b)
        {
            if (ReferenceEquals(a, b)) return true;
            bool la = Alive(a), lb = Alive(b);
            // Two different destroyed objects compare equal here. Unity compares two non-null
            // references by identity, so distinct destroyed objects are unequal there; only a
            // destroyed object compared with null counts as equal.
            if (!la && !lb) return true;
            return false;
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        internal Object ShallowClone()
        {
            Object o = (Object)MemberwiseClone();
            o.destroyed = false;
            o.objName = objName + "(Clone)";
            return o;
        }

        public static Object Instantiate(Object original)
        {
            return Cloner.Clone(original, null, null);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Cloner.Clone(original, position, rotation);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.Clone(original, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Cloner.Clone(original, position, rotation);
        }

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (Alive(obj)) Host.destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        public static void DestroyObject(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void DestroyImmediate(Object obj)
        {
            Host.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if ((object)go == null && target is Component) go = ((Component)target).go;
            if (Alive(go)) go.transform.root.go.dontDestroy = true;
        }

        public static Object FindObjectOfType(Type type)
        {
            Object[] all = FindObjectsOfType(type);
            return all.Length > 0 ? all[0] : null;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject go in Host.objects.ToArray())
            {
                if (!Alive(go) || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (Component c in go.comps)
                {
                    if (type.IsInstanceOfType(c)) found.Add(c);
                }
            }
            Array arr = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++) arr.SetValue(found[i], i);
            return (Object[])arr;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return (T[])FindObjectsOfType(typeof(T));
        }
    }

    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }
}
