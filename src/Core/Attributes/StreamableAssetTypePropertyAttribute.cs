using System;

namespace Carbon.Attributes
{
    /// <summary>
    /// Marks a property whose value is a StreamableAssetDescriptor.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class StreamableAssetTypePropertyAttribute : Attribute
    {
    }

    /// <summary>
    /// A streamable asset property that holds a Unity asset of AssetType, loaded from a file whose
    /// extension is one of AllowedFileExtensions (each with its leading dot, e.g. ".png").
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class UnityStreamableAssetTypePropertyAttribute : StreamableAssetTypePropertyAttribute
    {
        // --- Types ---
        /// <summary>
        /// Asset kinds a descriptor's propertyValueType can name directly.
        /// </summary>
        public enum Types { GameObject, Texture, Video, Scene }

        public string[] AllowedFileExtensions { get; }
        public Type AssetType { get; }

        /// <param name="exts">Extensions separated by ';', e.g. ".tga;.png;.jpg".</param>
        public UnityStreamableAssetTypePropertyAttribute(string exts, Type assetType)
        {
            AllowedFileExtensions = exts.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            AssetType = assetType;
        }
    }
}
