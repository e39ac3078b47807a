using System.Collections;
using System.Runtime.CompilerServices;
using Carbon.Core.Services;
using Carbon.Core.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Carbon.Core.Unity
{
    /// <summary>
    /// Sits on the boot object beside CarbonBootLoader: on Awake it creates the framework's
    /// services and binds them, each frame it ticks them, and on destroy it tears them down in
    /// reverse. It is also the coroutine processor's runner.
    /// </summary>
    public sealed class CarbonStartup : MonoBehaviour, ICoroutineRunner
    {
        // --- Properties ---
        public UpdateRegistry UpdateRegistry { get; private set; }

        public UnityLogHooks LogHooks { get; private set; }

        public CarbonResolutionSettings ResolutionSettings { get; private set; }

        public UnityIMGUIService IMGUIService { get; private set; }

        public DebugService DebugService { get; private set; }

        public UICameraViewportController UICameraViewportController { get; private set; }

        public AssetBundleManager AssetBundleManager { get; private set; }

        public CoroutineStore CoroutineStore { get; private set; }

        public CoroutineProcessor CoroutineProcessor { get; private set; }

        public UnityDebugDraw DebugDraw { get; private set; }

        // --- Methods ---
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Awake()
        {
            // The log hooks come first so that the other services' set-up messages reach Unity.
            LogHooks = new UnityLogHooks();
            LogHooks.SetUp();

            UpdateRegistry = new UpdateRegistry();

            ResolutionSettings = new CarbonResolutionSettings();
            ResolutionSettings.Bind(UpdateRegistry);
            ((ISetUp)ResolutionSettings).SetUp();

            IMGUIService = gameObject.AddComponent<UnityIMGUIService>();
            DebugService = new DebugService();
            ((IUse<IIMGUIService>)DebugService).Bind(IMGUIService);
            UpdateRegistry.Register(DebugService);

            UICameraViewportController = gameObject.AddComponent<UICameraViewportController>();
            UICameraViewportController.Bind(ResolutionSettings);

            AssetBundleManager = new AssetBundleManager();
            AssetBundleManager.Initialize();
            UpdateRegistry.Register(AssetBundleManager);

            // A single-mode load closes every scene open before it, the pools' scene too, so the
            // pools start once the boot loader's scene has loaded.
            SceneManager.sceneLoaded += OnSceneLoaded;

            CoroutineStore = new CoroutineStore();
            CoroutineProcessor = new CoroutineProcessor(this, CoroutineStore);
            CoroutineProcessor.Start();

            // Made last, it is DebugDraw.Instance.
            DebugDraw = new UnityDebugDraw();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            SpawnPoolManager.Default.Initialize();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Update()
        {
            DebugDraw.BeginTick();
            UpdateRegistry.Update();
            SpawnPoolManager.Default.Update();
            CoroutineProcessor.Update();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LateUpdate()
        {
            // The shapes staged during this frame's updates are handed on once they are done.
            DebugDraw.EndTick();
            DebugDraw.Present();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnDestroy()
        {
            CoroutineProcessor.Stop();

            SpawnPoolManager.Default.Shutdown();

            UpdateRegistry.Unregister(AssetBundleManager);
            AssetBundleManager.UnloadAll(null);

            UICameraViewportController.Unbind(ResolutionSettings);

            UpdateRegistry.Unregister(DebugService);
            ((IUse<IIMGUIService>)DebugService).Unbind(IMGUIService);

            ((ISetUp)ResolutionSettings).TearDown();
            ResolutionSettings.Unbind(UpdateRegistry);

            LogHooks.TearDown();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void ICoroutineRunner.Run(IEnumerator coroutine)
        {
            StartCoroutine(coroutine);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void ICoroutineRunner.Stop(IEnumerator coroutine)
        {
            StopCoroutine(coroutine);
        }
    }
}
