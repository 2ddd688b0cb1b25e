// Stand-in for the Unity engine (plain, headless): frame time, advanced by EngineLoop.Step.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch s_Clock = Stopwatch.StartNew();

        /// <summary>Scaled seconds since the start (or the last EngineLoop.Reset).</summary>
        public static float time { get; private set; }

        public static float deltaTime { get; private set; }

        public static float unscaledDeltaTime { get; private set; }

        public static float timeScale { get; set; } = 1f;

        /// <summary>Wall-clock seconds since the program started.</summary>
        public static float realtimeSinceStartup => (float)s_Clock.Elapsed.TotalSeconds;

        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
        }

        internal static void Reset()
        {
            time = deltaTime = unscaledDeltaTime = 0f;
            timeScale = 1f;
        }
    }
}
