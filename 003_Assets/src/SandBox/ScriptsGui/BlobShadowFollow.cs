/*
 * Each LateUpdate places this object a fixed distance back along the normalized light direction
 * from the followed target, then turns it to face that target.
 */
using System;
using UnityEngine;

#pragma warning disable 0219

public class BlobShadowFollow : MonoBehaviour {

	public Transform follow;

	private Transform myTransform;

	public float distance = 16;

	public Vector3 lightDirection = Vector3.down;

	private void Start () {
		myTransform = this.transform;
		lightDirection.Normalize();
	}

	private void LateUpdate () {
		if (follow != null) {
			myTransform.position = follow.position - lightDirection * distance;
			myTransform.LookAt(follow);
		}
	}
}
