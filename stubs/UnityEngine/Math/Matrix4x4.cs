// Stand-in for the Unity engine (UnityEngine.dll): Matrix4x4.
using System;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public struct Matrix4x4
    {
        /// <summary>
        /// Fields run row by row, unlike Unity's column-major layout; this[row, column] picks the
        /// same element.
        /// </summary>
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

        public static Matrix4x4 identity
        {
            get
            {
                Matrix4x4 m = new Matrix4x4();
                m[0, 0] = m[1, 1] = m[2, 2] = m[3, 3] = 1f;
                return m;
            }
        }

        public void SetRow(int r, Vector4 x)
        {
            this[r, 0] = x.x; this[r, 1] = x.y; this[r, 2] = x.z; this[r, 3] = x.w;
        }
    }
}
