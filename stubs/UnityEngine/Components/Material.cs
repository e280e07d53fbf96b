// Stand-in for the Unity engine (UnityEngine.dll): Material and Shader, keeping their properties in dictionaries.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        public static Shader Find(string name)
        {
            Shader s;
            if (!found.TryGetValue(name, out s) || s == null)
            {
                s = new Shader();
                s.name = name;
                found[name] = s;
            }
            return s;
        }

        public static int PropertyToID(string name)
        {
            int id;
            if (!ids.TryGetValue(name, out id))
            {
                id = ids.Count + 1;
                ids[name] = id;
            }
            return id;
        }
    }

    public class Material : Object
    {
        public Shader shader;
        public int renderQueue = 2000;
        private Dictionary<string, object> props = new Dictionary<string, object>();

        public Material()
        {
            shader = Shader.Find("Standard");
        }

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }

        public Material(Material source)
        {
            CopyPropertiesFromMaterial(source);
            name = source.name;
        }

        public void CopyPropertiesFromMaterial(Material source)
        {
            shader = source.shader;
            renderQueue = source.renderQueue;
            props = new Dictionary<string, object>(source.props);
        }

        private T Get<T>(string key)
        {
            object v;
            return props.TryGetValue(key, out v) && v is T ? (T)v : default(T);
        }

        public bool HasProperty(string key)
        {
            return props.ContainsKey(key);
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public Vector2 mainTextureOffset
        {
            get { return Get<Vector2>("_MainTex_ST"); }
            set { props["_MainTex_ST"] = value; }
        }

        public void SetColor(string key, Color value) { props[key] = value; }
        public Color GetColor(string key) { return Get<Color>(key); }
        public void SetFloat(string key, float value) { props[key] = value; }
        public float GetFloat(string key) { return Get<float>(key); }
        public void SetTexture(string key, Texture value) { props[key] = value; }
        public Texture GetTexture(string key) { return Get<Texture>(key); }
        public void SetVector(string key, Vector4 value) { props[key] = value; }
        public Vector4 GetVector(string key) { return Get<Vector4>(key); }
        public void SetMatrix(string key, Matrix4x4 value) { props[key] = value; }
    }
}
