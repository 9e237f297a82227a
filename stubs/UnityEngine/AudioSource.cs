// Stand-in for UnityEngine.AudioSource: keeps its settings and a playhead that advances with Time.time; no sound.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        private AudioClip m_clip;
        private bool m_playing;
        private int m_startSample;   // playhead when playback (re)started or was set
        private float m_startTime;   // Time.time at that moment

        public AudioClip clip { get { return m_clip; } set { Stop(); m_clip = value; } }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public float spatialBlend { get; set; }

        private long Played { get { return m_startSample + (long)((Time.time - m_startTime) * m_clip.frequency); } }

        public bool isPlaying { get { return m_playing && m_clip != null && (loop || Played < m_clip.samples); } }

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

        // Plays from the current playhead (0 after Stop, where Pause left it, or as set).
        public void Play()
        {
            if (m_clip == null) return;
            timeSamples = isPlaying ? 0 : timeSamples;
            m_playing = true;
        }

        public void Pause()
        {
            if (!m_playing) return;
            timeSamples = timeSamples;
            m_playing = false;
        }

        public void Stop()
        {
            m_playing = false;
            m_startSample = 0;
        }
    }
}
