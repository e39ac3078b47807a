/*
 * Keeps the set of projected decals a scene draws and turns them into Unity command buffers. World
 * decals go through two DecalBuffer instances. AddDecal tries the static buffer first and falls
 * back to the dynamic one when the static buffer refuses, and each buffer then tracks per-pass
 * visibility sets that the decals update through events. RebuildCommandBuffer turns those sets
 * into draw calls, while UI decals keep their own buffer that rebuilds on every change. Initialize
 * must run before the counters, adds, removes and clears, because it creates the buffers they
 * read; Shutdown detaches the buffers from cameras, clears them and drops them. LOD fading runs
 * through a LODGroupController created by SetupLODController, whose update event fans out to
 * callbacks registered through OnUpdate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Rendering;


namespace Carbon.Core.Unity
{
    public static partial class DecalSystem
    {
        /// <summary>
        /// World decals are drawn before Unity's deferred reflections pass and UI decals after
        /// lighting. Shutdown removes the buffers from these same events, so a buffer attached to a
        /// camera under any other event would not be removed there.
        /// </summary>
        private const CameraEvent kInWorldDecalDrawEvent = CameraEvent.BeforeReflections;
        private const CameraEvent kUIDecalDrawEvent = CameraEvent.AfterLighting;

        //*************************************
        // Decal Sorting
        //*************************************
        private static readonly DecalSortComparer kDecalSortComparer = new DecalSortComparer();

        /// <summary>
        /// Orders decals for batching by ascending material render queue, then by larger atlas
        /// dimension first, then by ascending material instance ID. Decals that share one material
        /// compare equal, so they end up next to each other in a sorted list.
        /// </summary>
        private class DecalSortComparer : Comparer<DecalControlObject>
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            public override int Compare(DecalControlObject x, DecalControlObject y)
            {

                // List.Sort requires that comparing an object with itself gives 0; this check also
                // returns 0 for two null references.
                if (ReferenceEquals(x, y))
                {
                    return 0;
                }

                Material xMat = x.Material;
                Material yMat = y.Material;

                // Two decals sharing one material tie here, because the render queue and instance
                // ID keys both come from the material.
                if (ReferenceEquals(xMat, yMat))
                {
                    return 0;
                }

                int xMatQ = xMat.renderQueue;
                int yMatQ = yMat.renderQueue;

                // Example: render queues 2000 and 2450 return -1, so the decal with queue 2000
                // sorts first.
                if (xMatQ < yMatQ)
                {
                    return -1;
                }
                else if (xMatQ > yMatQ)
                {
                    return 1;
                }

                // render queues are the same, go one level deeper and sort by texture size
                int xMatTexSize = x.GetMaterialAtlasDimension();
                int yMatTexSize = y.GetMaterialAtlasDimension();

                // for some reason I thought arranging draws by largest texture size first seemed to produce
                // a nicer look with world-space decals... maybe it still does
                if (xMatTexSize < yMatTexSize)
                {
                    return 1;
                }
                else if (xMatTexSize > yMatTexSize)
                {
                    return -1;
                }

                // default to some arbitrary sorting based on instance id
                return (xMat.GetInstanceID() < yMat.GetInstanceID()) ? -1 : 1;
            }
        }

        //*************************************
        // Decal Draw Buffers
        //
        // The primary buffer is sortable and supports dynamic additions and removals.
        // Any decals added to the buffer must be able to execute in any order
        // (no alpha blending) and requires a readonly GBuffer. The system assumes that this buffer
        // will only be built once.
        //
        // The dynamic buffer provides the ability to update the buffer dynamically.
        //*************************************
        private static DecalBuffer sStaticDecalBuffer;
        /// <summary>
        /// Receives a decal only when the static buffer turns it away. Initialize marks it
        /// unsortable, so it also keeps a master list.
        /// </summary>
        private static DecalBuffer sDynamicDecalBuffer;

        //*************************************
        // UI Decal Buffer - No AddDecal style buffer because UI decals need
        // to be added after UI raytracing has completed.
        //*************************************
        private static UIDecalBuffer sUIDecalBuffer;

        /// <summary>
        /// Shared render-target slots; each UI decal buffer rebuild copies slot 0 into slot 1 for
        /// every definition.
        /// </summary>
        private static RenderTargetIdentifier[] sCommandBufferRenderTargets = new RenderTargetIdentifier[4];

        //*************************************
        // LOD Configuration
        // DecalSystem and all DecalControllerObjects use a LODGroupController to handle
        // fading their corresponding decal as they're drawn further away. Also provided are
        // callbacks that allow for custom LOD updates (see OnUpdate)
        //*************************************
        private const string kDecalLODSystemName = "Decals";

        /// <summary>
        /// Settings that SetupLODController hands to each controller it creates: three descending
        /// screen-relative transition heights, and zero fade screen heights under the
        /// FadeStartAndEnd mode.
        /// </summary>
        private static readonly LODGroupController.LODSettings kDecalLODSystemThresholds =
            new LODGroupController.LODSettings
            {
                FadeMode = LODGroupController.LODSettings.CrossFadeMode.FadeStartAndEnd,
                FadeScreenHeightStart = 0.0f,
                FadeScreenHeightEnd = 0.0f,
                ScreenRelativeTransitionHeights = new[] { 0.6f, 0.25f, 0.112f }
            };

        /// <summary>
        /// The mesh that the UI buffer draws three times per definition, placed by that
        /// definition's DecalTransform.
        /// </summary>
        private static Mesh sCubeMesh;

        /// <summary>
        /// Cameras whose world-decal command buffers Shutdown removes. Shutdown clears both camera
        /// sets once the buffers are detached.
        /// </summary>
        private static System.Collections.Generic.HashSet<Camera> sCameras = new System.Collections.Generic.HashSet<Camera>();
        /// <summary>
        /// Cameras that carry the UI decal buffer at the after-lighting event. They are kept apart
        /// from the others so Shutdown removes from each camera only what it holds.
        /// </summary>
        private static System.Collections.Generic.HashSet<Camera> sCamerasWithUIFeedbackBuffer = new System.Collections.Generic.HashSet<Camera>();
        /// <summary>
        /// Null until SetupLODController runs. UpdateLODs, RegisterDecalForLOD and
        /// DeregisterDecalForLOD all dereference it, so calling any of them before setup throws.
        /// </summary>
        private static LODGroupController sLODController;

        //*************************************
        // Decal Update Events
        // Because the LOD system feeds decal Material properties (crossfade) to the GPU,
        // which may have negative affects on performance it's used only when camera movement occurs.
        // Any code that wishes to hook into this event can do so and assignments will be overwritten
        // after any callbacks complete execution.
        //*************************************
        private static readonly System.Collections.Generic.HashSet<DecalLODUpdateDelegate> sLODUpdaters = new System.Collections.Generic.HashSet<DecalLODUpdateDelegate>();

        /// <summary>
        /// Signature for OnUpdate callbacks. It receives the LOD controller's position and
        /// direction, plus the current DecalDrawDistance and DecalFadeLength.
        /// </summary>
        public delegate void DecalLODUpdateDelegate(Vector3 cameraPosition, Vector3 cameraForward, float decalDrawDistance, float decalFadeLength);

        /// <summary>
        /// Zero is treated as unset, and DecalDrawDistance then reports kDefaultDecalDrawDistance.
        /// </summary>
        private static float sDecalDrawDistance = 200f;
        /// <summary>
        /// Guards Camera.onPreRender, so OnCamPreRender is subscribed at most once and is
        /// unsubscribed only while attached.
        /// </summary>
        private static bool sIsRenderCallbackAttached = false;
        /// <summary>
        /// Set by Initialize and cleared by Shutdown. Shutdown detaches the camera command buffers
        /// only while this is non-null.
        /// </summary>
        private static Camera sDecalSystemMainCamera;

        public const float kDefaultDecalDrawDistance = 200f;
        public const float kDefaultDecalFadeLength = 50f;

        /// <summary>
        /// A DecalBuffer refuses new decals once its lit visibility set holds this many.
        /// </summary>
        public const int kDecalBudgetPerBuffer = 1000;

        //*************************************
        // Public properties overview
        //*************************************
        public static int DiffuseDecalCount
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // A lit decal counts toward the diffuse total too. Example: a static buffer with 3
                // diffuse-only and 1 lit decal, plus a dynamic buffer with 2 lit, gives
                // (1+3)+(2+0)=6. Both buffers are dereferenced, so this throws before Initialize
                // or after Shutdown.
                return sStaticDecalBuffer.DiffuseDecalCount + sDynamicDecalBuffer.DiffuseDecalCount;
            }
        }

        public static int NormalsOnlyCount
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Lit decals count toward normals as well. Example: a buffer holding 2
                // normals-only decals and 1 lit decal contributes 3.
                return sStaticDecalBuffer.NormalsOnlyCount + sDynamicDecalBuffer.NormalsOnlyCount;
            }
        }

        public static int LitDecalsCount
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Only the lit sets are summed, so this can never exceed DiffuseDecalCount or
                // NormalsOnlyCount.
                return sStaticDecalBuffer.LitDecalsCount + sDynamicDecalBuffer.LitDecalsCount;
            }
        }

        public static bool sAddsAreMarkedAsStatic
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        /// <summary>
        /// ClearDecals returns early while this is false, and Initialize only warns when it is
        /// already true.
        /// </summary>
        public static bool IsInitialized
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        public static System.Collections.Generic.IEnumerable<DecalControlObject> AllDecals
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // This is a lazy iterator, so the buffers are read when enumeration runs, not when
                // the property is read; enumerating after Shutdown fails on the nulled static
                // buffer. Static decals come before dynamic ones, and a decal present in more than
                // one pass set is yielded once per set.
                foreach (DecalControlObject decal in sStaticDecalBuffer.AllDecals)
                {
                    yield return decal;
                }

                foreach (DecalControlObject decal in sDynamicDecalBuffer.AllDecals)
                {
                    yield return decal;
                }
            }
        }

        /// <summary>
        /// Backed by a HashSet, so subscribing an equal delegate twice keeps one entry and
        /// UpdateLODs calls it once. The order of the calls follows HashSet enumeration, not
        /// subscription order.
        /// </summary>
        public static event DecalLODUpdateDelegate OnUpdate
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                sLODUpdaters.Add(value);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                sLODUpdaters.Remove(value);
            }
        }

        /// <summary>
        /// Resolves the three texture property names to integer IDs once, before any static member
        /// of DecalSystem is first used.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static DecalSystem()
        {
            kNormalsRTProperty = Shader.PropertyToID("_NormalTexture");
            kSpecRoughnessRTProperty = Shader.PropertyToID("_SpecRoughnessTexture");
            kOcclusionAndRoughnessRTProperty = Shader.PropertyToID("_AmbOccRoughnessTexture");
        }

        /// <summary>
        /// A second call only logs a warning and carries on. It replaces all three buffers and
        /// creates another DecalSystemHost GameObject, without clearing the decals held by the
        /// earlier buffers.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Initialize(Camera mainCamera)
        {
            if (IsInitialized)
            {
                Debug.LogWarning("Calling DecalSystem.Initialize multiple times! Did you mean that?");
            }

            IsInitialized = true;

            sDecalSystemMainCamera = mainCamera;

            sStaticDecalBuffer = new DecalBuffer("StaticDecalBuffer");

            sDynamicDecalBuffer = new DecalBuffer("DynamicDecalBuffer");
            // Marking the dynamic buffer unsortable takes a pooled master list, which AddDecal and
            // RemoveDecal use for this buffer.
            sDynamicDecalBuffer.IsSortable = false;

            sUIDecalBuffer = new UIDecalBuffer("UIDecalBuffer");

            // The local is not read again; the host component lives on its own GameObject in the
            // scene.
            DecalSystemHost systemHost = new GameObject("DecalSystemHost").AddComponent<DecalSystemHost>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Shutdown()
        {
            // ClearDecals must run while IsInitialized is still true, because it returns early
            // otherwise.
            ClearDecals();

            IsInitialized = false;

            // Unsubscribes from Camera.onPreRender if the callback is attached, and does nothing
            // otherwise.
            RemoveRenderCallback();

            // The command buffers are removed from cameras before the buffer fields are nulled
            // below, because removal needs their CommandBuffer references.
            if (sDecalSystemMainCamera != null)
            {
                foreach (Camera cam in sCameras)
                {
                    cam.RemoveCommandBuffer(kInWorldDecalDrawEvent, sStaticDecalBuffer.CommandBuffer);
                    cam.RemoveCommandBuffer(kInWorldDecalDrawEvent, sDynamicDecalBuffer.CommandBuffer);
                }

                foreach (Camera cam in sCamerasWithUIFeedbackBuffer)
                {
                    cam.RemoveCommandBuffer(kUIDecalDrawEvent, sUIDecalBuffer.CommandBuffer);
                }

                sCamerasWithUIFeedbackBuffer.Clear();
                sCameras.Clear();
            }

            // try to help out the GC, but yikes this is gross.
            sStaticDecalBuffer = null;
            sDynamicDecalBuffer = null;
            sUIDecalBuffer = null;

            // The OnUpdateLOD handler is detached before the controller shuts down. sLODUpdaters
            // is cleared only on this path, so OnUpdate subscribers survive a Shutdown that finds
            // no controller.
            if (sLODController != null)
            {
                sLODController.OnUpdateLOD -= UpdateLODs;
                sLODController.Shutdown(true);
                sLODController = null;
                sLODUpdaters.Clear();
            }

            sDecalSystemMainCamera = null;

        }

        //*****************************
        // Internal Methods
        //*****************************

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetupLODController(Camera cam)
        {
            // Calling this again shuts down the previous controller, builds a new one for the
            // given camera with the same settings, and hooks UpdateLODs to it.
            if (sLODController != null)
            {
                sLODController.Shutdown(true);
            }

            sLODController = new LODGroupController(kDecalLODSystemName, kDecalLODSystemThresholds, cam);
            sLODController.OnUpdateLOD += UpdateLODs;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void BeginSceneLoad()
        {
            // Making the static buffer unsortable resets its sort and dirty flags and gives it a
            // pooled master list, so decals added during loading are recorded there.
            sStaticDecalBuffer.IsSortable = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void EndSceneLoad()
        {
            // Setting the buffer sortable returns its master list to the pool, and the setter then
            // dereferences that list, so a preceding BeginSceneLoad is required. The rebuild then
            // turns the current visibility sets into draw calls.
            sStaticDecalBuffer.IsSortable = true;
            sStaticDecalBuffer.RebuildCommandBuffer();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AttachRenderCallback()
        {
            if (sIsRenderCallbackAttached)
            {
                return;
            }

            Camera.onPreRender += OnCamPreRender;
            sIsRenderCallbackAttached = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RemoveRenderCallback()
        {
            if (!sIsRenderCallbackAttached)
            {
                return;
            }

            Camera.onPreRender -= OnCamPreRender;
            sIsRenderCallbackAttached = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnCamPreRender(Camera cam)
        {
            // Runs for every camera before it renders. The camera argument is not read, and the
            // only work done is throwing when no camera is tagged as main.
            if (Camera.main == null)
            {
                // Something is actively wrong
                throw new NullReferenceException("No Main Cam attached!");
            }
        }

        //*****************************
        // Public API
        //*****************************

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool AddDecal(DecalControlObject d)
        {
            // The static buffer refuses a decal only when its lit set has reached
            // kDecalBudgetPerBuffer; the dynamic buffer is then tried under the same budget.
            // Example: with 1000 lit decals in the static buffer and 10 in the dynamic one, the
            // decal becomes Dynamic. The stored type lets RemoveDecal route back to the right
            // buffer.
            if (sStaticDecalBuffer.AddDecal(d))
            {
                d.DecalSystem = DecalType.Static;
                return true;
            }

            if (sDynamicDecalBuffer.AddDecal(d))
            {
                d.DecalSystem = DecalType.Dynamic;
                return true;
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool RemoveDecal(DecalControlObject d)
        {
            // Routes by the type that AddDecal stored. A decal holding any other value returns
            // false without touching either buffer.
            switch (d.DecalSystem)
            {
                case DecalType.Static:
                    return sStaticDecalBuffer.RemoveDecal(d);
                case DecalType.Dynamic:
                    return sDynamicDecalBuffer.RemoveDecal(d);
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AddUIDecal(UIDecalDefinition decalDef)
        {
            // Adding a definition that is already present changes nothing and skips the rebuild.
            sUIDecalBuffer.Add(decalDef);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RemoveUIDecal(UIDecalDefinition decalDef)
        {
            // Removing a definition that is absent leaves the UI command buffer as it is.
            sUIDecalBuffer.Remove(decalDef);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ClearDecals()
        {
            // Empties both world buffers and their command buffers, but leaves LOD registrations
            // and the UI buffer untouched.
            if (!IsInitialized)
            {
                return;
            }

            sStaticDecalBuffer.Clear();
            sDynamicDecalBuffer.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpdateLODs()
        {
            // SetupLODController hooks this to the controller's OnUpdateLOD. Each callback gets
            // the controller's LOD position and direction, DecalDrawDistance (200 when the stored
            // value is 0), and the fixed fade length of 50.
            foreach (DecalLODUpdateDelegate callback in sLODUpdaters)
            {
                callback(sLODController.LODPosition, sLODController.LODDirection, DecalDrawDistance, DecalFadeLength);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static LODGroupController.LODGroupToken RegisterDecalForLOD(DecalControlObject d, LODGroupController.LODChangedDelegate lodChangedCB)
        {
            // Registers the decal's transform with the LOD controller; DeregisterDecalForLOD needs
            // the returned token to undo the registration.
            return sLODController.RegisterToken(d.Transform, lodChangedCB);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DeregisterDecalForLOD(LODGroupController.LODGroupToken token)
        {
            sLODController.DeregisterToken(token);
        }

        private partial class DecalBuffer
        {
            //******************
            // Sortable Buffer Support
            //******************
            private bool mNeedsSort = false;

            //***********************
            // Sorted Buffer info per render order pass. The commandbuffer will never include
            // more decals than max(DiffuseDecalCount, NormalsOnlyCount, LitDecalsCount). That is
            // to say each render pass we issue a draw only for those decals in their respective list.
            //***********************
            private bool mIsDiffuseVisibilityDirty = false;
            /// <summary>
            /// Each pass has its own dirty flag, so a change in one visibility set marks only that
            /// pass.
            /// </summary>
            private bool mIsNormalsOnlyVisibilityDirty = false;
            private bool mIsLitVisbilityDirty = false;

            //Track how many decals are visible
            private HashSet<DecalControlObject> mDecalsDiffuse;
            /// <summary>
            /// One visibility set per pass kind, filled only by the visibility-changed handlers
            /// that AddDecal subscribes. Because they are HashSets, a repeated visible event cannot
            /// add a decal twice within one set.
            /// </summary>
            private HashSet<DecalControlObject> mDecalsNormalsOnly;
            private HashSet<DecalControlObject> mDecalsBothLitDiffuse;

            /// <summary>
            /// Non-null only while the buffer is unsortable; the IsSortable setter takes it from
            /// the pool or returns it.
            /// </summary>
            private Carbon.Core.Collections.Collection<DecalControlObject> mMasterDecalList;

            // By definition, the Static system is sortable but the Dynamic system is not
            private bool mIsSortable;

            public int DiffuseDecalCount
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    // Lit decals feed the diffuse pass too, so they are counted here alongside the
                    // diffuse-only decals.
                    return mDecalsBothLitDiffuse.Count + mDecalsDiffuse.Count;
                }
            }

            public int NormalsOnlyCount
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    // Lit decals also feed the normals pass, so they are added to the normals-only
                    // decals.
                    return mDecalsBothLitDiffuse.Count + mDecalsNormalsOnly.Count;
                }
            }

            public int LitDecalsCount
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return mDecalsBothLitDiffuse.Count;
                }
            }

            public CommandBuffer CommandBuffer
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get;
                [MethodImpl(MethodImplOptions.NoInlining)]
                private set;
            }

            /// <summary>
            /// True when any pass set has changed since the last Clear, IsSortable assignment or
            /// rebuild.
            /// </summary>
            public bool IsDirty
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return mIsDiffuseVisibilityDirty || mIsNormalsOnlyVisibilityDirty || mIsLitVisbilityDirty;
                }
            }

            public IEnumerable<DecalControlObject> AllDecals
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    // Concat yields the diffuse set, then normals-only, then lit, and keeps
                    // duplicates, so a decal in two sets appears twice.
                    return mDecalsDiffuse.Concat(mDecalsNormalsOnly).Concat(mDecalsBothLitDiffuse);
                }
            }

            public string Name
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get;
                [MethodImpl(MethodImplOptions.NoInlining)]
                private set;
            }

            /// <summary>
            /// The property is write-only, and every assignment drops pending sort and dirty state.
            /// Assigning true returns the master list to the pool and nulls it, so the list must
            /// exist at that moment; assigning false replaces the field with a list fetched from
            /// the pool.
            /// </summary>
            public bool IsSortable
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                set
                {
                    mIsSortable = value;
                    mNeedsSort = false;
                    mIsDiffuseVisibilityDirty = false;
                    mIsNormalsOnlyVisibilityDirty = false;
                    mIsLitVisbilityDirty = false;

                    if (value)
                    {
                        ((Carbon.Core.Pool.IPooled)mMasterDecalList).EnterPool();
                        mMasterDecalList = null;
                    }
                    else
                    {
                        mMasterDecalList = Carbon.Core.Collections.Pool.Get<Carbon.Core.Collections.Collection<DecalControlObject>>();
                    }
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public bool AddDecal(DecalControlObject decalController)
            {
                // Only the lit set is measured against the budget, so diffuse-only and
                // normals-only decals do not count toward it. Example: with 999 lit decals one
                // more is accepted, and with 1000 the decal is refused.
                if (LitDecalsCount >= kDecalBudgetPerBuffer)
                {
                    return false;
                }

                //*************************************
                // We're trying to do a lot of things here
                //
                // * decals that need the readonly GBuffer we want drawn into one batch
                // * we want sorting when it comes to drawing batches to minimize state-switches
                // * we need to store the decals in their respective rendering lists to make
                //   sure we issue a draw call for only that specific batch - so no additional
                //   sorting is needed per batch.
                // * each batch maintains visibility lists for optimum draw batching, any LOD change
                //   alters a given batch.
                //*************************************

                mNeedsSort = true;

                // The decal is not placed in any visibility set here; it enters a set only when it
                // raises one of these events with isVisible set to true.
                decalController.OnDiffuseVisibilityChanged += OnDiffuseDecalVisibilityChanged;
                decalController.OnNormalOnlyVisibilityChanged += OnNormalOnlyDecalVisibilityChanged;
                decalController.OnLitDecalVisibilityChanged += OnLitDecalVisibilityChanged;

                // An unsortable buffer records every added decal in the master list, whether
                // visible or not, so RemoveDecal can find it later.
                if (!mIsSortable)
                {
                    mMasterDecalList.Add(decalController);
                }

                return true;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public bool RemoveDecal(DecalControlObject decalController)
            {
                // The buffer stops listening first, so a later visibility change cannot add the
                // removed decal back.
                decalController.OnDiffuseVisibilityChanged -= OnDiffuseDecalVisibilityChanged;
                decalController.OnNormalOnlyVisibilityChanged -= OnNormalOnlyDecalVisibilityChanged;
                decalController.OnLitDecalVisibilityChanged -= OnLitDecalVisibilityChanged;

                // A sortable buffer removes the decal from the first set that holds it and stops
                // there, marking only that pass dirty.
                if (mIsSortable && mDecalsDiffuse.Remove(decalController))
                {
                    mIsDiffuseVisibilityDirty = true;
                    return true;
                }

                if (mIsSortable && mDecalsNormalsOnly.Remove(decalController))
                {
                    mIsNormalsOnlyVisibilityDirty = true;
                    return true;
                }

                if (mIsSortable && mDecalsBothLitDiffuse.Remove(decalController))
                {
                    mIsLitVisbilityDirty = true;
                    return true;
                }

                // Unsortable buffers remove from the master list and from every visibility set.
                if (!mIsSortable && mMasterDecalList.Remove(decalController))
                {
                    // Using |= keeps a flag already dirty from earlier changes, and sets it only
                    // when this removal took the decal out of that set.
                    mIsDiffuseVisibilityDirty |= mDecalsDiffuse.Remove(decalController);
                    mIsNormalsOnlyVisibilityDirty |= mDecalsNormalsOnly.Remove(decalController);
                    mIsLitVisbilityDirty |= mDecalsBothLitDiffuse.Remove(decalController);
                    return true;
                }

                // False means the decal was in none of the sets of a sortable buffer, or not in
                // the master list of an unsortable one. Its event handlers are detached in either
                // case.
                return false;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private void OnDiffuseDecalVisibilityChanged(DecalControlObject controller, bool isVisible)
            {
                // The pass is marked dirty even when the set does not change, for example on a
                // second visible event for a decal already present.
                if (isVisible)
                {
                    mDecalsDiffuse.Add(controller);
                }
                else
                {
                    mDecalsDiffuse.Remove(controller);
                }

                mIsDiffuseVisibilityDirty = true;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private void OnNormalOnlyDecalVisibilityChanged(DecalControlObject controller, bool isVisible)
            {
                if (isVisible)
                {
                    mDecalsNormalsOnly.Add(controller);
                }
                else
                {
                    mDecalsNormalsOnly.Remove(controller);
                }

                mIsNormalsOnlyVisibilityDirty = true;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private void OnLitDecalVisibilityChanged(DecalControlObject controller, bool isVisible)
            {
                if (isVisible)
                {
                    mDecalsBothLitDiffuse.Add(controller);
                }
                else
                {
                    mDecalsBothLitDiffuse.Remove(controller);
                }

                mIsLitVisbilityDirty = true;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Clear()
            {
                // The master list exists only for unsortable buffers, hence the null check. The
                // decals keep their event subscriptions, so a cleared decal that becomes visible
                // again re-enters a set.
                if (mMasterDecalList != null)
                {
                    mMasterDecalList.Clear();
                }

                mDecalsDiffuse.Clear();
                mDecalsNormalsOnly.Clear();
                mDecalsBothLitDiffuse.Clear();

                mNeedsSort = false;
                mIsDiffuseVisibilityDirty = false;
                mIsNormalsOnlyVisibilityDirty = false;
                mIsLitVisbilityDirty = false;

                // Clearing the Unity CommandBuffer drops its recorded draws, so cameras holding it
                // draw nothing from this buffer until a rebuild.
                CommandBuffer.Clear();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public bool RebuildCommandBuffer()
            {
                // Clearing first makes a rebuild replace the recorded draws instead of appending
                // to them.
                CommandBuffer.Clear();

                // With no visible decals the buffer stays empty and the flags reset.
                if (DiffuseDecalCount == 0 && NormalsOnlyCount == 0)
                {

                    mIsDiffuseVisibilityDirty = false;
                    mIsNormalsOnlyVisibilityDirty = false;
                    mIsLitVisbilityDirty = false;
                    return false;
                }

                bool result = false;

                //*************************************
                // Begin combining our decal containers, even though computing intersections
                // is cheap - this approach should be more performance friendly.
                //*************************************
                if (mNeedsSort)
                {
                    // Combine the pools and sort the results.
                    List<DecalControlObject> combinedList = Carbon.Core.Pool.Get<List<DecalControlObject>>();
                    combinedList.Capacity = DiffuseDecalCount + NormalsOnlyCount + LitDecalsCount;

                    combinedList.AddRange(mDecalsDiffuse);
                    combinedList.AddRange(mDecalsNormalsOnly);
                    combinedList.AddRange(mDecalsBothLitDiffuse);

                    combinedList.Sort(kDecalSortComparer);
                }

                // Each decal's renderer records its draws into this buffer in AllDecals order:
                // diffuse, then normals-only, then lit, with a decal that sits in several sets
                // recorded once per set.
                foreach (DecalControlObject dCO in AllDecals)
                {
                    dCO.Renderer.RenderToCommandBuffer(CommandBuffer);
                }

                // Clearing the flags marks the buffer as matching its visibility sets until the
                // next change.
                mIsDiffuseVisibilityDirty = false;
                mIsNormalsOnlyVisibilityDirty = false;
                mIsLitVisbilityDirty = false;

                return result;
            }
        }

        /// <summary>
        /// Describes one UI decal as three materials drawn in sequence at a single transform. The
        /// material setters are private, so only this class can assign them.
        /// </summary>
        public class UIDecalDefinition
        {
            public Material DecalOffScreenMaterial
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get;
                [MethodImpl(MethodImplOptions.NoInlining)]
                private set;
            }

            public Material DecalPrimerMaterial
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get;
                [MethodImpl(MethodImplOptions.NoInlining)]
                private set;
            }

            public Material DecalMaterial
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get;
                [MethodImpl(MethodImplOptions.NoInlining)]
                private set;
            }

            //***************************************
            // Draw instance Data
            //***************************************
            public Matrix4x4 DecalTransform;
        }

        private partial class UIDecalBuffer
        {
            //*************************************
            // Each Rectangle is a drawn quad that must fully cover the min and max corners
            // of the post-raytraced results.
            //*************************************
            private const int kMaxUIDecals = 200;

            /// <summary>
            /// Because this is a set, each definition is drawn once per rebuild, however often it
            /// is added.
            /// </summary>
            private HashSet<UIDecalDefinition> mDecalDefinitions;

            public CommandBuffer CommandBuffer
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get;
                [MethodImpl(MethodImplOptions.NoInlining)]
                private set;
            }

            public string Name
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get;
                [MethodImpl(MethodImplOptions.NoInlining)]
                private set;
            }

            public int Count
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return mDecalDefinitions.Count;
                }
            }

            /// <summary>
            /// Rebuilds from scratch on every call and records three draws per definition; for
            /// example, 5 definitions record 15 DrawMesh calls.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void RebuildCommandBuffer()
            {
                //*************************************
                // Trigger all of the offscreen decals first and setup the dependency to render
                // from the offscreen UI buffer into the primer buffer.
                //*************************************
                CommandBuffer.Clear();

                // For each definition the order is the offscreen material, then the primer, then
                // the final material, all using the cube mesh and the same transform. The order
                // between definitions follows HashSet enumeration.
                foreach (UIDecalDefinition decalDef in mDecalDefinitions)
                {
                    //*************************************
                    // Step 1
                    //*************************************
                    CommandBuffer.DrawMesh(sCubeMesh, decalDef.DecalTransform, decalDef.DecalOffScreenMaterial);

                    //*************************************
                    // Step 2
                    //*************************************
                    sCommandBufferRenderTargets[1] = sCommandBufferRenderTargets[0];
                    //*************************************
                    // Step 3
                    //*************************************
                    CommandBuffer.DrawMesh(sCubeMesh, decalDef.DecalTransform, decalDef.DecalPrimerMaterial);

                    //*************************************
                    // Step 4
                    //*************************************
                    CommandBuffer.DrawMesh(sCubeMesh, decalDef.DecalTransform, decalDef.DecalMaterial);
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Add(UIDecalDefinition def)
            {
                // HashSet.Add returns false for a definition already present, so a duplicate skips
                // the rebuild.
                if (mDecalDefinitions.Add(def))
                {
                    RebuildCommandBuffer();
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Remove(UIDecalDefinition def)
            {
                // HashSet.Remove returns false for an absent definition, so nothing is rebuilt in
                // that case.
                if (mDecalDefinitions.Remove(def))
                {
                    RebuildCommandBuffer();
                }

            }
        }

        public static float DecalDrawDistance
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Zero means unset, so assigning 0 makes the getter report 200. Any other value,
                // negative ones included, is returned as stored.
                return (sDecalDrawDistance == 0f) ? kDefaultDecalDrawDistance : sDecalDrawDistance;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                sDecalDrawDistance = value;
            }
        }

        private static float DecalFadeLength
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Fixed at kDefaultDecalFadeLength, since the property has no setter.
                return kDefaultDecalFadeLength;
            }
        }

        /// <summary>
        /// Matches the two world buffers, static and dynamic, that Initialize creates.
        /// </summary>
        public const int kNumDecalBuffers = 2;
        /// <summary>
        /// Assigned once by the static constructor.
        /// </summary>
        private static readonly int kNormalsRTProperty;
        private static readonly int kSpecRoughnessRTProperty;
        private static readonly int kOcclusionAndRoughnessRTProperty;
    }
}
