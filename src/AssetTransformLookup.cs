/*
 * Maps an asset guid to the array of BoneInfo exposed for that asset. AddToLookup rebuilds each
 * bone's path before storing the array; a later call for the same guid replaces the earlier one.
 * TryGetTransformsForAsset reads an entry back, and LookupKVPs reads or replaces the whole map as
 * key-value tuples.
 */
using System.Collections.Generic;
using Carbon.Core.Collections;
using Carbon.Core.Collections.Extensions;
using Carbon.Core.Data;
using UnityEngine;

namespace Carbon.Core.Unity {
    public sealed class AssetTransformLookup {
    #region Members

        public const string kBoneMapFile = "BoneAttributes.json";

        public const string kBoneMapFilePath = "../Data/BoneAttributes.json";

        private const int kNumExpectedAssets = 1000;

        /// <summary>
        /// Keyed by asset guid and sized up front for about 1000 assets.
        /// </summary>
        private readonly Dictionary<string, BoneInfo[]> mAssetToExposedBoneLookup = new Dictionary<string, BoneInfo[]>(kNumExpectedAssets);

    #endregion

    #region Properties

        public KeyValueTuple<string, BoneInfo[]>[] LookupKVPs {
            get => this.mAssetToExposedBoneLookup.ToDictionary();
            set => this.mAssetToExposedBoneLookup.SetWith(value);
        }

        public DictionaryExtensions.KeyIterator<string, BoneInfo[]> Assets {
            get => this.mAssetToExposedBoneLookup.Keys();
        }

    #endregion

    #region Public Methods

        public void AddToLookup(string assetGUID, BoneInfo[] bones) {
            // A null bones array throws at this foreach before anything is stored.
            foreach (var bone in bones) {
                // HACK! Unity's deserializer was having an issue deserializing AnimationPath for some reason, so
                // instead we generate it from start instead.
                bone.UpdatePath();
            }

            this.mAssetToExposedBoneLookup[assetGUID] = bones;
        }

        public BoneInfo[] TryGetTransformsForAsset(string assetGUID) {
            // An unknown guid gives null rather than an empty array, so callers must check for
            // null; a null guid throws from the dictionary lookup.
            if (this.mAssetToExposedBoneLookup.TryGetValue(assetGUID, out var boneInfos)) { return boneInfos; }

            return null;
        }

    #endregion
    }
}
