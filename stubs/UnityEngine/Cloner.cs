// Stand-in for the Unity engine (UnityEngine.dll): Instantiate's deep clone of a GameObject hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    static class Cloner
    {
        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            if (!Object.Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject;
            Component comp = original as Component;
            if ((object)comp != null) src = comp.go;
            if ((object)src == null) return original.ShallowClone();
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            List<Component> pairs = new List<Component>();
            GameObject copy = Copy(src, null, map, pairs);
            copy.name = src.name + "(Clone)";
            for (int i = 0; i < pairs.Count; i += 2) CopyFields(pairs[i], pairs[i + 1], map);
            copy.tr.position = position ?? src.tr.position;
            copy.tr.rotation = rotation ?? src.tr.rotation;
            Host.Enter(copy);
            return (object)comp != null ? map[comp] : copy;
        }

        static GameObject Copy(GameObject src, Transform parent, Dictionary<Object, Object> map, List<Component> pairs)
        {
            GameObject go = new GameObject(src.name, false);
            go.tag = src.tag;
            go.layer = src.layer;
            go.activeFlag = src.activeFlag;
            go.blank = src.blank;
            go.hideFlags = src.hideFlags;
            map[src] = go;
            map[src.tr] = go.tr;
            go.tr.localPosition = src.tr.localPosition;
            go.tr.localRotation = src.tr.localRotation;
            go.tr.localScale = src.tr.localScale;
            if ((object)parent != null)
            {
                go.tr.parentT = parent;
                parent.children.Add(go.tr);
            }
            foreach (Component c in src.comps)
            {
                if (c is Transform || c.destroyed) continue;
                Component n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.go = go;
                go.comps.Add(n);
                Behaviour b = n as Behaviour;
                if ((object)b != null) b.enabledFlag = ((Behaviour)c).enabledFlag;
                map[c] = n;
                pairs.Add(c);
                pairs.Add(n);
            }
            foreach (Transform ch in src.tr.children)
            {
                if (!ch.destroyed) Copy(ch.go, go.tr, map, pairs);
            }
            return go;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            Assembly engine = typeof(Object).Assembly;
            for (Type k = from.GetType(); k != typeof(MonoBehaviour) && k != typeof(Behaviour) && k != typeof(Component); k = k.BaseType)
            {
                bool all = k.Assembly == engine;
                foreach (FieldInfo f in k.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (f.IsLiteral || f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (!all && (!Host.Serialized(f) || !Serializable(f.FieldType))) continue;
                    f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
        }

        static bool Serializable(Type t)
        {
            // Multi-dimensional arrays pass this check through their element type and are copied,
            // whereas Unity does not serialize them, so its clone gets no copy of such a field.
            if (t.IsArray) return Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || (t.IsValueType && !t.IsGenericType) || (t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly);
        }

        static object Remap(object v, Dictionary<Object, Object> map)
        {
            Object o = v as Object;
            if ((object)o != null)
            {
                Object r;
                return map.TryGetValue(o, out r) ? r : v;
            }
            Array a = v as Array;
            if (a != null)
            {
                Array n = (Array)a.Clone();
                if (a.Rank == 1 && !a.GetType().GetElementType().IsValueType)
                {
                    for (int i = 0; i < n.Length; i++) n.SetValue(Remap(n.GetValue(i), map), i);
                }
                return n;
            }
            if (v != null && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                IList n = (IList)Activator.CreateInstance(v.GetType());
                foreach (object e in (IList)v) n.Add(Remap(e, map));
                return n;
            }
            // An instance of a serializable class of the game (a toggle's EventDelegate) is copied, its links remapped.
            if (v != null && v.GetType().IsClass && !(v is Delegate) && v.GetType().IsDefined(typeof(SerializableAttribute), false) && v.GetType().Assembly != typeof(object).Assembly)
            {
                // Every field of the nested object is copied here, including private fields
                // without SerializeField and delegates, while Unity copies only its serialized
                // fields; a null reference to such a class also stays null, where Unity's clone
                // holds a new instance.
                object n = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(v.GetType());
                for (Type k = v.GetType(); k != typeof(object); k = k.BaseType)
                    foreach (FieldInfo f in k.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                        f.SetValue(n, Remap(f.GetValue(v), map));
                return n;
            }
            return v;
        }
    }
}
