// Stand-in for NGUI's NGUITools, with the game's additions (SetParentToChild, NormalizeWidgetDepths from a depth).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class NGUITools
{
    public static GameObject AddChild(GameObject parent)
    {
        GameObject go = new GameObject();
        Attach(parent, go);
        return go;
    }

    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject go = UnityEngine.Object.Instantiate(prefab) as GameObject;
        if (go != null) Attach(parent, go);
        return go;
    }

    static void Attach(GameObject parent, GameObject go)
    {
        if (parent == null) return;
        Transform t = go.transform;
        t.parent = parent.transform;
        t.localPosition = Vector3.zero;
        t.localRotation = Quaternion.identity;
        t.localScale = Vector3.one;
        go.layer = parent.layer;
    }

    public static void SetParentToChild(GameObject parent, GameObject child)
    {
        SetParentToChild(parent, child, true);
    }

    public static void SetParentToChild(GameObject parent, GameObject child, bool setLayer)
    {
        if (child == null) return;
        Transform t = child.transform;
        Vector3 p = t.localPosition, s = t.localScale;
        Quaternion r = t.localRotation;
        t.parent = parent != null ? parent.transform : null;
        t.localPosition = p;
        t.localRotation = r;
        t.localScale = s;
        if (setLayer && parent != null) SetLayer(child, parent.layer, true);
    }

    /// <summary>
    /// This stub always calls Object.Destroy, while NGUI's Destroy uses DestroyImmediate when the
    /// application is not playing.
    /// </summary>
    public static void Destroy(UnityEngine.Object obj)
    {
        if (obj == null) return;
        GameObject go = obj as GameObject;
        if (go != null) go.transform.parent = null;
        UnityEngine.Object.Destroy(obj);
    }

    public static void DestroyAllChildren(Transform t)
    {
        DestroyAllChildren(t, true);
    }

    public static void DestroyAllChildren(Transform t, bool detach)
    {
        if (t == null) return;
        for (int i = t.childCount - 1; i >= 0; i--)
        {
            GameObject go = t.GetChild(i).gameObject;
            if (detach) go.transform.parent = null;
            UnityEngine.Object.Destroy(go);
        }
    }

    public static void SetActive(GameObject go, bool state)
    {
        if (go != null) go.SetActive(state);
    }

    public static void SetActiveSelf(GameObject go, bool state)
    {
        if (go != null && go.activeSelf != state) go.SetActive(state);
    }

    public static bool GetActive(GameObject go)
    {
        return go != null && go.activeInHierarchy;
    }

    public static T FindInParents<T>(GameObject go) where T : Component
    {
        return go != null ? FindInParents<T>(go.transform) : null;
    }

    public static T FindInParents<T>(Transform t) where T : Component
    {
        for (; t != null; t = t.parent)
        {
            T comp = t.GetComponent<T>();
            if (comp != null) return comp;
        }
        return null;
    }

    public static T[] FindActive<T>() where T : Component
    {
        return UnityEngine.Object.FindObjectsOfType<T>();
    }

    public static Camera FindCameraForLayer(int layer)
    {
        int mask = 1 << layer;
        foreach (UICamera uc in UICamera.list)
        {
            Camera cam = uc != null ? uc.GetComponent<Camera>() : null;
            if (cam != null && (cam.cullingMask & mask) != 0) return cam;
        }
        // Camera.main is returned without checking its culling mask. NGUI checks that mask, then
        // searches the other cameras, and returns null if none renders the layer.
        return Camera.main;
    }

    public static void SetLayer(GameObject go, int layer)
    {
        SetLayer(go, layer, true);
    }

    public static void SetLayer(GameObject go, int layer, bool recursive)
    {
        if (go == null) return;
        go.layer = layer;
        if (recursive) SetChildLayer(go.transform, layer, true);
    }

    public static void SetChildLayer(Transform t, int layer, bool recursive)
    {
        for (int i = 0; i < t.childCount; i++)
        {
            Transform c = t.GetChild(i);
            c.gameObject.layer = layer;
            if (recursive) SetChildLayer(c, layer, true);
        }
    }

    public static void MarkParentAsChanged(GameObject go)
    {
        if (go == null) return;
        foreach (UIRect r in go.GetComponentsInChildren<UIRect>()) r.ParentHasChanged();
    }

    public static void NormalizeWidgetDepths(GameObject go, int startDepth)
    {
        NormalizeWidgetDepths(go, startDepth, false);
    }

    public static void NormalizeWidgetDepths(GameObject go, int startDepth, bool includeInactive)
    {
        if (go == null) return;
        UIWidget[] list = go.GetComponentsInChildren<UIWidget>(includeInactive).OrderBy(w => w.depth).ToArray();
        for (int i = 0; i < list.Length; i++) list[i].depth = startDepth + i;
    }
}
