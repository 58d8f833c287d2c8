// A plain stand-in for Unity's AudioSource: settings and play state only, no sound. A clip plays for its
// length on scaled time, faster or slower with the pitch; a looping clip plays until stopped.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private bool m_Loop;
        [SerializeField] private float m_Volume = 1f;
        [SerializeField] private float m_Pitch = 1f;
        [SerializeField] private int m_Priority = 128;
        [SerializeField] private float m_SpatialBlend;
        [SerializeField] private float m_MinDistance = 1f;
        [SerializeField] private float m_MaxDistance = 500f;
        [SerializeField] private float m_Spread;

        private bool playing;
        private bool paused;
        private float position;
        private float clock;
        // Seconds of clip left for each one-shot still sounding.
        private readonly List<float> oneShots = new List<float>();

        public AudioClip clip
        {
            get => m_Clip;
            set => m_Clip = value;
        }

        public bool playOnAwake
        {
            get => m_PlayOnAwake;
            set => m_PlayOnAwake = value;
        }

        public bool loop
        {
            get => m_Loop;
            set => m_Loop = value;
        }

        public float volume
        {
            get => m_Volume;
            set => m_Volume = Mathf.Clamp01(value);
        }

        public float pitch
        {
            get => m_Pitch;
            set
            {
                Advance();
                m_Pitch = Mathf.Clamp(value, -3f, 3f);
            }
        }

        public int priority
        {
            get => m_Priority;
            set => m_Priority = Mathf.Clamp(value, 0, 256);
        }

        public float spatialBlend
        {
            get => m_SpatialBlend;
            set => m_SpatialBlend = Mathf.Clamp01(value);
        }

        public float minDistance
        {
            get => m_MinDistance;
            set => m_MinDistance = Mathf.Max(value, 0f);
        }

        public float maxDistance
        {
            get => m_MaxDistance;
            set => m_MaxDistance = Mathf.Max(value, 0f);
        }

        public float spread
        {
            get => m_Spread;
            set => m_Spread = Mathf.Clamp(value, 0f, 360f);
        }

        // Seconds into the clip.
        public float time
        {
            get
            {
                Advance();
                return position;
            }
            set
            {
                Advance();
                position = value;
            }
        }

        public bool isPlaying
        {
            get
            {
                Advance();
                return !paused && (playing || oneShots.Count > 0);
            }
        }

        // A disabled source or one without a clip does not play, as in Unity.
        public void Play()
        {
            Advance();
            if (!isActiveAndEnabled || m_Clip == null)
            {
                return;
            }
            playing = true;
            paused = false;
            position = 0f;
        }

        public void Stop()
        {
            playing = false;
            paused = false;
            position = 0f;
            oneShots.Clear();
        }

        public void Pause()
        {
            Advance();
            paused = playing || oneShots.Count > 0;
        }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);

        /// <summary>
        /// volumeScale is ignored in this stub, while in Unity it scales the one-shot's volume.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            Advance();
            if (!isActiveAndEnabled || clip == null)
            {
                return;
            }
            oneShots.Add(clip.length);
        }

        internal override void Enable()
        {
            base.Enable();
            if (m_PlayOnAwake)
            {
                Play();
            }
        }

        internal override void Disable()
        {
            Stop();
            base.Disable();
        }

        // Runs the clip and the one-shots on by the scaled time since the last look.
        private void Advance()
        {
            // Playback follows Time.frameTime here, so a slowed or zero Time.timeScale slows or
            // holds clips. Unity's audio runs on its own clock and is not slowed by
            // Time.timeScale.
            float now = Time.frameTime;
            // A negative pitch still moves the clip forward here, by its size. In Unity a negative
            // pitch plays the clip backwards.
            float played = Mathf.Max(0f, now - clock) * Mathf.Abs(m_Pitch);
            clock = now;
            if (paused || played <= 0f)
            {
                return;
            }
            if (playing)
            {
                position += played;
                float length = m_Clip != null ? m_Clip.length : 0f;
                if (position >= length)
                {
                    if (m_Loop && length > 0f)
                    {
                        position %= length;
                    }
                    else
                    {
                        playing = false;
                        position = 0f;
                    }
                }
            }
            for (int i = oneShots.Count - 1; i >= 0; i--)
            {
                oneShots[i] -= played;
                if (oneShots[i] <= 0f)
                {
                    oneShots.RemoveAt(i);
                }
            }
        }
    }
}
