// Stand-in for NGUI's UICamera (game build): touch state and input switch; input arrives as NGUI messages.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public class MouseOrTouch
    {
        public Vector2 totalDelta;
        public float pressure;
    }

    /// <summary>
    /// Kept in enable order; NGUI keeps its cameras in a BetterList sorted by depth.
    /// </summary>
    public static List<UICamera> list = new List<UICamera>();
    public static Camera currentCamera;
    public static MouseOrTouch currentTouch = new MouseOrTouch();
    public static int currentTouchID = -100;
    public static GameObject hoveredObject;
    public static Vector2 lastTouchPosition = Vector2.zero;

    public bool raycastAll;
    public bool allowMultiTouch = true;
    [NonSerialized] public bool inputEnabled = true;

    public void EnableAllInput()
    {
        inputEnabled = true;
    }

    public void DisableAllInput()
    {
        inputEnabled = false;
    }

    protected virtual void Awake()
    {
        if (currentCamera == null) currentCamera = GetComponent<Camera>();
    }

    protected virtual void OnEnable()
    {
        if (!list.Contains(this)) list.Add(this);
        Dispatch(EventManager.EventName.UIRegisterCamera);
    }

    protected virtual void OnDisable()
    {
        list.Remove(this);
        Dispatch(EventManager.EventName.UIUnregisterCamera);
    }

    void Dispatch(EventManager.EventName type)
    {
        if (EventManager.Instance == null) return;
        UICameraEvent ev = new UICameraEvent();
        ev.type = type;
        ev.UICamera = this;
        EventManager.Instance.DispatchEvent(ev);
    }
}
