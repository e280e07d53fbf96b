// Stand-in for NGUI's UIAnchor: keeps an object at a side of the screen or of a container widget.
using UnityEngine;

public class UIAnchor : MonoBehaviour
{
    public enum Side
    {
        BottomLeft, Left, TopLeft, Top, TopRight, Right, BottomRight, Bottom, Center
    }

    /// <summary>
    /// Never read: without a container the object is placed against the UIRoot's virtual screen,
    /// where NGUI's UIAnchor uses this camera's view.
    /// </summary>
    public Camera uiCamera;
    public GameObject container;
    public Side side = Side.Center;
    public bool runOnlyOnce = true;
    public Vector2 relativeOffset = Vector2.zero;
    public Vector2 pixelOffset = Vector2.zero;

    bool mDone;

    protected virtual void Start()
    {
        Repostion();
    }

    protected virtual void Update()
    {
        if (!runOnlyOnce || !mDone) Repostion();
    }

    public void Repostion()
    {
        mDone = true;
        Transform parent = transform.parent;
        if (parent == null) return;
        Vector3[] c = null;
        if (container != null) c = NGUIMath.GetSides(container.transform, parent);
        if (c == null)
        {
            UIRoot root = NGUITools.FindInParents<UIRoot>(gameObject);
            if (root == null) return;
            c = NGUIMath.GetSides(root.transform, parent);
            if (c == null) return;
        }
        float x0 = c[0].x, y0 = c[0].y, x1 = c[2].x, y1 = c[2].y;
        float fx = side == Side.BottomLeft || side == Side.Left || side == Side.TopLeft ? 0f : side == Side.TopRight || side == Side.Right || side == Side.BottomRight ? 1f : 0.5f;
        float fy = side == Side.BottomLeft || side == Side.Bottom || side == Side.BottomRight ? 0f : side == Side.TopLeft || side == Side.Top || side == Side.TopRight ? 1f : 0.5f;
        float w = x1 - x0, h = y1 - y0;
        Vector3 p = transform.localPosition;
        transform.localPosition = new Vector3(
            Mathf.Round(x0 + w * fx + relativeOffset.x * w + pixelOffset.x),
            Mathf.Round(y0 + h * fy + relativeOffset.y * h + pixelOffset.y), p.z);
    }
}
