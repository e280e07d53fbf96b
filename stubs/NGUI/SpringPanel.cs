// Stand-in for NGUI's SpringPanel: eases a panel towards a target position, moving its clip offset with it.
using UnityEngine;

public class SpringPanel : MonoBehaviour
{
    public delegate void OnFinished();

    public Vector3 target = Vector3.zero;
    public float strength = 10f;
    public OnFinished onFinished;

    UIPanel mPanel;

    public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
    {
        SpringPanel sp = go.GetComponent<SpringPanel>();
        if (sp == null) sp = go.AddComponent<SpringPanel>();
        sp.target = pos;
        sp.strength = strength;
        sp.onFinished = null;
        sp.enabled = true;
        return sp;
    }

    protected virtual void Update()
    {
        if (mPanel == null) mPanel = GetComponent<UIPanel>();
        Vector3 before = transform.localPosition;
        // Steps by Time.deltaTime, so it halts while Time.timeScale is 0; NGUI's SpringPanel steps
        // by unscaled real time.
        Vector3 after = Vector3.Lerp(before, target, 1f - Mathf.Exp(-strength * Time.deltaTime));
        bool done = (after - target).sqrMagnitude < 0.01f;
        if (done) after = target;
        transform.localPosition = after;
        Vector3 d = after - before;
        if (mPanel != null) mPanel.clipOffset = mPanel.clipOffset - new Vector2(d.x, d.y);
        if (done)
        {
            enabled = false;
            if (onFinished != null) onFinished();
        }
    }
}
