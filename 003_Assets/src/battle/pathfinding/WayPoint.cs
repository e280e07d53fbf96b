/*
 * Marks a path waypoint and draws a red sphere at it in the editor, restoring the previous gizmo
 * color afterwards.
 */
using UnityEngine;

public class WayPoint : MonoBehaviour
{
	const float GIZMO_RADIUS = 0.5f;

	void OnDrawGizmos( )
	{
		Color currentColor = Gizmos.color;
		
		Gizmos.color = Color.red;
		Gizmos.DrawSphere( transform.position, GIZMO_RADIUS );

		Gizmos.color = currentColor;
	}
}
