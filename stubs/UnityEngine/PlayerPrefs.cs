// Stand-in for the Unity engine (UnityEngine.dll): PlayerPrefs, kept in a file under the persistent data path.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> prefs;
        static string loadedFrom;

        static string FilePath
        {
            get { return Path.Combine(Host.PersistentDataPath, "PlayerPrefs.txt"); }
        }

        internal static void Unload()
        {
            prefs = null;
        }

        static Dictionary<string, object> Prefs
        {
            get
            {
                if (prefs != null && loadedFrom == FilePath) return prefs;
                prefs = new Dictionary<string, object>();
                loadedFrom = FilePath;
                if (!File.Exists(loadedFrom)) return prefs;
                foreach (string line in File.ReadAllLines(loadedFrom))
                {
                    string[] p = line.Split('\t');
                    if (p.Length != 3) continue;
                    string k = Uri.UnescapeDataString(p[1]), v = Uri.UnescapeDataString(p[2]);
                    if (p[0] == "i") prefs[k] = int.Parse(v, CultureInfo.InvariantCulture);
                    else if (p[0] == "f") prefs[k] = float.Parse(v, CultureInfo.InvariantCulture);
                    else prefs[k] = v;
                }
                return prefs;
            }
        }

        static void Set(string key, object value)
        {
            Prefs[key] = value;
            // Every Set rewrites the whole file at once, unlike Unity, which writes prefs to disk
            // only on Save or on quit.
            Save();
        }

        static T Get<T>(string key, T defaultValue)
        {
            object v;
            return Prefs.TryGetValue(key, out v) && v is T ? (T)v : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Set(key, value);
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Get(key, defaultValue);
        }

        public static void SetFloat(string key, float value)
        {
            Set(key, value);
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return Get(key, defaultValue);
        }

        public static void SetString(string key, string value)
        {
            Set(key, value);
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Get(key, defaultValue);
        }

        public static bool HasKey(string key)
        {
            return Prefs.ContainsKey(key);
        }

        public static void Save()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, object> kv in Prefs)
            {
                string t = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
                string v = kv.Value is float ? ((float)kv.Value).ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
                sb.Append(t).Append('\t').Append(Uri.EscapeDataString(kv.Key)).Append('\t').Append(Uri.EscapeDataString(v ?? "")).Append('\n');
            }
            Directory.CreateDirectory(Host.PersistentDataPath);
            File.WriteAllText(FilePath, sb.ToString());
        }
    }
}
