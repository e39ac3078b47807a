using System;

namespace Carbon.Core.Unity
{
    /// <summary>
    /// How the log hooks join Carbon's log and the engine's log.
    /// </summary>
    [Serializable]
    public class UnityLogSettings
    {
        /// <summary>
        /// Carbon log messages are also written to the engine's logger (on by default).
        /// </summary>
        public bool TeeCarbonToNative = true;

        /// <summary>
        /// Engine log messages are sent to Carbon's log as debug messages (exceptions as errors).
        /// </summary>
        public bool FallbackUnityToCarbon;
    }
}
