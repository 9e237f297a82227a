// Stand-in for UnityEngine.Timeline.TimelineClip: a span of a track that plays an asset.
namespace UnityEngine.Timeline
{
    [System.Serializable]
    public class TimelineClip
    {
        public double start { get; set; }
        public double duration { get; set; } = 5d;
        public double end { get { return start + duration; } }
        public double clipIn { get; set; }
        public double timeScale { get; set; } = 1d;
        public double easeInDuration { get; set; }
        public double easeOutDuration { get; set; }
        public string displayName { get; set; } = "";
        public Object asset { get; set; }
        public TrackAsset parentTrack { get; set; }
        public ClipCaps clipCaps { get { return asset is ITimelineClipAsset a ? a.clipCaps : ClipCaps.None; } }
        /// <summary>
        /// Extrapolation outside the clip is not applied here, unlike Unity.
        /// </summary>
        public double ToLocalTime(double time) { return (time - start) * timeScale + clipIn; }
    }

    public interface ITimelineClipAsset
    {
        ClipCaps clipCaps { get; }
    }

    [System.Flags]
    public enum ClipCaps { None = 0, Looping = 1, Extrapolation = 2, ClipIn = 4, SpeedMultiplier = 8, Blending = 16, AutoScale = 32, All = -1 }
}
