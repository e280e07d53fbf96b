// Stand-in for NGUI's UIRect: anchors and alpha shared by widgets and panels.
using System;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    [Serializable]
    public class AnchorPoint
    {
        public Transform target;
        public float relative;
        public int absolute;

        public AnchorPoint() { }

        public AnchorPoint(float relative)
        {
            this.relative = relative;
        }
    }

    public AnchorPoint leftAnchor = new AnchorPoint(0f);
    public AnchorPoint rightAnchor = new AnchorPoint(1f);
    public AnchorPoint bottomAnchor = new AnchorPoint(0f);
    public AnchorPoint topAnchor = new AnchorPoint(1f);

    public abstract float alpha { get; set; }

    bool isAnchored
    {
        get { return leftAnchor.target || rightAnchor.target || bottomAnchor.target || topAnchor.target; }
    }

    public void SetAnchor(GameObject go)
    {
        SetAnchor(go != null ? go.transform : null);
    }

    public void SetAnchor(Transform t)
    {
        leftAnchor.target = t;
        rightAnchor.target = t;
        bottomAnchor.target = t;
        topAnchor.target = t;
        leftAnchor.relative = 0f;
        rightAnchor.relative = 1f;
        bottomAnchor.relative = 0f;
        topAnchor.relative = 1f;
        leftAnchor.absolute = rightAnchor.absolute = bottomAnchor.absolute = topAnchor.absolute = 0;
        UpdateAnchors();
    }

    /// <summary>
    /// Empty in this stub, so a rect that is not a UIWidget never follows its anchors; in NGUI this
    /// recomputes the rect from its anchors.
    /// </summary>
    public virtual void UpdateAnchors()
    {
    }

    public void ResetAndUpdateAnchors()
    {
        UpdateAnchors();
    }

    public virtual void ParentHasChanged()
    {
    }

    protected virtual void Start()
    {
        if (isAnchored) UpdateAnchors();
    }
}
