// Stand-in for UnityEngine.Timeline.TrackAsset: a track of clips; the mixer it makes blends its clips' playables.
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    [System.Serializable]
    public abstract class TrackAsset : PlayableAsset
    {
        private readonly List<TimelineClip> clips = new List<TimelineClip>();
        public bool muted { get; set; }
        public bool locked { get; set; }
        /// <summary>
        /// Takes the first clip created, unlike Unity, which takes the earliest start.
        /// </summary>
        public double start { get { return clips.Count > 0 ? clips[0].start : 0d; } }
        public double end { get { double e = 0; foreach (var c in clips) if (c.end > e) e = c.end; return e; } }
        public override double duration { get { return end - start; } }
        public IEnumerable<TimelineClip> GetClips() { return clips.ToArray(); }
        public TimelineClip CreateDefaultClip() { var c = new TimelineClip { parentTrack = this }; clips.Add(c); return c; }
        public TimelineClip CreateClip<T>() where T : ScriptableObject, IPlayableAsset
        {
            var c = CreateDefaultClip();
            c.asset = CreateInstance<T>();
            c.displayName = typeof(T).Name;
            c.duration = c.asset is IPlayableAsset a && a.duration < double.MaxValue ? a.duration : 5d;
            return c;
        }
        public virtual Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount) { return Playable.Create(graph, inputCount); }
        public virtual void GatherProperties(PlayableDirector director, IPropertyCollector driver) { }
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) { return Playable.Create(graph); }
    }
}
