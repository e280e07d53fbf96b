// Stand-in for NGUI's UIToggle: a checkbox or tab whose value, group and onChange callbacks are kept.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : MonoBehaviour
{
    public static List<UIToggle> list = new List<UIToggle>();
    public static UIToggle current;

    public int group;
    public UIWidget activeSprite;
    public bool startsActive;
    public bool optionCanBeNone;
    public bool toggleWhenClicked = true;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    [NonSerialized] protected bool mIsActive = true;
    [NonSerialized] protected bool mStarted;

    public bool value
    {
        get { return mStarted ? mIsActive : startsActive; }
        set
        {
            if (!mStarted) startsActive = value;
            else if (value || group == 0 || optionCanBeNone) Set(value);
        }
    }

    protected virtual void OnEnable()
    {
        if (!list.Contains(this)) list.Add(this);
    }

    protected virtual void OnDisable()
    {
        list.Remove(this);
    }

    protected virtual void Start()
    {
        if (mStarted) return;
        mIsActive = !startsActive;
        mStarted = true;
        Set(startsActive);
    }

    protected virtual void OnClick()
    {
        if (enabled && toggleWhenClicked) value = !value;
    }

    public void Set(bool state)
    {
        if (!mStarted)
        {
            mIsActive = state;
            startsActive = state;
            if (activeSprite != null) activeSprite.alpha = state ? 1f : 0f;
            return;
        }
        if (mIsActive == state) return;
        if (group != 0 && state)
        {
            foreach (UIToggle t in list.ToArray())
            {
                if (t != this && t.group == group) t.Set(false);
            }
        }
        mIsActive = state;
        // Alpha is set at once; NGUI's UIToggle fades the active sprite with a short TweenAlpha
        // unless instantTween is set.
        if (activeSprite != null) activeSprite.alpha = state ? 1f : 0f;
        UIToggle prev = current;
        current = this;
        EventDelegate.Execute(onChange);
        current = prev;
    }
}
