using Debug = UnityEngine.Debug;

namespace Carbon.Core.Unity
{
    /// <summary>
    /// Responsible for tracking the async loading of a group of asset bundles.
    /// </summary>
    /// <remarks>Because the loads are async and can complete in any order, this type tracks all of the asset bundle loads as a group and indicates that the load is complete when al requested bundles have been reported as loaded.<br></br>
    /// Instances of this type are generally forgotten about by their caller except for the load complete callback. Once all requested bundles are loaded, that callback will occur.
    /// </remarks>
    public sealed class AsyncAssetBundleGroupLoader
    {
        /// <summary>
        /// Set to true only after every load has been requested.
        /// </summary>
        private bool mLoadStarted;
        private AsyncBundleLoadsCompleteHandler mBundleLoadsCompleteHandler;


        /// <summary>
        /// The Handler to use to notify an interested piece of code that a group of asynchronous asset bundle request has just completed.
        /// </summary>
        /// <param name="completedLoader">The asset bundle group load that has completed.</param>
        public delegate void AsyncBundleLoadsCompleteHandler(AsyncAssetBundleGroupLoader completedLoader);


        private readonly AssetBundleManager mAssetBundleManager;
        private readonly string[] mPreloadBundles;
        private readonly BundleLifetime mBundleLifetime;

        /// <summary>
        /// With no bundles requested this is true at once, and StartLoad then never calls the
        /// completion handler.
        /// </summary>
        public bool IsFinished => this.PendingLoads == 0;

        public int PendingLoads { get; private set; }

        public int FailedLoads { get; private set; }

        public AsyncAssetBundleGroupLoader(AssetBundleManager assetBundleManager, string[] preloadBundles,
                                           BundleLifetime bundleLifetime)
        {
            this.mAssetBundleManager = assetBundleManager;
            this.mPreloadBundles = preloadBundles;
            this.mBundleLifetime = bundleLifetime;
        }

        public void StartLoad(AsyncBundleLoadsCompleteHandler loadsCompleteCallback)
        {
            this.mBundleLoadsCompleteHandler = loadsCompleteCallback;
            // The counter is set before any request goes out, because a load that is already
            // resolved may call back while this loop is still running.
            this.PendingLoads = this.mPreloadBundles.Length;
            for (var i = 0; i < this.mPreloadBundles.Length; ++i)
            {
                var bundlePath = this.mPreloadBundles[i];
                this.mAssetBundleManager.LoadBundleAsync(bundlePath, this.mBundleLifetime)
                    .Then(this.OnBundleLoaded)
                    .Catch(this.OnBundleLoadFailed);
            }

            this.mLoadStarted = true;
        }

        private void OnAllLoadsCompleted()
        {
            if (this.mBundleLoadsCompleteHandler is not null)
            {
                this.mBundleLoadsCompleteHandler(this);
            }
        }

        private void OnBundleLoaded(UnityEngine.AssetBundle bundle)
        {
            // Once the count has reached zero, any later callbacks are ignored, so the handler
            // fires only once.
            if (this.IsFinished)
            {
                return;
            }

            // For example, with 3 bundles the handler runs on the third callback, whether those
            // loads succeeded or failed.
            if (--this.PendingLoads == 0)
            {
                this.OnAllLoadsCompleted();
            }
        }

        private void OnBundleLoadFailed(string failMessage)
        {
            if (this.IsFinished)
            {
                return;
            }

            // A failure still counts toward completion, so the handler also runs when some loads
            // fail; check FailedLoads there.
            ++this.FailedLoads;
            Debug.LogErrorFormat("Failed to load bundle: {0}", failMessage);
            if (--this.PendingLoads == 0)
            {
                this.OnAllLoadsCompleted();
            }
        }
    }
}
