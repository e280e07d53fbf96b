/*
 * Keeps a per-object destruction time, one second unless set otherwise.
 */
using UnityEngine;

public class TimeToLive : MonoBehaviour {
    public float destructionTime = 1.0f;

	void Start () {
	
	}
	
	void Update () {
	
	}
}
