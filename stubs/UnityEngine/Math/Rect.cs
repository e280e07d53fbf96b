// Stand-in for the Unity engine (UnityEngine.dll): Rect.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Rect : IEquatable<Rect>
    {
        private float mx, my, mw, mh;

        public Rect(float x, float y, float width, float height)
        {
            mx = x; my = y; mw = width; mh = height;
        }

        public Rect(Vector2 position, Vector2 size)
        {
            mx = position.x; my = position.y; mw = size.x; mh = size.y;
        }

        public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax)
        {
            return new Rect(xmin, ymin, xmax - xmin, ymax - ymin);
        }

        public float x { get { return mx; } set { mx = value; } }
        public float y { get { return my; } set { my = value; } }
        public float width { get { return mw; } set { mw = value; } }
        public float height { get { return mh; } set { mh = value; } }
        public Vector2 position { get { return new Vector2(mx, my); } set { mx = value.x; my = value.y; } }
        public Vector2 size { get { return new Vector2(mw, mh); } set { mw = value.x; mh = value.y; } }
        public Vector2 center { get { return new Vector2(mx + mw / 2f, my + mh / 2f); } set { mx = value.x - mw / 2f; my = value.y - mh / 2f; } }
        public Vector2 min { get { return new Vector2(xMin, yMin); } }
        public Vector2 max { get { return new Vector2(xMax, yMax); } }
        public float xMin { get { return mx; } set { float m = xMax; mx = value; mw = m - mx; } }
        public float yMin { get { return my; } set { float m = yMax; my = value; mh = m - my; } }
        public float xMax { get { return mx + mw; } set { mw = value - mx; } }
        public float yMax { get { return my + mh; } set { mh = value - my; } }

        public bool Contains(Vector2 p)
        {
            return p.x >= xMin && p.x < xMax && p.y >= yMin && p.y < yMax;
        }

        public bool Contains(Vector3 p)
        {
            return Contains((Vector2)p);
        }

        public bool Overlaps(Rect o)
        {
            return o.xMax > xMin && o.xMin < xMax && o.yMax > yMin && o.yMin < yMax;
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
