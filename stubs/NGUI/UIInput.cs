// Stand-in for NGUI's UIInput: an editable text value shown on a label, with onChange callbacks.
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
    public static UIInput current;

    public UILabel label;
    public int characterLimit;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    public List<EventDelegate> onSubmit = new List<EventDelegate>();

    [SerializeField] string mValue = string.Empty;

    public string value
    {
        get { return mValue; }
        set
        {
            value = value ?? string.Empty;
            if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
            if (mValue == value) return;
            mValue = value;
            if (label != null) label.text = value;
            UIInput prev = current;
            current = this;
            EventDelegate.Execute(onChange);
            current = prev;
        }
    }
}
