// Stands in for AVPro Video's MediaPlayer (a video player: plain). It decodes and shows nothing:
// it keeps the media path, volume and loop setting, and its playback clock runs with the frame
// loop while playing. The media's length is not known (0), as for a stream.
using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
    public class MediaPlayer : MonoBehaviour, IMediaControl, IMediaInfo
    {
        public bool Loop;
        public bool AutoStart = true;
        public float AudioVolume = 1f;

        private bool playing, paused;
        private double time;

        public string MediaPath { get; private set; }
        public IMediaControl Control { get { return this; } }
        public IMediaInfo Info { get { return this; } }

        public bool OpenMedia(MediaPathType pathType, string path, bool autoPlay = true)
        {
            MediaPath = path;
            time = 0;
            playing = paused = false;
            if (autoPlay) Play();
            return !string.IsNullOrEmpty(path);
        }

        public void Play()
        {
            playing = true;
            paused = false;
        }

        public void SeekToLiveTime(double offset = 0.0)
        {
            time = System.Math.Max(0, GetDuration() - offset);
        }

        public bool IsPlaying() { return playing; }
        public bool IsPaused() { return paused; }
        public double GetCurrentTime() { return time; }
        public double GetDuration() { return 0; }
        public void Seek(double seconds) { time = System.Math.Max(0, seconds); }
        public void Rewind() { time = 0; }

        public void Pause()
        {
            if (!playing) return;
            playing = false;
            paused = true;
        }

        public void Stop()
        {
            playing = paused = false;
        }

        private void Start()
        {
            if (AutoStart && !string.IsNullOrEmpty(MediaPath)) Play();
        }

        private void Update()
        {
            if (playing) time += Time.deltaTime;
        }
    }
}
