using System.Collections.Generic;
using Carbon.Attributes;
using Debug = UnityEngine.Debug;

namespace Carbon.Core.Unity
{
    /// <summary>
    /// An object that represents an asset bundle on disk and associated runtime attributes and methods. Can be used to load bundles and specific bundled
    /// assets from a bundle.
    /// </summary>
    /// <remarks>
    /// A response handle that is used to request and unrequest assets, among other things.
    /// </remarks>
    internal sealed class AssetBundleTicket
    {
        private readonly string mBundlePath;
        private UnityEngine.AssetBundle mLoadedBundle;
        private readonly string[] mDirectBundleDependencies;
        private readonly string[] mBundleAssets;
        private readonly string[] mBundleScenes;
        /// <summary>
        /// Replaced with a new promise each time a load starts, so continuations added to an
        /// earlier promise are not carried over to a later load.
        /// </summary>
        private Promise<UnityEngine.AssetBundle> mLoadPromise = new Promise<UnityEngine.AssetBundle>();
        private BundleLoadState mBundleLoadState = BundleLoadState.Idle;
        private BundleLifetime mBundleLifetime;

        private bool mDestroyAssetsOnUnload;

        private readonly AssetBundleManager mBundleManager;
        private readonly Dictionary<string, StreamableAssetContainer> mLoadedAssets;

        public string BundlePath => this.mBundlePath;

        public UnityEngine.AssetBundle LoadedBundle
        {
            get => this.mLoadedBundle;
            private set => this.mLoadedBundle = value;
        }

        public string[] DirectBundleDependencies => this.mDirectBundleDependencies;

        public string[] BundleAssets => this.mBundleAssets;

        public string[] BundleScenes => this.mBundleScenes;

        public Promise<UnityEngine.AssetBundle> LoadPromise
        {
            get => this.mLoadPromise;
            private set => this.mLoadPromise = value;
        }

        public BundleLoadState State
        {
            get => this.mBundleLoadState;
            private set => this.mBundleLoadState = value;
        }

        public BundleLifetime Lifetime
        {
            get => this.mBundleLifetime;
            private set => this.mBundleLifetime = value;
        }

        public AssetBundleTicket(AssetBundleManager bundleManager, string bundlePath, string[] directBundleDependencies,
                                 string[] bundleAssets, string[] bundleScenes)
        {
            this.mBundleManager = bundleManager;
            this.mBundlePath = bundlePath;
            this.mDirectBundleDependencies = directBundleDependencies;
            this.mBundleAssets = bundleAssets;
            this.mBundleScenes = bundleScenes;
            this.mLoadedAssets = new Dictionary<string, StreamableAssetContainer>();
        }

        /// <summary>
        /// Requests that this bundle be loaded (if not already).
        /// </summary>
        public void Load(bool isBlocking, BundleLifetime bundleLifetime)
        {
            // Only Idle or Unloaded tickets start a load, so repeated requests while queued,
            // loading or loaded do nothing.
            if (this.mBundleLoadState != BundleLoadState.Idle && this.mBundleLoadState != BundleLoadState.Unloaded)
            { // don't double-load this
                return;
            }

            this.mBundleLifetime = bundleLifetime;
            this.mLoadedBundle = null;
            Debug.Log($"Requesting load for {mBundlePath}");
            // Marks the ticket Loading with a fresh promise; the loader container created next
            // loads the bundle at once or queues the load with the manager.
            this.OnBundleStartLoad();

            // load the bundle
            var loader = new AssetBundleLoaderContainer(this.mBundleManager, this.mBundlePath, this);
            loader.Load(isBlocking);
        }

        /// <summary>
        /// Requests that the bundle be unloaded, which will free any memory owned by the bundle. This does NOT destroy
        /// assets loaded from the bundle.
        /// </summary>
        public void Unload(bool destroyLoadedAssets)
        {
            switch (this.State)
            {
                // Queued tickets fall through to no-op, so an unload while queued leaves the
                // queued load in place.
                case BundleLoadState.Idle: // nothing happens
                case BundleLoadState.Unloaded: // no op
                case BundleLoadState.Queued:
                default:
                {
                    break;
                }
                case BundleLoadState.Loading: // cancel the pending load
                {
                    // Cancels the queued entry and the promise, and puts the ticket back to Idle.
                    this.OnBundleCancelLoad();
                    break;
                }
                case BundleLoadState.Loaded: // unload!
                {
                    this.UnloadAndDestroy(destroyLoadedAssets);
                    break;
                }
            }
        }

        /// <summary>
        /// Loads the specified asset from this bundle on file. The bundle will be loaded if necessary.
        /// </summary>        
        public T LoadAsset<T>(StreamableAssetDescriptor desc) where T : UnityEngine.Object
        {
            // A failed blocking bundle load returns null and no asset container is created. A load
            // already in flight is finished now rather than started a second time; with no load
            // pending, this one starts with a fresh promise.
            if ( this.mLoadedBundle == null )
            {
                if (this.mBundleLoadState != BundleLoadState.Loading) { this.OnBundleStartLoad(); }
                var bundleLoader = this.mBundleManager.FindActiveLoad(this.mBundlePath)
                                   ?? new AssetBundleLoaderContainer(this.mBundleManager, this.mBundlePath, this);
                if (!bundleLoader.Load(isBlocking: true))
                {
                    return null;
                }
            }

            StreamableAssetContainer container;
            // Containers are cached per guid, so repeat requests reuse the object already loaded.
            if (this.mLoadedAssets.TryGetValue(desc.assetGuid, out container))
            {
                return container.LoadBlocking<T>();
            }

            container = new StreamableAssetContainer(
                this.mLoadedBundle,
                desc
                );
            this.mLoadedAssets[desc.assetGuid] = container;
            return container.LoadBlocking<T>();
        }

        /// <summary>
        /// Loads the specified asset from this bundle and real path on disk, using the bundle if loaded (or loading)
        /// otherwise loading the bundle is necessary.
        /// </summary>
        public bool LoadAssetAsync<T>(StreamableAssetDescriptor desc,
                                      StreamableAssetContainer.AsyncLoadCompletedCallback loadedCallback) where T : UnityEngine.Object {
            if (!this.IsAssetValid(desc)) { return false; }

            StreamableAssetContainer container;
            if (!this.mLoadedBundle.IsNotNull())
            {
                // If the bundle load is pending or in progress, wait for it to load..
                if (this.State == BundleLoadState.Loading || this.State == BundleLoadState.Queued)
                {
                    // The container is created once the bundle promise resolves, unless one is
                    // already cached for this guid; a cancelled load answers with no asset.
                    this.mLoadPromise.Then(() => {
                                               if (!this.mLoadedAssets.TryGetValue(desc.assetGuid, out container))
                                               {
                                                   container = new StreamableAssetContainer(this.LoadedBundle, desc);
                                                   this.mLoadedAssets[desc.assetGuid] = container;
                                               }
                                               container.LoadAssetAsync(loadedCallback);
                                           }
                                          ).Catch(_ => loadedCallback?.Invoke(desc, null));
                }
                // .. otherwise, otherwise if the bundle hasn't yet been loaded, begin an async load
                else if (this.State == BundleLoadState.Idle)
                {
                    // Starting the load replaces mLoadPromise, so the continuation must be
                    // attached afterwards, as here, to be on the live promise.
                    this.Load(isBlocking: false, bundleLifetime: this.mBundleLifetime);
                    this.mLoadPromise.Then(
                        () => {
                            container = new StreamableAssetContainer(this.LoadedBundle, desc);
                            this.mLoadedAssets[desc.assetGuid] = container;
                            container.LoadAssetAsync(loadedCallback);
                        }
                    ).Catch(_ => loadedCallback?.Invoke(desc, null));
                }
                else
                {
                    // Covers Unloaded and Loaded-with-null-bundle; the callback is invoked with
                    // null so callers are not left waiting.
                    Debug.LogError("Trying to load asset from unloaded bundle");
                    loadedCallback(desc, null);
                    return false;
                }
            }
            // .. otherwise, the bundle is loaded and we can start loading the asset immediately
            else if (this.mLoadedAssets.TryGetValue(desc.assetGuid, out container))
            {
                container.LoadAssetAsync(loadedCallback);
            }
            else
            {
                container = new StreamableAssetContainer(this.LoadedBundle, desc);
                this.mLoadedAssets[desc.assetGuid] = container;
                container.LoadAssetAsync(loadedCallback);
            }

            return true;
        }

        public bool UnloadAsset<T>(StreamableAssetDescriptor desc) where T : UnityEngine.Object {
            bool valid = this.IsAssetValid(desc);
            // The assertion only fires when Unity assertions are enabled; the lookup below runs
            // either way.
            UnityEngine.Assertions.Assert.IsTrue(valid);

            StreamableAssetContainer container;
            if (!this.mLoadedAssets.TryGetValue(desc.assetGuid, out container))
            {
                Debug.LogError($"Trying to unload {typeof(T).Name} for {desc.assetGuid} that is not loaded");
                return false;
            }

            container.Unload();
            this.mLoadedAssets.Remove(desc.assetGuid);
            return true;
        }

        /// <summary>
        /// Marks the provided asset as loaded such that any requests for the same unity object can return the same object reference.
        /// </summary>
        /// <remarks>Generally this is invoked by the asset loader but can be also invoked without loading when injecting a content package.
        /// </remarks>
        public void RegisterLoadedAsset(string assetGUID, StreamableAssetDescriptor desc, UnityEngine.Object asset) {
            StreamableAssetContainer container;
            if (this.mLoadedAssets.TryGetValue(assetGUID, out container))
            {
                Debug.LogError($"Registering asset when already present - {assetGUID}");
                container.RegisterLoadedAsset(asset);
            }
            else
            {
                // setting the descriptor
                if (desc is not null)
                {
                    // Without a descriptor a new guid is ignored, because a container cannot be
                    // built for it.
                    container = new StreamableAssetContainer(this.mLoadedBundle, desc);
                    this.mLoadedAssets[assetGUID] = container;
                    container.RegisterLoadedAsset(asset);
                }
            }
        }

        private void UnloadAndDestroy(bool destroyLoadedAssets)
        {
            // Unloads the bundle before destroying the cached containers' registered objects (only
            // when destroyLoadedAssets), then clears the cache so later loads recreate the containers.
            this.mLoadedBundle.Unload(destroyLoadedAssets);
            if (destroyLoadedAssets)
            {
                foreach (var container in this.mLoadedAssets.Values)
                {
                    container.Unload();
                }
            }
            this.mLoadedAssets.Clear();
            this.State = BundleLoadState.Unloaded;
            Debug.LogWarning($"Setting state to Unloaded for {this.mBundlePath}");
            this.mDestroyAssetsOnUnload = false;
        }

        private void OnBundleStartLoad()
        {
            Debug.Log($"AssetBundle [{this.mBundlePath}] load requested at {System.DateTime.UtcNow.ToString()}");
            this.State = BundleLoadState.Loading;
            this.mLoadPromise = new Promise<UnityEngine.AssetBundle>();
        }

        internal void OnBundleCancelLoad()
        {
            this.mBundleManager.CancelQueuedLoad(this.mBundlePath);
            this.LoadPromise.Cancel();
            this.State = BundleLoadState.Idle;
        }

        internal void OnBundleLoaded(UnityEngine.AssetBundle loadedBundle)
        {
            this.LoadedBundle = loadedBundle;
            this.State = BundleLoadState.Loaded;
            Debug.Log($"AssetBundle loaded for [{this.mBundlePath}] at {System.DateTime.UtcNow.ToString()}");
            this.LoadPromise.Resolve(loadedBundle);
        }

        private bool IsAssetValid(StreamableAssetDescriptor descriptor)
        {
            if (descriptor is null)
            {
                Debug.LogError("Trying to load asset whose descriptor is null");
                return false;
            }

            // Checks only guid validity and ownership; the asset type is not checked here.
            if (!StringExtensions.IsValidArgForUnityEngineApi(descriptor.assetGuid))
            {
                Debug.LogError($"Trying to load asset with invalid GUID [{descriptor.assetGuid}]");
                return false;
            }

            if (descriptor.bundlePath != this.mBundlePath)
            {
                Debug.LogError($"Trying to load asset with descriptor not owned by {this.mBundlePath}");
                return false;
            }

            return true;
        }
    }
}
