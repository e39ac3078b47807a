using System.Collections.Generic;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Numerics
{
    /// <summary>
    /// Uniform Catmull-Rom spline. Segment i uses control points i to i+3 and runs from
    /// CtrlPoints[i + 1] at t = 0 to CtrlPoints[i + 2] at t = 1, so n points give n - 3 segments.
    /// </summary>
    public sealed class CatmullRomSpline
    {
        // --- Constants ---
        private const int kArcLengthSteps = 32;

        // --- Fields ---
        private readonly Vector3[] mCtrlPoints;

        /// <summary>
        /// ArcLength[i] is the length of the curve from its start to the end of segment i,
        /// measured as the sum of kArcLengthSteps chords per segment.
        /// </summary>
        public readonly Real[] ArcLength;

        public IReadOnlyList<Vector3> CtrlPoints => mCtrlPoints;

        public CatmullRomSpline(IEnumerable<Vector3> ctrlPoints)
        {
            mCtrlPoints = new List<Vector3>(ctrlPoints).ToArray();

            int segmentCount = System.Math.Max(0, mCtrlPoints.Length - 3);
            ArcLength = new Real[segmentCount];

            Real total = Real.Zero;
            Real step = Real.One / kArcLengthSteps;
            for (int segment = 0; segment < segmentCount; segment++)
            {
                Vector3 previous = GetPointAt(segment, Real.Zero);
                for (int i = 1; i <= kArcLengthSteps; i++)
                {
                    Vector3 point = GetPointAt(segment, i == kArcLengthSteps ? Real.One : step * i);
                    total += Vector3.Magnitude(point - previous);
                    previous = point;
                }

                ArcLength[segment] = total;
            }
        }

        /// <summary>
        /// P(t) = 0.5 * (2 P1 + (P2 - P0) t + (2 P0 - 5 P1 + 4 P2 - P3) t^2 + (3 P1 - P0 - 3 P2 + P3) t^3).
        /// </summary>
        public Vector3 GetPointAt(int segment, Real t)
        {
            GetCoefficients(segment, out Vector3 a, out Vector3 b, out Vector3 c, out Vector3 d);
            Real t2 = t * t;
            return (a + b * t + c * t2 + d * (t2 * t)) * Real.Half;
        }

        /// <summary>
        /// dP/dt = 0.5 * ((P2 - P0) + 2 (2 P0 - 5 P1 + 4 P2 - P3) t + 3 (3 P1 - P0 - 3 P2 + P3) t^2).
        /// </summary>
        public Vector3 GetFirstDerivativeAt(int segment, Real t)
        {
            GetCoefficients(segment, out _, out Vector3 b, out Vector3 c, out Vector3 d);
            return (b + c * (t * 2) + d * (t * t * 3)) * Real.Half;
        }

        private void GetCoefficients(int segment, out Vector3 a, out Vector3 b, out Vector3 c, out Vector3 d)
        {
            Vector3 p0 = mCtrlPoints[segment];
            Vector3 p1 = mCtrlPoints[segment + 1];
            Vector3 p2 = mCtrlPoints[segment + 2];
            Vector3 p3 = mCtrlPoints[segment + 3];

            a = p1 * 2;
            b = p2 - p0;
            c = p0 * 2 - p1 * 5 + p2 * 4 - p3;
            d = p1 * 3 - p0 - p2 * 3 + p3;
        }
    }
}
