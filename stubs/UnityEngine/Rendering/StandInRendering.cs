// Stand-in for the Unity engine (not Unity's code): resets the rendering stand-in's static records (called by StandInPlayer.Reset).
namespace UnityEngine.Rendering
{
    internal static class StandInRendering
    {
        // Property ids and found shaders stay: callers keep them in static fields.
        internal static void Reset()
        {
            Shader.StandInReset();
            Graphics.StandInReset();
            RenderTexture.StandInReset();
            RenderSettings.StandInReset();
            DynamicGI.StandInReset();
        }
    }
}
