using System;

namespace Carbon.Core.Numerics.Q64
{
    /// <summary>
    /// Fixed-point 3D vector.
    /// </summary>
    public readonly struct Vector3
    {
        // --- Fields ---
        public readonly Real x;
        public readonly Real y;
        public readonly Real z;

        public Vector3(Real x, Real y, Real z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 v, Real s) => new Vector3(v.x * s, v.y * s, v.z * s);

        public static bool operator ==(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

        public static explicit operator UnityEngine.Vector3(Vector3 v)
        {
            return new UnityEngine.Vector3((float)v.x, (float)v.y, (float)v.z);
        }

        public static Real Dot(Vector3 a, Vector3 b)
        {
            return a.x * b.x + a.y * b.y + a.z * b.z;
        }

        public static Real Magnitude(Vector3 v)
        {
            return Q64.Sqrt(Dot(v, v));
        }

        /// <summary>
        /// Unit vector in the direction of v; a zero vector stays zero.
        /// </summary>
        public static Vector3 Normalize(Vector3 v)
        {
            Real length = Magnitude(v);
            if (length == Real.Zero)
            {
                return v;
            }

            return new Vector3(v.x / length, v.y / length, v.z / length);
        }

        /// <summary>
        /// Unsigned angle between a and b in radians, 0 to PI; zero when either is a zero vector.
        /// </summary>
        public static Real Angle(Vector3 a, Vector3 b)
        {
            Real lengths = Magnitude(a) * Magnitude(b);
            if (lengths == Real.Zero)
            {
                return Real.Zero;
            }

            return Q64.Acos(Dot(a, b) / lengths);
        }

        /// <summary>
        /// Drops the height: (x, y, z) becomes (x, z).
        /// </summary>
        public static Vector2 FlattenY(Vector3 v)
        {
            return new Vector2(v.x, v.z);
        }

        public override bool Equals(object obj)
        {
            return obj is Vector3 other && this == other;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(x, y, z);
        }
    }
}
