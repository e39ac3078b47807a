/*
 * Holds three fixed-point components, builds them from a Unity vector by explicit cast, and
 * computes their dot product in Real arithmetic.
 */
namespace Carbon.Core.Numerics.Q64
{
    /// <summary>
    /// Fixed-point 3D vector taken from a Unity vector.
    /// </summary>
    public readonly struct Vector3In64
    {
        // --- Fields ---
        public readonly Real x;
        public readonly Real y;
        public readonly Real z;

        public Vector3In64(Real x, Real y, Real z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static explicit operator Vector3In64(UnityEngine.Vector3 v)
        {
            // Each float component rounds to the nearest 2^-32 step through Real's float
            // conversion.
            return new Vector3In64(v.x, v.y, v.z);
        }

        public Real Dot(Vector3In64 other)
        {
            return x * other.x + y * other.y + z * other.z;
        }
    }
}
