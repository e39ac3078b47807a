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
        private CustomSampler(string name)
        {
            this.name = name;
        }

        public string name { get; }

        public static CustomSampler Create(string name)
        {
            return new CustomSampler(name);
        }

        public void Begin()
        {
        }

        public void End()
        {
        }
    }
}
