// Stand-in for NGUI's UITweener: moves a value over frames and runs onFinished (with UITweener.current set).
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public enum Method
    {
        Linear, EaseIn, EaseOut, EaseInOut, BounceIn, BounceOut
    }

    public enum Style
    {
        Once, Loop, PingPong
    }

    public delegate void OnUpdateCallback(float factor);

    public static UITweener current;

    public Method method = Method.Linear;
    public Style style = Style.Once;
    public AnimationCurve animationCurve;
    public bool ignoreTimeScale = true;
    public float delay;
    public float duration = 1f;
    public List<EventDelegate> onFinished = new List<EventDelegate>();
    [NonSerialized] public OnUpdateCallback OnUpdateDelegate;

    [NonSerialized] bool mStarted;
    [NonSerialized] float mWait;
    [NonSerialized] float mFactor;
    [NonSerialized] float mDirection = 1f;

    public float tweenFactor
    {
        get { return mFactor; }
        set { mFactor = Mathf.Clamp01(value); }
    }

    float amountPerDelta
    {
        get { return (duration > 0f ? 1f / duration : 1000f) * mDirection; }
    }

    protected virtual void Update()
    {
        float dt = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        if (!mStarted)
        {
            mStarted = true;
            mWait = delay;
            return;
        }
        if (mWait > 0f)
        {
            mWait -= dt;
            if (mWait > 0f) return;
            dt = -mWait;
        }
        mFactor += amountPerDelta * dt;
        if (style == Style.Loop)
        {
            if (mFactor > 1f) mFactor -= Mathf.Floor(mFactor);
            else if (mFactor < 0f) mFactor += Mathf.Ceil(-mFactor);
        }
        else if (style == Style.PingPong)
        {
            if (mFactor > 1f)
            {
                mFactor = 1f - (mFactor - Mathf.Floor(mFactor));
                mDirection = -mDirection;
            }
            else if (mFactor < 0f)
            {
                mFactor = -mFactor;
                mFactor -= Mathf.Floor(mFactor);
                mDirection = -mDirection;
            }
        }
        if (style == Style.Once && (duration == 0f || mFactor > 1f || mFactor < 0f))
        {
            mFactor = Mathf.Clamp01(mFactor);
            Sample(mFactor, true);
            enabled = false;
            UITweener prev = current;
            current = this;
            EventDelegate.Execute(onFinished);
            current = prev;
        }
        else Sample(mFactor, false);
    }

    public void Sample(float factor, bool isFinished)
    {
        float val = Mathf.Clamp01(factor);
        // Easing here is quadratic (EaseIn at 0.5 gives 0.25), whereas NGUI's UITweener eases
        // along sine curves.
        if (method == Method.EaseIn) val = val * val;
        else if (method == Method.EaseOut) val = 1f - (1f - val) * (1f - val);
        else if (method == Method.EaseInOut) val = val < 0.5f ? 2f * val * val : 1f - 2f * (1f - val) * (1f - val);
        else if (method == Method.BounceIn) val = 1f - Bounce(1f - val);
        else if (method == Method.BounceOut) val = Bounce(val);
        OnUpdate(animationCurve != null ? animationCurve.Evaluate(val) : val, isFinished);
        if (OnUpdateDelegate != null) OnUpdateDelegate(factor);
    }

    static float Bounce(float t)
    {
        if (t < 1f / 2.75f) return 7.5625f * t * t;
        if (t < 2f / 2.75f) return 7.5625f * (t -= 1.5f / 2.75f) * t + 0.75f;
        if (t < 2.5f / 2.75f) return 7.5625f * (t -= 2.25f / 2.75f) * t + 0.9375f;
        return 7.5625f * (t -= 2.625f / 2.75f) * t + 0.984375f;
    }

    public void AddOnFinished(EventDelegate.Callback del)
    {
        EventDelegate.Add(onFinished, del);
    }

    public void AddOnFinished(EventDelegate del)
    {
        EventDelegate.Add(onFinished, del);
    }

    public void SetOnFinished(EventDelegate.Callback del)
    {
        EventDelegate.Set(onFinished, del);
    }

    public void SetOnFinished(EventDelegate del)
    {
        EventDelegate.Set(onFinished, del);
    }

    public void PlayForward()
    {
        Play(true);
    }

    public void PlayReverse()
    {
        Play(false);
    }

    public void Play(bool forward)
    {
        mDirection = forward ? 1f : -1f;
        enabled = true;
    }

    public void ResetToBeginning()
    {
        mStarted = false;
        mFactor = mDirection < 0f ? 1f : 0f;
        Sample(mFactor, false);
    }

    protected abstract void OnUpdate(float factor, bool isFinished);

    public static T Begin<T>(GameObject go, float duration) where T : UITweener
    {
        T comp = go.GetComponent<T>();
        if (comp == null) comp = go.AddComponent<T>();
        comp.mStarted = false;
        comp.mFactor = 0f;
        comp.mDirection = 1f;
        comp.duration = duration;
        comp.style = Style.Once;
        comp.animationCurve = null;
        comp.onFinished.Clear();
        comp.enabled = true;
        return comp;
    }
}
