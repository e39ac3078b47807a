namespace Carbon.Core.Numerics.Q64
{
    /// <summary>
    /// A sim orientation: a counter-clockwise angle about +Y, in radians.
    /// </summary>
    public readonly struct Orientation2
    {
        // --- Fields ---
        public readonly Real CounterClockwiseAngle;

        private Orientation2(Real counterClockwiseAngle)
        {
            CounterClockwiseAngle = counterClockwiseAngle;
        }

        public static Orientation2 FromCounterClockwiseAngle(Real radians)
        {
            return new Orientation2(radians);
        }
    }

    /// <summary>
    /// A sim facing direction in the ground plane: x is world X and y is world Z.
    /// </summary>
    public readonly struct OrientationVector
    {
        // --- Fields ---
        public readonly Real x;
        public readonly Real y;

        public OrientationVector(Real x, Real y)
        {
            this.x = x;
            this.y = y;
        }
    }
}
