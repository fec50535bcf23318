// Stand-in for the engine's audio: clips with a length, sources that keep their settings and time
// their playing on AudioSettings.dspTime; nothing is heard.
using System;

namespace UnityEngine
{
    public static class AudioSettings
    {
        /// <summary>The audio clock in seconds: the unscaled game clock.</summary>
        public static double dspTime { get { return Time.unscaledTime; } }
    }

    public sealed class AudioClip : Object
    {
        [SerializeField] int m_Samples;
        [SerializeField] int m_Channels;
        [SerializeField] int m_Frequency;

        AudioClip()
        {
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, m_Samples = lengthSamples, m_Channels = channels, m_Frequency = frequency };
        }

        public float length { get { return (float)m_Samples / m_Frequency; } }
    }

    public class AudioSource : Behaviour
    {
        [SerializeField] AudioClip m_Clip;
        [SerializeField] float m_Volume = 1f;
        [SerializeField] float m_Pitch = 1f;
        [SerializeField] bool m_Loop;
        [SerializeField] bool m_PlayOnAwake = true;
        [SerializeField] Audio.AudioMixerGroup m_OutputGroup;
        [SerializeField] float m_SpatialBlend;
        [SerializeField] float m_MinDistance = 1f;
        [SerializeField] float m_DopplerLevel = 1f;
        [SerializeField] float m_Spread;

        bool m_Playing;
        // Playback position m_AnchorPosition (seconds of clip) at dsp time m_AnchorDsp; it
        // advances at pitch from then on. Before a delayed start m_AnchorDsp is in the future.
        double m_AnchorDsp;
        double m_AnchorPosition;

        public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get { return m_OutputGroup; } set { m_OutputGroup = value; } }
        public float spatialBlend { get { return m_SpatialBlend; } set { m_SpatialBlend = value; } }
        public float minDistance { get { return m_MinDistance; } set { m_MinDistance = value; } }
        public float dopplerLevel { get { return m_DopplerLevel; } set { m_DopplerLevel = value; } }
        public float spread { get { return m_Spread; } set { m_Spread = value; } }

        public float pitch
        {
            get { return m_Pitch; }
            set
            {
                double now = AudioSettings.dspTime;
                if (m_Playing && now > m_AnchorDsp)
                {
                    m_AnchorPosition = Position(now);
                    m_AnchorDsp = now;
                }
                m_Pitch = value;
            }
        }

        double Position(double now)
        {
            return m_AnchorPosition + Math.Max(0.0, now - m_AnchorDsp) * m_Pitch;
        }

        /// <summary>
        /// True from a play call (scheduled and delayed ones included) until the clip has played
        /// to its end at the source's pitch, or until Stop; a looping clip plays on.
        /// </summary>
        public bool isPlaying
        {
            get { return m_Playing && m_Clip != null && (m_Loop || Position(AudioSettings.dspTime) < m_Clip.length); }
        }

        /// <summary>Playback position in seconds within the clip.</summary>
        public float time
        {
            get
            {
                if (!isPlaying)
                    return 0f;
                double position = Position(AudioSettings.dspTime);
                return (float)(m_Loop ? position % m_Clip.length : position);
            }
        }

        public void Play()
        {
            PlayScheduled(AudioSettings.dspTime);
        }

        public void PlayDelayed(float delay)
        {
            PlayScheduled(AudioSettings.dspTime + delay);
        }

        public void PlayScheduled(double time)
        {
            if (m_Clip == null)
                return;
            m_Playing = true;
            m_AnchorDsp = time;
            m_AnchorPosition = 0.0;
        }

        public void Stop()
        {
            m_Playing = false;
        }

        void OnEnable()
        {
            if (m_PlayOnAwake)
                Play();
        }

        void OnDisable()
        {
            Stop();
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }

    /// <summary>Keeps the exposed parameters set on it.</summary>
    public class AudioMixer : Object
    {
        readonly System.Collections.Generic.Dictionary<string, float> m_Parameters = new System.Collections.Generic.Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            m_Parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            return m_Parameters.TryGetValue(name, out value);
        }
    }
}
