/*
 * Holds the three compute buffers that PopulateShaderData fills, and frees them on request.
 * Release frees each buffer that is set and nulls its field, so a second call does nothing.
 * Equality and hashing go by buffer identity, so two holders match only when they share the same
 * buffer objects or both hold none.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Carbon.Core.Unity
{
	public class SplineShaderData
	{
		public ComputeBuffer SubdivisionSegmentData;
		public ComputeBuffer ArcLengthData;
		public ComputeBuffer HeightData;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Release()
		{
			Release(ref SubdivisionSegmentData);
			Release(ref ArcLengthData);
			Release(ref HeightData);
		}

        /// <summary>
        /// Taking the field by ref lets this helper clear the holder's own field once the buffer is
        /// released.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Release(ref ComputeBuffer buffer)
		{
			if (buffer != null)
			{
				buffer.Release();
				buffer = null;
			}
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equals(SplineShaderData rhs)
		{
			return rhs != null && ReferenceEquals(SubdivisionSegmentData, rhs.SubdivisionSegmentData) &&
								ReferenceEquals(ArcLengthData, rhs.ArcLengthData) &&
								ReferenceEquals(HeightData, rhs.HeightData);
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Equals(object rhs)
		{
			// An argument that is not a SplineShaderData compares unequal.
			return Equals(rhs as SplineShaderData);
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode()
		{
			unchecked // Overflow is fine, just allow it to go negative.
			{
				int hash = 17;

				if (SubdivisionSegmentData != null) hash = (hash * 23) + SubdivisionSegmentData.GetHashCode();
				if(ArcLengthData != null) hash = (hash * 23) + ArcLengthData.GetHashCode();
				if(HeightData != null) hash = (hash * 23) + HeightData.GetHashCode();

				return hash;
			}
		}
	}
}
