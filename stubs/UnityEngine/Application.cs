// Stand-in for the Unity engine (not Unity's code): Application and RuntimePlatform.
using System;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        WindowsPlayer = 2,
        LinuxPlayer = 13
    }

    public static class Application
    {
        // The stand-in is always a running player.
        public static bool isPlaying => true;

        // The player settings' product name and version.
        public static string productName => "Carbon.Core.Unity";

        public static string version => "1.0";

        // The player's data folder: as a Unity player's <program>_Data folder, beside the running program.
        public static string dataPath => System.IO.Path.Combine(AppContext.BaseDirectory, productName + "_Data");

        // The player for the operating system the stand-in runs on.
        public static RuntimePlatform platform =>
            OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer
            : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer
            : RuntimePlatform.LinuxPlayer;
    }
}
