// Stand-in for UnityEngine.Playables.Playable, IPlayable and PlayableExtensions: a node of a playable graph with
// weighted inputs and an optional script behaviour.
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public interface IPlayable
    {
        PlayableHandle GetHandle();
    }

    // The node a playable handle points at.
    public class PlayableHandle
    {
        internal PlayableGraph graph;
        internal PlayableBehaviour behaviour;
        internal readonly List<PlayableHandle> inputs = new List<PlayableHandle>();
        internal readonly List<float> weights = new List<float>();
        internal double time, duration = double.MaxValue;
        internal PlayState state = PlayState.Playing;
        internal float speed = 1f;
        internal bool destroyed;
    }

    public struct Playable : IPlayable
    {
        private readonly PlayableHandle handle;
        internal Playable(PlayableHandle handle) { this.handle = handle; }
        public static Playable Null { get { return new Playable(null); } }
        public PlayableHandle GetHandle() { return handle; }
        public static Playable Create(PlayableGraph graph, int inputCount = 0) { return new Playable(graph.CreateNode(null, inputCount)); }
        public bool Equals(Playable other) { return handle == other.handle; }
    }

    public static class PlayableExtensions
    {
        public static bool IsValid<U>(this U playable) where U : struct, IPlayable { var h = playable.GetHandle(); return h != null && !h.destroyed; }
        public static bool IsNull<U>(this U playable) where U : struct, IPlayable { return !playable.IsValid(); }
        /// <summary>
        /// Only flags the handle, so no OnPlayableDestroy callback runs here, whereas Unity calls
        /// it when a playable is destroyed; the node stays in its graph, and PlayableGraph.Destroy
        /// later calls OnPlayableDestroy for it anyway.
        /// </summary>
        public static void Destroy<U>(this U playable) where U : struct, IPlayable { var h = playable.GetHandle(); if (h != null) h.destroyed = true; }
        public static int GetInputCount<U>(this U playable) where U : struct, IPlayable { return playable.GetHandle()?.inputs.Count ?? 0; }
        public static void SetInputCount<U>(this U playable, int value) where U : struct, IPlayable
        {
            var h = playable.GetHandle();
            while (h.inputs.Count < value) { h.inputs.Add(null); h.weights.Add(0f); }
            if (h.inputs.Count > value) { h.inputs.RemoveRange(value, h.inputs.Count - value); h.weights.RemoveRange(value, h.weights.Count - value); }
        }
        public static Playable GetInput<U>(this U playable, int inputPort) where U : struct, IPlayable
        {
            var h = playable.GetHandle();
            return h != null && inputPort >= 0 && inputPort < h.inputs.Count ? new Playable(h.inputs[inputPort]) : Playable.Null;
        }
        public static float GetInputWeight<U>(this U playable, int inputIndex) where U : struct, IPlayable
        {
            var h = playable.GetHandle();
            return h != null && inputIndex >= 0 && inputIndex < h.weights.Count ? h.weights[inputIndex] : 0f;
        }
        public static void SetInputWeight<U>(this U playable, int inputIndex, float weight) where U : struct, IPlayable { playable.GetHandle().weights[inputIndex] = weight; }
        /// <summary>
        /// sourceOutputIndex is ignored here and the source handle is stored as it is, whereas
        /// Unity connects that output port of the source.
        /// </summary>
        public static void ConnectInput<U, V>(this U playable, int inputIndex, V sourcePlayable, int sourceOutputIndex, float weight = 0f)
            where U : struct, IPlayable where V : struct, IPlayable
        {
            var h = playable.GetHandle();
            if (inputIndex >= h.inputs.Count) playable.SetInputCount(inputIndex + 1);
            h.inputs[inputIndex] = sourcePlayable.GetHandle();
            h.weights[inputIndex] = weight;
        }
        public static double GetTime<U>(this U playable) where U : struct, IPlayable { return playable.GetHandle().time; }
        public static void SetTime<U>(this U playable, double value) where U : struct, IPlayable { playable.GetHandle().time = value; }
        public static double GetDuration<U>(this U playable) where U : struct, IPlayable { return playable.GetHandle().duration; }
        public static void SetDuration<U>(this U playable, double value) where U : struct, IPlayable { playable.GetHandle().duration = value; }
        public static void Play<U>(this U playable) where U : struct, IPlayable { playable.GetHandle().state = PlayState.Playing; }
        public static void Pause<U>(this U playable) where U : struct, IPlayable { playable.GetHandle().state = PlayState.Paused; }
    }

    public enum PlayState { Paused, Playing, Delayed }
}
