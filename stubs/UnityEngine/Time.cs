// Stand-in for the Unity engine: Time, on the real clock.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        private static readonly Stopwatch Clock = Stopwatch.StartNew();
        private static float lastFrameStart;

        /// <summary>Seconds since the engine started; advances during a frame.</summary>
        public static float realtimeSinceStartup => (float)Clock.Elapsed.TotalSeconds;

        /// <summary>Seconds of frames run, at the start of this frame, unaffected by timeScale.</summary>
        public static float unscaledTime { get; private set; }

        /// <summary>Seconds of frames run, at the start of this frame, scaled by timeScale.</summary>
        public static float time { get; private set; }

        public static float deltaTime { get; private set; }

        public static float timeScale { get; set; } = 1f;

        public static int frameCount { get; private set; }

        internal static void BeginFrame()
        {
            var now = realtimeSinceStartup;
            var elapsed = frameCount == 0 ? 0f : now - lastFrameStart;
            lastFrameStart = now;
            frameCount++;
            unscaledTime += elapsed;
            deltaTime = elapsed * timeScale;
            time += deltaTime;
        }
    }
}
