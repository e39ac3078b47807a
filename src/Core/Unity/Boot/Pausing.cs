namespace Carbon.Core.Unity
{
    public static class Pausing
    {
        /// <summary>
        /// Whether the game is paused.
        /// </summary>
        public static bool GamePaused { get; set; }
    }
}
