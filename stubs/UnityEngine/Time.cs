// Stand-in for UnityEngine.Time (Unity engine frame clock), advanced by EngineLoop.Tick.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static double lastReal = -1;
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        internal static float levelLoadTime;
        public static float fixedTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;

        internal static void Advance(float step)
        {
            double now = clock.Elapsed.TotalSeconds;
            float dt = step > 0f ? step : lastReal < 0 ? 1f / 60f : (float)(now - lastReal);
            lastReal = now;
            // The player holds a frame to Application.targetFrameRate: a frame lasts at least 1/targetFrameRate. This frame loop
            // does not wait it out, its clock moves on as if it had (so a wait of game time takes as many frames as in the player).
            if (step <= 0f && Application.targetFrameRate > 0) dt = Mathf.Max(dt, 1f / Application.targetFrameRate);
            dt = Mathf.Min(dt, maximumDeltaTime);
            frameCount++;
            unscaledDeltaTime = dt; unscaledTime += dt;
            deltaTime = dt * timeScale; time += deltaTime;
        }

        internal static void Reset() { lastReal = -1; time = deltaTime = unscaledTime = unscaledDeltaTime = fixedTime = levelLoadTime = 0f; frameCount = 0; timeScale = 1f; }
    }
}
