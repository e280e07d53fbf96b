// Stand-in for the Unity engine (UnityEngine.dll): lights, meshes, render settings, Graphics and Gizmos (nothing is drawn).
namespace UnityEngine
{
    public class Light : Behaviour
    {
        public Color color = Color.white;
        public int cullingMask = -1;
    }

    public class Mesh : Object
    {
        public Vector2[] uv = new Vector2[0];
    }

    public class MeshFilter : Component
    {
        public Mesh mesh = new Mesh();
    }

    public static class RenderSettings
    {
        public static Color ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
    }

    public static class Graphics
    {
        /// <summary>
        /// Copies nothing; Unity draws source into dest through the material.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1)
        {
        }
    }

    public static class Gizmos
    {
        public static Color color = Color.white;

        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }
    }
}
