using System.Collections.Generic;
using System.Reflection;
using Carbon.Core.Services;
using UnityEngine;
using Xunit;

namespace Carbon.Core.Unity.Tests
{
    public class ResolutionTests
    {
        // Boots, lets the start's own resolution apply settle, and hands back the settings.
        private static CarbonResolutionSettings BootSettled(out CarbonStartup start)
        {
            start = TestSupport.Boot();
            StandInPlayer.RunFrames(3);
            return start.ResolutionSettings;
        }

        // The settings screen's way in: the resolution config variable.
        private static ConfigStringVar ResolutionVar(CarbonResolutionSettings settings)
        {
            // The field is looked up by name, so renaming it makes GetField return null and every
            // test using this helper fails at GetValue.
            return (ConfigStringVar)typeof(CarbonResolutionSettings)
                .GetField("mResolutionSetting", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(settings);
        }

        private static Camera MakeUICamera()
        {
            var go = new GameObject("UI Camera");
            // The tag is the only thing marking this as the UI camera whose rect the later asserts
            // check.
            go.tag = "UICamera";
            return go.AddComponent<Camera>();
        }

        [Fact]
        public void ConfigChangeAppliesTheResolutionAndRaisesTheEventOnce()
        {
            var settings = BootSettled(out _);
            var names = new List<string>();
            settings.AvailableResolutions.CopyTo(names);
            var heard = new List<IntVector2>();
            settings.OnResolutionChanged += heard.Add;

            Assert.Equal(new[] { "1280 x 720", "1920 x 1080" }, names);
            Assert.Equal(new IntVector2(1920, 1080), settings.Resolution);

            // Writing the variable is the only trigger here; the five frames give the apply time
            // to finish.
            ResolutionVar(settings).val = "1280 x 720";
            StandInPlayer.RunFrames(5);

            Assert.Equal(new[] { new IntVector2(1280, 720) }, heard);
            Assert.Equal((1280, 720), (Screen.width, Screen.height));
            Assert.True(settings.ValidateResolution(1280, 720));
            // 1600x1200 is not in the display's reported list, so it fails validation.
            Assert.False(settings.ValidateResolution(1600, 1200));
        }

        [Fact]
        public void OutsideResizesAreHandledOnceAndLetterboxTheUICamera()
        {
            var settings = BootSettled(out _);
            var camera = MakeUICamera();
            var heard = new List<IntVector2>();
            settings.OnResolutionChanged += heard.Add;

            // Two resizes in a row while the first is still settling: one wait, the last size.
            Screen.SetResolution(1280, 1024, true);
            // Only two frames pass before the second resize, so the first one has not finished
            // settling.
            StandInPlayer.RunFrames(2);
            Screen.SetResolution(1600, 1200, true);
            StandInPlayer.RunFrames(5);

            Assert.Equal(new[] { new IntVector2(1600, 1200) }, heard);
            Assert.Equal(new IntVector2(1600, 1200), settings.Resolution);
            // 1600x1200 is 4:3, and a 16:9 view at width 1600 is 900 high; 900/1200 = 0.75,
            // leaving 0.125 bars above and below.
            Assert.Equal(new Rect(0f, 0.125f, 1f, 0.75f), camera.rect);

            // Picking the configured resolution again, as the settings screen would, applies it.
            ResolutionVar(settings).val = "1920 x 1080";
            StandInPlayer.RunFrames(5);

            // This is the second event, after the 1600x1200 one.
            Assert.Equal(new IntVector2(1920, 1080), heard[1]);
            Assert.Equal(new Rect(0f, 0f, 1f, 1f), camera.rect);
        }

        [Fact]
        public void UnbindStopsTheControllerHearingChanges()
        {
            var settings = BootSettled(out var start);
            var camera = MakeUICamera();
            int heard = 0;
            settings.OnResolutionChanged += _ => ++heard;

            // After Unbind the settings still raise the event, which makes heard 1, but the camera
            // rect stays full.
            start.UICameraViewportController.Unbind(settings);
            Screen.SetResolution(1600, 1200, true);
            StandInPlayer.RunFrames(5);

            Assert.Equal(1, heard);
            Assert.Equal(new Rect(0f, 0f, 1f, 1f), camera.rect);
        }

        [Fact]
        public void ASavedResolutionTheDisplayDoesNotReportFallsBackToTheCurrentOne()
        {
            TestSupport.Boot();
            // This is a separate instance from the one the startup made, so SetUp runs only after
            // the saved value is set below.
            var settings = new CarbonResolutionSettings();
            ResolutionVar(settings).val = "1600 x 1200";

            ((ISetUp)settings).SetUp();
            StandInPlayer.RunFrames(5);

            // The unreported 1600x1200 is replaced by the current display size and written back to
            // the variable.
            Assert.Equal(new IntVector2(1920, 1080), settings.Resolution);
            Assert.Equal("1920 x 1080", ResolutionVar(settings).val);
            Assert.Equal((1920, 1080), (Screen.width, Screen.height));
        }

        [Fact]
        public void TheControllerLetterboxesTheUICameraWhenItWakes()
        {
            StandInPlayer.Reset();
            StandInPlayer.SetDisplay(1600, 1200);
            var camera = MakeUICamera();

            // Adding the component runs its wake-up straight away, so the rect is checked without
            // running any frames.
            new GameObject("Controller").AddComponent<UICameraViewportController>();

            Assert.Equal(new Rect(0f, 0.125f, 1f, 0.75f), camera.rect);
        }

        [Fact]
        public void ScreenHelperCountsEdgesAsOnScreenAndCentresWindowRects()
        {
            StandInPlayer.Reset();

            Assert.True(ScreenHelper.IsOnScreen(new Vector3(0f, 0f, 0f)));
            // The z value is ignored, and both the far width and the far height count as on
            // screen.
            Assert.True(ScreenHelper.IsOnScreen(new Vector3(1920f, 1080f, -5f)));
            Assert.False(ScreenHelper.IsOnScreen(new Vector3(-1f, 500f, 0f)));
            Assert.False(ScreenHelper.IsOnScreen(new Vector3(500f, 1081f, 0f)));
            // Half of 1920x1080 is 960x540, centred at (1920-960)/2 = 480 and (1080-540)/2 = 270.
            Assert.Equal(new Rect(480f, 270f, 960f, 540f), ScreenHelper.GetWindowRect(50f, 50f));
        }
    }
}
