// Stand-in for the Unity engine (UnityEngine.dll): Matrix4x4 (column vectors, as Unity).
using System;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public struct Matrix4x4
    {
        public float m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33;

        public float this[int row, int column]
        {
            get { return Unsafe.Add(ref m00, Idx(row, column)); }
            set { Unsafe.Add(ref m00, Idx(row, column)) = value; }
        }

        private static int Idx(int r, int c)
        {
            if ((uint)r > 3 || (uint)c > 3) throw new IndexOutOfRangeException();
            return r * 4 + c;
        }

        public static Matrix4x4 zero { get { return new Matrix4x4(); } }

        public static Matrix4x4 identity
        {
            get
            {
                Matrix4x4 m = new Matrix4x4();
                m[0, 0] = m[1, 1] = m[2, 2] = m[3, 3] = 1f;
                return m;
            }
        }

        public Vector4 GetRow(int r) { return new Vector4(this[r, 0], this[r, 1], this[r, 2], this[r, 3]); }
        public Vector4 GetColumn(int c) { return new Vector4(this[0, c], this[1, c], this[2, c], this[3, c]); }

        public void SetRow(int r, Vector4 x)
        {
            this[r, 0] = x.x; this[r, 1] = x.y; this[r, 2] = x.z; this[r, 3] = x.w;
        }

        public void SetColumn(int c, Vector4 x)
        {
            this[0, c] = x.x; this[1, c] = x.y; this[2, c] = x.z; this[3, c] = x.w;
        }

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
        {
            Matrix4x4 m = new Matrix4x4();
            for (int r = 0; r < 4; r++)
            {
                for (int c = 0; c < 4; c++)
                {
                    m[r, c] = a[r, 0] * b[0, c] + a[r, 1] * b[1, c] + a[r, 2] * b[2, c] + a[r, 3] * b[3, c];
                }
            }
            return m;
        }

        public static Vector4 operator *(Matrix4x4 a, Vector4 x)
        {
            return new Vector4(
                a[0, 0] * x.x + a[0, 1] * x.y + a[0, 2] * x.z + a[0, 3] * x.w,
                a[1, 0] * x.x + a[1, 1] * x.y + a[1, 2] * x.z + a[1, 3] * x.w,
                a[2, 0] * x.x + a[2, 1] * x.y + a[2, 2] * x.z + a[2, 3] * x.w,
                a[3, 0] * x.x + a[3, 1] * x.y + a[3, 2] * x.z + a[3, 3] * x.w);
        }

        public Vector3 MultiplyPoint(Vector3 p)
        {
            Vector4 r = this * new Vector4(p.x, p.y, p.z, 1f);
            return r.w != 0f ? (Vector3)r / r.w : (Vector3)r;
        }

        public Vector3 MultiplyPoint3x4(Vector3 p)
        {
            return this * new Vector4(p.x, p.y, p.z, 1f);
        }

        public Vector3 MultiplyVector(Vector3 p)
        {
            return this * new Vector4(p.x, p.y, p.z, 0f);
        }

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            Matrix4x4 m = identity;
            Vector3 cx = q * new Vector3(s.x, 0f, 0f), cy = q * new Vector3(0f, s.y, 0f), cz = q * new Vector3(0f, 0f, s.z);
            m.SetColumn(0, cx);
            m.SetColumn(1, cy);
            m.SetColumn(2, cz);
            m.SetColumn(3, new Vector4(pos.x, pos.y, pos.z, 1f));
            return m;
        }

        public Matrix4x4 inverse
        {
            get
            {
                float[] a = new float[32];
                for (int r = 0; r < 4; r++)
                {
                    for (int c = 0; c < 4; c++)
                    {
                        a[r * 8 + c] = this[r, c];
                    }
                    a[r * 8 + 4 + r] = 1f;
                }
                for (int c = 0; c < 4; c++)
                {
                    int p = c;
                    for (int r = c + 1; r < 4; r++)
                    {
                        if (Math.Abs(a[r * 8 + c]) > Math.Abs(a[p * 8 + c])) p = r;
                    }
                    if (Math.Abs(a[p * 8 + c]) < 1e-12f)
                    {
                        return zero;
                    }
                    for (int k = 0; k < 8; k++)
                    {
                        float t = a[c * 8 + k]; a[c * 8 + k] = a[p * 8 + k]; a[p * 8 + k] = t;
                    }
                    float d = a[c * 8 + c];
                    for (int k = 0; k < 8; k++) a[c * 8 + k] /= d;
                    for (int r = 0; r < 4; r++)
                    {
                        if (r == c) continue;
                        float f = a[r * 8 + c];
                        for (int k = 0; k < 8; k++) a[r * 8 + k] -= f * a[c * 8 + k];
                    }
                }
                Matrix4x4 m = new Matrix4x4();
                for (int r = 0; r < 4; r++)
                {
                    for (int c = 0; c < 4; c++)
                    {
                        m[r, c] = a[r * 8 + 4 + c];
                    }
                }
                return m;
            }
        }
    }
}
