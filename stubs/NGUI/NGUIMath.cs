// Stand-in for NGUI's NGUIMath: pivot offsets and widget bounds from widget sizes and transforms.
using System;
using UnityEngine;

public static class NGUIMath
{
    public static Vector2 GetPivotOffset(UIWidget.Pivot pv)
    {
        int i = (int)pv;
        return new Vector2((i % 3) * 0.5f, 1f - (i / 3) * 0.5f);
    }

    static Vector3[] WorldCorners(UIWidget w)
    {
        Vector3[] c = w.localCorners;
        for (int i = 0; i < 4; i++) c[i] = w.transform.TransformPoint(c[i]);
        return c;
    }

    public static Vector3[] GetSides(Transform target, Transform relativeTo)
    {
        Vector3[] c;
        UIWidget w = target.GetComponent<UIWidget>();
        if (w != null) c = WorldCorners(w);
        else
        {
            Vector2 size;
            UIPanel p = target.GetComponent<UIPanel>();
            UIRoot r = target.GetComponent<UIRoot>();
            if (p != null && p.baseClipRegion.z > 0f) size = new Vector2(p.baseClipRegion.z, p.baseClipRegion.w);
            else if (r != null) size = new Vector2(r.activeHeight * Screen.width / (float)Math.Max(Screen.height, 1), r.activeHeight);
            else return null;
            c = new Vector3[4];
            Vector2 o = p != null ? new Vector2(p.baseClipRegion.x + p.clipOffset.x, p.baseClipRegion.y + p.clipOffset.y) : Vector2.zero;
            c[0] = target.TransformPoint(new Vector3(o.x - size.x / 2, o.y - size.y / 2));
            c[1] = target.TransformPoint(new Vector3(o.x - size.x / 2, o.y + size.y / 2));
            c[2] = target.TransformPoint(new Vector3(o.x + size.x / 2, o.y + size.y / 2));
            c[3] = target.TransformPoint(new Vector3(o.x + size.x / 2, o.y - size.y / 2));
        }
        for (int i = 0; i < 4; i++) c[i] = relativeTo.InverseTransformPoint(c[i]);
        return c;
    }

    public static Bounds CalculateAbsoluteWidgetBounds(Transform trans)
    {
        return Calculate(trans, null);
    }

    public static Bounds CalculateRelativeWidgetBounds(Transform trans)
    {
        return Calculate(trans, trans);
    }

    public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content)
    {
        return Calculate(content, relativeTo);
    }

    static Bounds Calculate(Transform content, Transform relativeTo)
    {
        if (content == null) return new Bounds(Vector3.zero, Vector3.zero);
        UIWidget[] widgets = content.GetComponentsInChildren<UIWidget>();
        bool any = false;
        Vector3 min = Vector3.zero, max = Vector3.zero;
        foreach (UIWidget w in widgets)
        {
            if (!w.enabled) continue;
            foreach (Vector3 wc in WorldCorners(w))
            {
                Vector3 v = relativeTo != null ? relativeTo.InverseTransformPoint(wc) : wc;
                if (!any)
                {
                    min = max = v;
                    any = true;
                }
                else
                {
                    min = new Vector3(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y), Mathf.Min(min.z, v.z));
                    max = new Vector3(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y), Mathf.Max(max.z, v.z));
                }
            }
        }
        if (!any) return new Bounds(relativeTo != null ? Vector3.zero : content.position, Vector3.zero);
        Bounds b = new Bounds(min, Vector3.zero);
        b.Encapsulate(max);
        return b;
    }
}
