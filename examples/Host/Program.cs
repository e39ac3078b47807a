/*
 * Runs the engine's startup outside the Unity player and reports the result. It sets a display
 * offering two resolutions and builds the Boot object with the loader and startup components, as
 * the boot scene would. It then registers a frame counter with the startup's update registry and
 * runs kFrames frames. Finally it prints the active scene, whether Boot survived, each service's
 * type name, the offered and applied resolutions, and the tick count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Carbon.Core;
using Carbon.Core.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Carbon.Host
{
    /// <summary>
    /// Plays the Unity player's part: sets the display, creates the boot object as the boot scene
    /// would, runs frames and prints what the project's code did. Log lines appear as they come.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Also printed beside the counter's total, so the two figures match when the registry
        /// ticks once per frame run.
        /// </summary>
        private const int kFrames = 10;

        /// <summary>
        /// Counts the calls the update registry makes to Update, so the output can show whether the
        /// registry ticked every frame.
        /// </summary>
        private sealed class FrameCounter : IUpdate
        {
            public int Frames;

            public void Update()
            {
                ++Frames;
            }
        }

        public static void Main()
        {
            StandInPlayer.SetDisplay(1920, 1080,
                new Resolution { width = 1280, height = 720, refreshRate = 60 },
                new Resolution { width = 1920, height = 1080, refreshRate = 60 });

            var boot = new GameObject("Boot");
            boot.AddComponent<CarbonBootLoader>();
            var start = boot.AddComponent<CarbonStartup>();
            var counter = new FrameCounter();
            // Registered before RunFrames, so every frame run can reach the counter.
            start.UpdateRegistry.Register(counter);

            StandInPlayer.RunFrames(kFrames);

            Console.WriteLine("Active scene: " + SceneManager.GetActiveScene().name);
            // Unity's overloaded == treats a destroyed GameObject as null, so this prints False if
            // the boot object was destroyed during the load.
            Console.WriteLine("Boot object survived the load: " + (boot != null));
            // GetType is called on each entry, so a service left null would throw here instead of
            // printing.
            Console.WriteLine("Services: " + string.Join(", ", new object[]
            {
                start.UpdateRegistry, start.LogHooks, start.ResolutionSettings, start.IMGUIService, start.DebugService,
                start.UICameraViewportController, start.AssetBundleManager, SpawnPoolManager.Default,
                start.CoroutineStore, start.CoroutineProcessor, DebugDraw.Instance,
            }.Select(s => s.GetType().Name)));
            var offered = new List<string>();
            start.ResolutionSettings.AvailableResolutions.CopyTo(offered);
            Console.WriteLine("Resolutions offered: " + string.Join(", ", offered));
            Console.WriteLine("Resolution applied: " + start.ResolutionSettings.Resolution
                + ", screen " + Screen.width + " x " + Screen.height + (Screen.fullScreen ? " full screen" : " windowed"));
            Console.WriteLine("Frames run: " + kFrames + ", ticked by the update registry: " + counter.Frames);
        }
    }
}
