using Carbon.Core.Collections;
using Carbon.Core.Data;
using Carbon.Core.Numerics;
using Carbon.Core.Numerics.Q64;
using UnityEngine;
using System.Runtime.CompilerServices;
using Q64 = Carbon.Core.Numerics.Q64;
using Vector2 = UnityEngine.Vector2;

namespace Carbon.Core.Unity
{
	/// <summary>
	/// This is an immutable sample of the spline: a center point in world space, the
	/// cumulative arc length, and the edge points in the XZ plane, given as (x,z) in a Vector2.
	/// </summary>
	public struct SplineSubdivision
	{
		public readonly Q64.Vector3 Point;
		public readonly Real Width;
		public readonly Real ArcLength;
		/// <summary>
		/// y holds the world Z coordinate, not height.
		/// </summary>
		public readonly Vector2 FlatLeftPoint;
		public readonly Vector2 FlatRightPoint;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public SplineSubdivision(Q64.Vector3 point, Real width, Real arcLength, Vector2 flatLeftPoint, Vector2 flatRightPoint)
		{
			Point = point;
			Width = width;
			ArcLength = arcLength;
			FlatLeftPoint = flatLeftPoint;
			FlatRightPoint = flatRightPoint;
		}
	}
}
