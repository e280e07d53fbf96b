/*
 * Places this object on a sphere of fixed radius around a target, moving it only when Orbit is
 * called. Start seeds the angles from the current rotation. Each Orbit call adds the scaled input,
 * clamps both angles, then writes the rotation and position together.
 */
using UnityEngine;

[AddComponentMenu("Camera-Control/CameraOrbit")]
public class CameraOrbit : MonoBehaviour {

	public Transform target;
	public float distance = 5.0f;
	public float xSpeed = 120.0f;
	public float ySpeed = 120.0f;

	public float yMinLimit = -20f;
	public float yMaxLimit = 80f;

    public float xMinLimit = 20f;
    public float xMaxLimit = 160f;

    public float smoothSpeed = 2f;

    private float x = 0.0f;
	private float y = 0.0f;

	// Use this for initialization
	void Start () {
        Vector3 angles = transform.eulerAngles;
        x = angles.y;
        y = angles.x;

        // Make the rigid body not change rotation
        if (GetComponent<Rigidbody>())
            GetComponent<Rigidbody>().freezeRotation = true;
	}

    public void Orbit(Vector2 orb)
    {
        Orbit(orb.x, orb.y);
    }

    public void SetAngle(float _x, float _y)
    {
        x = _y;
        y = _x;
    }

	public void Orbit(float _x, float _y){
		if (target)
		{
			// The yaw step grows with distance: an input of 1 with xSpeed 120 at distance 5 turns
			// 12 degrees.
			x += _x * xSpeed * distance * 0.02f;
			y -= _y * ySpeed * 0.02f;

			x = ClampAngle(x, xMinLimit, xMaxLimit);
			y = ClampAngle(y, yMinLimit, yMaxLimit);
			
			Quaternion rotation = Quaternion.Euler(y, x, 0);
			
			Vector3 Displacement = new Vector3(0, 0, -distance);
			Vector3 position = rotation * Displacement + target.position;
			
			transform.rotation = rotation;
			transform.position = position;
		}
	}
	
	/// <summary>
	/// Wraps only one turn of 360 before clamping, so -370 becomes -10.
	/// </summary>
	public static float ClampAngle(float angle, float min, float max)
	{
		if (angle < -360)
			angle += 360;
		if (angle > 360)
			angle -= 360;
		
		return Mathf.Clamp(angle, min, max);
	}
}
