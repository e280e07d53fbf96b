// Stand-in for the Unity engine (UnityEngine.dll): textures, render textures and sprites (blank placeholders keeping their sizes).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp
    }

    public enum FilterMode
    {
        Point,
        Bilinear,
        Trilinear
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Depth = 1,
        RGB565 = 4,
        Default = 7
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public TextureWrapMode wrapMode;
        public FilterMode filterMode = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        public TextureFormat format = TextureFormat.RGBA32;

        public Texture2D()
        {
        }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
            : this(width, height)
        {
            this.format = format;
        }
    }

    public class RenderTexture : Texture
    {
        public int depth;
        public RenderTextureFormat format;
        public static RenderTexture active;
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
        public Vector2 pivot;

        public Bounds bounds
        {
            get { return new Bounds(Vector3.zero, new Vector3(rect.width / 100f, rect.height / 100f, 0f)); }
        }
    }
}
