using UnityEngine;

namespace Carbon.Core.Unity
{
    /// <summary>
    /// Small math helpers for effects.
    /// </summary>
    public static class CMath
    {
        /// <summary>
        /// a + (b - a) * t, t not clamped: Lerp(1, 3, 0.5) is 2.
        /// </summary>
        public static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * t;
        }

        /// <summary>
        /// Lerps each channel, alpha included.
        /// </summary>
        public static Color Lerp(Color a, Color b, float t)
        {
            return new Color(Lerp(a.r, b.r, t), Lerp(a.g, b.g, t), Lerp(a.b, b.b, t), Lerp(a.a, b.a, t));
        }

        /// <summary>
        /// A random int in [minInclusive, maxExclusive), so RandomRangeI(0, array.Length) can pick
        /// any index.
        /// </summary>
        public static int RandomRangeI(int minInclusive, int maxExclusive)
        {
            return UnityEngine.Random.Range(minInclusive, maxExclusive);
        }
    }
}
