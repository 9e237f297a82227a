// Stand-in for UnityEngine.AudioSource: keeps its settings and a playhead that advances with Time.time; no sound.
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        private AudioClip m_clip;
        private bool m_playing;
        private int m_startSample;   // playhead when playback (re)started or was set
        private float m_startTime;   // Time.time at that moment
        private float m_oneShotEnd;  // Time.time when the last PlayOneShot ends
        private bool m_paused;

        public AudioClip clip { get { return m_clip; } set { Stop(); m_clip = value; } }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float maxDistance { get; set; } = 500f;
        private AudioMixerGroup m_OutputAudioMixerGroup;
        public AudioMixerGroup outputAudioMixerGroup { get { return m_OutputAudioMixerGroup; } set { m_OutputAudioMixerGroup = value; } }

        private long Played { get { return m_startSample + (long)((Time.time - m_startTime) * m_clip.frequency); } }

        public bool isPlaying { get { return m_playing && m_clip != null && (loop || Played < m_clip.samples) || Time.time < m_oneShotEnd; } }

        public int timeSamples
        {
            get
            {
                if (m_clip == null) return 0;
                if (!m_playing) return m_startSample;
                if (loop) return (int)(Played % m_clip.samples);
                return Played < m_clip.samples ? (int)Played : 0;
            }
            set { m_startSample = m_clip == null ? 0 : value; m_startTime = Time.time; }
        }

        public float time
        {
            get { return m_clip == null ? 0f : (float)timeSamples / m_clip.frequency; }
            set { timeSamples = m_clip == null ? 0 : (int)(value * m_clip.frequency); }
        }

        // Plays from the current playhead (0 after Stop, where Pause left it, or as set).
        public void Play()
        {
            if (m_clip == null) return;
            timeSamples = m_playing && isPlaying ? 0 : timeSamples;
            m_playing = true;
            m_paused = false;
        }

        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }

        // Plays the clip once beside the source's own clip; isPlaying holds until it ends.
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip != null) m_oneShotEnd = Mathf.Max(m_oneShotEnd, Time.time + clip.length);
        }

        public void Pause()
        {
            if (!m_playing) return;
            timeSamples = timeSamples;
            m_playing = false;
            m_paused = true;
        }

        public void UnPause()
        {
            if (m_paused) Play();
        }

        public void Stop()
        {
            m_playing = m_paused = false;
            m_startSample = 0;
            m_oneShotEnd = 0f;
        }
    }
}
