// Stand-in for UnityEngine.AnimationClip: a named clip with a length; no curves play.
namespace UnityEngine
{
    public class AnimationClip : Motion
    {
        /// <summary>
        /// Settable here with a default of 1, whereas Unity's length is read-only.
        /// </summary>
        public float length { get; set; } = 1f;
        public float frameRate { get; set; } = 60f;
        public WrapMode wrapMode { get; set; }
        public bool isLooping { get; set; }
        public AnimationEvent[] events { get; set; } = new AnimationEvent[0];
    }

    public class Motion : Object { }

    public class AnimationEvent
    {
        public string functionName { get; set; } = "";
        public float time { get; set; }
    }

    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
}
