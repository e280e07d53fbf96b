/*
 * Draws a smooth curve on a LineRenderer by chaining quadratic Bezier segments, one per
 * consecutive triple of control points. Each segment runs from the midpoint of the first pair,
 * pulled toward the middle point, to the midpoint of the second pair.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable 0219

public class BeizerCurve : MonoBehaviour {

	public LineRenderer line;

	public List<Transform> controlPoints = new List<Transform>();

	public int steps = 4;

	private void Start () {
		UpdateCurve();
	}

	[ContextMenu("Update Curve")]
	public void UpdateCurve() {
		if (controlPoints.Count < 3) return;
		if (steps < 2) steps = 2;

		line.SetVertexCount(steps *  (controlPoints.Count-2));
		for (int sourceIndex = 0; sourceIndex <controlPoints.Count -2; ++sourceIndex) {
			if (controlPoints[sourceIndex] == null || controlPoints[sourceIndex+1] == null || controlPoints[sourceIndex+2] == null) return;
			Vector3 p0 = 0.5f*(controlPoints[sourceIndex].localPosition + controlPoints[sourceIndex+1].localPosition);
			Vector3 p1 = controlPoints[sourceIndex+1].localPosition;
			Vector3 p2 = 0.5f*(controlPoints[sourceIndex+1].localPosition + controlPoints[sourceIndex+2].localPosition);
			Vector3 point;

			float t;

			float div = 1.0f / steps;
			// Only the last segment reaches t = 1, so the line ends exactly on the final midpoint;
			// with steps = 4 it samples t = 0, 1/3, 2/3 and 1, while earlier segments stop at 3/4.
			if (sourceIndex == controlPoints.Count-3) div = 1.0f / (steps - 1);

			for (int i = 0; i < steps; ++i ) {
				t = i*div;
				point = (1-t)*(1-t)*p0 + 2 * (1-t) * t * p1 + t * t * p2;

				line.SetPosition( i + sourceIndex * steps,  point);
			}
		}
	}
}
