// Stand-in for the Unity engine (UnityEngine.dll): GameObject.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal List<Component> comps = new List<Component>();
        internal Transform tr;
        internal bool activeFlag = true;
        internal bool inScene;
        internal bool dontDestroy;
        internal bool blank;

        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, true)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (Type t in components) AddComponent(t);
        }

        internal GameObject(string name, bool scene)
        {
            this.name = name;
            tr = new Transform();
            tr.go = this;
            comps.Add(tr);
            if (scene)
            {
                inScene = true;
                Host.objects.Add(this);
            }
        }

        public Transform transform
        {
            get { return tr; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return activeFlag; }
        }

        public bool activeInHierarchy
        {
            get { return inScene && ChainActive; }
        }

        internal bool ChainActive
        {
            get { return activeFlag && ((object)tr.parentT == null || tr.parentT.go.ChainActive); }
        }

        internal bool Live
        {
            get { return inScene && !destroyed && ChainActive; }
        }

        public void SetActive(bool value)
        {
            if (activeFlag == value) return;
            activeFlag = value;
            Host.Sync(this);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            Component c = AddRaw(componentType);
            if (inScene)
            {
                Host.Register(c);
                Host.Sync(this);
            }
            return c;
        }

        internal Component AddRaw(Type t)
        {
            foreach (RequireComponent rc in t.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type need in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                {
                    if (need != null && !need.IsAbstract && comps.Find(x => need.IsInstanceOfType(x)) == null) AddRaw(need);
                }
            }
            Component c = (Component)Activator.CreateInstance(t, true);
            c.go = this;
            comps.Add(c);
            return c;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in comps)
            {
                if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            }
            // A blank placeholder stands for a scene object that carries the component the game asks of it (a game script only when the scene holds none; engine components any time).
            if (!blank || !inScene || type.IsAbstract || type.IsInterface || !typeof(Component).IsAssignableFrom(type) || type == typeof(Transform) || type.Assembly != typeof(GameObject).Assembly && Array.Exists(Object.FindObjectsOfType(type), o => !((Component)o).go.blank)) return null;
            // One that the placeholder's own scripts already hold (a prefab's scripts refer to one another).
            foreach (Component c in comps)
            {
                for (Type k = c.GetType(); k != null && k.Assembly != typeof(GameObject).Assembly; k = k.BaseType)
                    foreach (FieldInfo f in k.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                        if (Host.Serialized(f) && type.IsAssignableFrom(f.FieldType) && f.GetValue(c) is Component held && Object.Alive(held) && held.go.blank && type.IsInstanceOfType(held))
                        {
                            int had = held.go.tr.children.Count;
                            Host.Wire(held, Host.WireDepth - 1);
                            for (int i = had; i < held.go.tr.children.Count; i++) Host.Enter(held.go.tr.children[i].go);
                            return held;
                        }
            }
            int before = tr.children.Count;
            // A collider of the scene's UI is a box, as NGUI's are.
            Component made = AddRaw(type == typeof(Collider) ? typeof(BoxCollider) : type);
            Host.Wire(made, Host.WireDepth);
            Host.WireHeld(made);
            for (int i = before; i < tr.children.Count; i++) Host.Enter(tr.children[i].go);
            Host.Register(made);
            Host.Sync(this);
            Host.Content(made);
            return made;
        }

        public Component GetComponent(string type)
        {
            foreach (Component c in comps)
            {
                if (c.GetType().Name == type && !c.destroyed) return c;
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            Collect(typeof(T), list, true, false, false);
            return list.ToArray();
        }

        public Component[] GetComponents(Type type)
        {
            List<Component> list = new List<Component>();
            Collect(type, list, true, false, false);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        }

        public Component GetComponentInChildren(Type type)
        {
            return GetComponentInChildren(type, false);
        }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            List<Component> list = new List<Component>();
            Collect(type, list, includeInactive, true, true);
            // Where Unity returns null, a blank scene object with no active match also looks among
            // its inactive children and, failing that, asks a child made by Host.BlankChild for
            // the component; an inactive first match still gives null unless includeInactive is
            // set.
            if (list.Count == 0 && blank && inScene) Collect(type, list, true, true, true);
            return list.Count > 0 ? (includeInactive || list[0].go.ChainActive ? list[0] : null) : blank && inScene ? Host.BlankChild(this, type.Name).GetComponent(type) : null;
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            Collect(typeof(T), list, includeInactive, false, true);
            return list.ToArray();
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            List<Component> list = new List<Component>();
            Collect(type, list, includeInactive, false, true);
            return list.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            return (T)(object)GetComponentInParent(typeof(T));
        }

        public Component GetComponentInParent(Type type)
        {
            for (Transform t = tr; (object)t != null; t = t.parentT)
            {
                if (!t.go.ChainActive) continue;
                // Only what the objects hold: a blank placeholder is not made to carry it.
                Component c = t.go.comps.Find(x => type.IsInstanceOfType(x) && !x.destroyed);
                if ((object)c != null) return c;
            }
            return null;
        }

        internal void Collect<T>(Type type, List<T> list, bool includeInactive, bool firstOnly, bool deep)
        {
            if (!includeInactive && !ChainActive) return;
            foreach (Component c in comps)
            {
                if (!c.destroyed && type.IsInstanceOfType(c))
                {
                    list.Add((T)(object)c);
                    if (firstOnly) return;
                }
            }
            if (!deep) return;
            foreach (Transform ch in tr.children.ToArray())
            {
                ch.go.Collect(type, list, includeInactive, firstOnly, true);
                if (firstOnly && list.Count > 0) return;
            }
        }

        public void SendMessage(string methodName)
        {
            SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value)
        {
            SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            SendMessage(methodName, null, options);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!ChainActive) return;
            bool got = false;
            foreach (Component c in comps.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (Alive(mb) && Host.Message(mb, methodName, value)) got = true;
            }
            if (!got && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            Collect(typeof(MonoBehaviour), list, false, false, true);
            bool got = false;
            foreach (MonoBehaviour mb in list)
            {
                if (Alive(mb) && Host.Message(mb, methodName, parameter)) got = true;
            }
            if (!got && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
            }
        }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string path = name.TrimStart('/');
                int cut = path.IndexOf('/');
                string rootName = cut < 0 ? path : path.Substring(0, cut);
                foreach (GameObject go in Host.objects.ToArray())
                {
                    if (!go.Live || (object)go.tr.parentT != null || go.name != rootName) continue;
                    if (cut < 0) return go;
                    Transform t = go.tr.Find(path.Substring(cut + 1));
                    if ((object)t != null && t.go.activeInHierarchy) return t.go;
                }
                return null;
            }
            foreach (GameObject go in Host.objects.ToArray())
            {
                if (go.Live && go.name == name) return go;
            }
            return null;
        }
    }

    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }
}
