using UnityEngine;

public class CameraAccelerometer : MonoBehaviour {

	/// <summary>
	/// Basar la rotacion de la camara en el acelerometro (solo en mobiles).
	/// </summary>


	[HideInInspector] public Vector3 pivotPosition;
	[HideInInspector] public Quaternion pivotRotation;

	Vector3 startAcceleration;
	Vector3 lastAcceleration;

	public float maxRotation = 10f;
	public float maxDisplacement = 2f;
	[HideInInspector] public float accelerationClamp = 1f;
	// Update is called once per frame
	void LateUpdate ()
	{
		Vector3 pos = Vector3.zero;
#if UNITY_STANDALONE || UNITY_WEBPLAYER || UNITY_EDITOR
#else
		pos = Input.acceleration;
#endif
		lastAcceleration = Vector3.Lerp (lastAcceleration, pos, Time.deltaTime * 5f);

		pos = (startAcceleration - lastAcceleration);
		pos.x = Mathf.Clamp (pos.x, -accelerationClamp, accelerationClamp);
		pos.y = Mathf.Clamp (pos.y, -accelerationClamp, accelerationClamp);
		pos.z = 0;

		transform.rotation = pivotRotation;
		transform.position = pivotPosition + pivotRotation * pos * maxDisplacement;

		float x = pos.x;
		pos.x = -pos.y;
		pos.y = x;

		transform.Rotate (pos * -maxRotation, Space.Self);
	}

	public void ResetAccelerometer()
	{
		lastAcceleration = startAcceleration = Vector3.zero;
	}
}
