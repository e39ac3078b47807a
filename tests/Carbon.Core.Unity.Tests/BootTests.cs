/*
 * These tests boot through TestSupport.Boot and then drive whole frames with StandInPlayer. They
 * check that the master scene becomes active and the boot object survives. They check that each
 * registered IUpdate ticks once per frame, and that destroying the boot object stops the
 * resolution setting from reaching Screen. Counter counts its Update calls and can unregister
 * another entry from inside its own Update, which lets a test change the registry in the middle of
 * a pass.
 */
using System.Reflection;
using Carbon.Core.Services;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Carbon.Core.Unity.Tests
{
    public class BootTests
    {
        private sealed class Counter : IUpdate
        {
            public int Count;
            public UpdateRegistry Registry;
            public IUpdate RemoveOnUpdate;

            public void Update()
            {
                ++Count;
                if (RemoveOnUpdate != null)
                {
                    Registry.Unregister(RemoveOnUpdate);
                }
            }
        }

        [Fact]
        public void BootLoadsMasterKeepsTheBootObjectAndTicksRegisteredUpdatesOncePerFrame()
        {
            var start = TestSupport.Boot();
            var counter = new Counter();
            start.UpdateRegistry.Register(counter);

            // Three frames are expected to give exactly three ticks, one per frame.
            StandInPlayer.RunFrames(3);

            Assert.Equal("master", SceneManager.GetActiveScene().name);
            Assert.True(start.gameObject != null);
            Assert.Equal(3, counter.Count);
            Assert.Same(start.DebugDraw, DebugDraw.Instance);
        }

        [Fact]
        public void RegistryUpdatesEachOnceAndSkipsOneUnregisteredDuringThePass()
        {
            var start = TestSupport.Boot();
            var registry = start.UpdateRegistry;
            var later = new Counter();
            // first is registered twice and still expects one tick. later is unregistered by
            // first's Update before its own turn, so the test expects it to get none in that
            // frame.
            var first = new Counter { Registry = registry, RemoveOnUpdate = later };
            registry.Register(first);
            registry.Register(first);
            registry.Register(later);

            StandInPlayer.RunFrame();

            Assert.Equal(1, first.Count);
            Assert.Equal(0, later.Count);
        }

        [Fact]
        public void DestroyingTheBootObjectTearsTheServicesDown()
        {
            var start = TestSupport.Boot();
            var settings = start.ResolutionSettings;
            int heard = 0;
            settings.OnResolutionChanged += _ => ++heard;
            // The private field is read through reflection so the test can change the setting
            // directly. The test would break if the field were renamed.
            var resolutionVar = (ConfigStringVar)typeof(CarbonResolutionSettings)
                .GetField("mResolutionSetting", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(settings);

            // Destroy takes effect at the end of the frame, in Object.StandInDestroyDue, so the
            // frames run before the setting changes. The later frames give any pending resolution
            // a chance to reach Screen.StandInApplyPending.
            Object.Destroy(start.gameObject);
            StandInPlayer.RunFrames(3);
            resolutionVar.val = "1280 x 720";
            StandInPlayer.RunFrames(3);

            Assert.Equal(0, heard);
            // 1920 is the width Screen.StandInReset gives, so the new 1280 x 720 value must not
            // have been applied.
            Assert.Equal(1920, Screen.width);
        }
    }
}
