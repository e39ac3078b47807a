// Stand-in for the Unity engine (not Unity's code): Screen and Resolution (the host sets the display).
using System;

namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }

        public int height { get; set; }

        public int refreshRate { get; set; }
    }

    public static class Screen
    {
        private static Resolution[] sResolutions;
        private static int sPendingWidth = -1;
        private static int sPendingHeight;
        private static bool? sPendingFullScreen;

        static Screen()
        {
            StandInReset();
        }

        private static int sWidth;

        // As in Unity, a script's constructor may not read it.
        public static int width
        {
            get
            {
                if (MonoBehaviour.sStandInConstructing)
                {
                    throw new InvalidOperationException("get_width is not allowed to be called from a MonoBehaviour constructor, call it in Awake or Start instead.");
                }
                return sWidth;
            }
            private set { sWidth = value; }
        }

        public static int height { get; private set; }

        // The host's display mode.
        public static Resolution currentResolution { get; private set; }

        // The modes the host's display offers.
        public static Resolution[] resolutions => (Resolution[])sResolutions.Clone();

        // As in Unity, a switch takes effect when the current frame is finished.
        public static bool fullScreen
        {
            get { return sFullScreen; }
            set { sPendingFullScreen = value; }
        }

        private static bool sFullScreen;

        // As in Unity, the new size takes effect when the current frame is finished.
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            sPendingWidth = width;
            sPendingHeight = height;
            sPendingFullScreen = fullscreen;
        }

        // Host side (StandInPlayer.SetDisplay): the size and modes now, and no pending switch.
        internal static void StandInSetDisplay(int width, int height, Resolution[] resolutions)
        {
            Screen.width = width;
            Screen.height = height;
            currentResolution = Array.Find(resolutions, r => r.width == width && r.height == height);
            if (currentResolution.width == 0)
            {
                currentResolution = new Resolution { width = width, height = height };
            }
            sResolutions = resolutions.Length > 0 ? (Resolution[])resolutions.Clone() : new[] { currentResolution };
            sPendingWidth = -1;
            sPendingFullScreen = null;
        }

        internal static void StandInApplyPending()
        {
            if (sPendingWidth >= 0)
            {
                width = sPendingWidth;
                height = sPendingHeight;
                sPendingWidth = -1;
            }
            if (sPendingFullScreen.HasValue)
            {
                sFullScreen = sPendingFullScreen.Value;
                sPendingFullScreen = null;
            }
        }

        // A 1920 x 1080, 60 Hz display, full screen.
        internal static void StandInReset()
        {
            StandInSetDisplay(1920, 1080, new[] { new Resolution { width = 1920, height = 1080, refreshRate = 60 } });
            sFullScreen = true;
        }
    }
}
