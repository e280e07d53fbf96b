/*
 * Spins its object every frame by speed degrees per second on each axis, in local or world space.
 */
using UnityEngine;

public class Rotate : MonoBehaviour {

	public Vector3 speed = Vector3.zero;
	public bool local = true;

	void Update () {
	    if (local) transform.Rotate(speed * Time.deltaTime, Space.Self);
		else transform.Rotate(speed * Time.deltaTime, Space.World);
	}
}
