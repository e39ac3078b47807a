/*
 * Holds one asset of a loaded bundle, described by a StreamableAssetDescriptor. A blocking load
 * caches one object in mLoadedUnityObject. An async load keeps one AssetBundleRequest in flight
 * and merges the callbacks of later callers into it. Objects handed to RegisterLoadedAsset go into
 * a separate map keyed by runtime type; GetLoadedObjectAs searches that map, and Unload destroys
 * its contents.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Carbon.Attributes;
using Debug = UnityEngine.Debug;

namespace Carbon.Core.Unity
{
    public sealed class StreamableAssetContainer
    {
        private enum AssetType { LooseAsset = 0, GameObject = 1 }
        /// <summary>
        /// Initial capacity of the per-type map; it holds three types before it grows.
        /// </summary>
        private const int kMaxExpectedTypeVariantsForAsset = 3;
        private static readonly string[] kGameObjectFileExtensions =
            {
                ".prefab",
                ".fbx"
            };

        private readonly Dictionary<Type, UnityEngine.Object> mLoadedAssetTypesMap;
        private readonly StreamableAssetDescriptor mDescriptor;
        private readonly UnityEngine.AssetBundle mAssetBundle;
        private readonly AssetType mAssetType;
        private UnityEngine.AssetBundleRequest mActiveBundleRequest;
        private AsyncLoadCompletedCallback mCachedLoadCallback;
        private UnityEngine.Object mLoadedUnityObject;

        public bool IsLoaded => this.mLoadedUnityObject != null;

        public delegate void AsyncLoadCompletedCallback(StreamableAssetDescriptor forAsset,
                                                        UnityEngine.Object mainAsset);

        public StreamableAssetContainer(UnityEngine.AssetBundle assetBundle, StreamableAssetDescriptor descriptor)
        {
            this.mAssetBundle = assetBundle;
            this.mDescriptor = descriptor;
            this.mLoadedAssetTypesMap = new Dictionary<Type, UnityEngine.Object>(kMaxExpectedTypeVariantsForAsset);
            string extension = Path.GetExtension(descriptor.AssetGuid());
            // For "Art/hero.fbx" the extension ".fbx" matches, giving GameObject; "Art/rock.png"
            // gives LooseAsset.
            this.mAssetType = Array.Exists(kGameObjectFileExtensions, e => e.EqualsIgnoreCaseN(extension))
                ? AssetType.GameObject
                : AssetType.LooseAsset;
        }
        
        /// <summary>
        /// Marks the provided asset as loaded such that any requests for the same unity object can return the same object reference.
        /// </summary>
        /// <remarks>Generally this is invoked by the asset loader but can be also invoked without loading when injecting a content package.
        /// </remarks>
        public void RegisterLoadedAsset(UnityEngine.Object asset)
        {
            if (asset is not null)
            {
                // Keyed by exact runtime type, so a second object of the same type replaces the
                // first. The is-not-null check is a plain reference check, so it lets a destroyed
                // Unity object through.
                this.mLoadedAssetTypesMap[asset.GetType()] = asset;
            }
        }

        public T LoadBlocking<T>() where T : UnityEngine.Object
        {
            // The cached object is cast to whatever T this call asks for, so a T that doesn't fit
            // the first loaded object throws InvalidCastException.
            if (this.mLoadedUnityObject is not null)
            {
                return (T)this.mLoadedUnityObject;
            }

            // Loads by the full guid string. If the bundle has no asset of that name and type the
            // result is null, and the next call tries again.
            this.mLoadedUnityObject = this.mAssetBundle.LoadAsset<T>(this.mDescriptor.AssetGuid());
            return (T)this.mLoadedUnityObject;
        }

        public T GetLoadedObjectAs<T>() where T : UnityEngine.Object {
            // Returns the first value that casts to T, in dictionary order, so a broad T such as
            // UnityEngine.Object matches any entry.
            foreach (var asset in this.mLoadedAssetTypesMap.Values)
            {
                var castAsset = asset as T;
                if (castAsset.IsNotNull())
                {
                    return castAsset;
                }
            }
            
            Debug.LogError($"Asset {this.mDescriptor.propertyName} isn't an instance of the requested type {typeof(T).Name}");
            return null;
        }

        public void LoadAssetAsync(AsyncLoadCompletedCallback loadCallback)
        {
            // Only one async request can be in flight; a second call joins it, and its callback is
            // invoked with the same result.
            if (this.mActiveBundleRequest.IsNotNull())
            {
                this.mCachedLoadCallback += loadCallback;
                return;
            }

            // A fresh request replaces the callback list with this one callback, so callbacks from
            // an earlier finished request aren't invoked again.
            this.mCachedLoadCallback = loadCallback;
            this.mActiveBundleRequest = LoadObjectFromBundleAsync(this.mAssetBundle, this.mDescriptor);
            // A null request, as for an unsupported type, answers the callback at once with no asset.
            if (this.mActiveBundleRequest == null)
            {
                loadCallback?.Invoke(this.mDescriptor, null);
                return;
            }

            this.mActiveBundleRequest.completed += this.OnAssetCreationRequestCompleted;
        }

        public void Unload()
        {
            foreach (var asset in this.mLoadedAssetTypesMap.Values)
            {
                UnityEngine.Object.Destroy(asset);
            }

            this.mLoadedAssetTypesMap.Clear();
        }

        private void OnAssetCreationRequestCompleted(UnityEngine.AsyncOperation asyncOperation)
        {
            UnityEngine.Object result = this.mActiveBundleRequest.asset;
            // The request is cleared before the callbacks run, so a callback can start a new load.
            // The callback list is kept until the next fresh request overwrites it.
            this.mActiveBundleRequest = null;
            if (this.mCachedLoadCallback != null)
            {
                this.mCachedLoadCallback(this.mDescriptor, result);
            }
        }

        private static UnityEngine.AssetBundleRequest LoadObjectFromBundleAsync(UnityEngine.AssetBundle loadedBundle,
                                                                                StreamableAssetDescriptor descriptor) {
            // Texture and video load by the full guid. GameObject loads by file name alone:
            // "Art/Hero.prefab" is loaded as "Hero". Any other attribute type loads by the full
            // guid only if its extension is allowed, and otherwise gives null.
            switch (descriptor.propertyValueType) {
                case UnityStreamableAssetTypePropertyAttribute.Types.Texture:
                case UnityStreamableAssetTypePropertyAttribute.Types.Video:
                    return loadedBundle.LoadAssetAsync(descriptor.AssetGuid());
                case UnityStreamableAssetTypePropertyAttribute.Types.GameObject: {
                    string withoutExt = Path.GetFileNameWithoutExtension(descriptor.AssetGuid());
                    return loadedBundle.LoadAssetAsync(withoutExt);
                }
            }

            var unityAttrib = descriptor.propertyValueType as UnityStreamableAssetTypePropertyAttribute;
            if (unityAttrib.FileMatchesExpectedExtensions(descriptor.AssetGuid())) {
                return loadedBundle.LoadAssetAsync(descriptor.AssetGuid());
            }

            return null;
        }
    }
}
