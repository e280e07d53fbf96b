// Stand-in for the Unity engine (UnityEngine.dll): Resources (TextAssets from the Resources folders on disk, blank art and prefabs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class Resources
    {
        internal static Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static readonly string[] textExts = { ".txt", ".json", ".bytes", ".csv", ".xml", "" };
        static Dictionary<string, Type> scripts;
        static int scannedAssemblies;

        public static Object Load(string path)
        {
            return Load(path, null);
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Type type = systemTypeInstance;
            string file = null;
            if (type == null || type == typeof(Object) || type == typeof(TextAsset))
            {
                file = FindFile(path);
                if (file != null) type = typeof(TextAsset);
                else if (type == typeof(TextAsset)) return null;
                else type = Guess(path);
            }
            string key = path + "|" + type.FullName;
            Object o;
            if (cache.TryGetValue(key, out o) && Object.Alive(o)) return o;
            o = file != null ? Text(file) : MakeAsset(path, type);
            if ((object)o != null) cache[key] = o;
            return o;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            List<T> list = new List<T>();
            if (typeof(T) == typeof(TextAsset))
            {
                foreach (string root in Host.ResourcesRoots)
                {
                    string dir = Path.Combine(root, path);
                    if (!Directory.Exists(dir)) continue;
                    foreach (string f in Directory.GetFiles(dir)) list.Add((T)(Object)Text(f));
                }
                return list.ToArray();
            }
            for (int i = 0; i < 16; i++)
            {
                T t = Load(path.TrimEnd('/') + "/" + i, typeof(T)) as T;
                if ((object)t != null)
                {
                    t.name = Last(path) + "_" + i;
                    list.Add(t);
                }
            }
            return list.ToArray();
        }

        public static ResourceRequest LoadAsync(string path)
        {
            ResourceRequest r = new ResourceRequest();
            r.loaded = Load(path);
            r.done = true;
            return r;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            AsyncOperation op = new AsyncOperation();
            op.done = true;
            return op;
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            List<T> list = new List<T>();
            List<GameObject> gos = new List<GameObject>(Host.objects);
            foreach (Object o in cache.Values)
            {
                if (o is GameObject) AddTree((GameObject)o, gos);
                else if (o is T && Object.Alive(o)) list.Add((T)o);
            }
            foreach (GameObject go in gos)
            {
                if (!Object.Alive(go)) continue;
                if (go is T) list.Add((T)(Object)go);
                foreach (Component c in go.comps)
                {
                    if (c is T && !c.destroyed) list.Add((T)(Object)c);
                }
            }
            return list.ToArray();
        }

        static void AddTree(GameObject go, List<GameObject> gos)
        {
            gos.Add(go);
            foreach (Transform t in go.tr.children) AddTree(t.go, gos);
        }

        static string Last(string path)
        {
            string p = path.TrimEnd('/');
            return p.Substring(p.LastIndexOf('/') + 1);
        }

        internal static TextAsset Text(string file)
        {
            TextAsset t = new TextAsset();
            t.data = File.ReadAllBytes(file);
            t.name = Path.GetFileNameWithoutExtension(file);
            return t;
        }

        static string FindFile(string path)
        {
            foreach (string root in Host.ResourcesRoots)
            {
                foreach (string ext in textExts)
                {
                    string f = Path.Combine(root, path + ext);
                    if (File.Exists(f)) return f;
                }
            }
            return null;
        }

        static Type Guess(string path)
        {
            string first = path.TrimStart('/').Split('/')[0].ToLowerInvariant();
            string name = first.StartsWith("texture") ? "Texture2D" : first.StartsWith("material") ? "Material"
                : first == "sfx" || first.StartsWith("sound") || first.StartsWith("audio") || first.StartsWith("music") ? "AudioClip" : null;
            Type t = name == null ? null : typeof(Object).Assembly.GetType("UnityEngine." + name);
            return t ?? typeof(GameObject);
        }

        internal static Object MakeAsset(string path, Type type)
        {
            string name = Last(path);
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                GameObject go = new GameObject(name, false);
                go.blank = true;
                Type script;
                if (!Host.PrefabScripts.TryGetValue(name, out script)) script = Script(name);
                if (script != null) Host.Wire(go.AddRaw(script));
                Action<GameObject> build;
                if (Host.PrefabBuilders.TryGetValue(name, out build)) build(go);
                if (type == typeof(GameObject)) return go;
                if (type == typeof(Transform)) return go.tr;
                Component c = go.GetComponent(type);
                if ((object)c == null && !type.IsAbstract) Host.Wire(c = go.AddRaw(type));
                return c;
            }
            Object o = Blank(type);
            if ((object)o != null) o.name = name;
            return o;
        }

        internal static Object Blank(Type type)
        {
            Type flat = type.Assembly.GetType(type.FullName + "2D");
            if (flat != null && type.IsAssignableFrom(flat)) type = flat;
            if (type.IsAbstract)
            {
                Type best = null;
                foreach (Type t in type.Assembly.GetTypes())
                {
                    if (!t.IsAbstract && type.IsAssignableFrom(t) && (best == null || t.Name == type.Name + "2D")) best = t;
                }
                if (best == null) return null;
                type = best;
            }
            try
            {
                return (Object)Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
            }
            ConstructorInfo ctor = null;
            foreach (ConstructorInfo c in type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (ctor == null || c.GetParameters().Length < ctor.GetParameters().Length) ctor = c;
            }
            if (ctor == null) return null;
            ParameterInfo[] ps = ctor.GetParameters();
            object[] args = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
            {
                Type pt = ps[i].ParameterType;
                args[i] = pt == typeof(int) ? 2 : pt.IsValueType ? Activator.CreateInstance(pt) : null;
            }
            return (Object)ctor.Invoke(args);
        }

        static Type Script(string name)
        {
            Assembly[] all = AppDomain.CurrentDomain.GetAssemblies();
            if (scripts == null || scannedAssemblies != all.Length)
            {
                scripts = new Dictionary<string, Type>();
                scannedAssemblies = all.Length;
                foreach (Assembly a in all)
                {
                    Type[] types;
                    try
                    {
                        types = a.GetTypes();
                    }
                    catch (ReflectionTypeLoadException e)
                    {
                        types = e.Types;
                    }
                    foreach (Type t in types)
                    {
                        if (t != null && !t.IsAbstract && !t.IsGenericTypeDefinition && typeof(MonoBehaviour).IsAssignableFrom(t) && !scripts.ContainsKey(t.Name)) scripts[t.Name] = t;
                    }
                }
            }
            Type found;
            if (scripts.TryGetValue(name, out found) || scripts.TryGetValue(name + "UI", out found)) return found;
            // A prefab variant (PopupMessageShort) carries the script its name starts with.
            foreach (KeyValuePair<string, Type> kv in scripts)
            {
                if (name.StartsWith(kv.Key) && (found == null || kv.Key.Length > found.Name.Length)) found = kv.Value;
            }
            return found;
        }
    }
}
