/*
 * On the root's Spawned event it instantiates one randomly chosen FXElement prefab under the root,
 * with a random uniform scale, the root's LOD and the root's layer. It spawns that child directly,
 * without a pool. It listens to the child's events to re-post them on the root, and to the child's
 * Despawned to stop tracking it. On the root's Despawned, each tracked child is either unparented
 * into the world or despawned, as the root's OnParentDespawn says.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using UnityEngine;

namespace Carbon.Core.Unity
{
    /// <summary>
    /// Effect that spawns a random subfx based on an event coming from the main RootFXElement. Destroyed Effects will results in the effect propragating the
    /// destroy call to its containing rootfx element
    /// </summary>
    public sealed class FXSpawnRandomSubEffectEvent : FXEventBase
    {
        private const int kNumExpectedSubElements = 10;

        /// <summary>
        /// Children still alive; each one is removed when it fires Despawned.
        /// </summary>
        private readonly Collection<FXElement> mSpawnedSubFX;

        /// <summary>
        /// Cached once, so the same delegate instances are added to each child's lists.
        /// </summary>
        private readonly FXElement.FXEventPostDelegate mOnAnyEventPostedFromRoot;

        private readonly Action<FXElement> mOnSubFXElementDespawned;

        [SerializeField] private FXElement[] m_RandomSubFX;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public FXSpawnRandomSubEffectEvent()
        {
            mSpawnedSubFX = new Collection<FXElement>(kNumExpectedSubElements);
            mOnAnyEventPostedFromRoot = OnAnyEventPostedFromRoot;
            mOnSubFXElementDespawned = OnSubFXElementDespawned;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void Awake()
        {
            base.Awake();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnQualifiedEvent(FXElement fromElement, FXElement.FXEvents ev, FXSpawnOptions options)
        {
            // Reacts only to Spawned, and does nothing when no candidate prefabs are set.
            if (ev != FXElement.FXEvents.Spawned || mSpawnedSubFX == null || m_RandomSubFX == null ||
                m_RandomSubFX.Length == 0)
                return;

            var rkey = CMath.RandomRangeI(0, m_RandomSubFX.Length);

            var original = m_RandomSubFX[rkey];
            var spawned = UnityEngine.Object.Instantiate(original);

            // For a child radius of 1 and a root radius of 4, the scale is picked between 0.75 and
            // 1.25.
            var min = 1.0f - original.CullingSphereRadius / RootFXElement.CullingSphereRadius;
            var max = 1.0f + original.CullingSphereRadius / RootFXElement.CullingSphereRadius;

            var scale = UnityEngine.Random.Range(min, max);

            var tr_A = RootFXElement.transform;
            var tr_B = spawned.transform;

            // The parent is set first, so the position, scale and rotation below are relative to
            // the root.
            tr_B.parent = tr_A;
            tr_B.localPosition = Vector3.zero;
            tr_B.localScale = new Vector3(scale, scale, scale);
            tr_B.localRotation = Quaternion.identity;

            mSpawnedSubFX.Add(spawned);

            spawned.EventPosted.Add(mOnAnyEventPostedFromRoot);
            spawned.Despawned.Add(mOnSubFXElementDespawned);

            // The LOD is copied before the listener below is added, so this first assignment does
            // not run it.
            spawned.ElementLOD = fromElement.ElementLOD;

            // Pins the child's LOD to the root's current LOD; the setter's equality check ends the
            // second call. OnDespawned clears this listener together with the child's LODChanged
            // list.
            spawned.LODChanged.Add(delegate (FXElement element, LOD fromLOD, LOD toLOD)
            {
                element.ElementLOD = fromElement.ElementLOD;
            });

            // The child is then registered with no pool, so when it despawns it is destroyed
            // instead of pooled.
            spawned.gameObject.layer = fromElement.gameObject.layer;

            // ReSharper disable once PossibleNullReferenceException
            ((IPoolAwareScript) spawned).OnInstantiated(null);
            // ReSharper disable once PossibleNullReferenceException
            ((IPoolAwareScriptWithArgs<FXSpawnOptions>) spawned).OnSpawned(options, this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnDespawned(FXSpawnOptions data)
        {
            const FXElement.ParentDespawnType t = FXElement.ParentDespawnType.Ungroup;

            var onDespawn = RootFXElement.OnParentDespawn;

            // check to see if this is in any way using the parent, and change the type of despawn
            if (onDespawn == t)
            {
                if (mSpawnedSubFX == null) return;

                for (var i = 0; i < mSpawnedSubFX.Count; ++i)
                {
                    var existing = mSpawnedSubFX[i];
                    if (existing == null) continue;

                    var trExisting = existing.transform;
                    var trParent = transform;

                    // A temporary parent copies this component's position, local rotation and
                    // scale while the child is moved onto it, and the child is then unparented.
                    var tempTransformParent = new GameObject("tempTransformParent");

                    var trTemp = tempTransformParent.transform;

                    trTemp.position = trParent.position;
                    trTemp.localRotation = trParent.localRotation;
                    trTemp.localScale = trParent.localScale;

                    trExisting.SetParent(trTemp);
                    trExisting.position = trParent.position;

                    trExisting.localRotation = trParent.localRotation;
                    trExisting.localScale = trParent.localScale;

                    trExisting.SetParent(null); // will be cleaned up in cleanup loop

                    // Unity destroys the temporary object at the end of the frame, after the child
                    // has left it.
                    Destroy(tempTransformParent);
                }
            }

            // clean up components. they should have already been automatically despawned. this is here to protect against
            // bad attaches, or really odd code error
            foreach (FXElement t1 in mSpawnedSubFX)
            {
                // Children already destroyed are skipped, with a warning while playing.
                if (t1.IsDestroyed())
                {
                    if (Application.isPlaying) Debug.LogWarning("tried to clear out subcontainer for destroyed emitter.");
                    continue;
                }

                // Ungroup children end up with no parent; Despawn children go to
                // SpawnPoolManager.Despawn.
                switch (onDespawn)
                {
                    case FXElement.ParentDespawnType.Ungroup:
                        t1.transform.parent = null;
                        break;
                    case FXElement.ParentDespawnType.Despawn:
                        SpawnPoolManager.Despawn(t1.gameObject); // either kill it, or just return it to the pool
                        break;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnAnyEventPostedFromRoot(FXElement fromElement, FXElement.FXEvents ev, FXSpawnOptions options,
            object data)
        {
            // only respond if were the ones who spawned it
            if (ev != FXElement.FXEvents.Spawned && data != this)
                RootFXElement.PostEvent(options, ev);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnSubFXElementDespawned(FXElement obj)
        {
            if (mSpawnedSubFX == null) return;
            // Called from the child's Despawned list, so a child leaves tracking as soon as it
            // despawns.
            mSpawnedSubFX.Remove(obj);
        }
    }
}
