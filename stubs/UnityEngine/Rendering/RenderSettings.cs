// Stand-in for the Unity engine (not Unity's code): RenderSettings (the scene's lighting settings), FogMode, AmbientMode, DefaultReflectionMode and DynamicGI.
namespace UnityEngine
{
    public enum FogMode
    {
        ExponentialSquared = 3
    }

    // One set of settings for the whole stand-in; StandInPlayer.Reset restores the values of a
    // new Unity scene.
    public static class RenderSettings
    {
        public static Light sun { get; set; }
        public static bool fog { get; set; }
        public static Color fogColor { get; set; }
        public static FogMode fogMode { get; set; }
        public static float fogDensity { get; set; }
        public static Material skybox { get; set; }
        public static float flareFadeSpeed { get; set; }
        public static float flareStrength { get; set; }
        public static Rendering.AmbientMode ambientMode { get; set; }
        public static Color ambientLight { get; set; }
        public static float ambientIntensity { get; set; }
        public static Rendering.DefaultReflectionMode defaultReflectionMode { get; set; }
        public static Texture customReflection { get; set; }

        static RenderSettings()
        {
            StandInReset();
        }

        internal static void StandInReset()
        {
            sun = null;
            fog = false;
            fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
            fogMode = FogMode.ExponentialSquared;
            fogDensity = 0.01f;
            skybox = null;
            flareFadeSpeed = 3f;
            flareStrength = 1f;
            ambientMode = Rendering.AmbientMode.Skybox;
            ambientLight = new Color(0.212f, 0.227f, 0.259f, 1f);
            ambientIntensity = 1f;
            defaultReflectionMode = Rendering.DefaultReflectionMode.Skybox;
            customReflection = null;
        }
    }

    public static class DynamicGI
    {
        // How many times the environment lighting was asked to update.
        public static int StandInUpdateEnvironmentCount { get; private set; }

        public static void UpdateEnvironment()
        {
            StandInUpdateEnvironmentCount++;
        }

        internal static void StandInReset()
        {
            StandInUpdateEnvironmentCount = 0;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum AmbientMode
    {
        Skybox = 0,
        Flat = 3
    }

    public enum DefaultReflectionMode
    {
        Skybox = 0,
        Custom = 1
    }
}
