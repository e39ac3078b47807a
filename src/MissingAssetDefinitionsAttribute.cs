/*
 * Groups three streamable asset descriptors, for a model, a texture and an effect, on an
 * attribute-typed object. Each descriptor is reached through a public property carrying
 * PropertyMetadata and StreamableAssetTypeProperty attributes. Each property only reads or writes
 * its private backing field, with no checks.
 */
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using UnityEngine.Assertions;

namespace Carbon.Core.Unity
{
    /// <summary>
    /// Attribute defining objects to use as stand-in for asset loads that fail.
    /// </summary>
    [AttributeType]
    public class MissingAssetDefinitionsAttribute : ObjectBase
    {
        #region Fields

        [PropertyMetadata(true, "Missing Model", "", "")]
        [StreamableAssetTypeProperty]
        public StreamableAssetDescriptor MissingModel
        {
            get => this.mMissingModel;
            set => this.mMissingModel = value;
        }

        [PropertyMetadata(true, "Missing Texture", "", "")]
        [StreamableAssetTypeProperty]
        public StreamableAssetDescriptor MissingTexture
        {
            get => this.mMissingTexture;
            set => this.mMissingTexture = value;
        }

        [PropertyMetadata(true, "Missing FX", "", "")]
        [StreamableAssetTypeProperty]
        public StreamableAssetDescriptor MissingFX
        {
            // MissingFX is backed by mMissingParticleEffect, whose name differs from the
            // property's.
            get => this.mMissingParticleEffect;
            set => this.mMissingParticleEffect = value;
        }

        #endregion
        private StreamableAssetDescriptor mMissingModel;
        private StreamableAssetDescriptor mMissingTexture;
        private StreamableAssetDescriptor mMissingParticleEffect;
    }
}
