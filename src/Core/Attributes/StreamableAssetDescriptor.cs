namespace Carbon.Attributes
{
    /// <summary>
    /// Names an asset in a bundle. propertyValueType is either a
    /// UnityStreamableAssetTypePropertyAttribute.Types value or the
    /// UnityStreamableAssetTypePropertyAttribute of the property that holds the descriptor.
    /// </summary>
    public class StreamableAssetDescriptor
    {
        // --- Fields ---
        public string bundlePath;
        public string assetGuid;
        public string propertyName;
        public object propertyValueType;

        public string AssetGuid()
        {
            return assetGuid;
        }
    }
}
