// Stand-in for NGUI's UIDrawCall: no batches are drawn; widgets have no draw call.
using UnityEngine;

public class UIDrawCall : MonoBehaviour
{
    public Material dynamicMaterial;

    public static void ReleaseInactive()
    {
    }
}
