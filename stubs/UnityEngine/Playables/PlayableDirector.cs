// Stand-in for UnityEngine.Playables.PlayableDirector: plays a PlayableAsset on the frame loop. Time advances with
// Time.deltaTime; a TimelineAsset's tracks are built into a graph whose behaviours get their frame callbacks,
// clip weights following the director's time. (A MonoBehaviour here so the frame loop updates it.)
using System.Collections.Generic;
using UnityEngine.Timeline;

namespace UnityEngine.Playables
{
    public class PlayableDirector : MonoBehaviour, IExposedPropertyTable
    {
        private readonly Dictionary<Object, Object> bindings = new Dictionary<Object, Object>();
        private readonly Dictionary<PropertyName, Object> references = new Dictionary<PropertyName, Object>();
        private readonly List<(TrackAsset track, Playable mixer, List<TimelineClip> clips)> outputs = new List<(TrackAsset, Playable, List<TimelineClip>)>();
        private Playable root = Playable.Null;
        private double current;

        public PlayableAsset playableAsset { get; set; }
        public bool playOnAwake { get; set; } = true;
        public double initialTime { get; set; }
        public DirectorWrapMode extrapolationMode { get; set; } = DirectorWrapMode.None;
        public DirectorUpdateMode timeUpdateMode { get; set; } = DirectorUpdateMode.GameTime;
        public PlayState state { get; private set; } = PlayState.Paused;
        public PlayableGraph playableGraph { get; private set; }
        public double duration { get { return playableAsset != null ? playableAsset.duration : 0d; } }
        public double time { get { return current; } set { current = value; } }
        public event System.Action<PlayableDirector> played;
        public event System.Action<PlayableDirector> paused;
        public event System.Action<PlayableDirector> stopped;

        /// <summary>
        /// Playback starts in Start here, after every Awake, whereas Unity starts a playOnAwake
        /// director as it awakes.
        /// </summary>
        private void Start() { if (playOnAwake && playableAsset != null) Play(); }

        public void RebuildGraph()
        {
            if (playableGraph.IsValid()) playableGraph.Destroy();
            outputs.Clear();
            playableGraph = PlayableGraph.Create(this);
            if (playableAsset is TimelineAsset timeline)
            {
                foreach (var track in timeline.GetOutputTracks())
                {
                    if (track.muted) continue;
                    var clips = new List<TimelineClip>(track.GetClips());
                    var mixer = track.CreateTrackMixer(playableGraph, gameObject, clips.Count);
                    for (int i = 0; i < clips.Count; i++)
                        if (clips[i].asset is IPlayableAsset a) mixer.ConnectInput(i, a.CreatePlayable(playableGraph, gameObject), 0);
                    outputs.Add((track, mixer, clips));
                }
            }
            else if (playableAsset != null) root = playableAsset.CreatePlayable(playableGraph, gameObject);
        }

        public void Play()
        {
            if (playableAsset == null) return;
            if (!playableGraph.IsValid()) { RebuildGraph(); current = initialTime; Each(p => p.GetHandle().behaviour?.OnGraphStart(p)); }
            state = PlayState.Playing;
            // Every mixer and clip playable gets OnBehaviourPlay at once, whatever the time;
            // Unity's Timeline plays a clip's playable only while the time is inside that clip.
            Each(p => p.GetHandle().behaviour?.OnBehaviourPlay(p, Frame(0f)));
            played?.Invoke(this);
        }
        public void Play(PlayableAsset asset) { if (asset != playableAsset) Stop(); playableAsset = asset; Play(); }
        public void Play(PlayableAsset asset, DirectorWrapMode mode) { extrapolationMode = mode; Play(asset); }
        public void Pause()
        {
            if (state != PlayState.Playing) return;
            state = PlayState.Paused;
            Each(p => p.GetHandle().behaviour?.OnBehaviourPause(p, Frame(0f)));
            paused?.Invoke(this);
        }
        public void Resume() { if (playableGraph.IsValid() && state == PlayState.Paused) Play(); }
        public void Stop()
        {
            if (!playableGraph.IsValid()) return;
            bool was = state == PlayState.Playing;
            state = PlayState.Paused;
            if (was) Each(p => p.GetHandle().behaviour?.OnBehaviourPause(p, Frame(0f)));
            Each(p => p.GetHandle().behaviour?.OnGraphStop(p));
            playableGraph.Destroy();
            outputs.Clear();
            current = initialTime;
            stopped?.Invoke(this);
        }
        public void Evaluate()
        {
            if (!playableGraph.IsValid() && playableAsset != null) RebuildGraph();
            Process(0f);
        }

        /// <summary>
        /// weight and effectiveWeight are always 1 here, whereas Unity passes each playable's own
        /// weight; a clip's blended weight is read here only through the mixer's GetInputWeight.
        /// </summary>
        private FrameData Frame(float dt) { return new FrameData { deltaTime = dt, weight = 1f, effectiveWeight = 1f, effectiveSpeed = 1f }; }
        private void Each(System.Action<Playable> act)
        {
            foreach (var o in outputs) { act(o.mixer); for (int i = 0; i < o.mixer.GetInputCount(); i++) if (o.mixer.GetInput(i).IsValid()) act(o.mixer.GetInput(i)); }
            if (root.IsValid()) act(root);
        }
        private void Process(float dt)
        {
            var frame = Frame(dt);
            foreach (var o in outputs)
            {
                object binding = GetGenericBinding(o.track);
                for (int i = 0; i < o.clips.Count; i++)
                {
                    var c = o.clips[i];
                    bool on = current >= c.start && current < c.end;
                    // A clip's weight ramps up over its ease-in and down over its ease-out, as overlapping clips blend.
                    float w = !on ? 0f : Mathf.Min(1f, c.easeInDuration > 0 ? (float)((current - c.start) / c.easeInDuration) : 1f,
                        c.easeOutDuration > 0 ? (float)((c.end - current) / c.easeOutDuration) : 1f);
                    // The ease ramps are straight lines here; Unity shapes them with the clip's
                    // mix curves.
                    o.mixer.SetInputWeight(i, w);
                    var input = o.mixer.GetInput(i);
                    if (!input.IsValid()) continue;
                    input.SetTime(current - c.start);
                    input.SetDuration(c.duration);
                    if (on) { input.GetHandle().behaviour?.PrepareFrame(input, frame); input.GetHandle().behaviour?.ProcessFrame(input, frame, binding); }
                }
                o.mixer.SetTime(current);
                o.mixer.GetHandle().behaviour?.PrepareFrame(o.mixer, frame);
                o.mixer.GetHandle().behaviour?.ProcessFrame(o.mixer, frame, binding);
            }
            if (root.IsValid()) { root.SetTime(current); root.GetHandle().behaviour?.PrepareFrame(root, frame); root.GetHandle().behaviour?.ProcessFrame(root, frame, null); }
        }

        private void Update()
        {
            if (state != PlayState.Playing || timeUpdateMode == DirectorUpdateMode.Manual) return;
            // DSPClock advances with Time.deltaTime here, whereas Unity follows the audio clock in
            // that mode.
            float dt = timeUpdateMode == DirectorUpdateMode.UnscaledGameTime ? Time.unscaledDeltaTime : Time.deltaTime;
            current += dt;
            double d = duration;
            if (current >= d)
            {
                if (extrapolationMode == DirectorWrapMode.Loop && d > 0) current %= d;
                else if (extrapolationMode == DirectorWrapMode.Hold) current = d;
                else { current = d; Process(dt); Stop(); return; }
            }
            Process(dt);
        }

        public void SetGenericBinding(Object key, Object value) { if (key != null) bindings[key] = value; }
        public Object GetGenericBinding(Object key) { return key != null && bindings.TryGetValue(key, out Object v) ? v : null; }
        public void SetReferenceValue(PropertyName id, Object value) { references[id] = value; }
        public Object GetReferenceValue(PropertyName id, out bool idValid) { idValid = references.TryGetValue(id, out Object v); return v; }
        public void ClearReferenceValue(PropertyName id) { references.Remove(id); }
    }
}
