// Stand-in for NGUI's UIInput: an editable text value shown on its label.
using UnityEngine;

public class UIInput : MonoBehaviour
{
    public UILabel label;

    [SerializeField] string mValue = string.Empty;

    public string value
    {
        get { return mValue; }
        set
        {
            mValue = value ?? string.Empty;
            if (label != null) label.text = mValue;
        }
    }
}
