// Stand-in for the Unity wiki editor gizmo helpers DrawArrow and TextGizmo (scene-view drawing: nothing to draw here).
using UnityEngine;

public static class DrawArrow
{
    public static void ForGizmo(Vector3 pos, Vector3 direction, float arrowHeadLength, float arrowHeadAngle)
    {
    }
}

public static class TextGizmo
{
    public static void Draw(Vector3 position, string text)
    {
    }
}
