// Stand-in for the Unity engine (UnityEngine.dll): Animator, playing named states by the game clock and keeping its parameters.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        public int fullPathHash;
        public int shortNameHash;
        public float normalizedTime;
        public bool loop;

        public bool IsName(string name)
        {
            int h = Animator.StringToHash(name);
            return h == fullPathHash || h == shortNameHash;
        }
    }

    public class Animator : Behaviour
    {
        private static readonly Dictionary<int, string> names = new Dictionary<int, string>();
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        private int fullHash = StringToHash("");
        private int shortHash = StringToHash("");
        private float stateStart;
        private float stateOffset;
        private float playSpeed = 1f;

        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name)
            {
                h = (h ^ c) * 16777619;
            }
            names[(int)h] = name;
            return (int)h;
        }

        public float speed
        {
            get { return playSpeed; }
            set
            {
                stateOffset = NormalizedTime;
                stateStart = Time.time;
                playSpeed = value;
            }
        }

        private float NormalizedTime
        {
            get { return stateOffset + (Time.time - stateStart) * playSpeed; }
        }

        /// <summary>
        /// Unlike Unity, the layer is ignored, a name without a dot counts as a Base Layer state,
        /// and the default time 0 restarts a state that is already playing.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
        {
            fullHash = StringToHash(stateName.Contains(".") ? stateName : "Base Layer." + stateName);
            shortHash = StringToHash(stateName.Substring(stateName.LastIndexOf('.') + 1));
            stateOffset = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
            stateStart = Time.time;
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f)
        {
            string n;
            if (names.TryGetValue(stateNameHash, out n))
            {
                Play(n, layer, normalizedTime);
                return;
            }
            fullHash = shortHash = stateNameHash;
            stateOffset = normalizedTime;
            stateStart = Time.time;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            AnimatorStateInfo info = new AnimatorStateInfo();
            info.fullPathHash = fullHash;
            info.shortNameHash = shortHash;
            info.normalizedTime = NormalizedTime;
            return info;
        }

        /// <summary>
        /// Parameters are only stored; unlike in Unity, no transition ever reads them.
        /// </summary>
        public void SetBool(string name, bool value) { parameters[name] = value; }
        public void SetFloat(string name, float value) { parameters[name] = value; }
        public void SetTrigger(string name) { parameters[name] = true; }
    }
}
