// Stand-in for NGUI's SpringPosition: eases a transform towards a target local position.
using UnityEngine;

public class SpringPosition : MonoBehaviour
{
    public Vector3 target = Vector3.zero;
    public float strength = 10f;

    protected virtual void Update()
    {
        Vector3 p = Vector3.Lerp(transform.localPosition, target, 1f - Mathf.Exp(-strength * Time.deltaTime));
        bool done = (p - target).sqrMagnitude < 0.01f;
        transform.localPosition = done ? target : p;
        if (done) enabled = false;
    }
}
