// Stand-in helper of the plug-in stand-ins: a hidden object whose Update drives GoKit tweens and delivers plug-in answers on a later frame, as native plug-ins do.
using System;
using System.Collections.Generic;
using UnityEngine;

public class PluginLoop : MonoBehaviour
{
    static PluginLoop instance;
    static List<Action> queue = new List<Action>();

    internal static void Ensure()
    {
        if (instance != null) return;
        queue.Clear();
        Go.Clear();
        GameObject go = new GameObject("PluginLoop");
        DontDestroyOnLoad(go);
        instance = go.AddComponent<PluginLoop>();
    }

    internal static void Later(Action a)
    {
        Ensure();
        queue.Add(a);
    }

    void Update()
    {
        Go.Update(Time.deltaTime);
        if (queue.Count == 0) return;
        List<Action> now = queue;
        queue = new List<Action>();
        foreach (Action a in now) a();
    }
}
