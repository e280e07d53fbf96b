// Stand-in for NGUI's UIButtonColor and UIButton: state colours and onClick callbacks driven by NGUI messages.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIButtonColor : MonoBehaviour
{
    public enum State
    {
        Normal, Hover, Pressed, Disabled
    }

    public GameObject tweenTarget;
    public Color hover = new Color(0.9f, 0.8f, 0.6f, 1f);
    public Color pressed = new Color(0.7f, 0.65f, 0.5f, 1f);
    public Color disabledColor = Color.grey;
    public float duration = 0.2f;

    [NonSerialized] protected Color mDefaultColor;
    [NonSerialized] protected bool mInitDone;
    [NonSerialized] protected State mState = State.Normal;

    public Color defaultColor
    {
        get
        {
            if (!mInitDone) OnInit();
            return mDefaultColor;
        }
        set
        {
            if (!mInitDone) OnInit();
            mDefaultColor = value;
            if (mState == State.Normal) SetState(State.Normal, true);
        }
    }

    public virtual bool isEnabled
    {
        get { return enabled; }
        set { enabled = value; }
    }

    protected virtual void OnInit()
    {
        mInitDone = true;
        if (tweenTarget == null) tweenTarget = gameObject;
        UIWidget w = tweenTarget.GetComponent<UIWidget>();
        mDefaultColor = w != null ? w.color : Color.white;
    }

    protected virtual void Start()
    {
        if (!mInitDone) OnInit();
        if (!isEnabled) SetState(State.Disabled, true);
    }

    public virtual void SetState(State s, bool instant)
    {
        if (!mInitDone) OnInit();
        mState = s;
        Color c = s == State.Hover ? hover : s == State.Pressed ? pressed : s == State.Disabled ? disabledColor : mDefaultColor;
        if (tweenTarget == null) return;
        if (instant || duration <= 0f)
        {
            UIWidget w = tweenTarget.GetComponent<UIWidget>();
            if (w != null) w.color = c;
            TweenColor tc = tweenTarget.GetComponent<TweenColor>();
            if (tc != null) tc.enabled = false;
        }
        else TweenColor.Begin(tweenTarget, duration, c);
    }

    protected virtual void OnHover(bool isOver)
    {
        if (isEnabled) SetState(isOver ? State.Hover : State.Normal, false);
    }

    protected virtual void OnPress(bool isPressed)
    {
        if (isEnabled) SetState(isPressed ? State.Pressed : State.Normal, false);
    }
}

public class UIButton : UIButtonColor
{
    public static UIButton current;

    public List<EventDelegate> onClick = new List<EventDelegate>();

    public override bool isEnabled
    {
        // With no Collider, this stub counts the button as enabled and ignores Collider2D. NGUI's
        // getter checks a Collider or a Collider2D and gives false when neither is present and
        // enabled.
        get
        {
            if (!enabled) return false;
            Collider col = GetComponent<Collider>();
            return col == null || col.enabled;
        }
        set
        {
            if (isEnabled == value) return;
            Collider col = GetComponent<Collider>();
            if (col != null) col.enabled = value;
            else enabled = value;
            SetState(value ? State.Normal : State.Disabled, false);
        }
    }

    protected virtual void OnClick()
    {
        if (current != null || !isEnabled) return;
        current = this;
        try
        {
            EventDelegate.Execute(onClick);
        }
        finally
        {
            current = null;
        }
    }
}
