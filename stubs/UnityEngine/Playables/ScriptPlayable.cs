// Stand-in for UnityEngine.Playables.ScriptPlayable<T>: a playable node that runs a PlayableBehaviour.
namespace UnityEngine.Playables
{
    public struct ScriptPlayable<T> : IPlayable where T : class, IPlayableBehaviour, new()
    {
        private readonly PlayableHandle handle;
        private ScriptPlayable(PlayableHandle handle) { this.handle = handle; }
        public static ScriptPlayable<T> Null { get { return new ScriptPlayable<T>(null); } }
        public PlayableHandle GetHandle() { return handle; }
        public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount = 0) { return Create(graph, new T(), inputCount); }
        // The template is copied, so the asset's template is not changed by the playable.
        public static ScriptPlayable<T> Create(PlayableGraph graph, T template, int inputCount = 0)
        {
            var b = template != null ? (T)(object)((PlayableBehaviour)(object)template).Copy() : new T();
            // A T that implements IPlayableBehaviour without deriving from PlayableBehaviour is
            // kept as a null behaviour here, so GetBehaviour returns null; Unity accepts any
            // IPlayableBehaviour.
            var p = new ScriptPlayable<T>(graph.CreateNode(b as PlayableBehaviour, inputCount));
            b.OnPlayableCreate(p);
            return p;
        }
        public T GetBehaviour() { return handle?.behaviour as T; }
        public static implicit operator Playable(ScriptPlayable<T> playable) { return new Playable(playable.handle); }
        public static explicit operator ScriptPlayable<T>(Playable playable)
        {
            var h = playable.GetHandle();
            if (h != null && !(h.behaviour is T)) throw new System.InvalidCastException("Incompatible playable cast to " + typeof(T).Name);
            return new ScriptPlayable<T>(h);
        }
    }
}
