namespace Carbon.Core.Numerics.Q64
{
    /// <summary>
    /// Fixed-point 2D vector.
    /// </summary>
    public readonly struct Vector2
    {
        // --- Fields ---
        public readonly Real x;
        public readonly Real y;

        public Vector2(Real x, Real y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// Unit vector in this direction; a zero vector stays zero.
        /// </summary>
        public Vector2 normalized
        {
            get
            {
                Real length = Q64.Sqrt(x * x + y * y);
                if (length == Real.Zero)
                {
                    return this;
                }

                return new Vector2(x / length, y / length);
            }
        }

        /// <summary>
        /// This vector turned 90 degrees counter-clockwise: (x, y) becomes (-y, x).
        /// </summary>
        public Vector2 GetLeftPerpendicular()
        {
            return new Vector2(-y, x);
        }
    }
}
