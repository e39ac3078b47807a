using UnityEngine;

namespace Carbon.Core.Unity
{
    /// <summary>
    /// One load of one bundle. A blocking load reads the bundle at once; otherwise the container
    /// is queued with the manager, whose Update starts it with AssetBundle.LoadFromFileAsync.
    /// Promise resolves with the loaded bundle, and the bundle's ticket is told of it.
    /// </summary>
    public sealed class AssetBundleLoaderContainer
    {
        // --- Fields ---
        private readonly AssetBundleManager mBundleManager;
        private readonly string mAssetBundlePath;
        private readonly AssetBundleTicket mCachedTicket;
        private Promise<AssetBundle> mPromise;
        private AssetBundleCreateRequest mRequest;
        private BundleLoadState mState = BundleLoadState.Idle;

        // --- Properties ---
        public string AssetBundlePath => mAssetBundlePath;

        /// <summary>
        /// The ticket of the bundle: the one given, or a new one built from the manager's manifest
        /// node for the path when none was given.
        /// </summary>
        internal AssetBundleTicket CachedTicket => mCachedTicket;

        public Promise<AssetBundle> Promise => mPromise;

        public BundleLoadState State
        {
            get => mState;
            set => mState = value;
        }

        /// <summary>
        /// True from the start of the load until the bundle has arrived or failed.
        /// </summary>
        public bool IsLoading => mState == BundleLoadState.Loading;

        // --- Methods ---
        /// <summary>
        /// The file a bundle path names: bundle paths are relative to the player's data folder.
        /// </summary>
        public static string BundleFilePath(string assetBundlePath)
        {
            return System.IO.Path.Combine(Application.dataPath, assetBundlePath);
        }

        internal AssetBundleLoaderContainer(AssetBundleManager bundleManager, string assetBundlePath, AssetBundleTicket ticket)
        {
            mBundleManager = bundleManager;
            mAssetBundlePath = assetBundlePath;

            if (ticket == null)
            {
                var node = bundleManager.BundleDataStore.BundleNodes[assetBundlePath];
                ticket = new AssetBundleTicket(bundleManager, node.BundlePath, node.DirectDependencies, node.AssetPaths, node.ScenePaths);
            }

            mCachedTicket = ticket;
            mPromise = CreatePromise();
        }

        /// <summary>
        /// Blocking: reads the bundle now, finishing this container's async load if one is in
        /// flight, and returns whether it loaded. Otherwise queues this container with the manager
        /// and returns true.
        /// </summary>
        public bool Load(bool isBlocking)
        {
            if (!isBlocking)
            {
                mBundleManager.EnqueueBundleLoad(this);
                return true;
            }

            mState = BundleLoadState.Loading;
            var bundle = mRequest != null ? mRequest.assetBundle : AssetBundle.LoadFromFile(BundleFilePath(mAssetBundlePath));
            OnLoadCompleted(bundle);
            return bundle != null;
        }

        /// <summary>
        /// Starts the load of a container the manager took from its queue. A bundle its ticket
        /// already holds is handed over without loading the file a second time.
        /// </summary>
        public void ScheduleForLoad()
        {
            mState = BundleLoadState.Loading;

            if (mCachedTicket.State == BundleLoadState.Loaded && mCachedTicket.LoadedBundle != null)
            {
                OnLoadCompleted(mCachedTicket.LoadedBundle);
                return;
            }

            mRequest = AssetBundle.LoadFromFileAsync(BundleFilePath(mAssetBundlePath));
            mRequest.completed += operation => OnLoadCompleted(mRequest.assetBundle);
        }

        /// <summary>
        /// Puts a container taken out of the queue back to Idle; whoever waited on its promise is
        /// not called.
        /// </summary>
        public void ClearForReuse()
        {
            mState = BundleLoadState.Idle;
            mPromise.CancelPendingResolve();
            mPromise = CreatePromise();
        }

        private Promise<AssetBundle> CreatePromise()
        {
            // Whoever resolves the promise (this load, or a load of the same bundle already in
            // flight) hands the bundle to the ticket.
            var promise = new Promise<AssetBundle>();
            promise.Then(bundle => mCachedTicket.OnBundleLoaded(bundle));
            return promise;
        }

        private void OnLoadCompleted(AssetBundle bundle)
        {
            if (mState != BundleLoadState.Loading)
            {
                // Already finished: a blocking load took over the load in flight.
                return;
            }

            if (bundle == null)
            {
                // A failed load cancels the ticket's load (its Catch handlers hear of it and the
                // ticket goes back to Idle), unless the ticket got its bundle some other way.
                Debug.LogError($"Failed to load asset bundle [{mAssetBundlePath}]");
                mState = BundleLoadState.Idle;
                mPromise.Cancel();
                if (mCachedTicket.State != BundleLoadState.Loaded)
                {
                    mCachedTicket.OnBundleCancelLoad();
                }
                return;
            }

            mState = BundleLoadState.Loaded;
            mPromise.Resolve(bundle);
        }
    }
}
