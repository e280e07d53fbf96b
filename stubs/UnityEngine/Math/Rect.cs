// Stand-in for the Unity engine (UnityEngine.dll): Rect.
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// Stores x, y, width and height; Contains includes the low edges and excludes the high ones,
    /// as in Unity.
    /// </summary>
    public struct Rect : IEquatable<Rect>
    {
        private float mx, my, mw, mh;

        public Rect(float x, float y, float width, float height)
        {
            mx = x; my = y; mw = width; mh = height;
        }

        public float x { get { return mx; } set { mx = value; } }
        public float y { get { return my; } set { my = value; } }
        public float width { get { return mw; } set { mw = value; } }
        public float height { get { return mh; } set { mh = value; } }

        public bool Contains(Vector2 p)
        {
            return p.x >= mx && p.x < mx + mw && p.y >= my && p.y < my + mh;
        }

        public bool Contains(Vector3 p)
        {
            return Contains((Vector2)p);
        }

        public static bool operator ==(Rect a, Rect b) { return a.Equals(b); }
        public static bool operator !=(Rect a, Rect b) { return !a.Equals(b); }
        public bool Equals(Rect o) { return mx == o.mx && my == o.my && mw == o.mw && mh == o.mh; }
        public override bool Equals(object o) { return o is Rect r && Equals(r); }
        public override int GetHashCode() { return HashCode.Combine(mx, my, mw, mh); }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", mx, my, mw, mh);
        }
    }
}
