/*
 * Keeps the game's resolution and fullscreen mode in step with three display config settings and
 * with the real screen size. SetUp fills a map from size names to sizes using Screen.resolutions,
 * hooks the settings' OnChanged handlers and starts a coroutine that applies the configured mode a
 * few frames later. When the resolution setting changes, ResolutionChanged calls the
 * OnChangeRequested delegate, which makes the final Screen.SetResolution call, raises
 * OnResolutionChanged and starts a settling coroutine. Update polls the screen width each frame to
 * catch resizes from outside. The modeSwitchPending flag and the previous width are shared by all
 * these paths, and they stop a requested change from being taken for an outside one; the three
 * coroutines also share mFrameWait as their loop counter.
 */
using Carbon.Core.Collections;
using Carbon.Core.Rendering;
using Carbon.Core.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Carbon.Core.Unity
{
    public partial class CarbonResolutionSettings : ISetUp, IUpdate, IUse<IUpdateRegistry>, IResolutionSettings
    {
        /// <summary>
        /// Each wait coroutine yields null this many times, so it resumes on the second frame after
        /// it starts and only then reads the screen size.
        /// </summary>
        private const int kResizeFrameWait = 2;
        private const float kAspectRatioComparisonThreshold = 0.001f;
        /// <summary>
        /// 16/9 is about 1.7778. SetUp copies it into mTargetAspectRatio, and the string form of
        /// that field is treated as a special resolution setting value by SetUp and by the change
        /// delegate.
        /// </summary>
        private const float kDefaultAspectRatio = 16.0f / 9.0f;
        private const bool kForceAspectRatioByDefault = false;

        private IUpdateRegistry mUpdateRegistry;

        private ConfigStringVar mResolutionSetting;
        private ConfigBoolVar mFullscreenSetting;
        private ConfigIntVar mRefreshRateSetting;
        private bool mForceAspectRatio;
        private float mTargetAspectRatio;
        private string mConfigCategory;
        private string mConfigResolution;
        private string mConfigFullscreen;
        private string mRefreshRate;

        /// <summary>
        /// Holds one display name per distinct width and height, in the order Screen.resolutions
        /// reports them; AvailableResolutions exposes it.
        /// </summary>
        private readonly Collection<string> mSelectableResolutions;
        private readonly Collection<string> mSelectableRefreshRates;

        private int mFrameWait;
        /// <summary>
        /// Maps each name made by GetResolutionString to its size. It stays empty until SetUp, so
        /// lookups and ValidateResolution find nothing before then.
        /// </summary>
        private Dictionary<string, IntVector2> mResolutionsByName;
        /// <summary>
        /// The last screen width that Update saw. Only the width is compared, so a change in height
        /// alone is not noticed.
        /// </summary>
        private int previous;
        /// <summary>
        /// True while a wait coroutine runs. While it is set, ResolutionChanged makes no new
        /// request and Update does not start a second orientation wait.
        /// </summary>
        private bool modeSwitchPending;
        /// <summary>
        /// The size last requested by ResolutionChanged or WaitForResolutionSet. The change
        /// delegate compares it with the live screen size to decide which dimension to keep.
        /// </summary>
        private IntVector2 target;
        /// <summary>
        /// SetChangeResolutionCallback builds this during SetUp, and it is null before then.
        /// ResolutionChanged and WaitForResolutionSet both call it right after their own
        /// SetResolution call.
        /// </summary>
        private Action OnChangeRequested;

        public int RefreshRate
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        public bool Fullscreen
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        public IntVector2 Resolution
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        public event Action<IntVector2> OnResolutionChanged;

        public Collection<string> AvailableResolutions
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mSelectableResolutions; }
        }

        public Collection<string> AvailableRefreshRates
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mSelectableRefreshRates; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CarbonResolutionSettings()
        {
            // The settings start at the display's current mode; they are kept in memory.
            mConfigCategory = "Display";
            mResolutionSetting = new ConfigStringVar(mConfigCategory, "Resolution", GetResolutionString(Screen.currentResolution));
            mFullscreenSetting = new ConfigBoolVar(mConfigCategory, "Fullscreen", Screen.fullScreen);
            mRefreshRateSetting = new ConfigIntVar(mConfigCategory, "RefreshRate", Screen.currentResolution.refreshRate);
            mSelectableResolutions = new Collection<string>();
            mSelectableRefreshRates = new Collection<string>();
            mResolutionsByName = new Dictionary<string, IntVector2>();
        }

        /// <summary>
        /// Searches the map's values, not its names, so any reported width and height passes. The
        /// search is linear in the number of distinct sizes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ValidateResolution(int width, int height)
        {
            return mResolutionsByName.ContainsValue(new IntVector2(width, height));
        }

        /// <summary>
        /// Handles a change of the resolution setting. A name the map does not hold is ignored, and
        /// the previous resolution and the stored name stay as they were.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ResolutionChanged()
        {
            if (mResolutionsByName.ContainsKey(mResolutionSetting.val))
            {
                IntVector2 resolution = mResolutionsByName[mResolutionSetting.val];
                mConfigResolution = mResolutionSetting.val;

                // A request is made only when three things hold: the size differs from the current
                // Resolution, the value is not the aspect-ratio token, and no wait is running. For
                // example, picking "1920 x 1080" while Resolution is already 1920 x 1080 only
                // records the name.
                if ((resolution.x != Resolution.x || resolution.y != Resolution.y) && mResolutionSetting.val != mTargetAspectRatio.ToString() && modeSwitchPending == false)
                {
                    RefreshRate = mRefreshRateSetting.val;
                    Resolution = resolution;

                    target = Resolution;
                    Screen.SetResolution(Resolution.x, Resolution.y, Fullscreen);
                    // The width is recorded right after the request; the new size lands at the end
                    // of the frame, and the pending flag of WaitForResolutionChange keeps Update
                    // from taking it for an outside resize.
                    previous = Screen.width;
                    OnChangeRequested();
                }
            }
        }

        /// <summary>
        /// Handles a change of the fullscreen setting. It always records the value but writes
        /// Screen.fullScreen only when the value differs from the live state.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FullscreenChanged()
        {
            Fullscreen = mFullscreenSetting.val;
            mConfigFullscreen = mFullscreenSetting.val.ToString();

            if (Screen.fullScreen != mFullscreenSetting.val)
            {
                Screen.fullScreen = mFullscreenSetting.val;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetChangeResolutionCallback()
        {
            OnChangeRequested = () =>
            {
                // While mForceAspectRatio is false, its value after SetUp, the ratio comes from
                // the current screen, so the result keeps the current shape. On a 1920 x 1080
                // screen, a request for 1280 x 1024 gives height 1024 and width (int)(1024 ×
                // 1.7778) = 1820.
                float aspectRatio = mForceAspectRatio ? mTargetAspectRatio : UnityEngine.Screen.width / (float)UnityEngine.Screen.height;
                // For the aspect-ratio token, the height comes from the size under the first key
                // the map enumerates; otherwise it comes from the size named by the setting.
                int height = mResolutionSetting.val == mTargetAspectRatio.ToString() ? height = mResolutionsByName[mResolutionsByName.Keys.ToArray()[0]].y : mResolutionsByName[mResolutionSetting.val].y;
                int width = (int)(height * aspectRatio);

                // The token always takes the computed size. Otherwise, if the live width still
                // equals the requested width, the width is kept and the height is derived from it.
                // If instead the live height matches, the height is kept and the width is derived.
                // If neither matches, the computed size is used.
                if (mResolutionSetting.val == mTargetAspectRatio.ToString())
                {
                    Screen.SetResolution(width, height, Screen.fullScreen);
                }
                else if (target.x == Screen.width)
                {
                    Screen.SetResolution(Screen.width, (int)(Screen.width / aspectRatio), Screen.fullScreen);
                }
                else if (target.y == Screen.height)
                {
                    Screen.SetResolution((int)(Screen.height * aspectRatio), (int)(Screen.height), Screen.fullScreen);
                }
                else
                {
                    Screen.SetResolution(width, height, Screen.fullScreen);
                }

                // Listeners receive Resolution, the size taken from the setting. It can differ
                // from the size just passed to SetResolution when the ratio adjusted it.
                if (OnResolutionChanged != null)
                {
                    OnResolutionChanged(Resolution);
                }

                WorkaroundCoroutineRunner.Instance.Run(WaitForResolutionChange());
            };

            mResolutionSetting.OnChanged += ResolutionChanged;
            mFullscreenSetting.OnChanged += FullscreenChanged;
        }

        /// <summary>
        /// Builds the names used as map keys and setting values; for example, 1920 and 1080 give
        /// "1920 x 1080". A saved setting must match this form exactly to be found.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetResolutionString(Resolution resolution)
        {
            return resolution.width + " x " + resolution.height;
        }

        //Callbacks.

        /// <summary>
        /// After a requested change: waits for the resize to settle, then records the width so
        /// that Update does not take the change for an outside resize.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private IEnumerator WaitForResolutionChange()
        {
            modeSwitchPending = true;
            for (mFrameWait = 0; mFrameWait < kResizeFrameWait; ++mFrameWait)
            {
                yield return null;
            }

            previous = Screen.width;
            modeSwitchPending = false;
        }

        /// <summary>
        /// After an outside resize (Update sets the pending flag): waits for it to settle, then
        /// takes the screen size as the resolution and raises OnResolutionChanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private IEnumerator WaitForOrientationChange()
        {
            for (mFrameWait = 0; mFrameWait < kResizeFrameWait; ++mFrameWait)
            {
                yield return null;
            }

            previous = Screen.width;
            Resolution = new IntVector2(Screen.width, Screen.height);
            modeSwitchPending = false;

            if (OnResolutionChanged != null)
            {
                OnResolutionChanged(Resolution);
            }
        }

        /// <summary>
        /// After SetUp: waits a few frames, then applies the configured resolution and fullscreen
        /// as a requested change does.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private IEnumerator WaitForResolutionSet()
        {
            modeSwitchPending = true;
            for (mFrameWait = 0; mFrameWait < kResizeFrameWait; ++mFrameWait)
            {
                yield return null;
            }

            modeSwitchPending = false;
            target = Resolution;
            Screen.SetResolution(Resolution.x, Resolution.y, Fullscreen);
            previous = Screen.width;
            OnChangeRequested();
        }

        /// <summary>
        /// Called through the IUpdate interface. A width change during a running wait is recorded
        /// but starts nothing, and the end of the wait overwrites previous again.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUpdate.Update()
        {
            if (Screen.width != previous)
            {
                previous = Screen.width;

                if (!modeSwitchPending)
                {
                    modeSwitchPending = true;

                    WorkaroundCoroutineRunner.Instance.Run(WaitForOrientationChange());
                }
            }
        }

        /// <summary>
        /// Registers with the given update registry and keeps it for Unbind.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Bind(IUpdateRegistry service)
        {
            mUpdateRegistry = service;
            mUpdateRegistry.Register(this);
        }

        /// <summary>
        /// Unregisters from the stored registry, not the argument, then drops the reference.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Unbind(IUpdateRegistry service)
        {
            mUpdateRegistry.Unregister(this);
            mUpdateRegistry = null;
        }

        /// <summary>
        /// The map is filled before the settings are read, because both the token case and the
        /// validation depend on it. The change handlers are hooked only after Resolution and the
        /// stored names are set.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void ISetUp.SetUp()
        {
            mForceAspectRatio = kForceAspectRatioByDefault;
            mTargetAspectRatio = kDefaultAspectRatio;

            // Screen.resolutions can list the same width and height more than once, for example at
            // different refresh rates. The map and the selectable list keep one entry per name.
            foreach (Resolution resolution in Screen.resolutions)
            {
                string resolutionName = GetResolutionString(resolution);
                IntVector2 resolutionValue = new IntVector2(resolution.width, resolution.height);

                mResolutionsByName[resolutionName] = resolutionValue;
                if (mSelectableResolutions.IndexOf(resolutionName) < 0)
                {
                    mSelectableResolutions.Add(resolutionName);
                }
            }

            Fullscreen = mFullscreenSetting.val;
            mConfigFullscreen = mFullscreenSetting.val.ToString();

            IntVector2 resolutionFromConfig;

            //Save aspect ratio as a config option.
            if (mResolutionSetting.val == mTargetAspectRatio.ToString())
            {
                // The map's enumeration order decides which size the token maps to.
                resolutionFromConfig = mResolutionsByName[mResolutionsByName.Keys.ToArray()[0]];
            }
            else
            {
                // A saved setting that is not a resolution this display reports gives (0, 0), which
                // the validation below turns down.
                mResolutionsByName.TryGetValue(mResolutionSetting.val, out resolutionFromConfig);
            }

            Resolution = resolutionFromConfig;

            mConfigResolution = mResolutionSetting.val;

            // Subscribes the handlers and builds OnChangeRequested before the wait coroutine below
            // starts, since that coroutine calls it.
            SetChangeResolutionCallback();

            // Both branches start WaitForResolutionSet. They differ only in whether Resolution and
            // the setting are first reset to the display's current mode, and in the message they
            // log.
            if (!ValidateResolution(resolutionFromConfig.x, resolutionFromConfig.y))
            {
                // The default is the display's current mode, the setting's own default.
                Resolution = new IntVector2(Screen.currentResolution.width, Screen.currentResolution.height);
                mResolutionSetting.val = GetResolutionString(Screen.currentResolution);
                WorkaroundCoroutineRunner.Instance.Run(WaitForResolutionSet());
                UnityEngine.Debug.LogWarningFormat(
                    "Resolution {0} is not supported. Setting to default.",
                    new IntVector2(resolutionFromConfig.x, resolutionFromConfig.y).ToString());
            }
            else
            {
                UnityEngine.Debug.LogFormat(
                        "Resolution {0} at {1} hz supported. Setting to target resolution.",
                        new IntVector2(resolutionFromConfig.x, resolutionFromConfig.y).ToString(),
                        mRefreshRateSetting.val
                    );

                WorkaroundCoroutineRunner.Instance.Run(WaitForResolutionSet());
            }
        }

        /// <summary>
        /// Unsubscribes both handlers. OnChangeRequested and any wait coroutine already running are
        /// left as they are.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void ISetUp.TearDown()
        {
            mResolutionSetting.OnChanged -= ResolutionChanged;
            mFullscreenSetting.OnChanged -= FullscreenChanged;
        }
    }
}
