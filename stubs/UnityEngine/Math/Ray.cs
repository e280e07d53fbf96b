// Stand-in for the Unity engine (UnityEngine.dll): Ray.
namespace UnityEngine
{
    /// <summary>
    /// Normalizes direction when built or set, like Unity.
    /// </summary>
    public struct Ray
    {
        private Vector3 o;
        private Vector3 d;

        public Ray(Vector3 origin, Vector3 direction)
        {
            o = origin; d = direction.normalized;
        }

        public Vector3 origin { get { return o; } set { o = value; } }
        public Vector3 direction { get { return d; } set { d = value.normalized; } }

        public override string ToString() { return "Origin: " + o + ", Dir: " + d; }
    }
}
