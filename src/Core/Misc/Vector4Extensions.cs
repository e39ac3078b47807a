using UnityEngine;

namespace Carbon.Core
{
    public static class Vector4Extensions
    {
        /// <summary>
        /// The length of (x, y, z), ignoring w.
        /// </summary>
        public static float MagnitudeVector3(this Vector4 value)
        {
            return (float)System.Math.Sqrt(value.x * value.x + value.y * value.y + value.z * value.z);
        }
    }
}
