// Stand-in for UnityEngine.RuntimeAnimatorController: its clips and parameters, kept, and the name of the state an
// Animator starts in (kept in Unity inside the controller's state machine).
namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        public virtual AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
        public virtual AnimatorControllerParameter[] parameters { get; set; } = new AnimatorControllerParameter[0];
        public virtual string defaultState { get; set; } = "Idle";
    }
}
