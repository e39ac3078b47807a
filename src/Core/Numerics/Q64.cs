using System;

namespace Carbon.Core.Numerics.Q64
{
    /// <summary>
    /// Math functions on Real. Angles are in radians.
    /// </summary>
    public static class Q64
    {
        // round(pi * 2^32)
        public static readonly Real PI = Real.FromRaw(13493037705L);

        private static readonly Real k180 = 180;

        public static Real ToDegrees(Real radians)
        {
            // Multiplying before dividing keeps ToDegrees(PI) exactly 180.
            return radians * k180 / PI;
        }

        /// <summary>
        /// Arc cosine in radians, 0 to PI; the argument is clamped to -1..1.
        /// </summary>
        public static Real Acos(Real value)
        {
            double x = System.Math.Clamp(value.ToDouble(), -1.0, 1.0);
            return Real.FromDouble(System.Math.Acos(x));
        }

        /// <summary>
        /// Square root, exact to the last fractional bit (rounded down); a negative value gives zero.
        /// </summary>
        public static Real Sqrt(Real value)
        {
            if (value.mRaw <= 0)
            {
                return Real.Zero;
            }

            // sqrt(raw / 2^32) * 2^32 == sqrt(raw * 2^32).
            UInt128 n = (UInt128)(ulong)value.mRaw << Real.kFractionalBits;
            ulong root = (ulong)System.Math.Sqrt((double)n);
            while ((UInt128)root * root > n)
            {
                root--;
            }
            while ((UInt128)(root + 1) * (root + 1) <= n)
            {
                root++;
            }

            return Real.FromRaw((long)root);
        }
    }
}
