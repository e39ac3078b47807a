namespace Carbon.Core.Unity
{
    /// <summary>
    /// Where a bundle (or one load of it) stands.
    /// </summary>
    public enum BundleLoadState
    {
        Idle,
        Queued,
        Loading,
        Loaded,
        Unloaded
    }
}
