// Stand-in for UnityEngine.RuntimeAnimatorController: its clips and parameters, kept.
namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        public virtual AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
        public AnimatorControllerParameter[] parameters { get; set; } = new AnimatorControllerParameter[0];
    }
}
