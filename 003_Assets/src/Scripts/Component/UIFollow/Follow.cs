/*
 * Once per frame, after updates, places this object at the target's position plus the offset, and
 * does nothing while no target is set.
 */
using UnityEngine;

public class Follow : MonoBehaviour {

    // object to follow
    public Vector3 offset;
    public Transform follow;

    // transform cache
    private Transform myTransform;
  
    private void Start()
    {
        myTransform = transform;
    }

    private void LateUpdate()
    {
        if (follow != null)
        {
            myTransform.position = follow.position + offset;
        }
    }

}
