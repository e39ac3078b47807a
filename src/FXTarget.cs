using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Carbon.Core.Unity
{
    /// <summary>
    /// Some effects have 2 parts. A Start Point, and an EndPoint. EndPoint is the location at which we want
    /// the object to stop at. Things that use TargetHandles, will attach their cameras between the start and the end.
    /// </summary>
    public struct FXTarget : IEquatable<FXTarget>
    {
        public Vector3 Offset;

        public Transform Target;

        public float TargetRadius;

        public bool UseLocalSpaceOffset;

        public static readonly FXTarget kNullTarget;

        public Vector3 TargetPosition
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Requires a valid Target. The local-space form applies the target's rotation and
                // scale to Offset; the other form adds Offset in world axes.
                return UseLocalSpaceOffset
                    ? Target.TransformPoint(Offset)
                    : Target.transform.position + Offset;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsValid()
        {
            // Unity's null check also treats a destroyed transform as invalid.
            return Target != null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode()
        {
            // Standard combine of all four fields, so this stays consistent with Equals; unchecked
            // overflow wraps around.
            int hashCode = 973493828;
            hashCode = hashCode * -1521134295 + Offset.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<Transform>.Default.GetHashCode(Target);
            hashCode = hashCode * -1521134295 + TargetRadius.GetHashCode();
            hashCode = hashCode * -1521134295 + UseLocalSpaceOffset.GetHashCode();
            return hashCode;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Equals(object obj)
        {
            return obj is FXTarget && Equals((FXTarget)obj);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equals(FXTarget other)
        {
            // Exact comparisons throughout, so equal targets always hash alike.
            return
                Offset.Equals(other.Offset) &&
                EqualityComparer<Transform>.Default.Equals(Target, other.Target) &&
                TargetRadius == other.TargetRadius &&
                UseLocalSpaceOffset == other.UseLocalSpaceOffset;
        }
    }
}
