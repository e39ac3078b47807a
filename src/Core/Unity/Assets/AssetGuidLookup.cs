namespace Carbon.Core.Unity
{
    public static class AssetGuidLookup
    {
        /// <summary>
        /// The guid of an asset path: the path with forward slashes, lower-cased, so the same asset
        /// always gets the same guid whatever the case or separators it is written with. It keeps
        /// the file extension, which the type checks read from a descriptor's guid, and still
        /// finds the asset in its bundle. Null for a null path.
        /// </summary>
        public static string AssetPathToGuid(string assetPath)
        {
            return assetPath?.Replace('\\', '/').ToLowerInvariant();
        }
    }
}
