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
        public EmissionModule emission { get; } = new EmissionModule();
        public bool isPlaying { get { return started >= 0f && !paused && (main.loop || Time.time - started < main.duration); } }
        public bool isPaused { get { return paused; } }
        public bool isStopped { get { return started < 0f; } }
        public bool isEmitting { get { return isPlaying; } }
        public int particleCount { get { return 0; } }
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
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting) { foreach (var p in Family(withChildren)) { p.started = -1f; p.paused = false; p.pausedAt = 0f; } }
        public void Clear(bool withChildren = true) { }
        public void Simulate(float t, bool withChildren = true, bool restart = true, bool fixedTimeStep = true) { foreach (var p in Family(withChildren)) { p.pausedAt = t; p.paused = true; p.started = Time.time - t; } }
        public void Emit(int count) { }
        public bool IsAlive(bool withChildren = true) { foreach (var p in Family(withChildren)) if (p.isPlaying) return true; return false; }

        public class MainModule
        {
            private readonly ParticleSystem owner;
            internal MainModule(ParticleSystem owner) { this.owner = owner; }
            public float duration { get; set; } = 5f;
            public bool loop { get; set; } = true;
            public bool playOnAwake { get; set; } = true;
            public float simulationSpeed { get; set; } = 1f;
            public int maxParticles { get; set; } = 1000;
            public bool prewarm { get; set; }
            public MinMaxGradient startColor { get; set; } = new MinMaxGradient(Color.white);
            public MinMaxCurve startSize { get; set; } = new MinMaxCurve(1f);
            public MinMaxCurve startLifetime { get; set; } = new MinMaxCurve(5f);
            public MinMaxCurve startSpeed { get; set; } = new MinMaxCurve(5f);
            public MinMaxCurve startDelay { get; set; } = new MinMaxCurve(0f);
            public ParticleSystemSimulationSpace simulationSpace { get; set; }
        }
        public class EmissionModule
        {
            public bool enabled { get; set; } = true;
            public MinMaxCurve rateOverTime { get; set; } = new MinMaxCurve(10f);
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
    public enum ParticleSystemSimulationSpace { Local, World, Custom }
}
