// Stand-in for NGUI's UILocalize: shows the localised text of its key on the label it sits on.
using UnityEngine;

public class UILocalize : MonoBehaviour
{
    public string key;

    public string Key
    {
        get { return key; }
        set
        {
            key = value;
            OnLocalize();
        }
    }

    protected virtual void Start()
    {
        OnLocalize();
    }

    void OnLocalize()
    {
        if (string.IsNullOrEmpty(key)) return;
        UILabel label = GetComponent<UILabel>();
        if (label != null) label.text = Localization.Get(key);
    }
}
