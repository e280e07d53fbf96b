// Gizmo helper: draws an arrow (shaft and two head strokes) with Gizmos lines.
using UnityEngine;

public static class DrawArrow
{
    public static void ForGizmo(Vector3 pos, Vector3 direction, float arrowHeadLength = 0.25f, float arrowHeadAngle = 20f)
    {
        Vector3 end = pos + direction;
        Gizmos.DrawLine(pos, end);
        if (direction == Vector3.zero)
        {
            return;
        }
        Quaternion look = Quaternion.LookRotation(direction);
        Gizmos.DrawLine(end, end + look * Quaternion.Euler(0f, 180f + arrowHeadAngle, 0f) * Vector3.forward * arrowHeadLength);
        Gizmos.DrawLine(end, end + look * Quaternion.Euler(0f, 180f - arrowHeadAngle, 0f) * Vector3.forward * arrowHeadLength);
    }
}
