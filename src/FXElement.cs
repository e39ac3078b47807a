/*
 * Wraps a pooled effect prefab. In Awake it records the authored emitter values and builds an
 * EffectCache that snapshots renderers, active flags, rigidbodies and lights under the root and
 * then forces them on. The pool calls OnInstantiated once and OnSpawned or OnPostActivationStage
 * on each use. Each spawn reapplies tint and scale from FXSpawnOptions and posts Spawned to
 * EventPosted, where FXEventBase add-ons listen. Despawn returns the element to its pool or
 * destroys it. OnDespawned, also reached through OnDisableStage, releases the context hook, posts
 * Despawned, rewinds animations, visual effects and particles, and clears the per-spawn listener
 * lists. DetachElement posts Detached and despawns once no other active pool-aware object remains
 * below the element.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.DataStructures;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pooling;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.VFX;

namespace Carbon.Core.Unity
{
    // this little object is there to:
    // 1: make unity life easier by wrapping prefabs in another prefab so we can track them in the pool maanger
    // 2: maintain integrity of prefabs for concurrent processing
    // 3: allow quick scaling of objects via the FXSystem
    // 4: afford module-ization of fx effects (motion control, rendering behaviors)
    // 5: custom readonly-parenting of FX

    // https://forum.unity.com/threads/fixed-time-step.459629/ w.r.t avoiding interpolation interference
    public sealed partial class FXElement : MonoBehaviour, IPoolAwareScriptWithArgs<FXSpawnOptions>, IPoolAwareScript
    {
        /// <summary>
        /// Initial capacity of the LODChanged, EventPosted and Despawned lists.
        /// </summary>
        private const int kCallbackEstimate = 5;

        /// <summary>
        /// Snapshot of a rigidbody's local position, local rotation and kinematic flag. Restore
        /// puts all three back.
        /// </summary>
        private struct RBCache
        {
            private UnityEngine.Vector3 mTranslate;

            private Quaternion mRotate;

            private bool mIsKinematic;

            private Rigidbody mRigidbody;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public RBCache(Rigidbody r)
            {
                mRigidbody = r;
                mTranslate = r.transform.localPosition;
                mRotate = r.transform.localRotation;
                mIsKinematic = r.isKinematic;
                // Taking the snapshot switches the body to kinematic, so from then on the cache
                // holds the only record of the authored flag.
                r.isKinematic = true;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Restore()
            {
                // Restore only reads the struct's fields and writes to the component, so it works
                // on the copy returned by a List indexer.
                var cached = mRigidbody;

                cached.isKinematic = mIsKinematic;
                cached.transform.localPosition = mTranslate;
                cached.transform.localRotation = mRotate;
            }
        };

        /// <summary>
        /// Snapshot of a light's color and intensity, put back by Restore.
        /// </summary>
        private struct LightCache
        {
            private Color mColor;
            private float mIntensity;
            private Light mLight;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public LightCache(Light l)
            {
                mLight = l;
                mColor = l.color;
                mIntensity = l.intensity;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Restore()
            {
                var cached = mLight;
                cached.color = mColor;
                cached.intensity = mIntensity;
            }
        };

        /// <summary>
        /// Built once per element in Awake and held by value in mCache. Its lists are reference
        /// types, so any copy of the struct shares the same recorded state.
        /// </summary>
        private struct
            EffectCache // basically everything we want to modify in a generic way, without having to depend on anything
        {
            private const int kDefaultCacheSize = 30;

            private readonly List<ParticleSystem> mParticleSystems;
            private readonly List<VisualEffect> mVisualEffects;
            private readonly List<Animation> mAnims;
            private readonly List<PlayableDirector> mDirectors;
            private readonly List<RBCache> mRigidBodyState;

            private readonly List<LightCache> mLightState;

            private readonly List<FXSpecializationContainer> mSpecializations;

            /// <summary>
            /// These static scratch lists are shared by every cache instance. Each scan clears one
            /// before filling it, so its contents stay valid only until the next construction.
            /// </summary>
            private static readonly List<Renderer> sSubRenderersScratchpad;
            private static readonly List<Transform> sChildrenObjectsScratchpad;
            private static readonly List<Rigidbody> sRigidBodyScratchpad;

            private static readonly List<Light> sLightStateScratchpad;

            //
            // lifecycle
            //
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void SetVisible(bool visible)
            {
                // Showing ANDs with the recorded authored flag, so a renderer authored as disabled
                // stays off when the effect is made visible.
                foreach (var child in mInitialRendererStates)
                    child.Key.enabled = visible && child.Value;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public EffectCache(Transform root, FXSpecializationContainer[] specializations)
            {
                mParticleSystems = new List<ParticleSystem>(kDefaultCacheSize);
                mVisualEffects = new List<VisualEffect>(kDefaultCacheSize);
                mAnims = new List<Animation>(kDefaultCacheSize);
                mDirectors = new List<PlayableDirector>(kDefaultCacheSize);
                mRigidBodyState = new List<RBCache>(kDefaultCacheSize);
                mLightState = new List<LightCache>(kDefaultCacheSize);

                // Sized to the specializations array, or 4 when there is none.
                mSpecializations = new List<FXSpecializationContainer>(specializations?.Length ?? 4);

                mInitialRendererStates = new List<KeyValuePair<Renderer, bool>>(kLargeCacheSize);
                mInitialGameObjectStates = new List<KeyValuePair<GameObject, bool>>(kLargeCacheSize);
                mInitialEmissionStates = new List<KeyValuePair<ParticleSystem, bool>>(kDefaultCacheSize);

                sChildrenObjectsScratchpad.Clear();
                // Passing true includes inactive children, so objects authored inactive are also
                // recorded and switched on below.
                root.GetComponentsInChildren(
                    true,
                    sChildrenObjectsScratchpad); // always do this so we can prevent lifecycles from being started

                // Copies the authored specialization entries, whose originals Awake has already
                // filled, into the cache.
                if (specializations != null)
                {
                    for (int i = 0; i < specializations.Length; ++i)
                    {
                        var sub = specializations[i];
                        mSpecializations.Capacity += 1;
                        mSpecializations.Add(sub);
                    }
                }

                // One pass over every transform below the root, the root included, collecting each
                // kind of component the cache manages.
                for (var i = 0; i < sChildrenObjectsScratchpad.Count; ++i)
                {
                    var child = sChildrenObjectsScratchpad[i];

                    var ps = child.GetComponent<ParticleSystem>(); // 1.0ms
                    if (ps)
                    {
                        mParticleSystems.Capacity += 1;
                        mParticleSystems.Add(ps);
                        // The authored emission flag lets ResetCache undo StopParticleEmission on
                        // the next spawn.
                        mInitialEmissionStates.Add(new KeyValuePair<ParticleSystem, bool>(ps, ps.emission.enabled));
                    }

                    var ve = child.GetComponent<VisualEffect>(); // 0.02ms
                    if (ve)
                    {
                        mVisualEffects.Capacity += 1;
                        mVisualEffects.Add(ve);
                    }

                    var a = child.GetComponent<Animation>(); // 0.03ms
                    if (a)
                    {
                        mAnims.Capacity += 1;
                        mAnims.Add(a);
                    }

                    var pd = child.GetComponent<PlayableDirector>(); // 0.01ms
                    if (pd)
                    {
                        mDirectors.Capacity += 1;
                        mDirectors.Add(pd);
                    }

                    // so this covers most object cases.
                    var r = child.GetComponent<Renderer>(); // 0.2ms
                    // Pairs each renderer with its authored enabled flag, which Shutdown restores
                    // and SetVisible respects.
                    if (r != null)
                        mInitialRendererStates.Add(new KeyValuePair<Renderer, bool>(r, r.enabled));

                    // and this covers some weird cases such as folks parent cloning objects by manually managing transforms.
                    mInitialGameObjectStates.Add(new KeyValuePair<GameObject, bool>(child.gameObject,
                        child.gameObject.activeSelf));
                }

                // force all renderers on
                foreach (var child in mInitialRendererStates)
                    child.Key.enabled = true;

                // force all gameobjects on
                foreach (var child in mInitialGameObjectStates)
                    child.Key.SetActive(true);

                // Rigidbodies are collected in a separate scan, and each snapshot made below
                // switches its body to kinematic.
                sRigidBodyScratchpad.Clear();
                root.GetComponentsInChildren(
                    true,
                    sRigidBodyScratchpad); // rigidbodys used in fx are usually made for physics effect, and are managed by other code. disabling them via parameters prevents this.
                for (var i = 0; i < sRigidBodyScratchpad.Count; ++i)
                {
                    var c = sRigidBodyScratchpad[i];
                    // Null entries are skipped before a snapshot is made.
                    if (c == null) continue;

                    mRigidBodyState.Capacity += 1;
                    mRigidBodyState.Add(new RBCache(c));
                }

                // Each light's color and intensity are recorded once here, so Restore can put back
                // the authored values.
                sLightStateScratchpad.Clear();
                root.GetComponentsInChildren(
                    true,
                    sLightStateScratchpad); // sometimes lights will be restamped by code, which means we should reset their state each loop.
                for (var i = 0; i < sLightStateScratchpad.Count; ++i)
                {
                    mLightState.Capacity += 1;
                    mLightState.Add(new LightCache(sLightStateScratchpad[i]));
                }
            }

            /// <summary>
            /// Puts back authored renderer, active, rigidbody and light states, then empties the
            /// rigidbody and particle lists.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Shutdown()
            {
                foreach (var child in mInitialRendererStates)
                    child.Key.enabled = child.Value;

                foreach (var child in mInitialGameObjectStates)
                    child.Key.SetActive(child.Value);

                for (var i = 0; i < mRigidBodyState.Count; ++i)
                {
                    mRigidBodyState[i].Restore();
                }

                for (var i = 0; i < mLightState.Count; ++i)
                {
                    mLightState[i].Restore();
                }

                mRigidBodyState.Clear();
                // Once the particle list is empty, StopParticleEmission and the particle pass of
                // ResetCache have nothing left to act on.
                mParticleSystems.Clear();
            }

            /// <summary>
            /// Puts back each emitter's authored emission, then applies tint and scale only to
            /// particle systems listed in the specializations. Scale blends from the original size:
            /// with ScaleApplication 0.5 and scale 3 the factor is lerp(1, 3, 0.5) = 2.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void ResetCache(Color tintSpecialization, float scaleSpecialization)
            {
                // Re-enables or disables each emission module to its authored state, which undoes
                // an earlier StopFXEmission.
                foreach (var child in mInitialEmissionStates)
                {
                    if (child.Key == null) continue;
                    var emission = child.Key.emission;
                    emission.enabled = child.Value;
                }

                // Only particle systems that appear as Emitter in some specialization entry are
                // tinted or scaled; any others keep their current settings.
                foreach (var e in mParticleSystems)
                {
                    if (e == null) continue;
                    var module = e.main;

                    if (mSpecializations.Count > 0)
                    {
                        for (var i = 0; i < mSpecializations.Count; i++)
                        {
                            var psp = mSpecializations[i];

                            if (psp.Emitter != e) continue;

                            var start = module.startSize;

                            // Scaling starts from the recorded original, so it does not build up
                            // across spawns. With scale 2 and ScaleApplication 0.25 the factor is
                            // lerp(1, 2, 0.25) = 1.25, so a constantMin of 0.4 becomes 0.5.
                            start.constantMin = psp.OriginalParticleScale.constantMin *
                                                CMath.Lerp(1, scaleSpecialization, psp.ScaleApplication);
                            start.constantMax = psp.OriginalParticleScale.constantMax *
                                                CMath.Lerp(1, scaleSpecialization, psp.ScaleApplication);

                            var col = module.startColor;

                            // The branch follows the emitter's current start-color mode, but the
                            // colors are taken from the originals recorded in Awake.
                            switch (col.mode)
                            {
                                case ParticleSystemGradientMode.Color:
                                {
                                    var c = psp.OriginalColor.color;
                                    // TintApplication 0 keeps the original color and 1 gives the
                                    // tint. For red (1,0,0,1) tinted blue (0,0,1,1) at 0.5 the
                                    // result is (0.5,0,0.5,1).
                                    var lerpResult = Vector4.Lerp(
                                        (Vector4) c,
                                        (Vector4) tintSpecialization,
                                        psp.TintApplication);

                                    var set = new Color(lerpResult.x, lerpResult.y, lerpResult.z, lerpResult.w);

                                    col.color = set;
                                }
                                    break;
                                case ParticleSystemGradientMode.Gradient:
                                {
                                    var g = psp.OriginalColor.gradient;
                                    // A new Gradient is built with the original's mode and alpha
                                    // keys, and only its color keys are moved toward the tint.
                                    var gradientClone = new Gradient();

                                    gradientClone.mode = g.mode;
                                    gradientClone.alphaKeys = g.alphaKeys;
                                    var colorKeys = g.colorKeys;

                                    for (var k = 0; k < colorKeys.Length; ++k)
                                    {
                                        var c = colorKeys[k];
                                        var col4 = (Vector4) c.color;
                                        var lerpResult = Vector4.Lerp(
                                            col4,
                                            (Vector4) tintSpecialization,
                                            psp.TintApplication);
                                        var set = new Color(lerpResult.x, lerpResult.y, lerpResult.z, lerpResult.w);

                                        colorKeys[k].color = set;
                                    }

                                    gradientClone.colorKeys = colorKeys;
                                    col.gradient = gradientClone;
                                }
                                    break;
                                case ParticleSystemGradientMode.TwoColors:
                                {
                                    var col04 = (Vector4) psp.OriginalColor.colorMin;
                                    var col14 = (Vector4) psp.OriginalColor.colorMax;

                                    // Both ends of the two-color range move toward the tint by the
                                    // same weight.
                                    var result0 = Vector4.Lerp(col04, (Vector4) tintSpecialization,
                                        psp.TintApplication);
                                    var result1 = Vector4.Lerp(col14, (Vector4) tintSpecialization,
                                        psp.TintApplication);

                                    var set0 = new Color(result0.x, result0.y, result0.z, result0.w);
                                    var set1 = new Color(result1.x, result1.y, result1.z, result1.w);

                                    col.colorMin = set0;
                                    col.colorMax = set1;
                                }
                                    break;
                                case ParticleSystemGradientMode.RandomColor:
                                {
                                    // Builds two flat gradients, one from the tinted color and one
                                    // from the tinted colorMax, each with a single alpha key at
                                    // time 0.
                                    var res = CMath.Lerp(psp.OriginalColor.color, tintSpecialization,
                                        psp.TintApplication);
                                    var gradientA = new Gradient();
                                    gradientA.colorKeys = new[]
                                    {
                                        new GradientColorKey(res, 0),
                                        new GradientColorKey(res, 1)
                                    };
                                    gradientA.alphaKeys = new[] {new GradientAlphaKey(res.a, 0)};

                                    var gradientB = new Gradient();

                                    var cb = psp.OriginalColor.colorMax;
                                    var resB = CMath.Lerp(cb, tintSpecialization, psp.TintApplication);

                                    gradientB.colorKeys = new[]
                                    {
                                        new GradientColorKey(resB, 0),
                                        new GradientColorKey(resB, 1),
                                    };
                                    gradientB.alphaKeys = new[] {new GradientAlphaKey(resB.a, 0)};

                                    var randGradient = new ParticleSystem.MinMaxGradient(gradientA, gradientB);

                                    // Replaces the whole start color with a random pick between
                                    // the two flat gradients.
                                    col = randGradient;
                                }
                                    break;
                            }

                            // Assigning through the main module writes to the particle system.
                            // Start color and size are written even when the mode matched no case.
                            module.startColor = col;
                            module.startSize = start;

                            // A zero recorded shape scale leaves the shape module untouched;
                            // otherwise the shape scale gets the same blend factor as the particle
                            // size.
                            if (psp.OriginalShapeScale != UnityEngine.Vector3.zero)
                            {
                                var ms = e.shape;
                                ms.scale = psp.OriginalShapeScale * CMath.Lerp(1, scaleSpecialization, psp.ScaleApplication);
                            }
                        }
                    }
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void StopParticleEmission()
            {
                // Turning off emission stops new particles; ResetCache turns emission back on from
                // the recorded states on the next spawn.
                foreach (var e in mParticleSystems)
                {
                    if (e == null) continue;

                    var emission = e.emission;
                    emission.enabled = false;
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void StopVisualEffects()
            {
                foreach (var e in mVisualEffects)
                {
                    if (e == null) continue;
                    e.Stop();
                }
            }

            /// <summary>
            /// Sets the capacities of the shared scratch lists once per closed type, before any
            /// instance is built.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            static EffectCache()
            {
                sSubRenderersScratchpad = new List<Renderer>(100);
                sParticleSystemRendererScratchpad = new List<ParticleSystemRenderer>(30);
                sRigidBodyScratchpad = new List<Rigidbody>(30);
                sChildrenObjectsScratchpad = new List<Transform>(kLargeCacheSize);
                sLightStateScratchpad = new List<Light>(30);
            }
            private const int kLargeCacheSize = 128;

            private const int kMaxExpectedComponentCountForInstance = 30;

            /// <summary>
            /// Pairs of a component or object with its authored flag, read by SetVisible, Shutdown
            /// and ResetCache.
            /// </summary>
            private readonly List<KeyValuePair<Renderer, bool>> mInitialRendererStates;
            private readonly List<KeyValuePair<GameObject, bool>> mInitialGameObjectStates;
            private readonly List<KeyValuePair<ParticleSystem, bool>> mInitialEmissionStates;
            private static readonly List<ParticleSystemRenderer> sParticleSystemRendererScratchpad;
        };

        /// <summary>
        /// Authored per-emitter settings for how strongly the spawn scale and tint apply. Awake
        /// fills the NonSerialized originals that ResetCache blends from.
        /// </summary>
        [Serializable]
        public struct FXSpecializationContainer
        {
            public ParticleSystem Emitter;
            /// <summary>
            /// 0 keeps the authored size; 1 applies the full spawn scale.
            /// </summary>
            [Range(0, 1)] public float ScaleApplication;
            /// <summary>
            /// 0 keeps the authored color; 1 replaces it with the spawn tint.
            /// </summary>
            [Range(0, 1)] public float TintApplication;

            [NonSerialized] public ParticleSystem.MinMaxCurve OriginalParticleScale;

            [NonSerialized] public UnityEngine.Vector3 OriginalShapeScale;

            [NonSerialized] public ParticleSystem.MinMaxGradient OriginalColor;
        };

        /// <summary>
        /// Read by FXSpawnRandomSubEffectEvent when the root despawns: Ungroup unparents its
        /// sub-effects, and Despawn sends them to SpawnPoolManager.Despawn.
        /// </summary>
        public enum ParentDespawnType
        {
            Ungroup,
            Despawn,
        };

        public enum RaycastMode
        {
            None,
            GroundAlways = 2,
        };

        #region Public session data

        [SerializeField]
        private UnityEvent m_InitializationEvent;

        /// <summary>
        /// Cleared on every despawn, and OnInstantiated also removes entries whose delegate has no
        /// target.
        /// </summary>
        public readonly List<LODChangedDelegate> LODChanged = new List<LODChangedDelegate>(kCallbackEstimate);

        /// <summary>
        /// Kept across spawns, because FXEventBase add-ons subscribe here once in their Awake.
        /// </summary>
        public readonly List<FXEventPostDelegate> EventPosted = new List<FXEventPostDelegate>(kCallbackEstimate);

        /// <summary>
        /// Fired once in OnDespawned and then cleared, so a subscription lasts for a single spawn.
        /// </summary>
        public readonly List<Action<FXElement>> Despawned = new List<Action<FXElement>>(kCallbackEstimate);

        /// <summary>
        /// Created in Awake. StopFXEmission, SetVisible and DoSpawn all work through it, so they
        /// need Awake to have run.
        /// </summary>
        private EffectCache mCache;

        public ParentDespawnType OnParentDespawn;

        /// <summary>
        /// FXSpawnRandomSubEffectEvent divides a child's radius by the root's radius to pick the
        /// child's scale range.
        /// </summary>
        public float CullingSphereRadius;

        public bool SpawnWhenOffscreen;

        public RaycastMode Raycasting;

        public FXSpecializationContainer[] Specializations;

        public LOD ElementLOD
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mElementLOD; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Listeners fire only on an actual change and receive the old LOD; the field is
                // updated first, so a listener may set the LOD again without recursing.
                if (mElementLOD == value) return;

                var fromLOD = mElementLOD;
                mElementLOD = value;

                if (LODChanged != null)
                    LODChanged.Fire(this, fromLOD, value);
            }
        }

        /// <summary>
        /// Runs at most once per spawn; OnDespawned clears the flag again.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DetachElement()
        {
            if (mDetachMessageReceived) return; // twice

            mDetachMessageReceived = true;

            // Detached is only posted while the component is active and enabled.
            if(EventPosted != null && isActiveAndEnabled)
                PostEvent(FXSpawnOptions.kDefault, FXEvents.Detached);

            // When the component is disabled no wait is started, so this call does not despawn the
            // element.
            if(enabled)
                StartCoroutine(WaitUntilAllPooledObjectsAreReleased());
        }

        /// <summary>
        /// Also true for an element whose object was inactive at Awake.
        /// </summary>
        public bool DetachMessageReceived
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mDetachMessageReceived;
            }
        }
        /// <summary>
        /// Stop emitting in any way (particles, modifying data)
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StopFXEmission()
        {
            mCache.StopVisualEffects();
            mCache.StopParticleEmission();
        }

        /// <summary>
        /// Hides/Shows all visual components of a prefab.
        /// </summary>
        /// <param name="visible"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetVisible(bool visible)
        {
            mCache.SetVisible(visible);
        }

        /// <summary>
        /// Posts an event to all listeners of this element
        /// </summary>
        /// <param name="options"></param>
        /// <param name="ev"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PostEvent(FXSpawnOptions options, FXElement.FXEvents ev)
        {
            // Events posted here carry null as data, which FXSpawnRandomSubEffectEvent uses to
            // decide what to forward.
            if (EventPosted != null)
                EventPosted.Fire(this, ev, options, null);
        }

        /// <summary>
        /// returns to pool
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Despawn()
        {
            // mSpawnedFrom is set by OnInstantiated. Sub-effects made by
            // FXSpawnRandomSubEffectEvent pass null there, so they are destroyed instead of
            // pooled.
            if (mSpawnedFrom != null)
            {
                // Either a destroyed element or a pool that does not hold the element falls back
                // to Destroy; in that case the Despawned event is posted by hand, since the pool's
                // despawn callback will not run.
                if (this == null || !mSpawnedFrom.Contains(this))
                {
                    if (EventPosted != null)
                        PostDespawnedEvent();

                    Destroy(gameObject);
                }
                else
                    mSpawnedFrom.Despawn(this);
            }
            else
            {
                // With no pool the object is destroyed, and no Despawned event is posted on this
                // path.
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Returns to pool, after <see cref="delay"/> sec
        /// </summary>
        /// <param name="delay"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Despawn(float delay)
        {
            // The pool handles the delay when there is one; otherwise Unity destroys the object
            // after delay seconds.
            if (mSpawnedFrom != null)
                mSpawnedFrom.DespawnWithDelay(delay, this);
            else
                Destroy(gameObject, delay);
        }

        /// <summary>
        /// Are we spawned in the world (spawned via FXSpawnOptions
        /// </summary>
        public bool IsSpawned
        {
            // True after DoSpawn, or when the object was active at Awake; false after OnDespawned.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        #endregion

        #region private methods

        private Transform mTransform;

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Awake()
        {
            mTransform = transform;
            // An object that wakes while active counts as spawned; one that wakes inactive starts
            // out already detached.
            var enabled = gameObject.activeSelf;
            // stuff that we are responsible for removing components from
            {
                {
                    IsSpawned = enabled;
                    mDetachMessageReceived = !enabled;
                }
            }

            // The authored emitter values are recorded once, so each spawn's tint and scale start
            // from them.
            for (var i = 0; Specializations != null && i < Specializations.Length; ++i)
            {
                // Every entry needs an assigned Emitter, because the loop reads its main and shape
                // modules.
                var main = Specializations[i].Emitter.main;
                Specializations[i].OriginalParticleScale = main.startSize;
                Specializations[i].OriginalColor = main.startColor;
                Specializations[i].OriginalShapeScale = Specializations[i].Emitter.shape.scale;
            }

            // Built after the originals are recorded, and it forces all child renderers and
            // objects on.
            mCache = new EffectCache(mTransform, Specializations);
        }

        private LOD mElementLOD;

        private bool mDetachMessageReceived;

        /// <summary>
        /// Started by DetachElement: waits a frame, then a frame at a time until no pool-aware
        /// object other than this element is left under it (sub-effects despawned or destroyed),
        /// and despawns the element.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private System.Collections.IEnumerator WaitUntilAllPooledObjectsAreReleased()
        {
            // Waits at least one frame. GetComponentsInChildren without arguments counts only
            // active objects, and it includes this element, so a count of 1 means only this
            // element remains.
            do
            {
                yield return null;
            }
            while (gameObject.GetComponentsInChildren<IPoolAwareScript>().Length > 1);

            Despawn();
        }

        /// <summary>
        /// Back pointer so we know who our daddy is. Used for returning to the prefabpool.
        /// </summary>
        PrefabPoolBase IPoolAwareScript.SpawnedFromPool { [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mSpawnedFrom; } }

        /// <summary>
        /// Stores the pool, then removes LODChanged delegates that have no target. For [static
        /// handler, instance handler], index 0 is removed and --i makes the loop check the shifted
        /// instance handler at index 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IPoolAwareScript.OnInstantiated(PrefabPoolBase fromPool)
        {
            mSpawnedFrom = fromPool;

            for (int i = 0; i < LODChanged.Count; ++i)
            {
                var item = LODChanged[i];
                if (item == null || item.Method == null || item.Method.DeclaringType == null) continue; // typed as a null instance. this is garbage

                // ReSharper disable once PossibleNullReferenceException
                if (item.Target == null)
                {
                    LODChanged.RemoveAt(i); // NOT instance bound to anything. free memory
                    --i;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IPoolAwareScriptWithArgs<FXSpawnOptions>.OnSpawned(FXSpawnOptions deps, object data)
        {
            DoSpawn(deps, data);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IPoolAwareScript.OnSpawned(object data)
        {
            // Spawns with no arguments use the default options: white tint, scale 1 and no context
            // hook.
            DoSpawn(FXSpawnOptions.kDefault, data);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IPoolAwareScript.OnDespawned(object data)
        {
            // data must be a boxed FXSpawnOptions; unboxing null or any other type throws.
            FXSpawnOptions options = (FXSpawnOptions) data;

            // The hook is released once here. Clearing it only changes this local copy, so
            // Despawned listeners receive options without a hook.
            if (options.ContextHookSource != null)
            {
                if (options.ContextHookSource is IReleasable context)
                    context.Release();

                options.ContextHookSource = null;
            }

            // Despawned is posted only while active and enabled, and FXEventBase add-ons run their
            // OnDespawned from it.
            if (EventPosted != null && isActiveAndEnabled) PostEvent(options, FXEvents.Despawned);

            // Finds animations on active objects only; each enabled state is rewound to time 0 and
            // disabled.
            Animation[] animations = gameObject.GetComponentsInChildren<Animation>();

            if (animations != null)
            {
                foreach (Animation an in animations)
                {
                    if (an == null)
                        continue;

                    foreach (AnimationState anState in an)
                    {
                        if (anState.enabled == true)
                        {
                            anState.time = 0.0f;
                            anState.enabled = false;
                        }
                    }
                }
            }

            // Each visual effect is stopped, reinitialised and left paused.
            VisualEffect[] vfx = gameObject.GetComponentsInChildren<VisualEffect>();

            if (vfx != null)
            {
                foreach (VisualEffect e in vfx)
                {
                    e.Stop();
                    e.Reinit();
                    e.pause = true;
                }
            }

            // Only particle systems in Local scaling mode get the stop, clear and settle pass
            // below.
            ParticleSystem[] particles = gameObject.GetComponentsInChildren<ParticleSystem>();

            if (particles != null)
            {
                foreach (var e in particles)
                {
                    var pmain = e.main;
                    if (pmain.scalingMode == ParticleSystemScalingMode.Local)
                    {
                        // HACKHACK:
                        // fixes issue where particle systems revert to world scaling mode when prefabs are created at runtime, despite being authored as local
                        try
                        {
                            // Stopping and clearing removes every live particle before the quick
                            // settle step.
                            e.Stop();
                            e.Clear();

                            // A very high simulation speed with a tiny Simulate step makes the
                            // particle system settle immediately while it stays in local scaling
                            // mode; the authored speed is put back for the next spawn.
                            var simulationSpeed = pmain.simulationSpeed;
                            pmain.simulationSpeed = 20000.0F;

                            e.Simulate(float.Epsilon);
                            pmain.simulationSpeed = simulationSpeed;
                        }
                        catch (Exception)
                        {
                            // ignored
                        }
                    }
                }
            }

            // Despawned listeners run before the lists are cleared; Despawned and LODChanged
            // subscriptions last one spawn, while EventPosted keeps the add-ons, which subscribe
            // once in their Awake.
            Despawned.Fire(this);
            Despawned.Clear();
            LODChanged.Clear();

            // Resetting the detach flag lets DetachElement work again on the next spawn.
            IsSpawned = false;
            mDetachMessageReceived = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DoSpawn(FXSpawnOptions spawnOptions, object data)
        {
            // A fresh clone is still inactive (a pool activates it on its next update), so it is
            // switched on here: Awake builds the cache and the add-ons subscribe before Spawned.
            gameObject.SetActive(true);
            IsSpawned = true;
            // Kept for the despawn, which releases the options' context hook.
            mSpawnOptions = spawnOptions;
            // Applies this spawn's tint and scale and restores emission. With the default options,
            // scale 1 gives factor lerp(1, 1, x) = 1, but the white tint still moves colors toward
            // white unless TintApplication is 0.
            mCache.ResetCache(spawnOptions.Tint, spawnOptions.Scale);

            // FXEventBase routes this Spawned event to each add-on's OnSpawned.
            if (EventPosted != null)
                PostEvent(spawnOptions, FXEvents.Spawned);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PostDespawnedEvent()
        {
            // Sent with the default options, because this path runs without the pool.
            PostEvent(FXSpawnOptions.kDefault, FXEvents.Despawned);
        }

        private PrefabPoolBase mSpawnedFrom;

        /// <summary>
        /// Replaced on every spawn and read by OnDisableStage.
        /// </summary>
        private FXSpawnOptions mSpawnOptions;

        /// <summary>
        /// The pool's instance parent, set by the pool on each spawn.
        /// </summary>
        Transform IPoolAwareScript.InstanceParent { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Falls back to this element when it was never instantiated by a pool.
        /// </summary>
        UnityEngine.Object IPoolAwareScript.AuthoredPrefab { [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mSpawnedFrom != null ? mSpawnedFrom.PrefabObject : this; } }

        // The pool reports its instances through OnInstantiated; nothing more to do per spawn.
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IPoolAwareScript.OnInstanceCreated()
        {
        }

        /// <summary>
        /// Spawns without arguments, so DoSpawn uses the default options.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IPoolAwareScript.OnPostActivationStage()
        {
            ((IPoolAwareScript) this).OnSpawned(null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IPoolAwareScriptWithArgs<FXSpawnOptions>.OnPostActivationStage(FXSpawnOptions args)
        {
            ((IPoolAwareScriptWithArgs<FXSpawnOptions>) this).OnSpawned(args, null);
        }

        // The despawn hands on the options of the spawn, so their context hook is released.
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IPoolAwareScript.OnDisableStage()
        {
            ((IPoolAwareScript) this).OnDespawned(mSpawnOptions);
        }

        #endregion

        public delegate void LODChangedDelegate(FXElement elementChanged, LOD fromLOD, LOD toLOD);

        /// <summary>
        /// FXEventBase treats None as "any event" for its EventTrigger.
        /// </summary>
        public enum FXEvents
        {
            None,
            Spawned,
            Despawned,
            Detached
        }

        public delegate void FXEventPostDelegate(FXElement fromElement, FXEvents ev, FXSpawnOptions options,
            object data);
    }
}
