/*
 * Returns a random point inside a box collider, in its local space, offset from the box's minimum
 * corner.
 */
using UnityEngine;

public static class BoxColliderExtension
{
    public static Vector3 GetRandomPoint(this BoxCollider bc){
        Vector3 point = bc.center-bc.size*0.5f;
        point.x +=bc.size.x*Random.Range(0.0f,1.0f);
        point.y +=bc.size.y*Random.Range(0.0f,1.0f);
        point.z +=bc.size.z*Random.Range(0.0f,1.0f);
        return point;
    }
}
