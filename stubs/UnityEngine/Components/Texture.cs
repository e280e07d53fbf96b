// Stand-in for the Unity engine (UnityEngine.dll): textures, render textures and sprites (blank placeholders keeping their sizes).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32 = 4
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        RGB565 = 4
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public TextureWrapMode wrapMode;
    }

    public class Texture2D : Texture
    {
        public TextureFormat format = TextureFormat.RGBA32;

        public Texture2D()
        {
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.width = width;
            this.height = height;
            this.format = format;
        }
    }

    public class RenderTexture : Texture
    {
        public int depth;
        public RenderTextureFormat format;
        private static readonly List<RenderTexture> pool = new List<RenderTexture>();

        public RenderTexture()
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            foreach (RenderTexture t in pool)
            {
                if (t.width == width && t.height == height && t.depth == depthBuffer && t.format == format)
                {
                    pool.Remove(t);
                    return t;
                }
            }
            return new RenderTexture(width, height, depthBuffer, format);
        }

        /// <summary>
        /// Released textures stay pooled for good, while Unity frees those left unused for a few
        /// frames.
        /// </summary>
        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null && !pool.Contains(temp))
            {
                pool.Add(temp);
            }
        }

        public void DiscardContents()
        {
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public Rect rect;

        public Bounds bounds
        {
            // Fixed at 100 pixels per unit and a centred pivot, unlike Unity's per-sprite values:
            // a 200x100 rect gives a 2x1 box.
            get { return new Bounds(Vector3.zero, new Vector3(rect.width / 100f, rect.height / 100f, 0f)); }
        }
    }
}
