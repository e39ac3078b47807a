// Stand-in for the Unity engine (not Unity's code): Random, backed by System.Random.
namespace UnityEngine
{
    public static class Random
    {
        private static System.Random sRandom = new System.Random();

        // A float in [minInclusive, maxInclusive], both ends reachable.
        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = (float)(sRandom.Next(0, 16777217) / 16777216.0);
            return minInclusive + (maxInclusive - minInclusive) * t;
        }

        // An int in [minInclusive, maxExclusive); an empty range gives minInclusive.
        public static int Range(int minInclusive, int maxExclusive)
        {
            return maxExclusive <= minInclusive ? minInclusive : sRandom.Next(minInclusive, maxExclusive);
        }
    }
}
