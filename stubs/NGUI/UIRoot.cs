// Stand-in for NGUI's UIRoot: the virtual screen height the UI is laid out for.
using System;
using UnityEngine;

public class UIRoot : MonoBehaviour
{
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
}
