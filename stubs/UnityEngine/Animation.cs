// Stand-in for UnityEngine.Animation (the legacy animation component): keeps its clips and which one plays; a clip
// that does not loop stops after its length.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animation : Behaviour
    {
        private readonly Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
        private string playing;
        private float started;
        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
        public WrapMode wrapMode { get; set; }
        public bool isPlaying
        {
            get
            {
                if (playing == null) return false;
                var c = GetClip(playing);
                var mode = c != null && c.wrapMode != WrapMode.Default ? c.wrapMode : wrapMode;
                return c == null || mode == WrapMode.Loop || mode == WrapMode.PingPong || mode == WrapMode.ClampForever || Time.time - started < c.length;
            }
        }
        public AnimationClip GetClip(string name) { return clips.TryGetValue(name, out var c) ? c : clip != null && clip.name == name ? clip : null; }
        public bool Play() { return clip != null && Play(clip.name); }
        public bool Play(string animation)
        {
            if (GetClip(animation) == null) return false;
            playing = animation; started = Time.time;
            return true;
        }
        /// <summary>
        /// fadeLength is ignored: the clip switches at once, with none of Unity's blend between the
        /// clips.
        /// </summary>
        public void CrossFade(string animation, float fadeLength = 0.3f) { Play(animation); }
        public bool IsPlaying(string name) { return playing == name && isPlaying; }
        public void Stop() { playing = null; }
        public void Stop(string name) { if (playing == name) playing = null; }
        public void Rewind() { started = Time.time; }
        /// <summary>
        /// Does nothing here; Unity applies the current animation state to the object at once.
        /// </summary>
        public void Sample() { }
    }
}
