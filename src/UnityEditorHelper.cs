/*
 * Static hooks between the library and editor-side code. A play-mode change reported through
 * OnPlayModeStateChange is passed on to every handler that has been added, and the public delegate
 * fields are slots for other code to fill.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.SceneManagement;
using Carbon.Core.Threading;

namespace Carbon.Core.Unity
{
    public static class UnityEditorHelper
    {
        public delegate void PlayModeStateChangeHandler(bool isPlaying, bool isPaused);
        
        /// <summary>
        /// This event is private, so handlers can only be attached through the Add and Remove
        /// methods below.
        /// </summary>
        private static event PlayModeStateChangeHandler PlayModeStateChanged;

        /// <summary>
        /// Starts as an empty delegate, so it can be invoked before anything is assigned; the two
        /// fields below start as null.
        /// </summary>
        public static Action                    StopPlayback    = delegate { };
        public static DebugDraw                 DebugDrawer     = null;
        public static Action<GameObject>        PingObject      = null;

        //
        // Main library hook to hook Editor specific events.
        //
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void OnPlayModeStateChange(bool isPlaying, bool isPaused)
        {
            PlayModeStateChanged?.Invoke(isPlaying, isPaused);
        }

        //
        // Add play-mode state change handlers.
        // 
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("DEBUG")]
        public static void AddPlaymodeStateChangeHandler(PlayModeStateChangeHandler callback)
        {
            // Without DEBUG defined, calls to this method are removed at compile time, so no
            // handler is attached and later state changes reach none.
            PlayModeStateChanged += callback;
        }

        //
        // Remove play-mode state change handlers.
        // 
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("DEBUG")]
        public static void RemovePlaymodeStateChangeHandler(PlayModeStateChangeHandler callback)
        {
            PlayModeStateChanged -= callback;
        }
    }
}
