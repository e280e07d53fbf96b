/*
 * Steers a rigidbody object by keyboard: every physics step it moves forwardSpeed along
 * parent-space forward, the arrows shift it sideways, and it banks about X within ±45 degrees.
 */
using UnityEngine;

public class ObstaclesShipControl : MonoBehaviour
{
	private float rotation;
	public float forwardSpeed = 0.5f;

	void Start () 
	{
	}
	
	void FixedUpdate () 
	{
		// The bank decays by 10% per step. Holding right with forwardSpeed 0.5, it settles at 5
		// degrees (0.9r + 0.5 = r).
		rotation *= 0.9f;

		if (Input.GetKey(KeyCode.RightArrow))
		{
			transform.localPosition += Vector3.right * forwardSpeed * 0.1f;
			rotation += forwardSpeed;
		}				
		else if (Input.GetKey(KeyCode.LeftArrow))
		{
			transform.localPosition += Vector3.left * forwardSpeed * 0.1f;
			rotation -= forwardSpeed;
		}
		rotation = Mathf.Clamp (rotation, -45, 45);
		Vector3 v = transform.localRotation.eulerAngles;
		v.x = rotation;
		Quaternion q = transform.localRotation;
		q.eulerAngles = v;
		transform.localRotation = q;

		transform.localPosition += Vector3.forward * forwardSpeed;
		// Zeroing the velocity keeps physics from adding motion on top of the direct position
		// changes.
		GetComponent<Rigidbody>().velocity = Vector3.zero;
	}

	void OnCollisionEnter(Collision collision) 
	{
	}
}
