// Stand-in for the Unity engine (UnityEngine.dll): Renderer and its kinds, keeping their materials.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On
    }
}

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;
        public int sortingOrder;
        public string sortingLayerName = "Default";
        public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;
        private Material[] shared = new Material[] { new Material() };
        private bool instanced;

        public Material sharedMaterial
        {
            get { return shared.Length > 0 ? shared[0] : null; }
            set
            {
                if (shared.Length == 0)
                {
                    shared = new Material[1];
                }
                shared[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])shared.Clone(); }
            set { shared = value == null ? new Material[0] : (Material[])value.Clone(); instanced = false; }
        }

        public Material material
        {
            get { return materials.Length > 0 ? shared[0] : null; }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get
            {
                if (!instanced)
                {
                    for (int i = 0; i < shared.Length; i++)
                    {
                        if (shared[i] != null)
                        {
                            shared[i] = new Material(shared[i]);
                        }
                    }
                    instanced = true;
                }
                return (Material[])shared.Clone();
            }
            set { sharedMaterials = value; instanced = true; }
        }

        public Bounds bounds
        {
            get { return new Bounds(transform.position, Vector3.zero); }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
    }

    public class ParticleSystemRenderer : Renderer
    {
        public float lengthScale = 2f;
        public float velocityScale;
    }

    public class LineRenderer : Renderer
    {
        public bool useWorldSpace = true;
        public float startWidth = 1f;
        public float endWidth = 1f;
        public Color startColor = Color.white;
        public Color endColor = Color.white;
        private readonly List<Vector3> points = new List<Vector3>();

        public int positionCount
        {
            get { return points.Count; }
            set
            {
                while (points.Count < value)
                {
                    points.Add(Vector3.zero);
                }
                if (points.Count > value)
                {
                    points.RemoveRange(value, points.Count - value);
                }
            }
        }

        public void SetVertexCount(int count)
        {
            positionCount = count;
        }

        public void SetPosition(int index, Vector3 position)
        {
            points[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            return points[index];
        }

        public void SetWidth(float start, float end)
        {
            startWidth = start;
            endWidth = end;
        }

        public void SetColors(Color start, Color end)
        {
            startColor = start;
            endColor = end;
        }
    }
}
