namespace Carbon.Core.Time
{
    /// <summary>
    /// Frame times read from the engine.
    /// </summary>
    public static class CarbonTime
    {
        /// <summary>
        /// The real time the last frame took, in seconds, whatever the time scale.
        /// </summary>
        public static float RenderDeltaTime => UnityEngine.Time.unscaledDeltaTime;

        public static float RealtimeSinceStartup => UnityEngine.Time.realtimeSinceStartup;
    }
}
