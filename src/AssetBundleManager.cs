using System;
using System.Collections.Generic;
using System.IO;
using Carbon.Attributes;
using Carbon.Core.Collections.Extensions;
using UnityEngine;

namespace Carbon.Core.Unity {
    /// <summary>
    /// Registry and scheduler for asset bundles: one ticket per bundle path, a FIFO queue of
    /// pending bundle loads, and at most kMaxConcurrentLoads loads in flight, advanced from Update.
    /// </summary>
    public sealed class AssetBundleManager : IUpdate {
    #region Types

        /// <summary>
        /// Per-name bookkeeping used while mapping a bundle's loaded objects, so that assets
        /// sharing a file name within one bundle can be reported.
        /// </summary>
        private class DuplicateAssetNameInfo {
            private readonly string mName;
            private readonly HashSet<string> mAllPaths;
            private readonly HashSet<Type> mAllTypes;

            public DuplicateAssetNameInfo(string name) {
                this.mName = name;
                this.mAllPaths = new HashSet<string>();
                this.mAllTypes = new HashSet<Type>();
            }

            public string Name => this.mName;
            /// <summary>
            /// Counts extra paths seen for a name and type already recorded; a value of 2 means
            /// three distinct paths share the name.
            /// </summary>
            public int Counter { get; set; }
            public HashSet<string> AllPaths => this.mAllPaths;
            public HashSet<Type> AllTypes => this.mAllTypes;
            public override string ToString() { return this.mName; }
        }

    #endregion

    #region Members

        private const int kNumEntriesToPreallocate = 200;
        /// <summary>
        /// Upper bound on active loader containers; Update starts queued loads only while fewer
        /// than this are active.
        /// </summary>
        private const int kMaxConcurrentLoads = 10;
        private AssetBundleDataStore mBundleDataStore;
        /// <summary>
        /// Keyed by the bundle path exactly as given in the data store; the public lookups index
        /// this directly and throw KeyNotFoundException for unknown paths.
        /// </summary>
        private readonly Dictionary<string, AssetBundleTicket> mAllAssetBundles;

        private readonly Dictionary<Type, UnityEngine.Object> mMissingAssetProxies;
        /// <summary>
        /// FIFO order: TryStartNextBundleLoad always takes index 0 first.
        /// </summary>
        private List<AssetBundleLoaderContainer> mQueuedLoadContainers;
        private List<AssetBundleLoaderContainer> mActiveLoadContainers;
        /// <summary>
        /// The root folder of AssetBundles relative to the runtime data folder.
        /// </summary>
        private const string kAssetBundlesRuntimeRelativePath = "Bundles";

        /// <summary>
        /// The root folder of AssetBundles relative to the game repository root.
        /// </summary>
        private const string kAssetBundlesEditorRelativePath = "Bundles";


        /// <summary>
        /// Path to the bundle manifest relative from the game repository root.
        /// </summary>
        public const string kBundleManifestRuntimeRelativePath = "Data";


        /// <summary>
        /// Name of the json file that describes the asset bundle manifest
        /// </summary>
        public const string kBundleManifestFileName = "bundles_manifest.json";


        private static readonly string[] kValidTextureAssetExtensions = new[] {
                                                                                  ".dds",
                                                                                  ".png",
                                                                                  ".jpg",
                                                                                  ".tga",
                                                                              };

        private static readonly string[] kValidVideoExtensions = new[] { ".mp4" };

        // Keeping in code because this file is part of the core framework. It should stay a generic system. We can
        // enforce this specificity at another layer.
        private const string kValidUnitySceneExtension = ".unity";

        /// <summary>
        /// Loaded objects of these exact runtime types are skipped when mapping loaded bundle
        /// assets to guids.
        /// </summary>
        private readonly HashSet<Type> mIgnoredLoadedAssetTypes;

        // The below paths are hooked to the property getters and as such, caching the paths because each instances are
        // very expensive. This allows us to both work in Editor (from cold start) and when built, with no modifications.

        private static string sAssetBundleFolder;

        private static string sAssetBundleManifestFolder;

        /// <summary>
        /// Incremented for each accepted LoadAllAssetsAsync call and never decremented here.
        /// </summary>
        private int mNumLoadAllAssetsRequests;

        public AssetBundleDataStore BundleDataStore {
            get => this.mBundleDataStore;
            private set => this.mBundleDataStore = value;
        }

        /// <summary>
        /// The Folder path where asset bundles are located on disk
        /// </summary>
        public static string kAssetBundlesFolder =>
            sAssetBundleFolder ??= Path.Combine(Application.dataPath, kAssetBundlesRuntimeRelativePath);


        /// <summary>
        /// The folder path where the json manifest data resides.
        /// </summary>
        public static string kAssetBundleManifestFolder =>
            sAssetBundleManifestFolder ??= Path.Combine(Application.dataPath, kBundleManifestRuntimeRelativePath);

        /// <summary>
        /// Returns whether asset bundle loading is currently in the process of starting one or
        /// more bundle loads.
        /// </summary>
        public bool IsLoadingAssets => this.mQueuedLoadContainers.Count > 0 || this.mActiveLoadContainers.Count > 0;

    #endregion

    #region Initialization

        public AssetBundleManager() {
            this.mAllAssetBundles = new Dictionary<string, AssetBundleTicket>(kNumEntriesToPreallocate);
            this.mMissingAssetProxies = new Dictionary<Type, UnityEngine.Object>();
            this.mQueuedLoadContainers = new List<AssetBundleLoaderContainer>();
            this.mActiveLoadContainers = new List<AssetBundleLoaderContainer>(kMaxConcurrentLoads);
            this.mIgnoredLoadedAssetTypes = new HashSet<Type>();
        }

        /// <summary>
        /// Initializes the asset bundle manager to be prepared for loading bundles and assets.
        /// </summary>
        public void Initialize() {

            // The data store must be initialized before tickets are built, because
            // BuildAssetBundleTickets reads its BundleNodes.
            this.mBundleDataStore = new AssetBundleDataStore();
            this.mBundleDataStore.Initialize();
            this.BuildAssetBundleTickets();
        }

    #endregion

    #region Public Methods

        /// <summary>
        /// Gets whether a bundle at the specified relative path (relative to game root in editor, and
        /// data folder on device) is managed by the asset bundle manager.
        /// </summary>
        public bool IsBundleValid(string bundlePath) { return this.mAllAssetBundles.ContainsKey(bundlePath); }

        /// <summary>
        /// Gets whether the specified bundle is loaded.
        /// </summary>
        public bool IsBundleLoaded(string bundlePath) {
            // Throws KeyNotFoundException for a path that is not registered; call IsBundleValid
            // first when the path is not known to be managed.
            var ticket = this.mAllAssetBundles[bundlePath];
            return ticket.State == BundleLoadState.Loaded;
        }

        /// <summary>
        /// Gets whether the specified bundle is either loaded or queued for loading.
        /// </summary>
        public bool IsBundleLoadedOrLoading(string bundlePath) {
            var ticket = this.mAllAssetBundles[bundlePath];
            return ticket.State == BundleLoadState.Loaded || ticket.State == BundleLoadState.Loading ||
                   ticket.State == BundleLoadState.Queued;
        }

        /// <summary>
        /// Gets whether the specified bundle is loading now.
        /// </summary>
        public bool IsBundleLoading(string bundlePath) {
            var ticket = this.mAllAssetBundles[bundlePath];
            return ticket.State == BundleLoadState.Loading;
        }

        /// <summary>
        /// Loads the specified asset bundle asynchronously.
        /// </summary>
        /// <returns>The given promise that was resolved if the bundle is already loaded. Use this to subscribe for the load completed notification.</returns>
        public Promise<AssetBundle> LoadBundleAsync(string bundlePath, BundleLifetime lifetime) {

            AssetBundleTicket ticket = this.mAllAssetBundles[bundlePath];
            // A ticket that is already queued, loading or loaded ignores this call, so the
            // lifetime passed here is applied only when a load actually starts.
            ticket.Load(isBlocking: false, bundleLifetime: lifetime);
            return ticket.LoadPromise;
        }

        /// <summary>
        /// Loads the specified asset bundle from disk in a synchronous, blocking call.
        /// </summary>
        /// <param name="bundlePath"></param>
        /// <param name="lifetime"></param>
        /// <returns></returns>
        public AssetBundle LoadBundleBlocking(string bundlePath, BundleLifetime lifetime) {

            AssetBundleTicket ticket = this.mAllAssetBundles[bundlePath];
            // A ticket that is already queued, loading or loaded ignores this call and keeps its
            // earlier lifetime.
            ticket.Load(true, lifetime);
            // if it loads immediately, this promise will be done already
            return ticket.LoadPromise.InstantResult;
        }

        /// <summary>
        /// Unloads the given bundle.
        /// </summary>
        public void UnloadBundle(AssetBundle bundle, bool unloadAllLoadedObjects) {
            // Looks the ticket up by AssetBundle.name, the name the bundle was built under, which
            // is its registered path.
            this.mAllAssetBundles[bundle.name].Unload(unloadAllLoadedObjects);
        }

        /// <summary>
        /// Unload the asset bundle at the given path.
        /// If unloadAllLoadedObjects is true, the loaded bundle will also destroy all assets loaded
        /// from the bundle; only do this if you are certain all assets from the bundle are unneeded.
        /// </summary>
        public void UnloadBundle(string bundleName, bool unloadAllLoadedObjects) {
            AssetBundleTicket ticket = this.mAllAssetBundles[bundleName];
            ticket.Unload(unloadAllLoadedObjects);
        }

        /// <summary>
        /// Only bundles whose ticket currently carries this lifetime are unloaded; each ticket
        /// decides what to do based on its own state.
        /// </summary>
        public void UnloadAllBundlesWithLifetime(BundleLifetime lifetime, bool unloadAllLoadedObjects) {
            this.mAllAssetBundles.ForEachValue(ticket => {
                                                   if (ticket.Lifetime == lifetime) {
                                                       ticket.Unload(unloadAllLoadedObjects);
                                                   }
                                               });
        }

        /// <summary>
        /// Clears the queue first so no queued load can start after the unload pass; bundles whose
        /// full path appears in preserveLoadedAssetsFor keep the assets already loaded from them,
        /// and every other loaded bundle has its loaded assets destroyed.
        /// </summary>
        public void UnloadAll(IEnumerable<string> preserveLoadedAssetsFor) {
            // in case we had any queued loads, clear them all out
            this.mQueuedLoadContainers.ForEach(c => {
                                                   // Queued containers are reset to Idle and their
                                                   // pending resolve is cancelled, so whoever waits on
                                                   // their promise is not resolved.
                                                   c.State = BundleLoadState.Idle;
                                                   c.Promise.CancelPendingResolve();
                                               });
            this.mQueuedLoadContainers.Clear();
            // and unload everything else
            this.mAllAssetBundles.ForEachValue(bundle => {
                                                   if (bundle.State == BundleLoadState.Loaded ||
                                                       bundle.State == BundleLoadState.Loading) {
                                                       if (preserveLoadedAssetsFor != null) {
                                                           // Matching is done on the full path of the bundle's
                                                           // file, compared case-insensitively against each
                                                           // entry.
                                                           string forBundlePath = Path.GetFullPath(
                                                               AssetBundleLoaderContainer.BundleFilePath(bundle.BundlePath));
                                                           string toRemove = null;
                                                           foreach (string preserverPath in
                                                               preserveLoadedAssetsFor) {
                                                               if (preserverPath.Equals(
                                                                       forBundlePath,
                                                                       StringComparison.OrdinalIgnoreCase)) {
                                                                   toRemove = preserverPath;
                                                                   break;
                                                               }
                                                           }

                                                           bool preserveAssets = preserveLoadedAssetsFor != null &&
                                                                                 toRemove != null;

                                                           this.UnloadBundle(bundle.BundlePath, !preserveAssets);
                                                       } else {
                                                           // Without a preserve list every loaded or loading
                                                           // bundle is unloaded and destroys its loaded assets.
                                                           this.UnloadBundle(bundle.BundlePath, true);
                                                       }
                                                   }
                                               }
                                              );
        }

        /// <summary>
        /// Gets the paths to assets grouped in the provided bundle.
        /// </summary>
        public string[] GetAssetPathsFromBundle(string assetBundlePath) {
            AssetBundleTicket ticket = this.mAllAssetBundles[assetBundlePath];
            return ticket.BundleAssets;
        }

        /// <summary>
        /// Gets the paths to scenes grouped in the provided bundle.
        /// </summary>
        public string[] GetScenePathsFromBundle(string assetBundlePath) {
            AssetBundleTicket ticket = this.mAllAssetBundles[assetBundlePath];
            return ticket.BundleScenes;
        }

        /// <summary>
        /// Registers the provided unity object as a "missing asset" proxy object that will be used if any load calls for
        /// the type T fail during the process. Allows gameplay code to have a single unity object reference without
        /// overly cumbersome law to handle when assets don't exist (such as during development in editor mode where
        /// only one asset bundle may be present on disk).
        /// </summary>
        public void RegisterMissingAssetProxy<T>(T obj) where T : UnityEngine.Object {

            // A null proxy would only be rejected when Unity assertions are enabled; in other
            // builds the null is stored.
            UnityEngine.Assertions.Assert.IsNotNull(obj);
            var type = typeof(T);
            this.mMissingAssetProxies[type] = obj;
        }

        /// <summary>
        /// Loads the given asset from its bundle as a blocking call and return it, or null.
        /// </summary>
        public T LoadAssetBlocking<T>(StreamableAssetDescriptor desc) where T : UnityEngine.Object {

            // An invalid descriptor logs an error and returns null rather than throwing.
            if (!IsValidAssetDescriptor(desc)) { return null; }

            var bundle = this.mAllAssetBundles[desc.bundlePath];
            // If the bundle is not loaded yet, the ticket first loads it with a blocking call.
            var loadedAsset = bundle.LoadAsset<T>(desc);
            return loadedAsset;
        }

        /// <summary>
        /// Load a unity object (such as a Prefab, material, texture, etc...) from disk as an async operation, delivering the result in a callback to the caller.
        /// </summary>
        /// <param name="desc">specification indicating what to load (bundle path + asset guid + unity object type)</param>
        /// <param name="loadCallback">Callback to be invoked when the operation completes </param>
        /// <typeparam name="T"></typeparam>
        /// <returns>True if the operation will complete in callback, false if the request was invalid or it exploded while starting.</returns>
        public bool LoadAssetAsync<T>(StreamableAssetDescriptor desc,
                                      StreamableAssetContainer.AsyncLoadCompletedCallback loadCallback)
            where T : UnityEngine.Object {
            if (!IsValidAssetDescriptor(desc)) { return false; }

            // The ticket's own return value is not passed on, so true here only means the
            // descriptor passed this manager's checks.
            this.mAllAssetBundles[desc.bundlePath].LoadAssetAsync<T>(desc, loadCallback);
            return true;
        }

        /// <summary>
        /// Loads all objects in the specified bundle.
        /// </summary>
        /// <param name="forBundle">The path of the bundle whose assets are to be loaded.</param>
        /// <remarks>This can be used to overcome the need to specify every single asset individually.</remarks>
        public bool LoadAllAssetsAsync(string forBundle) {
            // An unknown bundle path returns false without logging.
            if (!this.mAllAssetBundles.TryGetValue(forBundle, out var bundleTicket)) { return false; }

            if (!File.Exists(AssetBundleLoaderContainer.BundleFilePath(bundleTicket.BundlePath))) {
                Debug.LogError($"Trying to load asset bundle without root asset: {bundleTicket.BundlePath}");
                return false;
            }


            // The asset load is chained on the ticket's current LoadPromise, so this call does not
            // itself start a bundle load; it waits for one started elsewhere.
            this.mNumLoadAllAssetsRequests++;
            var loadRequest = bundleTicket.LoadPromise
                                          .Then((bundle) => bundle.LoadAllAssetsAsync());
            // When every asset has loaded, the objects are mapped to guids and registered with the
            // ticket.
            loadRequest.Then(bundleAssets => this.OnAssetsLoadComplete(bundleTicket, bundleAssets.allAssets));
            return true;
        }

        /// <summary>
        /// Unloads a loaded asset.
        /// </summary>
        public bool UnloadAsset<T>(StreamableAssetDescriptor desc) where T : UnityEngine.Object {
            // Only a null descriptor is checked here; an unknown bundle path throws from the
            // dictionary lookup.
            if (desc == null) {
                Debug.LogError("Trying to unload asset with invalid request");
                return false;
            }

            var containingBundle = this.mAllAssetBundles[desc.bundlePath];
            return containingBundle.UnloadAsset<T>(desc);
        }


    #endregion

    #region Internal

        void IUpdate.Update() {
            // Returns early when there is nothing queued or active, so idle frames cost almost
            // nothing.
            if (this.mQueuedLoadContainers.Count == 0 && this.mActiveLoadContainers.Count == 0) { return; }

            // Removing at i and stepping i back keeps the loop from skipping the element that
            // moves into slot i.
            for (int i = 0; i < this.mActiveLoadContainers.Count; i++) {
                AssetBundleLoaderContainer loaderContainer = this.mActiveLoadContainers[i];
                if (!loaderContainer.IsLoading) {
                    this.mActiveLoadContainers.RemoveAt(i);
                    i--;
                }
            }

            // Runs after the finished containers have been removed, so their slots can be reused
            // in this same frame.
            this.TryStartNextBundleLoad();
        }

        /// <summary>
        /// Drains the queue in FIFO order until all kMaxConcurrentLoads slots are in use; a path
        /// that is already loading does not take a new slot.
        /// </summary>
        private void TryStartNextBundleLoad() {
            while (this.mActiveLoadContainers.Count < kMaxConcurrentLoads && this.mQueuedLoadContainers.Count > 0) {
                AssetBundleLoaderContainer loaderContainer = this.mQueuedLoadContainers[0];
                this.mQueuedLoadContainers.RemoveAt(0);

                // The match is an exact, case-sensitive path comparison.
                AssetBundleLoaderContainer pendingLoadingContainer = this.mActiveLoadContainers.Find(c => {
                                                                                                         return c.AssetBundlePath.Equals(
                                                                                                             loaderContainer
                                                                                                                .AssetBundlePath);
                                                                                                     }
                                                                                                    );

                if (pendingLoadingContainer.IsNotNull()) {
                    // If this is true, then the very same bundle is in the process of loading right now. Instead of starting a new redundant
                    // all, just promise to give the result when the in-flight load completes.
                    pendingLoadingContainer.Promise.Then(bundle => { loaderContainer.Promise.Resolve(bundle); });

                    // The piggybacked container is marked Loading but never added to the active
                    // list, so it does not count against the concurrency limit.
                    loaderContainer.State = BundleLoadState.Loading;
                    continue; // next item
                }

                this.mActiveLoadContainers.Add(loaderContainer);
                loaderContainer.ScheduleForLoad();
            }
        }

        /// <summary>
        /// Does not start the load: it only queues it, and Update decides when it runs.
        /// </summary>
        public void EnqueueBundleLoad(AssetBundleLoaderContainer loaderContainer) {
            loaderContainer.State = BundleLoadState.Queued;
            this.mQueuedLoadContainers.Add(loaderContainer);
        }

        /// <summary>
        /// The started load of the bundle that has not finished yet, or null.
        /// </summary>
        internal AssetBundleLoaderContainer FindActiveLoad(string bundlePath) {
            return this.mActiveLoadContainers.Find(c => c.IsLoading && c.AssetBundlePath.Equals(bundlePath));
        }

        public void CancelQueuedLoad(string bundlePath) {
            if (this.mQueuedLoadContainers.Count == 0) { return; }

            // Only the first queued container with an exactly matching path is removed; loads that
            // have already started are not affected.
            AssetBundleLoaderContainer loaderContainer =
                this.mQueuedLoadContainers.FindAndRemoveFirstWhere(l => l.AssetBundlePath.Equals(bundlePath));
            if (loaderContainer.IsNotNull()) { loaderContainer.ClearForReuse(); }
        }

        /// <summary>
        /// Shared validation for asset requests: rejects a null descriptor, an empty bundle path,
        /// an empty guid or a missing asset type, logging the reason each time.
        /// </summary>
        private static bool IsValidAssetDescriptor(StreamableAssetDescriptor desc) {
            if (desc == null) {
                Debug.LogError("Request to load asset is null");
                return false;
            }

            if (string.IsNullOrEmpty(desc.bundlePath)) {
                Debug.LogError("Request to load asset has empty bundle path");
                return false;
            }

            if (desc.assetGuid.IsNullOrEmpty()) {
                Debug.LogError("Request to load asset has invalid guid");
                return false;
            }

            if (desc.propertyValueType == null) {
                Debug.LogError("Request to load asset has no asset type");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Processes all of the manifest json files into ticket registrations
        /// </summary>
        private void BuildAssetBundleTickets() {
            // This feels wrong, but it is to synchronize bundle tickets with the newly process data
            this.mAllAssetBundles.Clear();

            // Each bundle node becomes one ticket, taken from a loader container, and later nodes
            // with the same BundlePath replace earlier ones.
            foreach (var item in this.mBundleDataStore.BundleNodes.Values) {
               var loaderContainer = new AssetBundleLoaderContainer(this,item.BundlePath, null);
               var ticket = loaderContainer.CachedTicket;

                // registry the bundle core against its path
                this.mAllAssetBundles[item.BundlePath] = ticket;
            }
        }

        /// <summary>
        /// A Types value gives the answer straight away; an attribute type is decided by comparing
        /// the guid's file extension with the extensions that type allows.
        /// </summary>
        public static bool IsAssetATexture(StreamableAssetDescriptor assetDescriptor) {
            if (assetDescriptor is null) return false;

            switch (assetDescriptor.propertyValueType) {
                case UnityStreamableAssetTypePropertyAttribute.Types.GameObject:
                case UnityStreamableAssetTypePropertyAttribute.Types.Video:
                case UnityStreamableAssetTypePropertyAttribute.Types.Scene:
                    return false;
                case UnityStreamableAssetTypePropertyAttribute.Types.Texture:
                    return true;
            }

            var typeMetadata = assetDescriptor.propertyValueType as UnityStreamableAssetTypePropertyAttribute;
            // Asserts that the type is a UnityStreamableAssetTypePropertyAttribute; when
            // assertions are disabled, a different type reaches the extension call with a null
            // value.
            UnityEngine.Assertions.Assert.IsNotNull(typeMetadata);
            return typeMetadata.FileMatchesExpectedExtensions(assetDescriptor.assetGuid);
        }

        public static bool IsAssetATexture(string assetPath) {
            // Builds a throwaway descriptor whose type allows the texture extensions, so the
            // path's extension decides.
            return IsAssetATexture(new StreamableAssetDescriptor() {
                                       bundlePath = assetPath,
                                       assetGuid = assetPath,
                                       propertyValueType = new UnityStreamableAssetTypePropertyAttribute(
                                           string.Join(";", kValidTextureAssetExtensions), typeof(Texture))
                                   }
                                  );
        }

        public static bool IsAssetAVideo(StreamableAssetDescriptor assetDescriptor) {
            if (assetDescriptor is null) return false;

            switch (assetDescriptor.propertyValueType) {
                case UnityStreamableAssetTypePropertyAttribute.Types.GameObject:
                case UnityStreamableAssetTypePropertyAttribute.Types.Texture:
                case UnityStreamableAssetTypePropertyAttribute.Types.Scene:
                    return false;
                case UnityStreamableAssetTypePropertyAttribute.Types.Video:
                    return true;
            }

            var typeMetadata = assetDescriptor.propertyValueType as UnityStreamableAssetTypePropertyAttribute;
            UnityEngine.Assertions.Assert.IsNotNull(typeMetadata);
            return typeMetadata.FileMatchesExpectedExtensions(assetDescriptor.assetGuid);
        }

        public static bool IsAssetAVideo(string assetPath) {
            // Typed by the video extensions, so the path's extension decides.
            return IsAssetAVideo(new StreamableAssetDescriptor() {
                                     bundlePath = assetPath,
                                     assetGuid = assetPath,
                                     propertyValueType = new UnityStreamableAssetTypePropertyAttribute(
                                         string.Join(";", kValidVideoExtensions), null)
                                 }
                                );
        }

        public static bool IsAssetAScene(StreamableAssetDescriptor assetDescriptor) {
            if (assetDescriptor is null) return false;

            switch (assetDescriptor.propertyValueType) {
                case UnityStreamableAssetTypePropertyAttribute.Types.GameObject:
                case UnityStreamableAssetTypePropertyAttribute.Types.Texture:
                case UnityStreamableAssetTypePropertyAttribute.Types.Video:
                    return false;
                case UnityStreamableAssetTypePropertyAttribute.Types.Scene:
                    return true;
            }

            var typeMetadata = assetDescriptor.propertyValueType as UnityStreamableAssetTypePropertyAttribute;
            UnityEngine.Assertions.Assert.IsNotNull(typeMetadata);
            return typeMetadata.FileMatchesExpectedExtensions(assetDescriptor.assetGuid);
        }

        public static bool IsAssetAScene(string assetPath) {
            // Typed by the scene extension, so the path's extension decides.
            return IsAssetAScene(new StreamableAssetDescriptor() {
                                       bundlePath = assetPath,
                                       assetGuid = assetPath,
                                       propertyValueType = new UnityStreamableAssetTypePropertyAttribute(
                                           kValidUnitySceneExtension, null)
                                   }
                                  );
        }

        /// <summary>
        /// Runs after AssetBundle.LoadSceneAsync() returns. The caller is responsible for setting the loaded scene active or making other modifications via SceneManger.
        /// </summary>
        private static void OnSceneLoadComplete(string scenePath) {}

        /// <summary>
        /// Registers each mapped asset with a null descriptor. The ticket only updates containers
        /// that already exist for that guid, and creates no new ones.
        /// </summary>
        private void OnAssetsLoadComplete(AssetBundleTicket bundleTicket, UnityEngine.Object[] bundleAssets) {
            Dictionary<string, UnityEngine.Object> guidToAssetLookup = this.MapLoadedBundleAssets(
                bundleAssets,
                bundleTicket
                   .BundleAssets // should be the same thing as bundleAssets.Select(o => AssetDatabase.GetAssetPath(o));
            );

            // Let each asset ticket know about its asset...
            foreach (string assetGuid in guidToAssetLookup.Keys) {
                UnityEngine.Object asset = guidToAssetLookup[assetGuid];
                bundleTicket.RegisterLoadedAsset(assetGuid, null, asset);
            }
        }

        /// <summary>
        /// Maps identifiers (generally found in the json data files) to loaded object references.
        /// </summary>
        /// <returns>A collection of references to unity objects.</returns>
        private Dictionary<string, UnityEngine.Object> MapLoadedBundleAssets(UnityEngine.Object[] bundleAssets,
                                                                             string[] bundleAssetPaths) {
            // Two passes: the first detects and logs name collisions, and the second builds the
            // guid map. Both passes index bundleAssetPaths in parallel with bundleAssets, so the
            // two arrays must have the same order and length.
            var assetGuidToObjectMap = new Dictionary<string, UnityEngine.Object>(bundleAssets.Length);
            var registeredAssets = new Dictionary<string, DuplicateAssetNameInfo>();

            for (int i = 0; i < bundleAssets.Length; i++) {
                UnityEngine.Object asset = bundleAssets[i];
                var assetType = asset.GetType();
                if (this.mIgnoredLoadedAssetTypes.Contains(assetType)) { continue; }

                string assetPath = bundleAssetPaths[i];
                string assetName = Path.GetFileNameWithoutExtension(assetPath);

                if (!registeredAssets.TryGetValue(assetName, out var nameInfo)) {
                    nameInfo = new DuplicateAssetNameInfo(assetName);
                    // The first path seen for a name is recorded without incrementing the counter,
                    // so Counter counts only the extra paths.
                    nameInfo.AllPaths.Add(assetPath);
                    nameInfo.AllTypes.Add(assetType);
                    registeredAssets[assetName] = nameInfo;
                } else {
                    if (nameInfo.AllTypes.Contains(assetType)) {
                        // A repeated path is not counted twice. The same name with a different
                        // type is just recorded and is not reported as a duplicate.
                        if (nameInfo.AllPaths.Add(assetPath)) { nameInfo.Counter++; }
                    } else {
                        nameInfo.AllTypes.Add(assetType);
                    }
                }
            }

            foreach (var kvp in registeredAssets) {
                var nameInfo = kvp.Value;
                if (nameInfo.Counter > 0) {
                    Debug.LogWarning($"Warning: Multiple asset with name {nameInfo.Name} " +
                                     $"(count: {1 + nameInfo.Counter}) have been found while processing objects in " +
                                     $"asset bundle. All types that have a duplicate names within the same asset " +
                                     $"bundle are recorded to {AssetBundleManager.kAssetBundleManifestFolder} also " +
                                     $"logged below for convenience.");
                    foreach (string assetPath in nameInfo.AllPaths) { Debug.LogWarning($"Duplicate: {assetPath}"); }

                    // Paths are cleared after logging, so each name is reported only once.
                    nameInfo.AllPaths.Clear();
                }
            }

            for (int i = 0; i < bundleAssets.Length; i++) {
                UnityEngine.Object asset = bundleAssets[i];
                Type assetType = asset.GetType();
                if (this.mIgnoredLoadedAssetTypes.Contains(assetType)) { continue; }

                string assetPath = bundleAssetPaths[i];

                string assetGuid = AssetGuidLookup.AssetPathToGuid(assetPath);
                // An asset whose path has no guid is logged and left out of the map instead of
                // aborting the whole mapping.
                if (assetGuid.IsNullOrEmpty()) {
                    Debug.LogError($"Unable to map a guid for asset \"{assetPath}\" of type [{assetType}]. " +
                                   $"Runtime consumption will not be possible for this asset.");
                    continue;
                }

                // Uses Add, so two assets that map to the same guid throw ArgumentException.
                assetGuidToObjectMap.Add(assetGuid, asset);
            }

            return assetGuidToObjectMap;
        }

    #endregion
    }
}
