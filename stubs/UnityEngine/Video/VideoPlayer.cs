// Stand-in for UnityEngine.Video.VideoPlayer: plays on the frame loop without decoding; time advances while playing
// and the prepare/start/loop events are raised as the engine raises them. The length is the clip's (a URL source
// has none known, so it plays on until stopped). (A MonoBehaviour here so the frame loop updates it.)
namespace UnityEngine.Video
{
    public class VideoPlayer : MonoBehaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);
        public delegate void FrameReadyEventHandler(VideoPlayer source, long frameIdx);
        public event EventHandler prepareCompleted;
        public event EventHandler started;
        public event EventHandler loopPointReached;
        public event EventHandler seekCompleted;
        public event ErrorEventHandler errorReceived;
        public event FrameReadyEventHandler frameReady;

        private bool preparing, prepared, playing, paused, startRaised;
        private double t;
        private readonly System.Collections.Generic.Dictionary<ushort, AudioSource> targets = new System.Collections.Generic.Dictionary<ushort, AudioSource>();
        private readonly System.Collections.Generic.Dictionary<ushort, bool> tracks = new System.Collections.Generic.Dictionary<ushort, bool>();

        public VideoSource source { get; set; } = VideoSource.VideoClip;
        public VideoClip clip { get; set; }
        public string url { get; set; } = "";
        public bool playOnAwake { get; set; } = true;
        public bool waitForFirstFrame { get; set; } = true;
        public bool isLooping { get; set; }
        public float playbackSpeed { get; set; } = 1f;
        public VideoRenderMode renderMode { get; set; } = VideoRenderMode.MaterialOverride;
        public RenderTexture targetTexture { get; set; }
        public Camera targetCamera { get; set; }
        public VideoAspectRatio aspectRatio { get; set; } = VideoAspectRatio.FitHorizontally;
        public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.Direct;
        public bool sendFrameReadyEvents { get; set; }
        public bool canSetTime { get { return true; } }
        public bool isPrepared { get { return prepared; } }
        public bool isPlaying { get { return playing && !paused; } }
        public Texture texture { get; private set; }
        public double length { get { return source == VideoSource.VideoClip && clip != null ? clip.length : 0d; } }
        public float frameRate { get { return clip != null ? (float)clip.frameRate : 30f; } }
        public ulong frameCount { get { return (ulong)(length * frameRate); } }
        public long frame { get { return (long)(t * frameRate); } set { time = value / frameRate; } }
        /// <summary>
        /// Setting time raises seekCompleted at once, before the setter returns, unlike Unity,
        /// where the seek completes later.
        /// </summary>
        public double time { get { return t; } set { t = value; seekCompleted?.Invoke(this); } }
        public uint width { get { return clip != null ? clip.width : 0u; } }
        public uint height { get { return clip != null ? clip.height : 0u; } }

        /// <summary>
        /// Track switches and audio targets are only stored in this stub and no audio goes to them,
        /// unlike Unity, which routes each track's sound.
        /// </summary>
        public void EnableAudioTrack(ushort trackIndex, bool enabled) { tracks[trackIndex] = enabled; }
        public void SetTargetAudioSource(ushort trackIndex, AudioSource source) { targets[trackIndex] = source; }

        private bool HasMedia { get { return source == VideoSource.VideoClip ? clip != null : !string.IsNullOrEmpty(url); } }
        public void Prepare() { if (!prepared) preparing = true; }
        public void Play()
        {
            if (!HasMedia) return;
            Prepare();
            playing = true; paused = false;
        }
        public void Pause() { if (playing) paused = true; else { Prepare(); playing = true; paused = true; } }
        public void Stop() { playing = paused = prepared = preparing = startRaised = false; t = 0d; texture = null; }

        private void Start() { if (playOnAwake) Play(); }
        private void Update()
        {
            if (preparing)
            {
                // Preparation here always ends in the first Update after Prepare, unlike Unity,
                // where it lasts as long as loading the media takes.
                preparing = false;
                if (!HasMedia) { errorReceived?.Invoke(this, "No video source"); return; }
                prepared = true;
                int w = width > 0 ? (int)width : 16, h = height > 0 ? (int)height : 16;
                texture = renderMode == VideoRenderMode.RenderTexture && targetTexture != null ? targetTexture : new RenderTexture(w, h, 0);
                prepareCompleted?.Invoke(this);
                return;
            }
            if (!prepared || !playing || paused) return;
            if (!startRaised) { startRaised = true; started?.Invoke(this); }
            t += Time.deltaTime * playbackSpeed;
            if (sendFrameReadyEvents) frameReady?.Invoke(this, frame);
            double len = length;
            if (len > 0 && t >= len)
            {
                loopPointReached?.Invoke(this);
                if (isLooping) t %= len; else { playing = false; t = len; }
            }
        }
    }

    public enum VideoSource { VideoClip, Url }
    public enum VideoRenderMode { CameraFarPlane, CameraNearPlane, RenderTexture, MaterialOverride, APIOnly }
    public enum VideoAudioOutputMode { None, AudioSource, Direct, APIOnly }
    public enum VideoAspectRatio { NoScaling, FitVertically, FitHorizontally, FitInside, FitOutside, Stretch }
}
