// Stand-in for the Unity engine (UnityEngine.dll): Bounds (axis-aligned box).
using System;

namespace UnityEngine
{
    /// <summary>
    /// Keeps a box as its center and half-size, and derives size, min and max from them as Unity's
    /// Bounds does.
    /// </summary>
    public struct Bounds : IEquatable<Bounds>
    {
        private Vector3 c;
        private Vector3 e;

        public Bounds(Vector3 center, Vector3 size)
        {
            c = center; e = size * 0.5f;
        }

        public Vector3 center { get { return c; } set { c = value; } }
        public Vector3 size { get { return e * 2f; } set { e = value * 0.5f; } }
        public Vector3 extents { get { return e; } set { e = value; } }
        public Vector3 min { get { return c - e; } set { SetMinMax(value, max); } }
        public Vector3 max { get { return c + e; } set { SetMinMax(min, value); } }

        public void SetMinMax(Vector3 mn, Vector3 mx)
        {
            e = (mx - mn) * 0.5f;
            c = mn + e;
        }

        public void Encapsulate(Vector3 p)
        {
            Vector3 mn = min, mx = max;
            SetMinMax(new Vector3(Math.Min(mn.x, p.x), Math.Min(mn.y, p.y), Math.Min(mn.z, p.z)),
                new Vector3(Math.Max(mx.x, p.x), Math.Max(mx.y, p.y), Math.Max(mx.z, p.z)));
        }

        public void Encapsulate(Bounds b)
        {
            Encapsulate(b.min);
            Encapsulate(b.max);
        }

        public bool Contains(Vector3 p)
        {
            Vector3 mn = min, mx = max;
            return p.x >= mn.x && p.x <= mx.x && p.y >= mn.y && p.y <= mx.y && p.z >= mn.z && p.z <= mx.z;
        }

        public bool Intersects(Bounds b)
        {
            Vector3 mn = min, mx = max, bn = b.min, bx = b.max;
            return mn.x <= bx.x && mx.x >= bn.x && mn.y <= bx.y && mx.y >= bn.y && mn.z <= bx.z && mx.z >= bn.z;
        }

        public static bool operator ==(Bounds a, Bounds b) { return a.c == b.c && a.e == b.e; }
        public static bool operator !=(Bounds a, Bounds b) { return !(a == b); }
        public bool Equals(Bounds o) { return c.Equals(o.c) && e.Equals(o.e); }
        public override bool Equals(object o) { return o is Bounds b && Equals(b); }
        public override int GetHashCode() { return HashCode.Combine(c, e); }

        public override string ToString()
        {
            return "Center: " + c + ", Extents: " + e;
        }
    }
}
