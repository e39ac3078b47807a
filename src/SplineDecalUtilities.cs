/*
 * Builds a wedge-shaped mesh along a Catmull-Rom spline, plus GPU buffers that describe it.
 * GenerateEnclosingMesh samples each spline segment, shrinking the t step by bisection wherever
 * the chord direction turns past an angle tolerance. It widens each sample by its height, moves
 * edge points that fold back between their neighbours, then lays out four vertices per sample and
 * two side faces between each neighbouring pair. PopulateShaderData turns the same sample list
 * into per-step direction, arc length and height buffers. The caller's Collection of
 * SplineSubdivision links the two: the mesh call fills it and the shader call reads it.
 */
using Carbon.Core.Collections;
using Carbon.Core.Data;
using Carbon.Core.Numerics;
using Carbon.Core.Numerics.Q64;
using UnityEngine;
using System.Runtime.CompilerServices;
using Q64 = Carbon.Core.Numerics.Q64;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;

namespace Carbon.Core.Unity
{
	public static class SplineDecalUtilities
	{
		/// <summary>
		/// PopulateShaderData builds buffers only when there are fewer samples than this; at 100 or
		/// more it returns without touching outShaderData.
		/// </summary>
		public const int kExpectedMaxSubdivisions = 100;

		/// <summary>
		/// The t step tried first for each subdivision (ten per segment when the curve is gentle),
		/// the smallest angle tolerance in radians (not read here), and the depth of the mesh below
		/// the spline.
		/// </summary>
		private static readonly Real kSubdivisionStep = 0.1f;
		private static readonly Real kMinimalAngleTolerance = 0.01f;
		private static readonly Real kMeshHeight = Real.One;

        //-----------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
		public static Mesh GenerateEnclosingMesh(CatmullRomSpline spline, Real width, Real heightMultiplier, Real maxAngleTolerance, 
													Collection<SplineSubdivision> subdivisions)
		{
			Mesh mesh = new Mesh();
			// Samples are appended to the caller's collection, and the layout below reads it from
			// index 0, so the collection should start empty. At least two samples are needed,
			// because index 1 is read directly.
			SubDivideSpline(spline, maxAngleTolerance, width, heightMultiplier, subdivisions);

            // Four corners per subdivision: for 3 subdivisions this gives 12 vertices.
            int vertexCount = subdivisions.Count * 4;
				
			Vector3[] vertices = new Vector3[vertexCount];
			Vector3[] normals = new Vector3[vertexCount];
			Vector2[] uvs = new Vector2[vertexCount];

			// Two side faces of two triangles between each pair of subdivisions: for 3 subdivisions
			// this gives 8 triangles, which is 24 triangle indices. The ends are left open.
			int triangleFaceCount = (subdivisions.Count - 1) * 4;
            int[] triangles = new int[triangleFaceCount * 3];
            // The index of the last sample. The loop below handles samples 1 to endIndex - 1, and
            // the code after the loop finishes endIndex.
            int endIndex = subdivisions.Count - 1;

            // The next vertex slot to write. It reaches 6 after the first section and ends at 4 ×
            // Count - 1, the last vertex.
            int sectionStart = 0;

            // Subdivision k keeps its top left, top right, bottom left and bottom right corners at
            // vertices 4k to 4k+3, the layout AddSideFaceTriangles expects. The first section writes
            // the four corners of the first subdivision and the top pair of the second, then moves
            // on to the second.
            SplineSubdivision currentSubdivision = subdivisions[0];

            // Initial Top Left Corner
            vertices[0] = new Vector3((float)currentSubdivision.Point.x, (float)currentSubdivision.Point.y, (float)currentSubdivision.Point.z);
            // Top left and top right share the centre point and differ only in u (0 and 1), so
            // each side face runs from the centre line out and down to an edge point. v is the arc
            // length itself, not scaled to the range 0 to 1.
            normals[0] = Vector3.up;
            uvs[0] = new Vector2(0f, (float)currentSubdivision.ArcLength);
            sectionStart++;

            // Initial Bottom Left Corner
            vertices[2] = new Vector3(currentSubdivision.FlatLeftPoint.x, (float)currentSubdivision.Point.y - (float)kMeshHeight, currentSubdivision.FlatLeftPoint.y);
            // Bottom corners take x and z from the flat edge point and sit kMeshHeight below the
            // centre's y. Their normals are the fixed world axes left and right, whichever way the
            // spline runs.
            normals[2] = Vector3.left;
            uvs[2] = new Vector2(0f, (float)currentSubdivision.ArcLength);
            sectionStart++;

            // Initial Top Right Corner
            vertices[1] = new Vector3((float)currentSubdivision.Point.x, (float)currentSubdivision.Point.y, (float)currentSubdivision.Point.z);
            normals[1] = Vector3.up;
            uvs[1] = new Vector2(1f, (float)currentSubdivision.ArcLength);
            sectionStart++;

            // Initial Bottom Right Corner
            vertices[3] = new Vector3(currentSubdivision.FlatRightPoint.x, (float)currentSubdivision.Point.y - (float)kMeshHeight, currentSubdivision.FlatRightPoint.y);
            normals[3] = Vector3.right;
            uvs[3] = new Vector2(1f, (float)currentSubdivision.ArcLength);
            sectionStart++;

            // Final Top Corners for first section
            vertices[4] = new Vector3((float)subdivisions[1].Point.x, (float)subdivisions[1].Point.y, (float)subdivisions[1].Point.z);
            normals[4] = Vector3.up;
            uvs[4] = new Vector2(0f, (float)subdivisions[1].ArcLength);
            sectionStart++;

            vertices[5] = new Vector3((float)subdivisions[1].Point.x, (float)subdivisions[1].Point.y, (float)subdivisions[1].Point.z);
            normals[5] = Vector3.up;
            uvs[5] = new Vector2(1f, (float)subdivisions[1].ArcLength);
            sectionStart++;
            // From here on, this is the sample whose bottom pair the next write fills.
            currentSubdivision = subdivisions[1];

            // Each pass adds four vertices from sectionStart: the bottom pair of the current
            // subdivision, then the top pair of the next.
            for (int i = 1; i < endIndex; i++)
            {
                // For i = 1, sectionStart is 6. The pass writes bottom left 6 and bottom right 7
                // of sample 1, then top left 8 and top right 9 of sample 2, matching slots 4k + 2,
                // 4k + 3, 4(k + 1) and 4(k + 1) + 1.
                SplineSubdivision nextSubdivision = subdivisions[i + 1];

                int bottomLeftCornerIndex = sectionStart;
                int bottomRightCornerIndex = bottomLeftCornerIndex + 1;
                int topLeftCornerIndex = bottomLeftCornerIndex + 2;
                int topRightCornerIndex = bottomLeftCornerIndex + 3;
                
                // Top Left Corner
                vertices[topLeftCornerIndex] = new Vector3((float)nextSubdivision.Point.x, (float)nextSubdivision.Point.y, (float)nextSubdivision.Point.z);
                normals[topLeftCornerIndex] = Vector3.up;
                uvs[topLeftCornerIndex] = new Vector2(0f, (float)nextSubdivision.ArcLength);
                sectionStart++;

                // Bottom Left Corner
                vertices[bottomLeftCornerIndex] = new Vector3(currentSubdivision.FlatLeftPoint.x, (float)currentSubdivision.Point.y - (float)kMeshHeight, currentSubdivision.FlatLeftPoint.y);
                normals[bottomLeftCornerIndex] = Vector3.left;
                uvs[bottomLeftCornerIndex] = new Vector2(0f, (float)currentSubdivision.ArcLength);
                sectionStart++;

                // Top Right Corner
                vertices[topRightCornerIndex] = new Vector3((float)nextSubdivision.Point.x, (float)nextSubdivision.Point.y, (float)nextSubdivision.Point.z);
                normals[topRightCornerIndex] = Vector3.up;
                uvs[topRightCornerIndex] = new Vector2(1f, (float)nextSubdivision.ArcLength);
                sectionStart++;

                // Bottom Right Corner
                vertices[bottomRightCornerIndex] = new Vector3(currentSubdivision.FlatRightPoint.x, (float)currentSubdivision.Point.y - (float)kMeshHeight, currentSubdivision.FlatRightPoint.y);
                normals[bottomRightCornerIndex] = Vector3.right;
                uvs[bottomRightCornerIndex] = new Vector2(1f, (float)currentSubdivision.ArcLength);
                sectionStart++;

                // Add the triangles
                AddSideFaceTriangles(triangles, i);
                currentSubdivision = nextSubdivision;
            }

            // Final left and right corners
            vertices[sectionStart] = new Vector3(currentSubdivision.FlatLeftPoint.x, (float)currentSubdivision.Point.y - (float)kMeshHeight, currentSubdivision.FlatLeftPoint.y);
            normals[sectionStart] = Vector3.left;
            uvs[sectionStart] = new Vector2(0f, (float)currentSubdivision.ArcLength);

            sectionStart++;
            vertices[sectionStart] = new Vector3(currentSubdivision.FlatRightPoint.x, (float)currentSubdivision.Point.y - (float)kMeshHeight, currentSubdivision.FlatRightPoint.y);
            normals[sectionStart] = Vector3.right;
            uvs[sectionStart] = new Vector2(1f, (float)currentSubdivision.ArcLength);

            // Additional triangles for the last side faces and caps
            AddSideFaceTriangles(triangles, endIndex);

			// Vertices are assigned before triangles because Unity checks triangle indices against
			// the current vertex array.
			mesh.vertices = vertices;
			mesh.normals = normals;
			mesh.uv = uvs;
			mesh.triangles = triangles;

			return mesh;
		}

        //-----------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void PopulateShaderData(Collection<SplineSubdivision> subdivisionData, SplineShaderData outShaderData)
		{
			// For example, 5 samples give 4 entries per buffer, and entry i describes the step
			// from sample i to sample i + 1.
			if (subdivisionData.Count < kExpectedMaxSubdivisions)
			{
				int dataSize = subdivisionData.Count - 1;
				Vector4[] segmentDirectionData = new Vector4[dataSize];
				float[] arcLengthData = new float[dataSize];
				float[] heightData = new float[dataSize];

				for (int i = 0; i < dataSize; i++)
				{
					SplineSubdivision current = subdivisionData[i];
					SplineSubdivision next = subdivisionData[i + 1];

					// The direction of the straight step between neighbouring centres. w is 0 and
					// only fills out the four-float entry.
					Q64.Vector3 direction = Q64.Vector3.Normalize(next.Point - current.Point);

					Vector4 segmentDirection = new Vector4((float)direction.x, (float)direction.y, (float)direction.z, 0);
					segmentDirectionData[i] = segmentDirection;
					// Arc length is taken at the start of the step and height at its end, so entry
					// i pairs sample i's length with sample i + 1's y.
					arcLengthData[i] = (float)current.ArcLength;
					heightData[i] = (float)next.Point.y;
				}

				// The stride is sizeof(float) × 4 = 16 bytes, one Vector4 per entry; the two
				// scalar buffers below use 4 bytes each.
				outShaderData.SubdivisionSegmentData = new ComputeBuffer(dataSize, sizeof(float) * 4);
				outShaderData.SubdivisionSegmentData.SetData(segmentDirectionData);

				outShaderData.ArcLengthData = new ComputeBuffer(dataSize, sizeof(float));
				outShaderData.ArcLengthData.SetData(arcLengthData);

				outShaderData.HeightData = new ComputeBuffer(dataSize, sizeof(float));
				outShaderData.HeightData.SetData(heightData);
			}
		}

		#region Spline Sub Division
        //-----------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SubDivideSpline(CatmullRomSpline spline, Real maxAngleTolerance, Real width, 
						Real heightMultiplier, Collection<SplineSubdivision> subdivisions)
		{
			// A spline with N control points gives N - 3 segments here; for example, 6 points give
			// segments 0 to 2. Each segment adds its own t = 0 sample, so when a segment reaches t
			// = 1, the arc length at that join appears twice.
			for (int i = 0; i < spline.CtrlPoints.Count - 3; i++)
			{
				SubDivideSplineSegment(spline, i, maxAngleTolerance, width, heightMultiplier, subdivisions);
			}

			//Fix any tight corners.
			FixTightCorners(subdivisions);
		}

        //-----------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void FixTightCorners(Collection<SplineSubdivision> subdivisions)
		{
			// Walks the interior samples in order and reads subdivisions[i - 1] after it may have
			// been replaced, so a change at one sample feeds into the test at the next. The two
			// end samples are never changed.
			for (int i = 1; i < subdivisions.Count - 1; i++)
			{
				SplineSubdivision previousSubdivision = subdivisions[i - 1];
				SplineSubdivision currentSubdivision = subdivisions[i];
				SplineSubdivision nextSubdivision = subdivisions[i + 1];

				// The tests read only the .y of the flat points, which holds world z. The left
				// side counts as folded when its z drops from the previous sample to the next, and
				// the right side when its z rises. For example, previous left (0, 5) and next left
				// (0, 3) mark the left side.
				bool leftSideTooTight = previousSubdivision.FlatLeftPoint.y > nextSubdivision.FlatLeftPoint.y;
				bool rightSideTooTight = previousSubdivision.FlatRightPoint.y < nextSubdivision.FlatRightPoint.y;

				if (leftSideTooTight || rightSideTooTight)
				{
					//Early out, because this section is pinched to its center.
					if (rightSideTooTight && leftSideTooTight)
					{
						// When both sides fold, the width drops to zero and the points collapse to
						// the center, so the section degenerates.
						Vector2 flatCenter = new Vector2((float)currentSubdivision.Point.x, (float)currentSubdivision.Point.z);
						currentSubdivision = new SplineSubdivision(currentSubdivision.Point, Real.Zero, currentSubdivision.ArcLength, 
																	flatCenter, flatCenter);
						subdivisions[i] = currentSubdivision;
						continue;
					}

					//pick the side that and expand it to fit.

					Vector2 leftPointCandidate = (previousSubdivision.FlatLeftPoint + nextSubdivision.FlatLeftPoint) * 0.5f;
					Vector2 rightPointCandidate = (previousSubdivision.FlatRightPoint + nextSubdivision.FlatRightPoint) * 0.5f;

					bool usesLeftPoint = leftSideTooTight;

					// The width is measured between both midpoint candidates, whichever side
					// actually moves.
					Real width = (rightPointCandidate - leftPointCandidate).magnitude;

					Vector2 leftPoint = usesLeftPoint ? leftPointCandidate : currentSubdivision.FlatLeftPoint;
					Vector2 rightPoint = !usesLeftPoint ? rightPointCandidate : currentSubdivision.FlatRightPoint;

					SplineSubdivision changedSubdivision = new SplineSubdivision(currentSubdivision.Point, width, currentSubdivision.ArcLength, 
																					leftPoint, rightPoint);
					subdivisions[i] = changedSubdivision;
				}
			}
		}

        //-----------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SubDivideSplineSegment(CatmullRomSpline spline, int segmentIndex, Real maxAngleTolerance, Real width, 
													Real heightMultiplier, Collection<SplineSubdivision> subdivisions)
		{
			// Each segment starts with its t = 0 sample, which is added without the duplicate
			// check below.
			SplineSubdivision initialSubdivision = CreateSubdivision(spline, segmentIndex, width, heightMultiplier, Real.Zero);
			subdivisions.Add(initialSubdivision);

			// Caps the samples per segment at 1000 beyond the first, ending the loop even if t
			// never reaches 1.
			const int kForceStopCount = 1000;
			int iterationCounter = 0;

			Real currentT = Real.Zero;

			while (currentT < Real.One && iterationCounter < kForceStopCount)
			{
				Real nextT = GetNextSubdivisionT(spline, segmentIndex, maxAngleTolerance, currentT);
				SplineSubdivision subdivision = CreateSubdivision(spline, segmentIndex, width, heightMultiplier, nextT);

				if (subdivisions.Count > 1)
				{
					SplineSubdivision prevSubdivision = subdivisions[subdivisions.Count - 1];

					// A new sample with the same arc length and point as the last one ends the
					// segment. This happens, for example, when bisection returns currentT itself,
					// which would leave t unchanged.
					if (subdivision.ArcLength == prevSubdivision.ArcLength)
					{
						if (prevSubdivision.Point == subdivision.Point)
						{
							break;
						}
					}
				}

				subdivisions.Add(subdivision);
				currentT = nextT;
				iterationCounter++;
			}
		}

        //-----------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static SplineSubdivision CreateSubdivision(CatmullRomSpline spline, int segmentIndex, Real width, 
															Real heightMultiplier, Real currentT)
		{
			Real arcLengthToHere = GetArcLenthFromSplineStart(spline, segmentIndex, currentT);

			Q64.Vector3 centerPoint = spline.GetPointAt(segmentIndex, currentT);
			// The full width grows with the centre's height: width 2, y 3 and multiplier 0.5 give
			// 2 + 1.5 = 3.5. A negative product narrows it instead.
			Real curveHeight = (centerPoint.y * heightMultiplier);
			Real adjustedWidth = width + curveHeight;

			Q64.Vector2 flatUnitNormal = GetSplineFlatUnitNormal(spline, segmentIndex, currentT);
			Q64.Vector3 localOrigin = spline.GetPointAt(0, Real.Zero);
			// The center stays in world space, where the mesh and the shader data use it.

			Vector2 leftPoint, rightPoint;
			GetLeftAndRightPoints(centerPoint, flatUnitNormal, adjustedWidth, localOrigin, out leftPoint, out rightPoint);

			return new SplineSubdivision(centerPoint, adjustedWidth, arcLengthToHere, leftPoint, rightPoint);
		}

        //-----------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Real GetArcLenthFromSplineStart(CatmullRomSpline spline, int segmentIndex, Real currentT)
		{
			Real arcLengthToHere = Real.Zero;
			// Arc length is interpolated linearly in t between the cumulative segment-end lengths,
			// not measured along the curve. With lengths 4 and 10 at the ends of segments 0 and 1,
			// t = 0.5 in segment 1 gives 4 + 0.5 × (10 - 4) = 7.
			if (segmentIndex > 0)
			{
				arcLengthToHere = (spline.ArcLength[segmentIndex - 1] + currentT * 
						(spline.ArcLength[segmentIndex] - spline.ArcLength[segmentIndex - 1]));
			}
			else
			{
				arcLengthToHere = spline.ArcLength[segmentIndex] * currentT;
			}

			return arcLengthToHere;
		}

        //-----------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Real GetNextSubdivisionT(CatmullRomSpline spline, int segmentIndex, Real maxAngleTolerance, Real currentT)
		{
			// The candidate is clamped at 1, so from t = 0.95 it is 1. Only a candidate whose
			// chord turns past the tolerance goes to bisection.
			Real nextT = currentT + kSubdivisionStep;

			if (nextT > Real.One)
			{
				nextT = Real.One;
			}

			Real angleBetween = GetAngleBetweenTs(spline, segmentIndex, currentT, nextT);

			if (angleBetween > maxAngleTolerance)
			{
				nextT = SubdivideFaliedInterval(spline, segmentIndex, maxAngleTolerance, currentT, currentT, nextT);
			}

			return nextT;
		}

        //-----------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Real SubdivideFaliedInterval(CatmullRomSpline spline, int segmentIndex, Real maxAngleTolerance, 
													Real currentT, Real successT, Real faliureT)
		{
			// Bisects between the last passing t and the first failing one, starting with successT
			// = currentT. It stops when the midpoint can no longer differ from a bound, and
			// returns that value. For example, from 0.2 with 0.3 failing, 0.25 passes and becomes
			// successT, and 0.275 is tried next.
			Real nextT = (successT + faliureT) * Real.Half;

			while (nextT != successT && nextT != faliureT)
			{
				Real angleBetween = GetAngleBetweenTs(spline, segmentIndex, currentT, nextT);

				if (angleBetween > maxAngleTolerance)
				{
					faliureT = nextT;
				}
				else
				{
					successT = nextT;
				}

				nextT = (successT + faliureT) * Real.Half;
			}

			return nextT;
		}

        //-----------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Real GetAngleBetweenTs(CatmullRomSpline spline, int segmentIndex, Real currentT, Real nextT)
		{
			// Both chords start at the segment's t = 0 point, so the angle compares the directions
			// from there to currentT and to nextT.
			Q64.Vector3 aPoint = spline.GetPointAt(segmentIndex, currentT);
			Q64.Vector3 startPoint = spline.GetPointAt(segmentIndex, Real.Zero);

			Q64.Vector3 bPoint = spline.GetPointAt(segmentIndex, nextT);

			Q64.Vector3 aVal = Q64.Vector3.Normalize(aPoint - startPoint); // the last half of this is "nominally equal to bezier tangent at t", 
																				// used for efficiency
			Q64.Vector3 bVal = Q64.Vector3.Normalize(bPoint - startPoint);

			return Q64.Vector3.Angle(aVal, bVal);
		}

        //-----------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Q64.Vector2 GetSplineFlatUnitNormal(CatmullRomSpline spline, int segmentIndex, Real t)
		{
			// The flat normal is normalized at the end so that the offset in GetLeftAndRightPoints
			// is exactly half the width. That method reads it back as (x, 0, y).
			Q64.Vector3 rawTangent = spline.GetFirstDerivativeAt(segmentIndex, t);
			Q64.Vector3 tangent = Q64.Vector3.Normalize(rawTangent);
			Q64.Vector2 flatTangent = Q64.Vector3.FlattenY(tangent);
			Q64.Vector2 flatNormal = flatTangent.GetLeftPerpendicular();

			return flatNormal.normalized;
		}

		/*
			* For a generic quad with triangles defined as follows:
			*
			* (0,1)		(1,1)
			* 2-------4
			*	|		|
			*	|		|
			* 0-------3
			* (0,0)		(1,0)
			*/
        //-----------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AddSideFaceTriangles(int[] triangles, int i)
		{
			// Section i joins subdivisions i-1 and i, whose corners start at vertices 4(i-1) and 4i;
			// each section writes 12 triangle indices.
			int currentTriangleStart = (i - 1) * 12;
			int currentVertexStart = (i - 1) * 4;
			int nextVertexStart = currentVertexStart + 4;
			// For i = 1, the left face gets triangles 0, 2, 4 and 2, 6, 4, and the right face gets
			// 1, 3, 5 and 3, 7, 5, filling indices 0 to 11.
			int leftSideTriangle = TriangulateQuad(triangles, currentTriangleStart, currentVertexStart, currentVertexStart + 2, nextVertexStart, nextVertexStart + 2);
			TriangulateQuad(triangles, leftSideTriangle, currentVertexStart + 1, currentVertexStart + 3, nextVertexStart + 1, nextVertexStart + 3);
		}

        //-----------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int TriangulateQuad(int[] triangles, int index, int vert0, int vert1, int vert2, int vert3)
		{
			// The quad becomes the triangles (vert0, vert1, vert2) and (vert1, vert3, vert2),
			// which share one winding order. The returned index is where the next quad starts.
			triangles[index] = vert0;
			triangles[index + 1] = vert1;
			triangles[index + 2] = vert2;
			triangles[index + 3] = vert1;
			triangles[index + 4] = vert3;
			triangles[index + 5] = vert2;
			return index + 6;
		}

        //-----------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void GetLeftAndRightPoints(Q64.Vector3 centerPoint, Q64.Vector2 flatUnitNormal, Real width, 
													Q64.Vector3 localOrigin, out Vector2 flatLeftPoint, out Vector2 flatRightPoint)
		{
			// The half-width offset lies along the flat normal in the XZ plane: the centre plus
			// the offset gives the left edge, and the centre minus it gives the right.
			Q64.Vector3 offset = new Q64.Vector3(flatUnitNormal.x, Real.Zero, flatUnitNormal.y) * (width * Real.Half);
			Q64.Vector3 leftPoint = centerPoint + offset;
			Q64.Vector3 rightPoint = centerPoint - offset;

			Vector3 adjustedLeftPoint = (Vector3)leftPoint + GetVerticalOffsetVector(leftPoint, localOrigin);
			Vector3 adjustedRightPoint = (Vector3)rightPoint + GetVerticalOffsetVector(rightPoint, localOrigin);

			// Only x and z go into the flat points, which FixTightCorners and the mesh read as (x,
			// z).
			flatLeftPoint = new Vector2(adjustedLeftPoint.x, adjustedLeftPoint.z);
			flatRightPoint = new Vector2(adjustedRightPoint.x, adjustedRightPoint.z);
		}

        //-----------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Vector3 GetVerticalOffsetVector(Q64.Vector3 point, Q64.Vector3 localOrigin)
		{
            // Offsets along world up by the point's height above the spline's first point, segment
            // 0 at t = 0.
            return Vector3.up * (float)(point - localOrigin).y;
        }
		#endregion
    }
}
