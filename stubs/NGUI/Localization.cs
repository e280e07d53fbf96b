// Stand-in for NGUI's Localization, with the game's additions (language skus from Rules, %U0 parameters).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class Localization
{
    static string mLanguage;
    static Dictionary<string, string> mDict = new Dictionary<string, string>();

    public static string language
    {
        get { return mLanguage; }
        set
        {
            mLanguage = value;
            ReloadDictionary();
        }
    }

    public static void ReloadDictionary()
    {
        Dictionary<string, string> dict = new Dictionary<string, string>();
        string txt = string.IsNullOrEmpty(mLanguage) ? null : ReadText(mLanguage);
        if (txt != null)
        {
            foreach (string raw in txt.Split('\n'))
            {
                string line = raw.TrimEnd('\r');
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("//")) continue;
                int eq = line.IndexOf('=');
                if (eq <= 0) continue;
                string val = line.Substring(eq + 1);
                if (val.StartsWith(" ")) val = val.Substring(1);
                dict[line.Substring(0, eq).Trim()] = val.Replace("\\n", "\n");
            }
        }
        mDict = dict;
        HashSet<GameObject> seen = new HashSet<GameObject>();
        foreach (MonoBehaviour mb in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
        {
            if (mb != null && seen.Add(mb.gameObject)) mb.gameObject.SendMessage("OnLocalize", null, SendMessageOptions.DontRequireReceiver);
        }
    }

    static string ReadText(string sku)
    {
        string name = sku;
        LocalizationDef def = Rules.GetLocalizationDef(sku);
        if (def != null && !string.IsNullOrEmpty(def.txtName)) name = def.txtName;
        if (name.EndsWith(".txt")) name = name.Substring(0, name.Length - 4);
        string path = Path.Combine(Application.persistentDataPath, "localization", name + ".txt");
        if (File.Exists(path)) return File.ReadAllText(path);
        TextAsset asset = Resources.Load("localization/" + name) as TextAsset;
        return asset != null ? asset.text : null;
    }

    public static string Get(string key)
    {
        string val;
        if (key != null && mDict.TryGetValue(key, out val)) return val;
        return key;
    }

    public static string Get(string key, params string[] parameters)
    {
        return ReplaceParameters(key, parameters);
    }

    public static string ReplaceParameters(string key, params string[] parameters)
    {
        return ReplaceParams(Get(key), parameters);
    }

    static string ReplaceParams(string text, string[] parameters)
    {
        if (text == null || parameters == null) return text;
        for (int i = parameters.Length - 1; i >= 0; i--)
        {
            text = text.Replace("%U" + i, parameters[i] ?? string.Empty);
        }
        return text;
    }
}
