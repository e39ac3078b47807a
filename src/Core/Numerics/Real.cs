/*
 * Stores each value as a raw integer scaled by 2^32, so addition, subtraction and comparison are
 * plain integer operations; products and quotients widen to Int128 before rescaling back to 64
 * bits.
 */
using System;

namespace Carbon.Core.Numerics.Q64
{
    /// <summary>
    /// Fixed-point scalar: a 64-bit signed integer holding the value times 2^32 (32 integer bits,
    /// 32 fractional bits). The default value is zero.
    /// </summary>
    public readonly struct Real
    {
        // --- Constants ---
        internal const int kFractionalBits = 32;
        /// <summary>
        /// One in raw units is 2^32 = 4294967296; the smallest step, raw 1, is about 2.3e-10.
        /// </summary>
        internal const long kOneRaw = 1L << kFractionalBits;

        public static readonly Real Zero = new Real(0L, true);
        public static readonly Real One = new Real(kOneRaw, true);
        public static readonly Real Half = new Real(kOneRaw / 2, true);

        // --- Fields ---
        internal readonly long mRaw;

        public Real(float value)
        {
            // Widening to double keeps the float exact before scaling; 1.5f gives raw 1.5 * 2^32 =
            // 6442450944.
            mRaw = (long)System.Math.Round((double)value * kOneRaw);
        }

        /// <summary>
        /// The bool only tells this raw constructor apart from the float one; its value is never
        /// read.
        /// </summary>
        private Real(long raw, bool isRaw)
        {
            mRaw = raw;
        }

        internal static Real FromRaw(long raw)
        {
            return new Real(raw, true);
        }

        internal static Real FromDouble(double value)
        {
            return new Real((long)System.Math.Round(value * kOneRaw), true);
        }

        internal double ToDouble()
        {
            return (double)mRaw / kOneRaw;
        }

        public float ToFloat()
        {
            return (float)ToDouble();
        }

        // --- Conversions ---
        public static implicit operator Real(float value) => new Real(value);
        public static implicit operator Real(int value) => new Real((long)value << kFractionalBits, true);
        public static explicit operator float(Real value) => value.ToFloat();

        // --- Arithmetic ---
        public static Real operator +(Real a, Real b) => new Real(a.mRaw + b.mRaw, true);
        public static Real operator -(Real a, Real b) => new Real(a.mRaw - b.mRaw, true);
        public static Real operator -(Real a) => new Real(-a.mRaw, true);

        public static Real operator *(Real a, Real b)
        {
            // The raw product has 64 fractional bits; shifting right by 32 restores the scale,
            // rounding toward negative infinity. Example: 1.5 * 2 gives (1.5 * 2^32 * 2 * 2^32) >>
            // 32 = 3 * 2^32.
            return new Real((long)(((Int128)a.mRaw * b.mRaw) >> kFractionalBits), true);
        }

        /// <summary>
        /// The dividend is shifted left by 32 first so the quotient keeps 32 fractional bits;
        /// Int128 division truncates toward zero.
        /// </summary>
        public static Real operator /(Real a, Real b)
        {
            // Throws DivideByZeroException for a zero divisor, as integer division does.
            return new Real((long)(((Int128)a.mRaw << kFractionalBits) / b.mRaw), true);
        }

        // --- Comparison ---
        public static bool operator ==(Real a, Real b) => a.mRaw == b.mRaw;
        public static bool operator !=(Real a, Real b) => a.mRaw != b.mRaw;
        /// <summary>
        /// Raw order matches real order because the scale factor is positive.
        /// </summary>
        public static bool operator <(Real a, Real b) => a.mRaw < b.mRaw;
        public static bool operator >(Real a, Real b) => a.mRaw > b.mRaw;

        public override bool Equals(object obj)
        {
            return obj is Real other && mRaw == other.mRaw;
        }

        public override int GetHashCode()
        {
            return mRaw.GetHashCode();
        }

        public override string ToString()
        {
            // The invariant culture makes the decimal separator a dot on every system locale.
            return ToDouble().ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
