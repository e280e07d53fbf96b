// Stand-in for NGUI's UIScrollView: drags its panel's content, keeps momentum, clamps it to the clip region.
using System;
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
    public enum Movement
    {
        Horizontal, Vertical, Unrestricted, Custom
    }

    public enum DragEffect
    {
        None, Momentum, MomentumAndSpring
    }

    public delegate void OnDragNotification();

    public Movement movement = Movement.Horizontal;
    public DragEffect dragEffect = DragEffect.MomentumAndSpring;
    public bool restrictWithinPanel = true;
    public float momentumAmount = 35f;
    /// <summary>
    /// Nothing in this stub reads this, so the mouse wheel never scrolls; NGUI scrolls by the wheel
    /// delta times this factor.
    /// </summary>
    public float scrollWheelFactor = 0.25f;
    public Vector2 customMovement = new Vector2(1f, 0f);
    public OnDragNotification onDragFinished;

    [NonSerialized] public Vector3 currentMomentum = Vector3.zero;
    UIPanel mPanel;
    bool mPressed;
    bool mDragStarted;

    public UIPanel panel
    {
        get
        {
            if (mPanel == null) mPanel = GetComponent<UIPanel>();
            return mPanel;
        }
    }

    public bool isDragging { get { return mPressed && mDragStarted; } }

    public Bounds bounds
    {
        get { return NGUIMath.CalculateRelativeWidgetBounds(transform, transform); }
    }

    public void SetBoundsDirty()
    {
        // bounds are measured afresh on each use
    }

    Vector4 ClipRect()
    {
        UIPanel p = panel;
        if (p == null) return Vector4.zero;
        Vector4 c = p.baseClipRegion;
        Vector2 o = p.clipOffset;
        return new Vector4(c.x + o.x, c.y + o.y, p.width, p.height);
    }

    public void MoveRelative(Vector3 relative)
    {
        transform.localPosition += relative;
        UIPanel p = panel;
        if (p != null) p.clipOffset = p.clipOffset - new Vector2(relative.x, relative.y);
    }

    Vector3 ConstrainOffset()
    {
        Bounds b = bounds;
        Vector4 c = ClipRect();
        if (panel == null || b.size == Vector3.zero) return Vector3.zero;
        Vector2 min = new Vector2(c.x - c.z / 2f, c.y - c.w / 2f);
        Vector2 max = new Vector2(c.x + c.z / 2f, c.y + c.w / 2f);
        Vector3 off = Vector3.zero;
        if (movement != Movement.Vertical) off.x = Axis(b.min.x, b.max.x, min.x, max.x, true);
        if (movement != Movement.Horizontal) off.y = Axis(b.min.y, b.max.y, min.y, max.y, false);
        return off;
    }

    static float Axis(float cMin, float cMax, float vMin, float vMax, bool startAtMin)
    {
        if (cMax - cMin <= vMax - vMin) return startAtMin ? vMin - cMin : vMax - cMax;
        if (cMin > vMin) return vMin - cMin;
        if (cMax < vMax) return vMax - cMax;
        return 0f;
    }

    public bool RestrictWithinBounds(bool instant)
    {
        Vector3 off = ConstrainOffset();
        if (off.sqrMagnitude < 0.01f) return false;
        if (instant || dragEffect != DragEffect.MomentumAndSpring) MoveRelative(off);
        else SpringPanel.Begin(gameObject, transform.localPosition + off, 13f);
        currentMomentum = Vector3.zero;
        return true;
    }

    public void ResetPosition()
    {
        SpringPanel sp = GetComponent<SpringPanel>();
        if (sp != null) sp.enabled = false;
        currentMomentum = Vector3.zero;
        Bounds b = bounds;
        Vector4 c = ClipRect();
        if (panel == null || b.size == Vector3.zero) return;
        Vector3 off = Vector3.zero;
        if (movement != Movement.Vertical) off.x = (c.x - c.z / 2f) - b.min.x;
        if (movement != Movement.Horizontal) off.y = (c.y + c.w / 2f) - b.max.y;
        MoveRelative(off);
    }

    public void ResetDrag()
    {
        mPressed = false;
        mDragStarted = false;
        currentMomentum = Vector3.zero;
    }

    public void Press(bool pressed)
    {
        if (pressed)
        {
            mPressed = true;
            mDragStarted = false;
            currentMomentum = Vector3.zero;
            SpringPanel sp = GetComponent<SpringPanel>();
            if (sp != null) sp.enabled = false;
            return;
        }
        bool wasDragging = mDragStarted;
        mPressed = false;
        mDragStarted = false;
        if (restrictWithinPanel && dragEffect == DragEffect.MomentumAndSpring && currentMomentum.sqrMagnitude < 0.0001f) RestrictWithinBounds(false);
        if (wasDragging && onDragFinished != null) onDragFinished();
    }

    /// <summary>
    /// Takes the delta as an argument, whereas NGUI's Drag() has no parameters and reads the
    /// current touch itself; here the delta is only scaled by the root's pixel size adjustment, so
    /// at manualHeight 720 on a 1440-pixel screen a 10-pixel drag moves 5 units.
    /// </summary>
    public void Drag(Vector2 delta)
    {
        if (!mPressed) return;
        mDragStarted = true;
        UIRoot root = NGUITools.FindInParents<UIRoot>(gameObject);
        float adj = root != null ? root.pixelSizeAdjustment : 1f;
        Vector3 offset = new Vector3(delta.x, delta.y, 0f) * adj;
        if (movement == Movement.Horizontal) offset.y = 0f;
        else if (movement == Movement.Vertical) offset.x = 0f;
        else if (movement == Movement.Custom)
        {
            offset.x *= customMovement.x;
            offset.y *= customMovement.y;
        }
        currentMomentum = Vector3.Lerp(currentMomentum, currentMomentum + offset * (0.01f * momentumAmount), 0.67f);
        MoveRelative(offset);
    }

    protected virtual void LateUpdate()
    {
        if (mPressed || dragEffect == DragEffect.None || currentMomentum.sqrMagnitude < 0.0001f) return;
        float dt = Time.deltaTime;
        currentMomentum *= Mathf.Pow(0.5f, dt * 9f);
        MoveRelative(currentMomentum * (dt * 9f));
        if (restrictWithinPanel && currentMomentum.sqrMagnitude < 0.0001f) RestrictWithinBounds(false);
    }
}
