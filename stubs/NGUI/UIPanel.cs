// Stand-in for NGUI's UIPanel: depth, alpha and clip region of a group of widgets.
using System;
using UnityEngine;

public class UIPanel : UIRect
{
    [SerializeField] float mAlpha = 1f;
    [SerializeField] int mDepth;
    [SerializeField] Vector4 mClipRange = Vector4.zero;
    [SerializeField] Vector2 mClipOffset = Vector2.zero;

    public override float alpha
    {
        get { return mAlpha; }
        set { mAlpha = Mathf.Clamp01(value); }
    }

    public int depth
    {
        get { return mDepth; }
        set { mDepth = value; }
    }

    public Vector4 baseClipRegion
    {
        get { return mClipRange; }
        set { mClipRange = value; }
    }

    public Vector2 clipOffset
    {
        get { return mClipOffset; }
        set { mClipOffset = value; }
    }

    public float width { get { return mClipRange.z > 0f ? mClipRange.z : ScreenSize().x; } }

    public float height { get { return mClipRange.w > 0f ? mClipRange.w : ScreenSize().y; } }

    Vector2 ScreenSize()
    {
        UIRoot root = NGUITools.FindInParents<UIRoot>(gameObject);
        float h = root != null ? root.activeHeight : Screen.height;
        return new Vector2(h * Screen.width / Math.Max(Screen.height, 1), h);
    }

    /// <summary>
    /// Equal depths give 0 here and a null panel sorts first, whereas NGUI's own CompareFunc gives
    /// 0 for null and breaks depth ties by instance id.
    /// </summary>
    public static int CompareFunc(UIPanel a, UIPanel b)
    {
        if (a == b) return 0;
        if (a == null) return -1;
        if (b == null) return 1;
        return a.mDepth.CompareTo(b.mDepth);
    }
}
