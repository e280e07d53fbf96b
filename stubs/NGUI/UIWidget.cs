// Stand-in for NGUI's UIWidget: size, pivot, depth, colour of a UI element.
using System;
using UnityEngine;

public class UIWidget : UIRect
{
    public enum Pivot
    {
        TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight
    }

    [SerializeField] protected Color mColor = Color.white;
    [SerializeField] protected Pivot mPivot = Pivot.Center;
    [SerializeField] protected int mWidth = 100;
    [SerializeField] protected int mHeight = 100;
    [SerializeField] protected int mDepth;
    public bool autoResizeBoxCollider;
    [NonSerialized] public UIDrawCall drawCall;

    public Color color
    {
        get { return mColor; }
        set
        {
            mColor = value;
            MarkAsChanged();
        }
    }

    public override float alpha
    {
        get { return mColor.a; }
        set
        {
            mColor.a = value;
            MarkAsChanged();
        }
    }

    public Pivot pivot
    {
        get { return mPivot; }
        set
        {
            mPivot = value;
            MarkAsChanged();
        }
    }

    public Vector2 pivotOffset { get { return NGUIMath.GetPivotOffset(mPivot); } }

    public virtual int width
    {
        get { return mWidth; }
        set
        {
            mWidth = Math.Max(value, 2);
            MarkAsChanged();
        }
    }

    public virtual int height
    {
        get { return mHeight; }
        set
        {
            mHeight = Math.Max(value, 2);
            MarkAsChanged();
        }
    }

    public int depth
    {
        get { return mDepth; }
        set
        {
            mDepth = value;
            MarkAsChanged();
        }
    }

    public Vector2 localSize { get { return new Vector2(mWidth, mHeight); } }

    internal Vector3[] localCorners
    {
        get
        {
            Vector2 po = pivotOffset;
            float x0 = -po.x * mWidth, y0 = -po.y * mHeight;
            float x1 = x0 + mWidth, y1 = y0 + mHeight;
            return new Vector3[] { new Vector3(x0, y0), new Vector3(x0, y1), new Vector3(x1, y1), new Vector3(x1, y0) };
        }
    }

    /// <summary>
    /// Always null in this stub, even with a material set, and setting it does nothing; NGUI's
    /// UIWidget returns the material's main texture.
    /// </summary>
    public virtual Texture mainTexture { get { return null; } set { } }

    public virtual Material material { get; set; }

    public void SetDimensions(int w, int h)
    {
        mWidth = Math.Max(w, 2);
        mHeight = Math.Max(h, 2);
        MarkAsChanged();
    }

    /// <summary>
    /// Empty in this stub, so new colour, size, pivot or depth is stored but nothing is redrawn; in
    /// NGUI this marks the widget's geometry for rebuilding.
    /// </summary>
    public virtual void MarkAsChanged()
    {
    }

    public virtual void MakePixelPerfect()
    {
        Vector3 p = transform.localPosition;
        transform.localPosition = new Vector3(Mathf.Round(p.x), Mathf.Round(p.y), Mathf.Round(p.z));
    }

    public override void UpdateAnchors()
    {
        Transform parent = transform.parent;
        if (parent == null) return;
        Vector2 po = pivotOffset;
        Vector3 lp = transform.localPosition;
        float l = lp.x - po.x * mWidth, b = lp.y - po.y * mHeight;
        float r = l + mWidth, t = b + mHeight;
        Vector3[] c;
        if (leftAnchor.target && (c = NGUIMath.GetSides(leftAnchor.target, parent)) != null) l = Mathf.Lerp(c[0].x, c[2].x, leftAnchor.relative) + leftAnchor.absolute;
        if (rightAnchor.target && (c = NGUIMath.GetSides(rightAnchor.target, parent)) != null) r = Mathf.Lerp(c[0].x, c[2].x, rightAnchor.relative) + rightAnchor.absolute;
        if (bottomAnchor.target && (c = NGUIMath.GetSides(bottomAnchor.target, parent)) != null) b = Mathf.Lerp(c[0].y, c[2].y, bottomAnchor.relative) + bottomAnchor.absolute;
        if (topAnchor.target && (c = NGUIMath.GetSides(topAnchor.target, parent)) != null) t = Mathf.Lerp(c[0].y, c[2].y, topAnchor.relative) + topAnchor.absolute;
        SetDimensions(Mathf.RoundToInt(r - l), Mathf.RoundToInt(t - b));
        transform.localPosition = new Vector3(Mathf.Lerp(l, r, po.x), Mathf.Lerp(b, t, po.y), lp.z);
    }

    public override void ParentHasChanged()
    {
        MarkAsChanged();
    }
}
