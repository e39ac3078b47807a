/*
 * Checks decals built by DecalControlObject and the spline meshes and shader buffers built by
 * SplineDecalUtilities. The material tests first initialise the scene's decal materials. They then
 * build decals through GetDecal and call UpdateDecal, which picks and registers a material. Each
 * test ends by taking its decals off DecalsRenderer's static lists and releasing them. The other
 * tests cover several things: reuse of a released decal, equality of configurations, and bounding
 * boxes. They also cover the meshes and buffers built from a CatmullRomSpline, whose subdivisions
 * are read back from the collection the generator fills. Every test starts with
 * StandInPlayer.Reset.
 */
using System.Linq;
using Carbon.Core.Collections;
using Carbon.Core.Numerics;
using Carbon.Core.Unity;
using UnityEngine;
using Xunit;
using Q = Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Unity.Tests
{
    /// <summary>
    /// Tests that need no material, such as configuration equality and the bounding box, skip
    /// InitializeSceneDecalMaterials.
    /// </summary>
    public class DecalTests
    {
        /// <summary>
        /// Shared by every test; assertions only compare which of the two textures is passed, never
        /// their pixels.
        /// </summary>
        private static readonly Texture2D sDiffuse = new Texture2D(4, 4);
        private static readonly Texture2D sBump = new Texture2D(4, 4);

        /// <summary>
        /// Fixes the matrix, colour, scale and remaining arguments, so a test varies only the
        /// textures, the over-set and normals-only flags and the decal type that choose the
        /// material.
        /// </summary>
        private static DecalControlObject Decal(Texture2D diffuse, Texture2D bump = null, bool overSet = false, bool normalsOnly = false,
                                                DecalControlObject.DecalType type = DecalControlObject.DecalType.CubeDecal)
        {
            return DecalControlObject.GetDecal(diffuse, Matrix4x4.identity, 0, Color.white, Vector2.one, bump, null, 1f, 1f, overSet, normalsOnly, type);
        }

        /// <summary>
        /// Removal comes before Release, the order the registration test uses, so no decal or
        /// material registration in DecalsRenderer's static state outlives the test.
        /// </summary>
        private static void Done(params DecalControlObject[] decals)
        {
            foreach (var decal in decals)
            {
                decal.RemoveFromDecalSystem();
                decal.Release();
            }
        }

        [Fact]
        public void UpdateDecalPicksTheSharedMaterialForEachKindOfDecal()
        {
            StandInPlayer.Reset();
            DecalControlObject.InitializeSceneDecalMaterials();
            var diffuse = Decal(sDiffuse);
            var bumped = Decal(sDiffuse, sBump);
            var normalsOnly = Decal(sDiffuse, sBump, normalsOnly: true);
            var spline = Decal(sDiffuse, type: DecalControlObject.DecalType.SplineDecal);
            var overSet = Decal(sDiffuse, overSet: true);
            var other = Decal(sDiffuse);
            // UpdateDecal is what picks the material, and every decal must be valid once it has
            // run.
            foreach (var decal in new[] { diffuse, bumped, normalsOnly, spline, overSet, other })
            {
                decal.UpdateDecal();
                Assert.True(decal.IsValid);
            }

            // The shader follows the textures and type: diffuse alone, diffuse with bump, bump
            // with normalsOnly set, and the spline type.
            Assert.Equal(CarbonShaderConstants.Decals.kDecal_Diffuse, diffuse.Mat.shader.name);
            Assert.Equal(CarbonShaderConstants.Decals.kDecal_BumpedDiffuse, bumped.Mat.shader.name);
            Assert.Equal(CarbonShaderConstants.Decals.kDecal_BumpOnly, normalsOnly.Mat.shader.name);
            Assert.Equal(CarbonShaderConstants.Decals.kDecal_Diffuse_Spline, spline.Mat.shader.name);
            // The over-set material has the same shader but is a material of its own; plain
            // decals share theirs.
            Assert.Equal(diffuse.Mat.shader, overSet.Mat.shader);
            Assert.NotSame(diffuse.Mat, overSet.Mat);
            // other is built with the same arguments as diffuse, so the two must hold the very
            // same material instance.
            Assert.Same(diffuse.Mat, other.Mat);
            Done(diffuse, bumped, normalsOnly, spline, overSet, other);
        }

        [Fact]
        public void UpdateDecalRegistersOnceAndRemovalTakesItOff()
        {
            StandInPlayer.Reset();
            DecalControlObject.InitializeSceneDecalMaterials();
            var decal = Decal(sDiffuse, sBump);

            decal.UpdateDecal();
            // A second UpdateDecal must not add the decal or count its material again.
            decal.UpdateDecal();

            Assert.Single(DecalsRenderer.ControlObjects, d => d == decal);
            Assert.Equal(1, DecalsRenderer.MaterialRegistrations[decal.Mat]);

            decal.RemoveFromDecalSystem();
            Assert.DoesNotContain(decal, DecalsRenderer.ControlObjects);
            // With its only registration gone, the material's key is removed rather than left at
            // zero.
            Assert.False(DecalsRenderer.MaterialRegistrations.ContainsKey(decal.Mat));
            decal.Release();
        }

        [Fact]
        public void DecalWithASurfaceMapGetsTheLitMaterial()
        {
            StandInPlayer.Reset();
            DecalControlObject.InitializeSceneDecalMaterials();
            // Both pass sBump as the texture after the bump map, where other tests pass null; that
            // is their only difference from the bumped decal above, and it selects the lit shader,
            // over-set or not.
            var plain = DecalControlObject.GetDecal(sDiffuse, Matrix4x4.identity, 0, Color.white, Vector2.one, sBump, sBump);
            var overSet = DecalControlObject.GetDecal(sDiffuse, Matrix4x4.identity, 0, Color.white, Vector2.one, sBump, sBump, drawOverSetDressing: true);
            plain.UpdateDecal();
            overSet.UpdateDecal();

            Assert.Equal(CarbonShaderConstants.Decals.kDecal_Lit, plain.Mat.shader.name);
            Assert.Equal(CarbonShaderConstants.Decals.kDecal_Lit, overSet.Mat.shader.name);
            Assert.NotSame(plain.Mat, overSet.Mat);
            Done(plain, overSet);
        }

        [Fact]
        public void ReleasedDecalIsResetAndHandedBackByGetDecal()
        {
            StandInPlayer.Reset();
            DecalControlObject.InitializeSceneDecalMaterials();
            // Every setting is moved off its default, so the checks after Release show each one
            // put back: a scaled matrix, 7, red, a scale of 3, 0.5 and 0.25, and both flags set.
            var decal = DecalControlObject.GetDecal(sDiffuse, Matrix4x4.Scale(new Vector3(2f, 2f, 2f)), 7, Color.red, new Vector2(3f, 3f), sBump, null, 0.5f, 0.25f, true, true);
            decal.UpdateDecal();
            decal.RemoveFromDecalSystem();

            decal.Release();

            Assert.False(decal.IsValid);
            Assert.True(decal.DiffuseMap == null && decal.Bumpmap == null && decal.SortOrder == 0 && !decal.UseNormalsOnly);
            Assert.Equal(new DecalConfigurationParameters(null, null, null, Color.white, Vector2.one, 1f, 1f, false, false), decal.DecalConfigurationParameters);
            Assert.Equal(Matrix4x4.identity, decal.LocalToWorldMatrix);

            var config = new DecalConfigurationParameters(sDiffuse, null, null, Color.green, Vector2.one, 2f, 1f, false, false);
            // With the released decal back in the pool, GetDecal from a configuration hands back
            // that same instance and takes on the new configuration.
            var again = DecalControlObject.GetDecal(config, DecalControlObject.DecalType.CubeDecal, Matrix4x4.identity);
            Assert.Same(decal, again);
            Assert.Equal(config, again.DecalConfigurationParameters);
            again.Release();
        }

        [Fact]
        public void EqualConfigurationsCompareAndHashAlike()
        {
            StandInPlayer.Reset();
            // a and b are separate values with identical fields. Each inequality below changes
            // exactly one field: a float, the bump texture, then the last flag.
            var a = new DecalConfigurationParameters(sDiffuse, sBump, null, Color.red, new Vector2(2f, 1f), 1.5f, 0.5f, true, false);
            var b = new DecalConfigurationParameters(sDiffuse, sBump, null, Color.red, new Vector2(2f, 1f), 1.5f, 0.5f, true, false);

            Assert.True(a == b);
            // Equal configurations must also hash alike, or hash-keyed collections would treat
            // them as different keys.
            Assert.Equal(a.GetHashCode(), b.GetHashCode());
            Assert.True(a != new DecalConfigurationParameters(sDiffuse, sBump, null, Color.red, new Vector2(2f, 1f), 1f, 0.5f, true, false));
            Assert.True(a != new DecalConfigurationParameters(sDiffuse, null, null, Color.red, new Vector2(2f, 1f), 1.5f, 0.5f, true, false));
            Assert.True(a != new DecalConfigurationParameters(sDiffuse, sBump, null, Color.red, new Vector2(2f, 1f), 1.5f, 0.5f, true, true));
        }

        [Fact]
        public void BoundingBoxFollowsTheScaleOfARotatedMatrix()
        {
            StandInPlayer.Reset();
            var matrix = Matrix4x4.TRS(new Vector3(10f, 0f, 0f), Quaternion.Euler(30f, 45f, 0f), new Vector3(2f, 4f, 6f));
            var decal = Decal(sDiffuse);
            decal.LocalToWorldMatrix = matrix;

            Bounds box = decal.GetBoundingBox();

            // The expected box depends only on the scale. Its centre is half of (2,4,6) and its
            // size 1.05 times it, so 2 gives centre 1 and size 2.1. Neither the translation to
            // x=10 nor the rotation may move or widen it.
            Assert.True((box.center - new Vector3(1f, 2f, 3f)).magnitude < 1e-4f);
            Assert.True((box.size - new Vector3(2.1f, 4.2f, 6.3f)).magnitude < 1e-4f);
            decal.Release();
        }

        [Fact]
        public void EnclosingMeshIndexesItsVerticesAndSubdivisionsAdvance()
        {
            StandInPlayer.Reset();
            // A gentle bend in the XZ plane, running from (0,0,0) to (2,0,10).
            var spline = new CatmullRomSpline(new[] { P(0, 0, -5), P(0, 0, 0), P(2, 0, 10), P(6, 0, 15) });
            var subdivisions = new Collection<SplineSubdivision>();

            // The width argument 2 is what puts the bottom corners two units apart below.
            Mesh mesh = SplineDecalUtilities.GenerateEnclosingMesh(spline, 2f, 0f, 0.2f, subdivisions);

            int count = subdivisions.Count;
            // At least 11 subdivisions, and fewer than the limit at which PopulateShaderData
            // builds no buffers.
            Assert.InRange(count, 11, SplineDecalUtilities.kExpectedMaxSubdivisions - 1);
            for (int i = 1; i < count; i++)
            {
                // Arc length strictly rises, so no two subdivisions sit at the same place.
                Assert.True(subdivisions[i].ArcLength > subdivisions[i - 1].ArcLength);
            }
            // The last subdivision sits at the full length of the spline's single segment.
            Assert.Equal(spline.ArcLength[0], subdivisions[count - 1].ArcLength);

            Vector3[] vertices = mesh.vertices;
            int[] triangles = mesh.triangles;
            // Four vertices per subdivision and four triangles (12 indices) joining each pair of
            // neighbours, so 11 subdivisions give 44 vertices and 120 indices.
            Assert.Equal(count * 4, vertices.Length);
            Assert.Equal((count - 1) * 12, triangles.Length);
            Assert.All(triangles, index => Assert.InRange(index, 0, vertices.Length - 1));
            Assert.Equal(vertices.Length, triangles.Distinct().Count());

            // The last subdivision's corners: top on the spline end, bottom one unit lower and a
            // unit to each side in the XZ plane.
            var end = (Vector3)subdivisions[count - 1].Point;
            // Vertex 4k is subdivision k's top and 4k+2 and 4k+3 its bottoms, so the last four
            // vertices belong to the end point.
            Assert.True((vertices[count * 4 - 4] - new Vector3(2f, 0f, 10f)).magnitude < 1e-3f);
            Assert.Equal(end.y - 1f, vertices[count * 4 - 2].y, 3);
            Assert.Equal(end.z, (vertices[count * 4 - 2].z + vertices[count * 4 - 1].z) * 0.5f, 3);
            Assert.Equal(2f, (vertices[count * 4 - 2] - vertices[count * 4 - 1]).magnitude, 3);
        }

        [Fact]
        public void EnclosingMeshBottomsSitUnderTheirOwnTopsOnARisingSpline()
        {
            StandInPlayer.Reset();
            // A straight climb in YZ, 20 up for every 10 along z, between (0,0,0) and (0,20,10).
            var spline = new CatmullRomSpline(new[] { P(0, -20, -10), P(0, 0, 0), P(0, 20, 10), P(0, 40, 20) });

            Mesh mesh = SplineDecalUtilities.GenerateEnclosingMesh(spline, 2f, 0f, 0.2f, new Collection<SplineSubdivision>());

            Vector3[] vertices = mesh.vertices;
            Vector2[] uvs = mesh.uv;
            for (int top = 0; top < vertices.Length; top += 4)
            {
                foreach (int bottom in new[] { top + 2, top + 3 })
                {
                    // Each bottom hangs straight down from its own top, one unit lower at the same
                    // z rather than across the slope, and shares its top's v coordinate.
                    Assert.Equal(1f, vertices[top].y - vertices[bottom].y, 3);
                    Assert.Equal(vertices[top].z, vertices[bottom].z, 3);
                    Assert.Equal(uvs[top].y, uvs[bottom].y, 3);
                }
            }
        }

        [Fact]
        public void EnclosingMeshOfSeveralSegmentsSpansTheWholeSpline()
        {
            StandInPlayer.Reset();
            // Six points at z = -10 to 40 in steps of 10 make three straight segments, with the
            // curve running from z=0 to z=30.
            var spline = new CatmullRomSpline(Enumerable.Range(-1, 6).Select(i => P(0, 0, i * 10)));
            var subdivisions = new Collection<SplineSubdivision>();

            Vector3[] vertices = SplineDecalUtilities.GenerateEnclosingMesh(spline, 2f, 0f, 0.2f, subdivisions).vertices;

            for (int k = 0; k < subdivisions.Count; k++)
            {
                // Along a straight line from the origin, arc length equals z, so each top must sit
                // at its subdivision's arc length across all three segments.
                Assert.Equal((float)subdivisions[k].ArcLength, vertices[k * 4].z, 2);
            }
            Assert.Equal(30f, vertices[vertices.Length - 4].z, 2);
        }

        [Fact]
        public void EnclosingMeshOfASplineAwayFromTheOriginSitsOnTheSpline()
        {
            StandInPlayer.Reset();
            // The straight shape of the earlier tests moved to x=10, y=5, so the vertices must
            // carry the spline's offset from the origin.
            var spline = new CatmullRomSpline(new[] { P(10, 5, -10), P(10, 5, 0), P(10, 5, 10), P(10, 5, 20) });

            Vector3[] vertices = SplineDecalUtilities.GenerateEnclosingMesh(spline, 2f, 0f, 0.2f, new Collection<SplineSubdivision>()).vertices;

            Assert.True((vertices[0] - new Vector3(10f, 5f, 0f)).magnitude < 1e-3f);
            Assert.True((vertices[vertices.Length - 4] - new Vector3(10f, 5f, 10f)).magnitude < 1e-3f);
            Assert.Equal(10f, (vertices[2].x + vertices[3].x) * 0.5f, 3);
        }

        [Fact]
        public void EnclosingMeshPinchesASectionFoldedOnBothSidesToItsCenter()
        {
            StandInPlayer.Reset();
            // A hairpin: heading along x, then back, one unit apart, narrower than the width.
            var spline = new CatmullRomSpline(new[] { P(-10, 0, 0), P(0, 0, 0), P(0, 0, 1), P(-10, 0, 1) });
            var subdivisions = new Collection<SplineSubdivision>();

            SplineDecalUtilities.GenerateEnclosingMesh(spline, 4f, 0f, 0.2f, subdivisions);

            int pinched = 0;
            foreach (var s in subdivisions)
            {
                // Pinched subdivisions collapse onto the XZ projection of their point, and at
                // least one must exist.
                if (s.Width == 0)
                {
                    var center = new Vector2((float)s.Point.x, (float)s.Point.z);
                    Assert.Equal(center, s.FlatLeftPoint);
                    Assert.Equal(center, s.FlatRightPoint);
                    pinched++;
                }
            }
            Assert.NotEqual(0, pinched);
        }

        [Fact]
        public void ShaderDataIsUnequalToAnObjectOfAnotherType()
        {
            // Equals must return false, not throw, for an object of another type.
            Assert.False(new SplineShaderData().Equals("data"));
        }

        [Fact]
        public void DecalFromAConfigurationKeepsItsSortOrder()
        {
            StandInPlayer.Reset();
            // The four-argument configuration carries the 7 through to the decal's SortOrder.
            var decal = DecalControlObject.GetDecal(new DecalConfigurationParameters(sDiffuse, 7, Color.white, Vector2.one));

            Assert.Equal(7, decal.SortOrder);
            decal.Release();
        }

        [Fact]
        public void ShaderDataHasThreeBuffersPerSegmentOnlyUnderTheLimit()
        {
            StandInPlayer.Reset();
            // max-1 subdivisions make max-2 segments between neighbours, the largest input that
            // still gets buffers.
            var under = Subdivisions(SplineDecalUtilities.kExpectedMaxSubdivisions - 1);
            var data = new SplineShaderData();

            SplineDecalUtilities.PopulateShaderData(under, data);

            int segments = SplineDecalUtilities.kExpectedMaxSubdivisions - 2;
            Assert.Equal(segments, data.SubdivisionSegmentData.count);
            Assert.Equal(segments, data.ArcLengthData.count);
            Assert.Equal(segments, data.HeightData.count);
            data.Release();

            SplineDecalUtilities.PopulateShaderData(Subdivisions(SplineDecalUtilities.kExpectedMaxSubdivisions), data);
            // At the limit, all three buffers are left null.
            Assert.Null(data.SubdivisionSegmentData);
            Assert.Null(data.ArcLengthData);
            Assert.Null(data.HeightData);
        }

        private static Q.Vector3 P(int x, int y, int z)
        {
            return new Q.Vector3(x, y, z);
        }

        private static Collection<SplineSubdivision> Subdivisions(int count)
        {
            var list = new Collection<SplineSubdivision>();
            for (int i = 0; i < count; i++)
            {
                // Points step one unit up and along z per index. The test only checks the buffer
                // counts, which depend on how many subdivisions there are.
                list.Add(new SplineSubdivision(P(0, i, i), 1, i, Vector2.zero, Vector2.zero));
            }
            return list;
        }
    }
}
