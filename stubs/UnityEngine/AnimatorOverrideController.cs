// Stand-in for UnityEngine.AnimatorOverrideController: replaces clips of a base controller.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        private readonly Dictionary<AnimationClip, AnimationClip> map = new Dictionary<AnimationClip, AnimationClip>();
        public AnimatorOverrideController() { }
        public AnimatorOverrideController(RuntimeAnimatorController controller) { runtimeAnimatorController = controller; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        private IEnumerable<AnimationClip> Originals { get { return runtimeAnimatorController != null ? runtimeAnimatorController.animationClips : map.Keys.ToArray(); } }
        public int overridesCount { get { return Originals.Count(); } }
        public override AnimationClip[] animationClips { get { return Originals.Select(c => this[c]).ToArray(); } set { } }
        public AnimationClip this[AnimationClip original]
        {
            get { return original != null && map.TryGetValue(original, out AnimationClip c) && c != null ? c : original; }
            set { if (original != null) map[original] = value; }
        }
        public AnimationClip this[string name]
        {
            get { var o = Originals.FirstOrDefault(c => c != null && c.name == name); return o != null ? this[o] : null; }
            set { var o = Originals.FirstOrDefault(c => c != null && c.name == name); if (o != null) map[o] = value; }
        }
        public void GetOverrides(List<KeyValuePair<AnimationClip, AnimationClip>> overrides)
        {
            overrides.Clear();
            foreach (var o in Originals) overrides.Add(new KeyValuePair<AnimationClip, AnimationClip>(o, map.TryGetValue(o, out AnimationClip c) ? c : null));
        }
        public void ApplyOverrides(IList<KeyValuePair<AnimationClip, AnimationClip>> overrides)
        {
            foreach (var kv in overrides) if (kv.Key != null) map[kv.Key] = kv.Value;
        }
    }
}
