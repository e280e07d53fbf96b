// Stand-in for NGUI's UITable: lays its active children out in columns sized by their widget bounds.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UITable : MonoBehaviour
{
    public int columns;
    public Vector2 padding = Vector2.zero;
    public bool hideInactive = true;
    [NonSerialized] public bool repositionNow;

    protected virtual void Start()
    {
        Reposition();
    }

    protected virtual void LateUpdate()
    {
        if (repositionNow) Reposition();
    }

    public virtual void Reposition()
    {
        repositionNow = false;
        List<Transform> list = new List<Transform>();
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform c = transform.GetChild(i);
            if (!hideInactive || c.gameObject.activeSelf) list.Add(c);
        }
        float x = 0f, y = 0f, rowH = 0f;
        int col = 0;
        foreach (Transform t in list)
        {
            Bounds b = NGUIMath.CalculateRelativeWidgetBounds(t);
            Vector3 s = t.localScale;
            float w = b.size.x * s.x, h = b.size.y * s.y;
            t.localPosition = new Vector3(x + padding.x - b.min.x * s.x, y - padding.y - b.max.y * s.y, t.localPosition.z);
            // The next cell starts right after this one, so columns line up only when cells are
            // equally wide; NGUI's UITable sizes each column by its widest cell.
            x += w + padding.x * 2f;
            rowH = Math.Max(rowH, h + padding.y * 2f);
            if (++col >= columns && columns > 0)
            {
                col = 0;
                x = 0f;
                y -= rowH;
                rowH = 0f;
            }
        }
    }
}
