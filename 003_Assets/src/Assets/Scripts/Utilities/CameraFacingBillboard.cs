/*
 * Each time a camera is about to render the object, turns it to face that camera, then adds a
 * fixed extra rotation.
 */
using UnityEngine;

public class CameraFacingBillboard : MonoBehaviour
{
    public Vector3 selfRotation = new Vector3(0,0,0);
    void Start()
    {

    }

    void OnWillRenderObject()
    {
        transform.LookAt(transform.position + Camera.current.transform.rotation * Vector3.back,
       Camera.current.transform.rotation * Vector3.up);
        transform.Rotate(selfRotation);
    }

}
