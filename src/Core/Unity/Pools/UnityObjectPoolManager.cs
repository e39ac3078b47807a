namespace Carbon.Core.Unity
{
    public static class UnityObjectPoolManager
    {
        // --- Constants ---

        /// <summary>
        /// The smallest buffer a pool's prewarm allocates; a larger PreloadCount gets a larger one.
        /// </summary>
        public const int KSpawnPoolDepth = 16;
    }
}
