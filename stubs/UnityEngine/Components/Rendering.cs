// Stand-in for the Unity engine (UnityEngine.dll): lights, meshes, render settings, Graphics and Gizmos (nothing is drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1f;
        public float range = 10f;
        public int cullingMask = -1;
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public int[] triangles = new int[0];
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh = new Mesh();

        public Mesh mesh
        {
            get { return sharedMesh; }
            set { sharedMesh = value; }
        }
    }

    public static class RenderSettings
    {
        public static Color ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
    }

    public static class Graphics
    {
        public static int blits;

        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1)
        {
            blits++;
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
