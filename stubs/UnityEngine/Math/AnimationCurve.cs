// Stand-in for the Unity engine (UnityEngine.dll): AnimationCurve and Keyframe (hermite between keys, clamped outside).
using System;

namespace UnityEngine
{
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value)
        {
            this.time = time; this.value = value; inTangent = 0f; outTangent = 0f;
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        private Keyframe[] k;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public Keyframe[] keys
        {
            get { return (Keyframe[])k.Clone(); }
            set
            {
                k = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
                Array.Sort(k, (a, b) => a.time.CompareTo(b.time));
            }
        }

        /// <summary>
        /// Outside the first and last key this always returns the end key's value; Unity's curve
        /// does so only under its default clamp wrap mode.
        /// </summary>
        public float Evaluate(float t)
        {
            if (k.Length == 0) return 0f;
            if (t <= k[0].time) return k[0].value;
            int n = k.Length - 1;
            if (t >= k[n].time) return k[n].value;
            int i = 0;
            while (t > k[i + 1].time) i++;
            Keyframe a = k[i], b = k[i + 1];
            float dt = b.time - a.time;
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            float s = (t - a.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * dt * a.outTangent
                + (3f * s2 - 2f * s3) * b.value + (s3 - s2) * dt * b.inTangent;
        }
    }
}
