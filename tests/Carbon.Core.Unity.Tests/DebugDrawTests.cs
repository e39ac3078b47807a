/*
 * Checks the Unity debug drawer that Boot installs as DebugDraw.Instance. Shapes are drawn through
 * scoped contexts in pixel, screen-fraction and world coordinates, a frame is run so that Present
 * builds its output, and the tests read the drawer's private per-group, per-thread vertex and
 * colour lists by reflection. They cover coordinate conversion, colour conversion, frame-only
 * versus timed lifetimes, and which thread slot worker and main-thread partial ticks stage into.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using Xunit;
using static Carbon.Core.DebugDraw;
using Vector3 = UnityEngine.Vector3;

namespace Carbon.Core.Unity.Tests
{
    public class DebugDrawTests
    {
        /// <summary>
        /// Red is converted once to the packed RGBA form that the draw calls take.
        /// </summary>
        private static readonly uint kRed = UnityDebugDraw.UnityColorToRGBA(Color.red);

        // The drawer keeps its output private; Present's result is read from its group fields.
        private static IList OutputLists(string field, int group = 0)
        {
            // mGroups is a private instance field, so it is read with NonPublic | Instance binding
            // flags, and the group argument indexes its elements.
            var groups = (IList)typeof(UnityDebugDraw).GetField("mGroups", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Instance);
            // The field is looked up on the group's runtime type; GetField without flags finds
            // only public instance fields, and each such field holds one list per thread slot.
            return (IList)groups[group].GetType().GetField(field).GetValue(groups[group]);
        }

        /// <summary>
        /// Slot 0 is where main-thread drawing lands; the worker tests below read slot 1.
        /// </summary>
        private static List<Vector3> Verts(int slot) => (List<Vector3>)OutputLists("OutputVertsByThread")[slot];

        private static List<Color32> Colors(int slot) => (List<Color32>)OutputLists("GeneratedColorsByThread")[slot];

        private static UnityDebugDraw Drawer => (UnityDebugDraw)Instance;

        private static void AssertNear(Vector3[] expected, List<Vector3> actual)
        {
            Assert.Equal(expected.Length, actual.Count);
            // Points are compared by distance with a 1e-4 tolerance, and the failure message shows
            // the index and the actual vertex.
            for (int i = 0; i < expected.Length; ++i) { Assert.True((expected[i] - actual[i]).magnitude < 1e-4f, $"{i}: {actual[i]}"); }
        }

        [Fact]
        public void ShapesOfAFrameComeOutOfPresentConvertedAndColoured()
        {
            var start = TestSupport.Boot();
            // Boot returns the same drawer object that DebugDraw.Instance refers to.
            Assert.Same(start.DebugDraw, Instance);

            var pixel = Drawer.CreateScopedUnityDrawContext(DrawCoordinates.ScreenSpacePixel, DrawOpacity.ShapesNoDepthOccludeTernary);
            pixel.DrawLine(new Vector3(10f, 20f, 5f), new Vector3(110f, 20f, 5f), 2f, kRed);
            var fraction = Drawer.CreateScopedUnityDrawContext(DrawCoordinates.ScreenSpaceFraction, DrawOpacity.ShapesNoDepthOccludeTernary);
            fraction.DrawFilledPolygon(new[] { new Vector3(0f, 0f, 1f), new Vector3(0.5f, 0f, 1f), new Vector3(0.5f, 0.5f, 1f), new Vector3(0f, 0.5f, 1f) }, kRed);
            var world = Drawer.CreateScopedUnityDrawContext(DrawCoordinates.WorldSpace, DrawOpacity.ShapesNoDepthOccludeTernary);
            // Four segments give four points at radius 2 around (1,2,3) in x and z, for example
            // (1+2, 2, 3) = (3,2,3).
            world.DrawFilledCircle(new Vector3(1f, 2f, 3f), 2f, kRed, 4);
            StandInPlayer.RunFrame();

            // All three contexts feed one list in draw order; screen shapes are flattened to z 0
            // while the world circle keeps its y and z.
            AssertNear(new[]
            {
                // The line: a quad 2 pixels wide, z dropped.
                new Vector3(10f, 21f, 0f), new Vector3(10f, 19f, 0f), new Vector3(110f, 19f, 0f), new Vector3(110f, 21f, 0f),
                // The polygon: fractions of the 1920x1080 screen.
                new Vector3(0f, 0f, 0f), new Vector3(960f, 0f, 0f), new Vector3(960f, 540f, 0f), new Vector3(0f, 540f, 0f),
                // The circle: four points in the ground plane around the unchanged centre.
                new Vector3(3f, 2f, 3f), new Vector3(1f, 2f, 5f), new Vector3(-1f, 2f, 3f), new Vector3(1f, 2f, 1f),
            }, Verts(0));
            // Every vertex carries the red converted back to bytes.
            Assert.All(Colors(0), c => Assert.Equal(new Color32(255, 0, 0, 255), c));
            // Twelve colours is three shapes times four vertices, one colour per vertex.
            Assert.Equal(12, Colors(0).Count);

            // Shapes without a lifetime go with the next Present.
            StandInPlayer.RunFrame();
            Assert.Empty(Verts(0));
        }

        [Fact]
        public void TimedShapeLastsItsLifetimeThenGoes()
        {
            TestSupport.Boot();
            // Lifetime 0.5, shorter than the 600 ms sleep below.
            var timed = Drawer.CreateScopedUnityDrawContext(DrawCoordinates.ScreenSpacePixel, DrawOpacity.ShapesNoDepthOccludeTernary, 0.5f);
            timed.DrawLine(new Vector3(0f, 0f, 0f), new Vector3(0f, 10f, 0f), 2f, kRed);
            var once = Drawer.CreateScopedUnityDrawContext(DrawCoordinates.ScreenSpacePixel, DrawOpacity.ShapesNoDepthOccludeTernary);
            once.DrawLine(new Vector3(5f, 0f, 0f), new Vector3(5f, 10f, 0f), 2f, kRed);

            StandInPlayer.RunFrame();
            // Eight vertices is both lines' quads on the first Present.
            Assert.Equal(8, Verts(0).Count);
            StandInPlayer.RunFrames(3);
            // Only the timed line is left: a vertical line at x 0 with width 2 spans x from -1 to
            // 1.
            AssertNear(new[] { new Vector3(-1f, 0f, 0f), new Vector3(1f, 0f, 0f), new Vector3(1f, 10f, 0f), new Vector3(-1f, 10f, 0f) }, Verts(0));

            // The sleep outlasts the 0.5 lifetime, and one frame after it is enough for Present to
            // drop the line.
            Thread.Sleep(600);
            StandInPlayer.RunFrame();
            Assert.Empty(Verts(0));
        }

        [Fact]
        public void WorkerPartialTicksStageIntoTheirOwnSlot()
        {
            TestSupport.Boot();
            // Two frames are run so the second one can show the worker getting the same slot
            // again.
            for (int frame = 0; frame < 2; ++frame)
            {
                var main = Drawer.CreateScopedUnityDrawContext(DrawCoordinates.ScreenSpacePixel, DrawOpacity.ShapesNoDepthOccludeTernary);
                main.DrawLine(new Vector3(0f, 0f, 0f), new Vector3(10f, 0f, 0f), 2f, kRed);
                var worker = new Thread(() =>
                {
                    // Contexts created between Begin and EndPartialTick stage into this thread's
                    // slot rather than slot 0.
                    Instance.BeginPartialTick();
                    var context = Drawer.CreateScopedUnityDrawContext(DrawCoordinates.ScreenSpacePixel, DrawOpacity.ShapesNoDepthOccludeTernary);
                    // Width 4 puts the quad's first vertex 2 above the line, at y 52.
                    context.DrawLine(new Vector3(0f, 50f, 0f), new Vector3(10f, 50f, 0f), 4f, kRed);
                    Instance.EndPartialTick();
                });
                worker.Start();
                // Joining before the frame ensures the worker's shapes are staged when Present
                // runs.
                worker.Join();
                StandInPlayer.RunFrame();

                // The main line's width of 2 puts its first vertex at y 1.
                Assert.Equal(new Vector3(0f, 1f, 0f), Verts(0)[0]);
                Assert.Equal(4, Verts(0).Count);
                // The worker gets slot 1 again each tick, not a new slot.
                Assert.Equal(new Vector3(0f, 52f, 0f), Verts(1)[0]);
                Assert.Equal(4, Verts(1).Count);
            }
        }

        [Fact]
        public void TheMainThreadsPartialTickAndAWorkersEarlierTimedContextUseTheirSlot()
        {
            TestSupport.Boot();
            // An empty partial tick on the main thread first; the worker below must still land in
            // slot 1.
            Instance.BeginPartialTick();
            Instance.EndPartialTick();
            for (int frame = 0; frame < 3; ++frame)
            {
                Exception error = null;
                var worker = new Thread(() =>
                {
                    try
                    {
                        // A timed context is created on the worker before its partial tick; over
                        // three frames this must neither throw nor move the worker's later drawing
                        // out of slot 1.
                        Drawer.CreateScopedUnityDrawContext(DrawCoordinates.ScreenSpacePixel, DrawOpacity.ShapesNoDepthOccludeTernary, 0.5f);
                        Instance.BeginPartialTick();
                        var context = Drawer.CreateScopedUnityDrawContext(DrawCoordinates.ScreenSpacePixel, DrawOpacity.ShapesNoDepthOccludeTernary);
                        context.DrawLine(new Vector3(0f, 50f, 0f), new Vector3(10f, 50f, 0f), 4f, kRed);
                        Instance.EndPartialTick();
                    }
                    catch (Exception e) { error = e; }
                });
                worker.Start();
                worker.Join();
                StandInPlayer.RunFrame();

                Assert.Null(error);
                Assert.Equal(new Vector3(0f, 52f, 0f), Verts(1)[0]);
            }
        }
    }
}
