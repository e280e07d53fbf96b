// Stand-in for NGUI's tweens: position, scale, rotation, alpha, colour and transform tweens.
using UnityEngine;

public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;
    public bool worldSpace;

    public Vector3 value
    {
        get { return worldSpace ? transform.position : transform.localPosition; }
        set
        {
            if (worldSpace) transform.position = value;
            else transform.localPosition = value;
        }
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        value = from * (1f - factor) + to * factor;
    }

    public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
    {
        return Begin(go, duration, pos, false);
    }

    public static TweenPosition Begin(GameObject go, float duration, Vector3 pos, bool worldSpace)
    {
        TweenPosition comp = Begin<TweenPosition>(go, duration);
        comp.worldSpace = worldSpace;
        comp.from = comp.value;
        comp.to = pos;
        if (duration <= 0f)
        {
            comp.Sample(1f, true);
            comp.enabled = false;
        }
        return comp;
    }
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    public Vector3 value
    {
        get { return transform.localScale; }
        set { transform.localScale = value; }
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        value = from * (1f - factor) + to * factor;
    }

    public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
    {
        TweenScale comp = Begin<TweenScale>(go, duration);
        comp.from = comp.value;
        comp.to = scale;
        if (duration <= 0f)
        {
            comp.Sample(1f, true);
            comp.enabled = false;
        }
        return comp;
    }
}

public class TweenRotation : UITweener
{
    public Vector3 from;
    public Vector3 to;

    public Quaternion value
    {
        get { return transform.localRotation; }
        set { transform.localRotation = value; }
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        value = Quaternion.Euler(from + (to - from) * factor);
    }

    public static TweenRotation Begin(GameObject go, float duration, Quaternion rot)
    {
        TweenRotation comp = Begin<TweenRotation>(go, duration);
        comp.from = comp.value.eulerAngles;
        comp.to = rot.eulerAngles;
        if (duration <= 0f)
        {
            comp.Sample(1f, true);
            comp.enabled = false;
        }
        return comp;
    }
}

public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    UIRect mRect;

    /// <summary>
    /// Only a UIRect is read or set: without one this reads 1 and writes nothing, where NGUI's
    /// TweenAlpha also drives a SpriteRenderer or renderer material.
    /// </summary>
    public float value
    {
        get
        {
            if (mRect == null) mRect = GetComponent<UIRect>();
            return mRect != null ? mRect.alpha : 1f;
        }
        set
        {
            if (mRect == null) mRect = GetComponent<UIRect>();
            if (mRect != null) mRect.alpha = value;
        }
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        value = Mathf.Lerp(from, to, factor);
    }

    public static TweenAlpha Begin(GameObject go, float duration, float alpha)
    {
        TweenAlpha comp = Begin<TweenAlpha>(go, duration);
        comp.from = comp.value;
        comp.to = alpha;
        if (duration <= 0f)
        {
            comp.Sample(1f, true);
            comp.enabled = false;
        }
        return comp;
    }
}

public class TweenColor : UITweener
{
    public Color from = Color.white;
    public Color to = Color.white;

    UIWidget mWidget;

    /// <summary>
    /// Only a UIWidget is used: without one this reads white and writes nothing, where NGUI's
    /// TweenColor also drives a SpriteRenderer, Light or renderer material.
    /// </summary>
    public Color value
    {
        get
        {
            if (mWidget == null) mWidget = GetComponent<UIWidget>();
            return mWidget != null ? mWidget.color : Color.white;
        }
        set
        {
            if (mWidget == null) mWidget = GetComponent<UIWidget>();
            if (mWidget != null) mWidget.color = value;
        }
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        value = Color.Lerp(from, to, factor);
    }

    public static TweenColor Begin(GameObject go, float duration, Color color)
    {
        TweenColor comp = Begin<TweenColor>(go, duration);
        comp.from = comp.value;
        comp.to = color;
        if (duration <= 0f)
        {
            comp.Sample(1f, true);
            comp.enabled = false;
        }
        return comp;
    }
}

public class TweenTransform : UITweener
{
    public Transform from;
    public Transform to;

    Vector3 mPos;
    Quaternion mRot;
    Vector3 mScale;
    bool mCached;

    protected override void OnUpdate(float factor, bool isFinished)
    {
        if (to == null) return;
        if (from == null && !mCached)
        {
            mCached = true;
            mPos = transform.position;
            mRot = transform.rotation;
            mScale = transform.localScale;
        }
        Vector3 p0 = from != null ? from.position : mPos;
        Quaternion r0 = from != null ? from.rotation : mRot;
        Vector3 s0 = from != null ? from.localScale : mScale;
        transform.position = p0 * (1f - factor) + to.position * factor;
        transform.rotation = Quaternion.Slerp(r0, to.rotation, factor);
        transform.localScale = s0 * (1f - factor) + to.localScale * factor;
    }

    public static TweenTransform Begin(GameObject go, float duration, Transform to)
    {
        return Begin(go, duration, null, to);
    }

    public static TweenTransform Begin(GameObject go, float duration, Transform from, Transform to)
    {
        TweenTransform comp = Begin<TweenTransform>(go, duration);
        comp.from = from;
        comp.to = to;
        comp.mCached = false;
        if (duration <= 0f)
        {
            comp.Sample(1f, true);
            comp.enabled = false;
        }
        return comp;
    }
}
