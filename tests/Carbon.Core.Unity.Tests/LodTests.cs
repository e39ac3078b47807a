/*
 * Tests LODGroupController with one camera on a 1920x1080 display. Boxes are allocated as tokens
 * with a callback. Update sets each token's LOD from its screen size and frustum, and callbacks
 * fire only when a LOD changes. mCalls collects (box, from, to) for every callback in order. xUnit
 * builds a new test class for each test, so mCalls starts empty every time. Further tests cover
 * the maximum LOD, a turned camera, tokens kept on their own data after deallocation and Reset,
 * and a destroyed override camera.
 */
using System.Collections.Generic;
using Carbon.Core.Unity;
using UnityEngine;
using Xunit;

namespace Carbon.Core.Unity.Tests
{
    public class LodTests
    {
        private readonly List<(string box, LOD from, LOD to)> mCalls = new List<(string, LOD, LOD)>();

        // A 1920x1080 display and a camera at the origin looking down +Z (or turned by yaw).
        private static LODGroupController NewController(float yaw = 0f)
        {
            StandInPlayer.Reset();
            StandInPlayer.SetDisplay(1920, 1080);
            var cam = new GameObject("LODCamera").AddComponent<Camera>();
            // Only yaw is set; the camera stays at the origin.
            cam.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
            var controller = new LODGroupController();
            // With these thresholds a unit box is High at 5, Medium at 50 and Low at 500 units.
            controller.Initialize(cam, new LODGroupController.LODSettings { HighLODThreshold = 0.3f, MedLODThreshold = 0.1f, LowLODThreshold = 0.01f }, "Test");
            return controller;
        }

        private LODGroupController.LODGroupToken Box(LODGroupController controller, string name, Vector3 centre)
        {
            // Unit boxes only; the callback records the box's name with its old and new LOD.
            return controller.AllocateToken(new Bounds(centre, Vector3.one), (from, to, forced, token) => mCalls.Add((name, from, to)));
        }

        [Fact]
        public void ThreeBoxesAheadGetLODsByDistanceAndBoxBehindIsOff()
        {
            var controller = NewController();
            var near = Box(controller, "near", new Vector3(0f, 0f, 5f));
            var middle = Box(controller, "middle", new Vector3(0f, 0f, 50f));
            var far = Box(controller, "far", new Vector3(0f, 0f, 500f));
            var behind = Box(controller, "behind", new Vector3(0f, 0f, -10f));

            // One Update sets every token's LOD and frustum flag.
            controller.Update();

            Assert.Equal(LOD.High, near.CurrLOD);
            Assert.Equal(LOD.Medium, middle.CurrLOD);
            Assert.Equal(LOD.Low, far.CurrLOD);
            Assert.True(near.InCameraFrustum && middle.InCameraFrustum && far.InCameraFrustum);
            Assert.False(behind.InCameraFrustum);
            Assert.Equal(LOD.Off, behind.CurrLOD);
            // Callbacks run in allocation order, each from Off. The box behind stays Off and so is
            // never called.
            Assert.Equal(new[] { ("near", LOD.Off, LOD.High), ("middle", LOD.Off, LOD.Medium), ("far", LOD.Off, LOD.Low) }, mCalls);

            // An update with nothing moved calls no one again.
            controller.Update();
            Assert.Equal(3, mCalls.Count);
        }

        [Fact]
        public void MovingABoxNearerRaisesItsLODAndCallsItsCallback()
        {
            var controller = NewController();
            var box = Box(controller, "box", new Vector3(0f, 0f, 50f));
            controller.Update();
            mCalls.Clear();

            // Setting the token's position is enough for the next Update to pick up the change.
            box.Pos = new Vector3(0f, 0f, 5f);
            controller.Update();

            Assert.Equal(LOD.High, box.CurrLOD);
            Assert.Equal(new[] { ("box", LOD.Medium, LOD.High) }, mCalls);
        }

        [Fact]
        public void MaximumLODCapsTheNearBox()
        {
            var controller = NewController();
            var near = Box(controller, "near", new Vector3(0f, 0f, 5f));
            // The cap applies at the next Update: the near box would be High but is held to
            // Medium, and is called back with Medium.
            controller.SetMaximumLOD(LOD.Medium);

            controller.Update();

            Assert.Equal(LOD.Medium, near.CurrLOD);
            Assert.Equal(new[] { ("near", LOD.Off, LOD.Medium) }, mCalls);
        }

        [Fact]
        public void BoxesOutsideATurnedCameraFrustumAreOff()
        {
            // Turned to look down +X: ahead is in, behind and far off to a side or above are out.
            var controller = NewController(90f);
            var ahead = Box(controller, "ahead", new Vector3(50f, 0f, 0f));
            var behind = Box(controller, "behind", new Vector3(-50f, 0f, 0f));
            // 2000 units to the side against 50 ahead lies far outside the view.
            var side = Box(controller, "side", new Vector3(50f, 0f, 2000f));
            var above = Box(controller, "above", new Vector3(50f, 2000f, 0f));

            controller.Update();

            Assert.True(ahead.InCameraFrustum);
            // 50 units ahead gives Medium, as for the unturned camera.
            Assert.Equal(LOD.Medium, ahead.CurrLOD);
            foreach (var token in new[] { behind, side, above })
            {
                Assert.False(token.InCameraFrustum);
                Assert.Equal(LOD.Off, token.CurrLOD);
            }
            Assert.Single(mCalls);
        }

        [Fact]
        public void TokensReadBackTheirOwnBoxAfterAnotherIsDeallocated()
        {
            var controller = NewController();
            var first = Box(controller, "first", new Vector3(0f, 0f, 5f));
            var second = Box(controller, "second", new Vector3(0f, 0f, 50f));
            var third = Box(controller, "third", new Vector3(0f, 0f, 500f));
            controller.Update();

            // The last slot moves into the freed one; the lookup keeps each token on its own data.
            controller.DeallocateToken(first);
            mCalls.Clear();

            Assert.False(first.IsValid());
            Assert.Equal(LOD.Off, first.CurrLOD);
            Assert.True(second.IsValid() && third.IsValid());
            // third now holds slot 0 but still reads its own box and LOD.
            Assert.Equal(new Vector3(0f, 0f, 500f), third.Pos);
            Assert.Equal(LOD.Low, third.CurrLOD);
            Assert.Equal(new Vector3(0f, 0f, 50f), second.Pos);
            Assert.Equal(0.1f, second.LODThresholds.MedLODThreshold);
            // Height 0.866 / (50 * 0.3464) = 0.05, over the high threshold 0.3; the narrower
            // width measure 0.0281 of 1080 pixels rounds up to 31.
            Assert.Equal(0.05f / 0.3f, second.ViewspaceHeight, 3);
            Assert.Equal(31, second.PixelHeight);

            controller.OverrideAllTokensLOD(LOD.High);
            // The override walks the slots in order, so third, now in slot 0, is called before
            // second.
            Assert.Equal(new[] { ("third", LOD.Low, LOD.High), ("second", LOD.Medium, LOD.High) }, mCalls);
            // A token cannot be deallocated twice.
            Assert.Throws<KeyNotFoundException>(() => controller.DeallocateToken(first));
        }

        [Fact]
        public void ALargeNearBoxReachesHighLOD()
        {
            var controller = NewController();
            // A 20-unit box at 100 units fills half the screen height, over the high threshold.
            var large = controller.AllocateToken(new Bounds(new Vector3(0f, 0f, 100f), Vector3.one * 20f), null);

            controller.Update();

            Assert.Equal(LOD.High, large.CurrLOD);
        }

        [Fact]
        public void ATokenFromBeforeResetLeavesTheNewTokensAlone()
        {
            var controller = NewController();
            Box(controller, "old0", new Vector3(0f, 0f, 5f));
            var old = Box(controller, "old1", new Vector3(0f, 0f, 50f));
            controller.Reset();
            var fresh = Box(controller, "fresh", new Vector3(0f, 0f, 500f));

            // After Reset an old token is unknown, so deallocating it fails instead of freeing the
            // fresh token.
            Assert.Throws<KeyNotFoundException>(() => controller.DeallocateToken(old));
            Assert.True(fresh.IsValid());
            Assert.Equal(new Vector3(0f, 0f, 500f), fresh.Pos);
        }

        [Fact]
        public void ADestroyedOverrideCameraGivesWayToTheActiveOne()
        {
            var controller = NewController();
            var near = Box(controller, "near", new Vector3(0f, 0f, 5f));
            var overrideCam = new GameObject("OverrideCamera").AddComponent<Camera>();
            overrideCam.transform.position = new Vector3(0f, 0f, -1000f);
            // sCameraOverride is static, so the finally block clears it for later tests even if
            // Update throws.
            LODGroupController.sCameraOverride = overrideCam;
            // Destroyed at once, leaving the override pointing at a dead camera.
            Object.DestroyImmediate(overrideCam.gameObject);

            try
            {
                controller.Update();
            }
            finally
            {
                LODGroupController.sCameraOverride = null;
            }

            // High means the near box was measured from the controller's own camera, not from the
            // destroyed one 1000 units back.
            Assert.Equal(LOD.High, near.CurrLOD);
        }
    }
}
