// Stand-in for UnityEngine.Playables.PlayableBehaviour / IPlayableBehaviour: the script callbacks of a playable.
namespace UnityEngine.Playables
{
    public interface IPlayableBehaviour
    {
        void OnGraphStart(Playable playable);
        void OnGraphStop(Playable playable);
        void OnPlayableCreate(Playable playable);
        void OnPlayableDestroy(Playable playable);
        void OnBehaviourPlay(Playable playable, FrameData info);
        void OnBehaviourPause(Playable playable, FrameData info);
        void PrepareFrame(Playable playable, FrameData info);
        void ProcessFrame(Playable playable, FrameData info, object playerData);
    }

    [System.Serializable]
    public abstract class PlayableBehaviour : IPlayableBehaviour
    {
        public virtual void OnGraphStart(Playable playable) { }
        public virtual void OnGraphStop(Playable playable) { }
        public virtual void OnPlayableCreate(Playable playable) { }
        public virtual void OnPlayableDestroy(Playable playable) { }
        public virtual void OnBehaviourPlay(Playable playable, FrameData info) { }
        public virtual void OnBehaviourPause(Playable playable, FrameData info) { }
        public virtual void PrepareFrame(Playable playable, FrameData info) { }
        public virtual void ProcessFrame(Playable playable, FrameData info, object playerData) { }
        /// <summary>
        /// Unity has a public virtual Clone through ICloneable instead. This is an internal,
        /// non-virtual member-wise copy.
        /// </summary>
        internal PlayableBehaviour Copy() { return (PlayableBehaviour)MemberwiseClone(); }
    }

    /// <summary>
    /// Unity's FrameData properties are read-only, and it has more of them.
    /// </summary>
    public struct FrameData
    {
        public float deltaTime { get; set; }
        public float weight { get; set; }
        public float effectiveWeight { get; set; }
        public float effectiveSpeed { get; set; }
    }
}
