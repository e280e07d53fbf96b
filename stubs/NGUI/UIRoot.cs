// Stand-in for NGUI's UIRoot: the virtual screen height the UI is laid out for.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIRoot : MonoBehaviour
{
    public static List<UIRoot> list = new List<UIRoot>();

    public int manualHeight = 720;

    public int activeHeight { get { return manualHeight; } }

    public float pixelSizeAdjustment { get { return GetPixelSizeAdjustment(Screen.height); } }

    public float GetPixelSizeAdjustment(int height)
    {
        return height > 0 ? (float)activeHeight / height : 1f;
    }

    protected virtual void Awake()
    {
        float s = 2f / activeHeight;
        transform.localScale = new Vector3(s, s, s);
    }

    protected virtual void OnEnable()
    {
        if (!list.Contains(this)) list.Add(this);
    }

    protected virtual void OnDisable()
    {
        list.Remove(this);
    }
}
