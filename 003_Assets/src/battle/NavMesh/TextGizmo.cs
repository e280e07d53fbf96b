// Gizmo helper: a text label at a world position (gizmos are editor drawing; the stand-in engine draws nothing).
using UnityEngine;

public static class TextGizmo
{
    public static void Draw(Vector3 position, string text)
    {
    }
}
