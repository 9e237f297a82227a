// Stand-in for UnityEngine.Timeline.TimelineAsset: an ordered list of tracks; its duration is the last clip's end.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    public class TimelineAsset : PlayableAsset
    {
        private readonly List<TrackAsset> tracks = new List<TrackAsset>();
        public double fixedDuration { get; set; }
        /// <summary>
        /// Any positive fixedDuration wins here; Unity uses it only when the duration mode is
        /// FixedLength.
        /// </summary>
        public override double duration { get { return fixedDuration > 0 ? fixedDuration : tracks.SelectMany(t => t.GetClips()).Select(c => c.end).DefaultIfEmpty(0d).Max(); } }
        public IEnumerable<TrackAsset> GetOutputTracks() { return tracks.ToArray(); }
        public T CreateTrack<T>(string name = null) where T : TrackAsset, new()
        {
            var t = CreateInstance<T>();
            t.name = name ?? typeof(T).Name;
            tracks.Add(t);
            return t;
        }
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) { return Playable.Create(graph, tracks.Count); }
    }
}
