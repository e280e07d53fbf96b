// Stand-in for NGUI's UIDragDropRoot: the object dragged items are moved under while dragged.
using UnityEngine;

public class UIDragDropRoot : MonoBehaviour
{
    public static Transform root;

    protected virtual void OnEnable()
    {
        root = transform;
    }

    protected virtual void OnDisable()
    {
        if (root == transform) root = null;
    }
}
