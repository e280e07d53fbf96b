// Stand-in for the Unity engine (UnityEngine.dll): Renderer and its kinds, keeping their materials.
using System;
using System.Runtime.CompilerServices;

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
        public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;
        private static readonly ConditionalWeakTable<Renderer, object> instanced = new ConditionalWeakTable<Renderer, object>();
        private Material[] shared = new Material[] { new Material() };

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
            set { shared = value == null ? new Material[0] : (Material[])value.Clone(); instanced.Remove(this); }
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
                object done;
                if (!instanced.TryGetValue(this, out done))
                {
                    for (int i = 0; i < shared.Length; i++)
                    {
                        if (shared[i] != null)
                        {
                            shared[i] = new Material(shared[i]);
                        }
                    }
                    instanced.AddOrUpdate(this, this);
                }
                return (Material[])shared.Clone();
            }
            set { sharedMaterials = value; instanced.AddOrUpdate(this, this); }
        }

        public Bounds bounds
        {
            // A zero-size box at the object's position; Unity's bounds enclose what is drawn.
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

        public void SetVertexCount(int count)
        {
        }

        public void SetPosition(int index, Vector3 position)
        {
        }

        public void SetWidth(float start, float end)
        {
        }

        public void SetColors(Color start, Color end)
        {
        }
    }
}
