// Stand-in for UnityEngine.Playables.PlayableGraph: the set of playables a director evaluates.
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public struct PlayableGraph
    {
        private class Data
        {
            public readonly List<PlayableHandle> nodes = new List<PlayableHandle>();
            public IExposedPropertyTable resolver;
            public bool destroyed;
        }
        private Data data;

        /// <summary>
        /// The name is ignored here, whereas Unity keeps it as the graph's name.
        /// </summary>
        public static PlayableGraph Create(string name = null) { return new PlayableGraph { data = new Data() }; }
        internal static PlayableGraph Create(IExposedPropertyTable resolver) { return new PlayableGraph { data = new Data { resolver = resolver } }; }
        internal PlayableHandle CreateNode(PlayableBehaviour behaviour, int inputCount)
        {
            var h = new PlayableHandle { graph = this, behaviour = behaviour };
            for (int i = 0; i < inputCount; i++) { h.inputs.Add(null); h.weights.Add(0f); }
            data?.nodes.Add(h);
            return h;
        }
        public bool IsValid() { return data != null && !data.destroyed; }
        public IExposedPropertyTable GetResolver() { return data?.resolver; }
        public void Destroy()
        {
            if (data == null || data.destroyed) return;
            data.destroyed = true;
            foreach (var n in data.nodes) { n.destroyed = true; n.behaviour?.OnPlayableDestroy(new Playable(n)); }
        }
    }

    public interface IExposedPropertyTable
    {
        void SetReferenceValue(PropertyName id, Object value);
        Object GetReferenceValue(PropertyName id, out bool idValid);
        void ClearReferenceValue(PropertyName id);
    }
}
