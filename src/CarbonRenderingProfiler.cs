/*
 * Records GPU timing scopes per camera. Each CarbonRenderProfiler attaches command buffers to its
 * camera's events, and these issue native plugin events; the native side calls back into
 * OnProfilerCallback with packed event IDs. CarbonRenderingProfilerManager owns the shared tables
 * (one profiler slot and one RenderProfilerState per camera ID, up to kMaxNumCameras), all guarded
 * by one lock. Initialize must run before cameras allocate IDs, since it creates the lock and the
 * tables and registers the callback. Each event ID carries a category, a camera ID and an on/off
 * bit. On opens a scope, off closes it, and the Frame category finishes the frame and collects
 * draw stats.
 */
using Carbon.Core.Utility.Profiler;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Carbon.Core.Services;
using Carbon.Core.Time;
using Carbon.Core.Utility;
using UnityEngine;
using UnityEngine.Rendering;

namespace Carbon.Core.Unity
{
    /// <summary>
    /// A Camera component is required because Awake fetches it and attaches command buffers to it.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public sealed class CarbonRenderProfiler : MonoBehaviour
    {
        #region Fields

        /// <summary>
        /// Each buffer added, keyed by its camera event, so OnDestroy removes exactly these from
        /// the camera.
        /// </summary>
        private Dictionary<CameraEvent, CommandBuffer> mAddedBuffers = new Dictionary<CameraEvent, CommandBuffer>();
        private Camera mCamera;
        private uint mCameraID;

        #endregion

        /// <summary>
        /// Returns a native function pointer that each command buffer passes to IssuePluginEvent.
        /// </summary>
        [DllImport("Carbon.Core.Unity.Native")]
        private static extern IntPtr GetRenderEventFunc();

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Awake()
        {
            this.mCamera = this.GetComponent<Camera>();
            // The ID is the slot index taken in the manager's profiler table; it comes back as 0
            // when the manager reads disabled.
            this.mCameraID = (uint)CarbonRenderingProfilerManager.AllocateProfilerCameraID(this);

            int index = 0;
            // One buffer per CameraEvent value, in enum order. The loop stops as soon as the
            // manager reads disabled, and any buffers added so far stay on the camera.
            foreach (var cameraEvent in Enum.GetValues(typeof(CameraEvent)))
            {
                if (CarbonRenderingProfilerManager.Enable == false) return;

                var profilerBuffer = new CommandBuffer();
                profilerBuffer.name = "CarbonProfilerCameraEvent" + ((CameraEvent)cameraEvent).ToString();
                // The plugin event carries the running loop index as its ID: 0 for the first event
                // value, 1 for the next, and so on.
                profilerBuffer.IssuePluginEvent(GetRenderEventFunc(), (int)index);
                this.mCamera.AddCommandBuffer((CameraEvent)cameraEvent, profilerBuffer);
                this.mAddedBuffers.Add((CameraEvent)cameraEvent, profilerBuffer);

                index++;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnDestroy()
        {
            // Skipped when the camera is already gone; in that case the ID is not handed back to
            // the manager either.
            if (this.mAddedBuffers != null && this.mCamera != null)
            {
                foreach (var entry in mAddedBuffers)
                {
                    this.mCamera.RemoveCommandBuffer(entry.Key, entry.Value);
                }

                // Frees the slot by reference, so a later profiler can take the lowest free ID
                // again.
                CarbonRenderingProfilerManager.DeallocateProfilerCameraID(this);
            }
        }
    }

    /// <summary>
    /// Global, static class that sets up logic for the various profilers used for the Carbon Render Debug Service and others.
    /// </summary>
    public static class CarbonRenderingProfilerManager
    {
        /// <summary>
        /// Signature for the hook that fills a frame's draw statistics; OnProfilerCallback passes
        /// the current frame record's fields as the out targets.
        /// </summary>
        public delegate void CollectDrawStats(out float thousandsOfVertices, out float thousandsOfPolygons, out int drawCalls, out float vramUsedMB, out int visibleSkinnedMeshes, out int shadowCasters);
        /// <summary>
        /// Optional; when null, the Frame-off path skips the draw stats.
        /// </summary>
        public static CollectDrawStats DrawStats;
        /// <summary>
        /// A per-camera profiler plus its stack of open scopes. Initialize makes one for every
        /// slot, so the callback never has to create one.
        /// </summary>
        private class RenderProfilerState
        {
            private const int kInitialScopeStackDepth = 15;

            public readonly ScopeBasedProfiler<GPUProfilerDeferred> DeferredGPUProfiler;
            /// <summary>
            /// Open scopes in start order. An off event disposes the most recent one, so scopes
            /// must nest.
            /// </summary>
            public readonly Stack<IDisposable> Scopes;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public RenderProfilerState()
            {
                DeferredGPUProfiler = new ScopeBasedProfiler<GPUProfilerDeferred>();
                Scopes = new Stack<IDisposable>(kInitialScopeStackDepth);
            }
        }

        #region CONSTANTS

        /// <summary>
        /// The top bit is the on/off flag, the next seven bits hold the camera ID, and the low 24
        /// bits hold the category.
        /// </summary>
        private const uint kEventIDEnableMask = 2147483648;   //10000000000000000000000000000000
        private const uint kEventIDCameraIDMask = 2130706432; //01111111000000000000000000000000
        private const uint kEventIDCategoryMask = 16777215;   //00000000111111111111111111111111

        /// <summary>
        /// Size of both per-camera tables, though the seven-bit camera field could hold up to 127.
        /// </summary>
        private const uint kMaxNumCameras = 12;
        private const int kCameraIDBitOffset = 24;

        #endregion

        #region INNER TYPES

        private delegate void OnGraphicsEvent(int eventID);

        // This is a duplicate of the gpu profiler categories found in Enums.h
        public enum GPUProfilerDeferred
        {
            Frame,
            GBuffer,
            Lighting,
            OpaqueImageEffects,
            Skybox,
            Transparencies,
            ImageEffects
        }

        #endregion

        #region Static data

        // Technically you can have a profiler for every camera. We will default only use one.
        // We want to allocate this for the maximum size because we want to look up the state without synchronizing with
        // the renderer.
        private static CarbonRenderProfiler[] sProfilers;
        private static RenderProfilerState[] sProfilerStates;

        /// <summary>
        /// Guards the profiler table and the per-camera states between the allocating calls and the
        /// render callback; created in Initialize.
        /// </summary>
        private static object mLockObject;
        private static IClock RenderWallClock;

        /// <summary>
        /// Registers the managed callback that the native plugin invokes with each event ID.
        /// </summary>
        [DllImport("Carbon.Core.Unity.Native")]
        private static extern void SetRenderEventCallback(System.MulticastDelegate cb);

        private static bool mEnabled;
        public static bool Enable
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mEnabled = false; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                mEnabled = value;
                if (mEnabled == false)
                {
                    // Disabling also forces a full garbage collection.
                    System.GC.Collect();
                }
            }
        }

        #endregion

        /// <summary>
        /// Conditional removes every call to Initialize unless FEATURE_SELRENEX_PROFILER is defined
        /// where it is called; the lock and tables then stay null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("FEATURE_SELRENEX_PROFILER")]
        public static void Initialize(IClock wallClock)
        {
            RenderWallClock = wallClock;

            mLockObject = new object();
            sProfilers = new CarbonRenderProfiler[kMaxNumCameras];
            // Both tables are sized for every camera up front, so the render callback can index
            // them without any resizing.
            sProfilerStates = new RenderProfilerState[kMaxNumCameras];

            for ( int state = 0; state < kMaxNumCameras; ++state )
            {
                sProfilerStates[state] = new RenderProfilerState();
            }

            // The callback is registered only after the states exist, since it indexes
            // sProfilerStates directly.
            SetRenderEventCallback(new OnGraphicsEvent(OnProfilerCallback));
            // Profiling starts disabled after setup.
            Enable = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int AllocateProfilerCameraID(CarbonRenderProfiler renderProfiler)
        {
            uint camID = 0;

            if (Enable == false) return (int)camID;

            lock (mLockObject)
            {
                // Linear scan for the first empty slot. With slots 0 and 2 taken, the next
                // profiler gets 1.
                while (sProfilers[camID] != null)
                {
                    camID++;
                }

                sProfilers[camID] = renderProfiler;
            }

            return (int)camID;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool DeallocateProfilerCameraID(CarbonRenderProfiler renderProfiler)
        {
            // Returns false without touching the table when disabled; otherwise returns true, even
            // if the profiler held no slot.
            if (Enable == false) return false;

            lock (mLockObject)
            {
                for ( int i = 0; i < sProfilers.Length; ++i )
                {
                    // Every slot holding this exact instance is cleared, not just the first.
                    if ( ReferenceEquals(sProfilers[i], renderProfiler) )
                    {
                        sProfilers[i] = null;
                    }
                }
            }

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static uint PackProfilerDataIntoEventID(GPUProfilerDeferred category, uint cameraID, bool isOn)
        {
            var newID = kEventIDEnableMask; // always set the 'enable' flag

            newID |= (cameraID << kCameraIDBitOffset) & kEventIDCameraIDMask; // put the camera ID in it

            // The category goes in unmasked, so its numeric value, set by the enum's declaration
            // order, must fit in the low 24 bits.
            newID |= (uint)category;

            // The top bit set above doubles as the on flag: on keeps it and off clears it.
            // Example: Lighting (2) on camera 3 packs to 0x83000002 when on and 0x03000002 when
            // off.
            if (isOn)
                newID &= 0xffffffff; // affirm the 'on' flag, or leave it blank to imply off
            else
                newID &= 0x7fffffff; // remove the on flag

            return newID;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void UnpackDataFromEventID(int eventID, out uint cameraID, out GPUProfilerDeferred category, out bool onOrOff)
        {
            // The signed ID is reinterpreted as unsigned so the top-bit flag can be masked and
            // shifted cleanly.
            var uintID = (uint)eventID;

            var uintCategory = uintID & kEventIDCategoryMask;

            category = (GPUProfilerDeferred)uintCategory;
            cameraID = (uintID & kEventIDCameraIDMask) >> kCameraIDBitOffset;
            // The flag comes from the same top bit, so 0x83000002 unpacks to camera 3, Lighting,
            // on.
            onOrOff = (uintID & kEventIDEnableMask) != 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnProfilerCallback(int eventID)
        {
            lock(mLockObject)
            {
                UnpackDataFromEventID(eventID, out uint cameraID, out GPUProfilerDeferred category, out bool onOrOff);
                // The camera's state is indexed directly by the unpacked camera ID.
                var profilerState = sProfilerStates[cameraID];
                var deferredGpuProfiler = profilerState.DeferredGPUProfiler;

                switch ( category )
                {
                    case GPUProfilerDeferred.Frame:
                        {
                            // Frame on starts a new frame; Frame off finishes it.
                            if ( onOrOff )
                            {
                                deferredGpuProfiler.SetCurrentFrame();
                            }
                            else
                            {
                                // Uses the renderer's delta time when the measured value is within
                                // 5 percent of it. Example: a delta of 0.016 allows 0.0008; a
                                // measured 0.0165 differs by 0.0005, so 0.016 is used.
                                if ( System.Math.Abs(deferredGpuProfiler.MaxFramerateDuringFrame - CarbonTime.RenderDeltaTime) < ( CarbonTime.RenderDeltaTime * 0.05f) )
                                {
                                    //To adjust for possibility of hitching, we'll use the delta time that the renderer caught. it's less reliable.
                                    deferredGpuProfiler.ProcessCurrentFrame(
                                        ( float ) CarbonTime.RenderDeltaTime,
                                        ( float ) RenderWallClock.DumpProfileTime(),
                                        ( float ) CarbonTime.RealtimeSinceStartup);
                                }
                                else
                                {
                                    deferredGpuProfiler.ProcessCurrentFrame(
                                        deferredGpuProfiler.MaxFramerateDuringFrame,
                                        ( float ) RenderWallClock.DumpProfileTime(),
                                        ( float ) CarbonTime.RealtimeSinceStartup);
                                }

                                // Reset after processing so the next frame measures afresh.
                                deferredGpuProfiler.ClearMaxFramerate();

                                //Data gathering that happens at very end of the profile session
                                if ( DrawStats != null )
                                {
                                    // Runs after ProcessCurrentFrame and writes straight into the
                                    // current frame record's fields.
                                    DrawStats(out deferredGpuProfiler.CurrFrameData.m_Vertices,
                                      out deferredGpuProfiler.CurrFrameData.m_Triangles,
                                      out deferredGpuProfiler.CurrFrameData.m_DrawCalls,
                                      out deferredGpuProfiler.CurrFrameData.m_VRAMUsedMB,
                                      out deferredGpuProfiler.CurrFrameData.m_NumVisibleSkinnedMeshes,
                                      out deferredGpuProfiler.CurrFrameData.m_NumShadowCasters);
                                }
                            }

                            break;
                        }

                    default:
                        {
                            if ( onOrOff == true )
                            {
                                // Opens a scope for the category and keeps it so the matching off
                                // event can dispose it.
                                var newScope = deferredGpuProfiler.Scope(category, true);
                                profilerState.Scopes.Push(newScope);
                            }
                            else
                            {
                                // An off event pops the newest scope; its category is not checked
                                // against the event's category.
                                if ( profilerState.Scopes.Count > 0 )
                                {
                                    var scope = profilerState.Scopes.Pop();
                                    scope.Dispose();
                                }
                                else
                                {
                                    // An off event with no open scope is only logged; nothing is
                                    // thrown.
                                    Log.Info("Profiler is missing Start for category ( " + category + " ) or is stopped inmid-frame.");
                                }
                            }

                            break;
                        }
                }
            }
        }
    }
}
