// Stand-in for NGUI's TypewriterEffect (game build): reveals a label's text a few characters per second.
using UnityEngine;

public class TypewriterEffect : MonoBehaviour
{
    public int charsPerSecond = 20;

    UILabel mLabel;
    string mFullText;
    float mShown;

    public bool IsOver()
    {
        return mFullText == null || (int)mShown >= mFullText.Length;
    }

    public void Reset(string text)
    {
        if (mLabel == null) mLabel = GetComponent<UILabel>();
        mFullText = text ?? string.Empty;
        mShown = 0f;
        if (mLabel != null) mLabel.text = string.Empty;
    }

    protected virtual void Update()
    {
        if (IsOver() || mLabel == null) return;
        mShown += Mathf.Max(1, charsPerSecond) * Time.deltaTime;
        // Counts raw characters; NGUI's TypewriterEffect steps over [bbcode] symbols whole.
        mLabel.text = mFullText.Substring(0, Mathf.Min((int)mShown, mFullText.Length));
    }
}
