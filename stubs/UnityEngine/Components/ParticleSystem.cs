// Stand-in for the Unity engine (UnityEngine.dll): ParticleSystem, playing by the game clock (play on awake, loop, duration) and keeping its particles.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace
    {
        Local,
        World
    }

    public class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 position;
        }

        public bool playOnAwake = true;
        public bool loop = true;
        public float duration = 5f;
        public float startLifetime = 5f;
        public float startSize = 1f;
        public bool enableEmission = true;
        public float playbackSpeed = 1f;
        public int maxParticles = 1000;
        public ParticleSystemSimulationSpace simulationSpace;
        private Particle[] particles = new Particle[0];
        private bool awoken;
        private bool playing;
        private bool paused;
        private float startTime;
        private float pausedAt;
        private float aliveUntil = float.NegativeInfinity;

        /// <summary>
        /// playOnAwake takes effect only on the first query of this system, so its clock starts
        /// then and not when the object wakes as in Unity.
        /// </summary>
        private void Wake()
        {
            if (!awoken)
            {
                awoken = true;
                if (playOnAwake)
                {
                    playing = true;
                    startTime = Time.time;
                }
            }
        }

        private float Elapsed
        {
            get { return paused ? pausedAt : (Time.time - startTime) * playbackSpeed; }
        }

        public bool isPlaying
        {
            get
            {
                Wake();
                if (playing && !paused && !loop && Elapsed >= duration + startLifetime)
                {
                    playing = false;
                }
                return playing && !paused;
            }
        }

        public bool isPaused
        {
            get { Wake(); return paused; }
        }

        public float time
        {
            get
            {
                if (!isPlaying && !paused)
                {
                    return 0f;
                }
                float t = Elapsed;
                return loop ? t % duration : Math.Min(t, duration);
            }
            set { Wake(); startTime = Time.time - value / playbackSpeed; pausedAt = value; }
        }

        public int particleCount
        {
            // No particle is ever emitted: the count is only what SetParticles last stored, while
            // Unity counts the particles it emits.
            get { return particles.Length; }
        }

        private List<ParticleSystem> Systems(bool withChildren)
        {
            List<ParticleSystem> list = new List<ParticleSystem>();
            list.Add(this);
            if (withChildren)
            {
                foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>())
                {
                    if (ps != this)
                    {
                        list.Add(ps);
                    }
                }
            }
            foreach (ParticleSystem ps in list)
            {
                ps.Wake();
            }
            return list;
        }

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                if (ps.paused)
                {
                    ps.paused = false;
                    ps.startTime = Time.time - ps.pausedAt / ps.playbackSpeed;
                }
                else if (!ps.isPlaying)
                {
                    ps.playing = true;
                    ps.startTime = Time.time;
                }
            }
        }

        public void Stop(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                if (ps.isPlaying || ps.paused)
                {
                    ps.aliveUntil = Time.time + ps.startLifetime;
                }
                ps.playing = false;
                ps.paused = false;
            }
        }

        public void Pause(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                if (ps.isPlaying)
                {
                    ps.pausedAt = ps.Elapsed;
                    ps.paused = true;
                }
            }
        }

        public void Clear(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.particles = new Particle[0];
                ps.aliveUntil = float.NegativeInfinity;
            }
        }

        public bool IsAlive(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                if (ps.isPlaying || ps.paused || ps.particles.Length > 0 || Time.time < ps.aliveUntil)
                {
                    return true;
                }
            }
            return false;
        }

        public int GetParticles(Particle[] buffer)
        {
            int n = Math.Min(buffer.Length, particles.Length);
            Array.Copy(particles, buffer, n);
            return n;
        }

        public void SetParticles(Particle[] buffer, int size)
        {
            particles = new Particle[Math.Min(size, maxParticles)];
            Array.Copy(buffer, particles, particles.Length);
        }
    }
}
