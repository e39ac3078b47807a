using UnityEngine;

namespace Carbon.Core.Unity
{
    public static class UnityMiscHelpers
    {
        /// <summary>
        /// The running build as the engine reports it: product name, version and platform.
        /// </summary>
        public static BuildInfo GetUnityBuildInfo()
        {
            return new BuildInfo(Application.productName, Application.version, Application.platform.ToString());
        }
    }
}
