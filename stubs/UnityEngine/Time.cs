// Stand-in for the Unity engine (not Unity's code): Time, simulated by the frame loop (never the wall clock).
namespace UnityEngine
{
    public static class Time
    {
        private static double sTime;
        private static double sRealtime;

        // Scaled seconds since the start, at the beginning of this frame.
        public static float time => (float)sTime;

        public static float deltaTime { get; private set; }

        public static float unscaledDeltaTime { get; private set; }

        public static float realtimeSinceStartup => (float)sRealtime;

        public static int frameCount { get; private set; }

        public static float timeScale { get; set; } = 1f;

        // One frame of step seconds: scaled by timeScale for time and deltaTime only.
        internal static void StandInAdvance(float step)
        {
            ++frameCount;
            unscaledDeltaTime = step;
            deltaTime = step * timeScale;
            sTime += deltaTime;
            sRealtime += step;
        }

        internal static void StandInReset()
        {
            sTime = 0;
            sRealtime = 0;
            deltaTime = 0f;
            unscaledDeltaTime = 0f;
            frameCount = 0;
            timeScale = 1f;
        }
    }
}
