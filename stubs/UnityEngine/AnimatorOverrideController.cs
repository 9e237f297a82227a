// Stand-in for UnityEngine.AnimatorOverrideController: replaces clips of a base controller.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        // Kept as a list so that an instantiated copy gets its own overrides, as in Unity.
        private List<KeyValuePair<AnimationClip, AnimationClip>> pairs = new List<KeyValuePair<AnimationClip, AnimationClip>>();
        public AnimatorOverrideController() { }
        public AnimatorOverrideController(RuntimeAnimatorController controller) { runtimeAnimatorController = controller; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        /// <summary>
        /// With no base controller, the keys that were set count as the original clips here; in
        /// Unity such a controller has no clips.
        /// </summary>
        private IEnumerable<AnimationClip> Originals { get { return runtimeAnimatorController != null ? runtimeAnimatorController.animationClips : pairs.Select(p => p.Key).ToArray(); } }
        // The parameters and the starting state are the base controller's.
        public override AnimatorControllerParameter[] parameters { get { return runtimeAnimatorController?.parameters ?? base.parameters; } set { base.parameters = value; } }
        public override string defaultState { get { return runtimeAnimatorController?.defaultState ?? base.defaultState; } set { base.defaultState = value; } }
        private AnimationClip Get(AnimationClip original) { return pairs.FirstOrDefault(p => p.Key == original).Value; }
        private void Set(AnimationClip original, AnimationClip clip) { pairs.RemoveAll(p => p.Key == original); pairs.Add(new KeyValuePair<AnimationClip, AnimationClip>(original, clip)); }
        public override AnimationClip[] animationClips { get { return Originals.Select(c => this[c]).ToArray(); } set { } }
        public AnimationClip this[AnimationClip original]
        {
            get { return original != null && Get(original) is AnimationClip c && c != null ? c : original; }
            set { if (original != null) Set(original, value); }
        }
        public AnimationClip this[string name]
        {
            get { var o = Originals.FirstOrDefault(c => c != null && c.name == name); return o != null ? this[o] : null; }
            set { var o = Originals.FirstOrDefault(c => c != null && c.name == name); if (o != null) Set(o, value); }
        }
        public void GetOverrides(List<KeyValuePair<AnimationClip, AnimationClip>> overrides)
        {
            overrides.Clear();
            foreach (var o in Originals) overrides.Add(new KeyValuePair<AnimationClip, AnimationClip>(o, Get(o)));
        }
        public void ApplyOverrides(IList<KeyValuePair<AnimationClip, AnimationClip>> overrides)
        {
            foreach (var kv in overrides) if (kv.Key != null) Set(kv.Key, kv.Value);
        }
    }
}
