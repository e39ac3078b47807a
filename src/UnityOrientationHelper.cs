using System.Runtime.CompilerServices;
using UnityEngine;
using Carbon.Core.Grid;
using Carbon.Core.Numerics.Q64;
using Q64 = Carbon.Core.Numerics.Q64.Q64;

namespace Carbon.Core.Unity
{
    /// <summary>
    /// Converts between sim orientations, which are counter-clockwise angles about +Y, and Unity
    /// rotations about the Y axis.
    /// </summary>
    public static class UnityOrientationHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Quaternion Orientation2ToQuaternion(Orientation2 orientation)
        {
            float angleDegrees = (float)Q64.ToDegrees(orientation.CounterClockwiseAngle);
            return Quaternion.Euler(new UnityEngine.Vector3(0.0f, angleDegrees, 0.0f));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Orientation2 QuaternionToOrientation2(Quaternion quaternion)
        {
            UnityEngine.Vector3 vec = UnityOrientationHelper.DefaultSimForward;
            UnityEngine.Vector3 vec2 = quaternion * vec;
            // Acos gives only the unsigned angle 0 to π; the sign of the cross product's Y picks
            // the direction.
            var result = Q64.Acos(((Vector3In64)DefaultSimForward).Dot((Vector3In64)vec2));
            var isNegative = UnityEngine.Vector3.Cross(UnityOrientationHelper.DefaultSimForward, vec2).y < 0;

            return Orientation2.FromCounterClockwiseAngle(isNegative ? -result : result);
        }

        /// <summary>
        /// Convert Sim Grid Neighbour into usable Unity Orientation value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Orientation2 GridCellNeighbourToOrientation2(GridCellNeighbour facing)
        {
            // The offset (i along X, j along Z) is the facing: Acos of its Z share gives the
            // unsigned angle from forward, and the sign of i picks the direction.
            var countCounterClockwise = Q64.Acos((Real)facing.j / Q64.Sqrt(facing.i * facing.i + facing.j * facing.j));
            return Orientation2.FromCounterClockwiseAngle(facing.i < 0 ? -countCounterClockwise : countCounterClockwise);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Quaternion SimOrientationToQuaternion(OrientationVector orientation)
        {
            // Sim x maps to Unity X and sim y to Unity Z; a zero vector makes LookRotation return
            // identity.
            var vector = new UnityEngine.Vector3((float)orientation.x, 0.0f, (float)orientation.y);
            return Quaternion.LookRotation(vector);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static OrientationVector QuaternionToSimOrientation(Quaternion quat)
        {
            // The rotated forward's X and Z are kept and Y is dropped, so pitch is lost.
            var vec = quat * UnityEngine.Vector3.forward;
            return new OrientationVector(((Vector3In64)vec).x, ((Vector3In64)vec).z);
        }

        //
        // specialized orientations
        //
        // for use with unity's prs/euler angle codes. pres files are 'counter clockwise deg' based
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Quaternion Orientation2ToPresQuaternion(Orientation2 orientation)
        {
            var original = Orientation2ToQuaternion(orientation);
            var euler = original.eulerAngles;

            var e64 = (Vector3In64)euler;
            // The Y euler angle is negated to turn the Unity angle into the pres files'
            // counter-clockwise degrees; X and Z are discarded.
            return Quaternion.Euler(new UnityEngine.Vector3(0.0f, -(float)e64.y, 0.0f));
        }

        public static readonly UnityEngine.Vector3 DefaultSimForward = UnityEngine.Vector3.forward;
    }
}
