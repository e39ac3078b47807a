using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Carbon.Core.Unity.Tests
{
    public static class TestSupport
    {
        /// <summary>
        /// Starts the program as the player does: a fresh engine, a 1920x1080 display offering
        /// 1280x720 and 1920x1080, the boot object with CarbonBootLoader and CarbonStartup, and two
        /// frames run. Returns the start, which holds the services it created.
        /// </summary>
        public static CarbonStartup Boot()
        {
            StandInPlayer.Reset();
            StandInPlayer.SetDisplay(1920, 1080,
                new Resolution { width = 1280, height = 720, refreshRate = 60 },
                new Resolution { width = 1920, height = 1080, refreshRate = 60 });

            var boot = new GameObject("Boot");
            boot.AddComponent<CarbonBootLoader>();
            var start = boot.AddComponent<CarbonStartup>();

            StandInPlayer.RunFrames(2);
            return start;
        }
    }
}
