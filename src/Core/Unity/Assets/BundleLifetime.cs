namespace Carbon.Core.Unity
{
    /// <summary>
    /// The lifetime a bundle is loaded with; UnloadAllBundlesWithLifetime unloads the bundles
    /// that carry a given one.
    /// </summary>
    public enum BundleLifetime
    {
    }
}
