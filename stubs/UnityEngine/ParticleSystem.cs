// Stand-in for UnityEngine.ParticleSystem: playback state and its main settings; time runs while playing; no
// particles are drawn.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        private float started = -1f, pausedAt;
        private bool paused;
        private readonly MainModule mainModule;
        public ParticleSystem() { mainModule = new MainModule(this); }
        public MainModule main { get { return mainModule; } }
        public bool isPlaying { get { return started >= 0f && !paused && (main.loop || Time.time - started < main.duration); } }
        public float time
        {
            get { float t = started < 0f ? 0f : (paused ? pausedAt : Time.time - started); return main.loop && main.duration > 0f ? t % main.duration : Mathf.Min(t, main.duration); }
            set { started = Time.time - value; pausedAt = value; }
        }
        private System.Collections.Generic.IEnumerable<ParticleSystem> Family(bool withChildren) { return withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this }; }
        public void Play() { Play(true); }
        public void Play(bool withChildren) { foreach (var p in Family(withChildren)) { if (p.paused) p.started = Time.time - p.pausedAt; else if (!p.isPlaying) p.started = Time.time - p.pausedAt; p.paused = false; p.pausedAt = 0f; } }
        public void Pause() { Pause(true); }
        public void Pause(bool withChildren) { foreach (var p in Family(withChildren)) if (p.started >= 0f && !p.paused) { p.pausedAt = Time.time - p.started; p.paused = true; } }
        public void Stop() { Stop(true); }
        /// <summary>
        /// stopBehavior is ignored here and time resets at once. With Unity's StopEmitting, the
        /// particles already alive finish their lifetime.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting) { foreach (var p in Family(withChildren)) { p.started = -1f; p.paused = false; p.pausedAt = 0f; } }
        /// <summary>
        /// Clear and Emit do nothing here, while in Unity they remove or emit particles.
        /// </summary>
        public void Clear(bool withChildren = true) { }
        /// <summary>
        /// restart and fixedTimeStep are ignored, and time always jumps to t. In Unity, restart
        /// false advances from the current time.
        /// </summary>
        public void Simulate(float t, bool withChildren = true, bool restart = true, bool fixedTimeStep = true) { foreach (var p in Family(withChildren)) { p.pausedAt = t; p.paused = true; p.started = Time.time - t; } }
        public void Emit(int count) { }

        public class MainModule
        {
            private readonly ParticleSystem owner;
            internal MainModule(ParticleSystem owner) { this.owner = owner; }
            public float duration { get; set; } = 5f;
            public bool loop { get; set; } = true;
            public bool playOnAwake { get; set; } = true;
            public MinMaxGradient startColor { get; set; } = new MinMaxGradient(Color.white);
        }
        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) { this.constant = constant; }
            public float constant { get; set; }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }
        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color) { this.color = color; }
            public Color color { get; set; }
            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
}
