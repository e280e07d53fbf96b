using UnityEngine;

public class Virar : MonoBehaviour {

	public Transform target;

	// Use this for initialization
	void Start () {

	}

	// Update is called once per frame
	void Update () {
		
	    Vector3 v = target.position - transform.position;
	    // The result is negated below because Atan2 turns counter-clockwise from +x, while Unity's
	    // y rotation turns clockwise seen from above.
	    float ang = Mathf.Atan2(v.z, v.x) * 180.0f / Mathf.PI;
	    Vector3 ea = target.rotation.eulerAngles;
	    ea.y = -ang;
	    
	    transform.rotation = Quaternion.Euler(ea);	
		
	}
}
