/*
 * Orbits a Light: Start picks a random color, radius amp, speed and height z, and each Update
 * advances two Euler angles, rotating the object and placing it amp units from the origin, raised
 * by z.
 */
using UnityEngine;

public class LightOrbit : MonoBehaviour {
	private Light l;
	public float amp=5;
	public float speed=10;
	private float x, y, z;



	void Start () {
		l = GetComponent<Light> ();
		l.color = new Color (Random.Range (0.0f, 1.0f), Random.Range (0.0f, 1.0f), Random.Range (0.0f, 1.0f));
		amp = Random.Range (0.2f, 10.0f);
		x = Random.Range (0f, 360f);
		y = Random.Range (0f, 360f);
		speed = Random.Range (10f, 100f);
		x = y = 0;
		z = Random.Range (0f, 5.0f);
	}
	
	// Update is called once per frame
	void Update () {

		x += Time.deltaTime*speed;
		y += Time.deltaTime*speed;
		Quaternion drot = Quaternion.Euler (0, x, y);
		Vector3 dv = new Vector3 (0, 0, -amp);
		Vector3 a = drot * dv + Vector3.up * z;
		transform.rotation = drot;
		transform.position = a;
	}
}
