// Stand-in for the Unity engine (not Unity's code): UnityEngine.Profiling (samples are not recorded).
namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static void BeginSample(string name)
        {
        }

        public static void EndSample()
        {
        }
    }

    public sealed class CustomSampler
    {
    }
}
