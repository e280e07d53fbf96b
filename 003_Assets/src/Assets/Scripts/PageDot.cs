/*
 * Each frame, fades the sprite's alpha by how near the offset target sits to the origin in local
 * space: fully opaque when they coincide, transparent at rangeMax or beyond.
 */
using UnityEngine;

public class PageDot : MonoBehaviour
{
    public Transform target;
    public Transform origin;
    public float rangeMax;
    public UISprite spr;
    public Vector3 offset = Vector3.zero;
    
	void Update ()
    {
        if (target != null && origin != null)
        {
            var distance = Vector3.Magnitude(origin.localPosition - (target.localPosition + offset));
            var delta = 0.0f;
            if (distance < rangeMax)
            {
                // Linear falloff, e.g. rangeMax 10 and distance 4 give delta 0.6.
                delta = 1 - distance / rangeMax;
            }
            SetDelta(delta);
        }
    }

    public void SetDelta(float delta)
    {
        var color = spr.color;
        // Mathf.Lerp clamps delta, so callers passing values outside 0..1 still get alpha in
        // range.
        color.a = Mathf.Lerp (0, 1, delta);
        spr.color = color;
    }

}
