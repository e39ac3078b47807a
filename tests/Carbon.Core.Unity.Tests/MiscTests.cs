/*
 * Tests conversions between the simulation's orientation types and Unity quaternions, and the
 * turning of a grid neighbour offset into an orientation. It also covers the BugsplatModalDialog's
 * open, submit and cancel flow, and the asset-to-bone lookup. Each test first resets
 * StandInPlayer. The dialog tests build the dialog by hand with BuildDialog, writing its private
 * fields by reflection before activating it, then advance frames to drive the fade. Values read
 * back from Q64 are compared within kEpsilon.
 */
using System.Linq;
using System.Reflection;
using Carbon.Core.Data;
using Carbon.Core.Grid;
using Carbon.Core.Numerics.Q64;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Q64 = Carbon.Core.Numerics.Q64.Q64;

namespace Carbon.Core.Unity.Tests
{
    public class MiscTests
    {
        /// <summary>
        /// Tolerance for values that pass through Q64 and back to float.
        /// </summary>
        private const float kEpsilon = 1e-4f;

        [Fact]
        public void Orientation90DegreesToQuaternionAndBack()
        {
            StandInPlayer.Reset();
            // Half of PI counterclockwise, which is a quarter turn.
            var quarterTurn = Orientation2.FromCounterClockwiseAngle(Q64.PI * Real.Half);

            Quaternion rotation = UnityOrientationHelper.Orientation2ToQuaternion(quarterTurn);
            // A positive counterclockwise angle becomes +90 degrees about Unity's Y axis.
            // Quaternion.Angle absorbs float error from the conversion.
            Assert.True(Quaternion.Angle(Quaternion.Euler(0f, 90f, 0f), rotation) < 0.01f);
            Orientation2 back = UnityOrientationHelper.QuaternionToOrientation2(rotation);
            Assert.Equal((float)quarterTurn.CounterClockwiseAngle, (float)back.CounterClockwiseAngle, kEpsilon);
            // The other way round comes back negative, as the cross product's sign picks it.
            Orientation2 negative = UnityOrientationHelper.QuaternionToOrientation2(Quaternion.Euler(0f, -90f, 0f));
            Assert.Equal(-(float)quarterTurn.CounterClockwiseAngle, (float)negative.CounterClockwiseAngle, kEpsilon);

            // The pres quaternion negates the Y euler angle.
            Quaternion pres = UnityOrientationHelper.Orientation2ToPresQuaternion(quarterTurn);
            Assert.True(Quaternion.Angle(Quaternion.Euler(0f, -90f, 0f), pres) < 0.01f);
        }

        [Fact]
        public void SimVectorToQuaternionAndBack()
        {
            StandInPlayer.Reset();
            // A unit vector (0.36 + 0.64 = 1), so its components can be compared one by one after
            // the round trip.
            var facing = new OrientationVector(0.6f, -0.8f);

            Quaternion rotation = UnityOrientationHelper.SimOrientationToQuaternion(facing);
            // Rotating Unity's forward axis shows the mapping: sim x lands on Unity x, and sim y
            // lands on Unity z.
            UnityEngine.Vector3 forward = rotation * UnityEngine.Vector3.forward;
            Assert.Equal(0.6f, forward.x, kEpsilon);
            Assert.Equal(-0.8f, forward.z, kEpsilon);

            OrientationVector back = UnityOrientationHelper.QuaternionToSimOrientation(rotation);
            Assert.Equal(0.6f, (float)back.x, kEpsilon);
            Assert.Equal(-0.8f, (float)back.y, kEpsilon);
        }

        [Theory]
        [InlineData(0, 1, 0f)]
        [InlineData(1, 0, 90f)]
        [InlineData(0, -1, 180f)]
        [InlineData(-1, 0, -90f)]
        [InlineData(1, 1, 45f)]
        [InlineData(-1, -1, -135f)]
        public void GridNeighbourOrientationFacesTheOffset(int i, int j, float degrees)
        {
            StandInPlayer.Reset();
            // The expected angle is atan2(i, j) in degrees. Positive j faces 0 and positive i
            // faces +90, so (1, 1) gives 45 and (-1, -1) gives -135.
            Orientation2 orientation = UnityOrientationHelper.GridCellNeighbourToOrientation2(new GridCellNeighbour { i = i, j = j });
            Assert.Equal(degrees, (float)Q64.ToDegrees(orientation.CounterClockwiseAngle), 0.01f);
        }

        /// <summary>
        /// Holds the pieces BuildDialog creates, so that a test can click buttons, fill inputs and
        /// read the group's alpha.
        /// </summary>
        private sealed class Dialog
        {
            public BugsplatModalDialog Script;
            public Fade Fade;
            public CanvasGroup Group;
            public Button Submit, Cancel;
            public InputField Name, Email, Description;
        }

        private static T Child<T>(GameObject parent, string name) where T : Component
        {
            var go = new GameObject(name);
            // worldPositionStays false keeps the child's local transform as created. The caller
            // gets back the new component, not the GameObject.
            go.transform.SetParent(parent.transform, false);
            return go.AddComponent<T>();
        }

        private static void SetField(object target, string field, object value)
        {
            // Writes a private instance field by name. A misspelt name makes GetField return null,
            // and the SetValue call then throws NullReferenceException.
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }

        // As the dialog's prefab has it: hidden (alpha 0), the fade switched off, and the serialized
        // fields joined to the buttons, input fields and fade; the prefab then comes alive.
        private static Dialog BuildDialog()
        {
            var root = new GameObject("BugsplatModalDialog");
            // Kept inactive while being built, so Unity does not wake the dialog's components
            // until every field below has been set.
            root.SetActive(false);
            var d = new Dialog { Group = root.AddComponent<CanvasGroup>(), Fade = root.AddComponent<Fade>() };
            d.Group.alpha = 0f;
            d.Fade.enabled = false;
            d.Script = root.AddComponent<BugsplatModalDialog>();
            d.Submit = Child<Button>(root, "Submit");
            d.Cancel = Child<Button>(root, "Cancel");
            d.Name = Child<InputField>(root, "UserName");
            d.Email = Child<InputField>(root, "Email");
            d.Description = Child<InputField>(root, "Description");
            SetField(d.Script, "m_Submit", d.Submit);
            SetField(d.Script, "m_Cancel", d.Cancel);
            SetField(d.Script, "m_UserName", d.Name);
            SetField(d.Script, "m_Email", d.Email);
            SetField(d.Script, "m_Description", d.Description);
            SetField(d.Script, "m_Fade", d.Fade);
            root.SetActive(true);
            return d;
        }

        [Fact]
        public void DialogFadesInAndSubmitCallsBackWithTrimmedFields()
        {
            StandInPlayer.Reset();
            Dialog d = BuildDialog();
            BugsplatModalDialog closed = null;
            // The callback receives the dialog itself. closed stays null unless Submit fires the
            // callback.
            d.Script.Open(dialog => closed = dialog);

            // The fade's default Duration is 0.125 seconds.
            StandInPlayer.RunFrames(4);
            // Four frames in, the fade is about halfway, so alpha sits near 0.5.
            Assert.InRange(d.Group.alpha, 0.4f, 0.6f);
            StandInPlayer.RunFrames(10);
            // Ten more frames take the fade past its Duration. Alpha ends at exactly 1, and the
            // Fade component has switched itself off.
            Assert.Equal(1f, d.Group.alpha);
            Assert.False(d.Fade.enabled);

            d.Name.text = "  Ada ";
            d.Email.text = "ada@example.com\n";
            d.Description.text = "\tIt crashed.  ";
            // Invoking onClick runs the listeners the dialog added to its Submit button.
            d.Submit.onClick.Invoke();

            Assert.Same(d.Script, closed);
            // Leading and trailing spaces, tabs and newlines are trimmed, while inner spaces stay.
            Assert.Equal(("Ada", "ada@example.com", "It crashed."), (closed.userName, closed.userEmail, closed.description));
            // Submitting hides the dialog at once: alpha is 0 without any frame being run.
            Assert.Equal(0f, d.Group.alpha);
        }

        [Fact]
        public void DialogCancelClosesWithoutCallingBackAndReopensVisibly()
        {
            StandInPlayer.Reset();
            Dialog d = BuildDialog();
            int calls = 0;
            d.Script.Open(dialog => calls++);
            // Seventy frames is well past the fade, so the dialog is fully shown before Cancel is
            // clicked.
            StandInPlayer.RunFrames(70);

            d.Cancel.onClick.Invoke();
            Assert.Equal(0, calls);
            Assert.Equal(0f, d.Group.alpha);

            d.Script.Open(dialog => calls++);
            StandInPlayer.RunFrames(70);
            // A second Open on the same dialog fades it back to full alpha, so a dialog closed by
            // Cancel can be reused.
            Assert.Equal(1f, d.Group.alpha);
        }

        [Fact]
        public void BoneLookupStoresReplacesAndMisses()
        {
            StandInPlayer.Reset();
            var lookup = new AssetTransformLookup();
            var hand = new BoneInfo { Name = "Hand", ParentPath = "Root/Arm" };
            // AddToLookup sets each bone's AnimationPath by joining ParentPath and Name with a
            // slash.
            lookup.AddToLookup("guid-a", new[] { hand });
            Assert.Equal("Root/Arm/Hand", hand.AnimationPath);
            Assert.Same(hand, lookup.TryGetTransformsForAsset("guid-a").Single());

            var head = new BoneInfo { Name = "Head" };
            // A second add under the same guid replaces the stored bones rather than appending to
            // them, so only head remains.
            lookup.AddToLookup("guid-a", new[] { head });
            Assert.Same(head, lookup.TryGetTransformsForAsset("guid-a").Single());
            // An unknown guid yields null, not an empty sequence.
            Assert.Null(lookup.TryGetTransformsForAsset("guid-b"));

            // Handing LookupKVPs to a new lookup carries the stored entries over. The new lookup
            // lists the same single asset and resolves the same bone.
            var copy = new AssetTransformLookup { LookupKVPs = lookup.LookupKVPs };
            var guids = new System.Collections.Generic.List<string>();
            foreach (string guid in copy.Assets) { guids.Add(guid); }
            Assert.Equal(new[] { "guid-a" }, guids);
            Assert.Same(head, copy.TryGetTransformsForAsset("guid-a").Single());
        }
    }
}
