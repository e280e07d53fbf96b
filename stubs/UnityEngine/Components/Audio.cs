// Stand-in for the Unity engine (UnityEngine.dll): audio clips, sources and the listener (silent, keeping their state).
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length;
        public int samples;
        public int channels = 1;
        public int frequency = 44100;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool mute;
        public bool playOnAwake = true;
        public AudioClip lastOneShot;
        private bool playing;
        private bool paused;
        private float startTime;
        private float pausedAt;

        private float Elapsed
        {
            get { return paused ? pausedAt : (Time.time - startTime) * Mathf.Abs(pitch); }
        }

        public bool isPlaying
        {
            get
            {
                if (playing && !paused && !loop && clip != null && clip.length > 0f && Elapsed >= clip.length)
                {
                    playing = false;
                }
                return playing && !paused;
            }
        }

        public float time
        {
            get
            {
                if (!playing)
                {
                    return 0f;
                }
                float t = Elapsed;
                return clip != null && clip.length > 0f && loop ? t % clip.length : t;
            }
            set { startTime = Time.time - value; pausedAt = value; }
        }

        public void Play()
        {
            playing = true;
            paused = false;
            startTime = Time.time;
        }

        public void PlayDelayed(float delay)
        {
            Play();
            startTime += delay;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            lastOneShot = clip;
        }

        public void Stop()
        {
            playing = false;
            paused = false;
        }

        public void Pause()
        {
            if (playing && !paused)
            {
                pausedAt = Elapsed;
                paused = true;
            }
        }

        public void UnPause()
        {
            if (paused)
            {
                paused = false;
                startTime = Time.time - pausedAt;
            }
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume = 1f;
        public static bool pause;
    }
}
