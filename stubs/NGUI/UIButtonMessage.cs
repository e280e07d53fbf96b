// Stand-in for NGUI's UIButtonMessage: sends a named message to a target when the button gets an NGUI message.
using UnityEngine;

public class UIButtonMessage : MonoBehaviour
{
    public enum Trigger
    {
        OnClick, OnMouseOver, OnMouseOut, OnPress, OnRelease, OnDoubleClick
    }

    public GameObject target;
    public string functionName;
    public Trigger trigger = Trigger.OnClick;
    public bool includeChildren;

    void OnHover(bool isOver)
    {
        if ((isOver && trigger == Trigger.OnMouseOver) || (!isOver && trigger == Trigger.OnMouseOut)) Send();
    }

    void OnPress(bool isPressed)
    {
        if ((isPressed && trigger == Trigger.OnPress) || (!isPressed && trigger == Trigger.OnRelease)) Send();
    }

    void OnClick()
    {
        if (trigger == Trigger.OnClick) Send();
    }

    void OnDoubleClick()
    {
        if (trigger == Trigger.OnDoubleClick) Send();
    }

    void Send()
    {
        if (!enabled || string.IsNullOrEmpty(functionName)) return;
        GameObject t = target != null ? target : gameObject;
        if (includeChildren)
        {
            // Collects inactive children too (the true argument); NGUI's UIButtonMessage takes
            // only active ones.
            foreach (Transform c in t.GetComponentsInChildren<Transform>(true)) c.gameObject.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
        }
        else t.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
    }
}
