// Stand-in for the Unity engine: the host API (scene list, frame loop) that the player program and the tests call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        public static List<string> ResourcesRoots = new List<string>();
        public static string PersistentDataPath = Path.Combine(Path.GetTempPath(), "sandstorm-player");
        public static float FrameDelta = 1f / 30f;
        public static List<string> SceneNames = new List<string>();
        // Prefabs whose script is named otherwise than the prefab (set by the player, as the game's code shows them).
        public static Dictionary<string, Type> PrefabScripts = new Dictionary<string, Type>();
        // What a component made on a blank placeholder holds of its prefab's content (set by the player, as the game's code reads it).
        public static Dictionary<Type, Action<Component>> BlankContent = new Dictionary<Type, Action<Component>>();
        // Called with the path of each prefab that Resources makes, for the player to put in it what the game's code shows it holds.
        public static Action<string, GameObject> PrefabMade;
        // Fields ("Type.field") that the game's code sets at run time: null in the scene or prefab, so never wired.
        public static HashSet<string> RuntimeFields = new HashSet<string>();
        // Scene roots that the scene holds inactive until the game shows them.
        public static HashSet<Type> InactiveRoots = new HashSet<Type>();
        public static RuntimePlatform Platform = RuntimePlatform.Android;
        public static SystemLanguage Language = SystemLanguage.English;
        public static List<string> OpenedUrls = new List<string>();
        public static bool QuitRequested;

        internal class Invocation
        {
            public MonoBehaviour target;
            public string method;
            public float at;
        }

        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<Invocation> invokes = new List<Invocation>();
        internal static List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        static List<MonoBehaviour> starts = new List<MonoBehaviour>();
        static Dictionary<string, Type[]> scenes = new Dictionary<string, Type[]>();
        static List<string> sceneOrder = new List<string>();
        static Dictionary<Type, Dictionary<string, MethodInfo>> methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();
        internal static string activeScene = "";
        internal static int activeIndex = -1;
        static string pendingScene;
        static AsyncOperation pendingOp;

        public static int FrameCount
        {
            get { return Time.frameCount; }
        }

        public static string ActiveScene
        {
            get { return activeScene; }
        }

        public static void RegisterScene(string name, params Type[] rootScripts)
        {
            scenes[name] = rootScripts;
            if (!sceneOrder.Contains(name)) sceneOrder.Add(name);
        }

        internal static List<string> SceneList
        {
            get { return SceneNames.Count > 0 ? SceneNames : sceneOrder; }
        }

        internal static string SceneName(int index)
        {
            List<string> l = SceneList;
            return index >= 0 && index < l.Count ? l[index] : null;
        }

        public static void LoadScene(string name)
        {
            pendingScene = null;
            pendingOp = null;
            DoLoad(name);
        }

        internal static void RequestLoad(string name, AsyncOperation op)
        {
            if (name == null)
            {
                Debug.LogError("Scene couldn't be loaded because it is not in the scene list");
                return;
            }
            pendingScene = name;
            pendingOp = op;
        }

        public static void Tick(int frames = 1)
        {
            for (int i = 0; i < frames; i++) Frame();
        }

        public static void Pause(bool paused)
        {
            Broadcast("OnApplicationPause", paused);
            Broadcast("OnApplicationFocus", !paused);
        }

        public static void Reset()
        {
            // The application quits first, as Unity's does, then everything is destroyed.
            Broadcast("OnApplicationQuit", null);
            foreach (GameObject go in objects.ToArray())
            {
                if (Object.Alive(go) && (object)go.tr.parentT == null) DestroyGO(go);
            }
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroyQueue.Clear();
            starts.Clear();
            scenes.Clear();
            sceneOrder.Clear();
            SceneNames.Clear();
            OpenedUrls.Clear();
            AndroidDevice.Reset();
            pendingScene = null;
            pendingOp = null;
            activeScene = "";
            activeIndex = -1;
            QuitRequested = false;
            Time.time = Time.deltaTime = Time.unscaledTime = Time.unscaledDeltaTime = Time.levelStart = 0f;
            Time.frameCount = 0;
            Time.timeScale = 1f;
            Resources.cache.Clear();
            PlayerPrefs.Unload();
        }

        static void Frame()
        {
            if (pendingScene != null)
            {
                // While allowSceneActivation stays false, progress jumps straight to 0.9. Once it
                // turns true, the whole scene loads at the start of the next Tick. Unity loads
                // over several frames, with progress rising gradually.
                if (pendingOp == null || pendingOp.allowSceneActivation)
                {
                    string name = pendingScene;
                    AsyncOperation op = pendingOp;
                    pendingScene = null;
                    pendingOp = null;
                    DoLoad(name);
                    if (op != null) op.done = true;
                }
                else
                {
                    pendingOp.prog = 0.9f;
                }
            }
            Time.frameCount++;
            // Each frame advances time by exactly FrameDelta times timeScale, and FixedUpdate
            // below runs exactly once. Unity measures deltaTime from real time and runs
            // FixedUpdate on its own fixed step, zero or more times a frame.
            Time.deltaTime = FrameDelta * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.unscaledDeltaTime = FrameDelta;
            Time.unscaledTime += FrameDelta;
            RunStarts();
            Call("FixedUpdate");
            Physics.Step();
            Resume(1);
            Call("Update");
            List<Invocation> due = invokes.FindAll(v => v.at <= Time.time);
            invokes.RemoveAll(v => v.at <= Time.time);
            foreach (Invocation inv in due)
            {
                if (Object.Alive(inv.target)) Message(inv.target, inv.method, null);
            }
            Resume(0);
            Call("LateUpdate");
            Resume(2);
            List<KeyValuePair<Object, float>> dead = destroyQueue.FindAll(d => d.Value <= Time.time);
            destroyQueue.RemoveAll(d => d.Value <= Time.time);
            foreach (KeyValuePair<Object, float> d in dead) DestroyNow(d.Key);
            coroutines.RemoveAll(c => c.done);
            behaviours.RemoveAll(b => b.destroyed);
            objects.RemoveAll(g => g.destroyed);
        }

        static void RunStarts()
        {
            for (int guard = 0; starts.Count > 0 && guard < 100; guard++)
            {
                MonoBehaviour[] batch = starts.ToArray();
                starts.Clear();
                foreach (MonoBehaviour mb in batch)
                {
                    mb.startQueued = false;
                    if (mb.destroyed || mb.started || !mb.onEnabled) continue;
                    mb.started = true;
                    MethodInfo m = FindMethod(mb.GetType(), "Start");
                    if (m == null || m.GetParameters().Length > 0) continue;
                    if (typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
                    {
                        IEnumerator e = (IEnumerator)Invoke(m, mb, null);
                        if (e != null) mb.StartCoroutine(e);
                    }
                    else
                    {
                        Invoke(m, mb, null);
                    }
                }
            }
        }

        static void Call(string name)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (!mb.started || !mb.onEnabled || mb.destroyed) continue;
                MethodInfo m = FindMethod(mb.GetType(), name);
                if (m != null && m.GetParameters().Length == 0) Invoke(m, mb, null);
            }
        }

        static void Resume(int phase)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.Ready(phase)) c.Step();
            }
        }

        internal static void Broadcast(string name, object arg)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (Object.Alive(mb) && mb.go.Live) Message(mb, name, arg);
            }
        }

        internal static MethodInfo FindMethod(Type t, string name)
        {
            Dictionary<string, MethodInfo> byName;
            if (!methods.TryGetValue(t, out byName)) methods[t] = byName = new Dictionary<string, MethodInfo>();
            MethodInfo found;
            if (byName.TryGetValue(name, out found)) return found;
            for (Type k = t; k != null && k.Assembly != typeof(Host).Assembly && found == null; k = k.BaseType)
            {
                foreach (MethodInfo m in k.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition && (found == null || m.GetParameters().Length == 0)) found = m;
                }
            }
            byName[name] = found;
            return found;
        }

        internal static object Invoke(MethodInfo m, object target, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return null;
        }

        internal static bool Message(MonoBehaviour mb, string name, object arg)
        {
            MethodInfo m = FindMethod(mb.GetType(), name);
            if (m == null) return false;
            Invoke(m, mb, m.GetParameters().Length == 1 ? new object[] { arg } : null);
            return true;
        }

        internal static void Register(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if ((object)mb != null) behaviours.Add(mb);
        }

        internal static void Enter(GameObject go)
        {
            Mark(go);
            Sync(go);
        }

        static void Mark(GameObject go)
        {
            go.inScene = true;
            objects.Add(go);
            foreach (Component c in go.comps) Register(c);
            foreach (Transform ch in go.tr.children) Mark(ch.go);
        }

        internal static void Sync(GameObject go)
        {
            if (!go.inScene || go.destroyed) return;
            foreach (Component c in go.comps.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if ((object)mb == null || mb.destroyed) continue;
                if (go.Live && !mb.awoken)
                {
                    mb.awoken = true;
                    Message(mb, "Awake", null);
                }
                bool want = go.Live && mb.enabledFlag && !mb.destroyed;
                if (want && !mb.onEnabled)
                {
                    mb.onEnabled = true;
                    Message(mb, "OnEnable", null);
                    if (!mb.started && !mb.startQueued)
                    {
                        mb.startQueued = true;
                        starts.Add(mb);
                    }
                }
                else if (!want && mb.onEnabled)
                {
                    mb.onEnabled = false;
                    Message(mb, "OnDisable", null);
                }
                if (!go.Live) mb.StopAllCoroutines();
            }
            foreach (Transform ch in go.tr.children.ToArray()) Sync(ch.go);
        }

        internal static void DestroyNow(Object o)
        {
            if (!Object.Alive(o)) return;
            if (o is GameObject)
            {
                DestroyGO((GameObject)o);
            }
            else if (o is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (o is Component)
            {
                Component c = (Component)o;
                DestroyComp(c);
                c.go.comps.Remove(c);
            }
            else
            {
                o.destroyed = true;
            }
        }

        static void DestroyGO(GameObject go)
        {
            if (go.destroyed) return;
            // Its own scripts go before its children, as in Unity: an OnDestroy still finds the children it reaches.
            foreach (Component c in go.comps.ToArray()) DestroyComp(c);
            foreach (Transform ch in go.tr.children.ToArray()) DestroyGO(ch.go);
            go.destroyed = true;
            if ((object)go.tr.parentT != null) go.tr.parentT.children.Remove(go.tr);
        }

        static void DestroyComp(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if ((object)mb != null && !mb.destroyed)
            {
                if (mb.onEnabled)
                {
                    mb.onEnabled = false;
                    Message(mb, "OnDisable", null);
                }
                if (mb.awoken) Message(mb, "OnDestroy", null);
                mb.StopAllCoroutines();
            }
            c.destroyed = true;
        }

        static void DoLoad(string name)
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (Object.Alive(go) && (object)go.tr.parentT == null && !go.dontDestroy) DestroyGO(go);
            }
            objects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            Type[] roots;
            // An unregistered name still unloads the current scene and loads an empty one, with
            // only a warning. Unity refuses a scene that is not in the build list and keeps the
            // current scene.
            if (!scenes.TryGetValue(name, out roots))
            {
                Debug.LogWarning("Scene '" + name + "' is not in the host's scene list: loaded empty");
                roots = new Type[0];
            }
            activeScene = name;
            activeIndex = SceneList.IndexOf(name);
            Debug.Log("[Host] frame " + Time.frameCount + ": scene " + name);
            Time.levelStart = Time.time;
            List<GameObject> made = new List<GameObject>();
            sceneRoots.Clear();
            foreach (Type t in roots)
            {
                // Each root script gets its own top-level object, named after its type, in place
                // of the objects that a Unity scene file holds.
                GameObject go = new GameObject(t.Name, false);
                go.activeFlag = !InactiveRoots.Contains(t);
                sceneRoots.Add(go.AddRaw(t));
                made.Add(go);
            }
            // A field of the type of one of the scene's root scripts links to it, as the scene does.
            foreach (Component c in sceneRoots.ToArray()) Wire(c);
            sceneRoots.Clear();
            // The whole scene is there before the first Awake.
            foreach (GameObject go in made) Mark(go);
            foreach (GameObject go in made) Sync(go);
            Broadcast("OnLevelWasLoaded", activeIndex);
        }

        // Serialized fields get blank placeholders, whose own fields are wired too, down to a few levels.
        internal static void Wire(Component c, int depth = 0)
        {
            wiring.Add(c);
            try
            {
                WireFields(c, depth);
            }
            finally
            {
                wiring.RemoveAt(wiring.Count - 1);
            }
        }

        // The scripts whose fields are being wired: a field of the type of one above links back to it, as in the scene.
        static readonly List<Component> wiring = new List<Component>();

        static void WireFields(Component c, int depth)
        {
            for (Type k = c.GetType(); k != null && k.Assembly != typeof(Host).Assembly; k = k.BaseType)
            {
                foreach (FieldInfo f in k.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    // A serialized list hidden from the inspector is still deserialized: empty, never null.
                    if (Serialized(f) && f.IsDefined(typeof(HideInInspector), true) && f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>) && f.GetValue(c) == null) f.SetValue(c, Activator.CreateInstance(f.FieldType));
                    if (!Serialized(f) || RuntimeFields.Contains(k.Name + "." + f.Name) || f.IsDefined(typeof(HideInInspector), true) || typeof(Component).IsAssignableFrom(f.FieldType) && SetByCode(f) && !sceneRoots.Exists(r => f.FieldType.IsInstanceOfType(r)) && (f.FieldType.IsInstanceOfType(c) || !wiring.Exists(w => f.FieldType.IsInstanceOfType(w)))) continue;
                    object v = f.GetValue(c);
                    // A list of art (sounds, textures...) holds a blank piece of art, as the scene's does.
                    if (v is IList && ((IList)v).Count == 0 && f.FieldType.IsGenericType && IsArt(f.FieldType.GetGenericArguments()[0])) ((IList)v).Add(Resources.Blank(f.FieldType.GetGenericArguments()[0]));
                    // A field that already holds a live value keeps it. A null or destroyed one
                    // gets a blank placeholder, whereas Unity leaves a reference that the scene
                    // does not set as null.
                    if (v != null && !(v is Object && !Object.Alive((Object)v))) continue;
                    object nv = Blank(f.FieldType, f.Name, c.go, depth);
                    if (nv != null) f.SetValue(c, nv);
                }
            }
        }

        // The GameObject fields of a serializable class that a made component holds (tab settings' targets) get plain objects.
        internal static void WireHeld(Component c)
        {
            foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                object v = f.GetValue(c);
                if (v == null || !v.GetType().IsDefined(typeof(SerializableAttribute), false) || v.GetType().Assembly == typeof(object).Assembly || !v.GetType().IsClass) continue;
                foreach (FieldInfo g in v.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
                    if (g.FieldType == typeof(GameObject) && g.GetValue(v) == null) { GameObject t = Child(c.go, g.Name); t.blank = false; g.SetValue(v, t); }
            }
        }

        static bool IsArt(Type t)
        {
            return typeof(Object).IsAssignableFrom(t) && !typeof(Component).IsAssignableFrom(t) && t != typeof(GameObject) && !typeof(ScriptableObject).IsAssignableFrom(t);
        }

        // A link that the game's own code sets (a store of something other than null) is left to the code, as a prefab leaves it empty.
        static HashSet<FieldInfo> setByCode;
        static Assembly scanned;

        static bool SetByCode(FieldInfo f)
        {
            Assembly a = f.DeclaringType.Assembly;
            if (a != scanned)
            {
                scanned = a;
                setByCode = new HashSet<FieldInfo>();
                foreach (Type t in a.GetTypes())
                    foreach (MethodBase m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Cast<MethodBase>().Concat(t.GetConstructors(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)))
                    {
                        byte[] il = m.GetMethodBody()?.GetILAsByteArray();
                        for (int i = 1; il != null && i + 4 < il.Length; i++)
                        {
                            if (il[i] != 0x7D || il[i - 1] == 0x14 || (il[i + 4] != 0x04 && il[i + 4] != 0x0A)) continue;
                            try { FieldInfo st = m.Module.ResolveField(BitConverter.ToInt32(il, i + 1)); if (st != null) setByCode.Add(st); } catch (Exception) { }
                        }
                    }
            }
            return setByCode.Contains(f);
        }

        internal static bool Serialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || ((int)f.Attributes & 0x80) != 0) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
        }

        static bool Placeable(Type t)
        {
            return t == typeof(GameObject) || (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters);
        }

        internal const int WireDepth = 3;
        static readonly List<Component> sceneRoots = new List<Component>();

        static object Blank(Type ft, string name, GameObject owner, int depth)
        {
            try
            {
                if (ft == typeof(GameObject)) return Child(owner, name);
                if (typeof(Component).IsAssignableFrom(ft))
                {
                    if (!Placeable(ft)) return null;
                    Component root = sceneRoots.Find(r => ft.IsInstanceOfType(r));
                    if (root != null) return root;
                    root = ft.IsInstanceOfType(wiring[wiring.Count - 1]) ? null : wiring.FindLast(w => ft.IsInstanceOfType(w));
                    if (root != null) return root;
                    GameObject g = Child(owner, name);
                    if (ft == typeof(Transform)) return g.tr;
                    Component nc = g.AddRaw(ft);
                    if (depth < WireDepth) Wire(nc, depth + 1);
                    Content(nc);
                    return nc;
                }
                if (ft == typeof(string)) return "";
                if (ft.IsArray && ft.GetArrayRank() == 1)
                {
                    Type et = ft.GetElementType();
                    Array a = Array.CreateInstance(et, Placeable(et) ? 1 : 0);
                    if (a.Length == 1) a.SetValue(Blank(et, name, owner, depth), 0);
                    return a;
                }
                if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
                {
                    IList list = (IList)Activator.CreateInstance(ft);
                    Type et = ft.GetGenericArguments()[0];
                    if (Placeable(et)) list.Add(Blank(et, name, owner, depth));
                    return list;
                }
                if (ft.IsClass && !ft.IsAbstract && !typeof(Object).IsAssignableFrom(ft) && !typeof(Delegate).IsAssignableFrom(ft)
                    && ft.IsDefined(typeof(SerializableAttribute), false) && ft.Assembly != typeof(object).Assembly
                    && ft.GetConstructor(Type.EmptyTypes) != null)
                {
                    return Activator.CreateInstance(ft);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return null;
        }

        internal static void Content(Component c)
        {
            Action<Component> content;
            if (BlankContent.TryGetValue(c.GetType(), out content)) content(c);
        }

        // A blank child of a prefab that Resources made (in no scene until the prefab is instantiated), and a script on it wired as the prefab's are.
        public static GameObject PrefabChild(GameObject prefab, string name)
        {
            return Child(prefab, name);
        }

        // A plain child (no placeholder: it holds only what is put on it) of a prefab, or of a scene object, then in the scene with it.
        public static GameObject PlainChild(GameObject owner, string name)
        {
            GameObject g = new GameObject(name, false);
            g.tr.parent = owner.tr;
            return g;
        }

        public static T PrefabScript<T>(GameObject prefab, bool wired = true) where T : Component
        {
            T c = (T)prefab.AddRaw(typeof(T));
            if (wired) Wire(c);
            return c;
        }

        internal static GameObject BlankChild(GameObject owner, string name)
        {
            GameObject g = Child(owner, name);
            Enter(g);
            return g;
        }

        static GameObject Child(GameObject owner, string name)
        {
            GameObject g = new GameObject(name, false);
            g.blank = true;
            g.tr.parentT = owner.tr;
            owner.tr.children.Add(g.tr);
            return g;
        }
    }
}
