// Stand-in for UnityEngine.Playables.PlayableAsset / IPlayableAsset: an asset that makes playables.
namespace UnityEngine.Playables
{
    /// <summary>
    /// Unity's IPlayableAsset also declares an outputs property, which is absent here.
    /// </summary>
    public interface IPlayableAsset
    {
        double duration { get; }
        Playable CreatePlayable(PlayableGraph graph, GameObject owner);
    }

    [System.Serializable]
    public abstract class PlayableAsset : ScriptableObject, IPlayableAsset
    {
        public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);
        public virtual double duration { get { return double.MaxValue; } }
    }

    public interface IPropertyCollector
    {
        void PushActiveGameObject(GameObject gameObject);
        void PopActiveGameObject();
        void AddFromName<T>(GameObject obj, string name) where T : Component;
        void AddFromName(string name);
    }

    public enum DirectorWrapMode { Hold, Loop, None }
    public enum DirectorUpdateMode { DSPClock, GameTime, UnscaledGameTime, Manual }
}
