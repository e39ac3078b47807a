/*
 * Tests SpawnPoolManager.Default through spawning, despawning, reuse, delays and limits. PoolProbe
 * serves as the prefab's pool-aware script, so each stage callback can be counted on the instance.
 * Every test boots first. Spawned instances are then driven through the manager and moved back
 * under their prefab before despawning. Limits builds the preload, instance and per-frame caps,
 * and CountClones counts spawned root objects by Unity's clone name. Frame-based behaviour such as
 * deferred activation, per-frame caps and delays is advanced with StandInPlayer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;
using SpawnProperties = Carbon.Core.Unity.UnityObjectPoolAttributes.PoolsSpawnProperties;

namespace Carbon.Core.Unity.Tests
{
    /// <summary>
    /// A pool-aware script that counts the pool's stage callbacks.
    /// </summary>
    public sealed class PoolProbe : MonoBehaviour, IPoolAwareScriptWithArgs<string>
    {
        /// <summary>
        /// Set by OnInstantiated. NonSerialized, so Unity's cloning does not copy the field from
        /// the prefab into a new instance.
        /// </summary>
        [NonSerialized] public PrefabPoolBase Pool;
        public int Created;
        public int Activated;
        public int Disabled;
        public string Args;

        public Transform InstanceParent { get; set; }
        /// <summary>
        /// Falls back to this component while Pool is unset, as on the authored prefab. Once a pool
        /// has claimed the instance, it reports that pool's prefab.
        /// </summary>
        public Object AuthoredPrefab => Pool != null ? Pool.PrefabObject : this;
        public PrefabPoolBase SpawnedFromPool => Pool;
        /// <summary>
        /// Each stage callback only counts, so a test can tell how often the pool ran it. The args
        /// overload records its argument instead of counting.
        /// </summary>
        public void OnInstanceCreated() => ++Created;
        public void OnPostActivationStage() => ++Activated;
        public void OnPostActivationStage(string args) => Args = args;
        public void OnDisableStage() => ++Disabled;
        public void OnInstantiated(PrefabPoolBase fromPool) => Pool = fromPool;
        public void OnSpawned(object data) { }
        public void OnSpawned(string args, object data) { }
        public void OnDespawned(object data) { }
    }

    public class PoolTests
    {
        /// <summary>
        /// Every test works against the single default manager.
        /// </summary>
        private static SpawnPoolManager Pools => SpawnPoolManager.Default;

        private static PoolProbe NewPrefab(string name = "Probe")
        {
            return new GameObject(name).AddComponent<PoolProbe>();
        }

        private static SpawnProperties Limits(int preload, int maxInstances, int maxSpawnsPerFrame)
        {
            // Builds only the three caps the tests vary.
            return new SpawnProperties { PreloadCount = preload, MaxInstances = maxInstances, MaxSpawnsPerFrame = maxSpawnsPerFrame };
        }

        // An instance out of the pool is put under its prefab, where the manager finds its pool.
        private static void Despawn(PoolProbe instance)
        {
            instance.transform.SetParent(instance.InstanceParent);
            Pools.DespawnObject(instance);
        }

        private static int CountClones(string name)
        {
            // Counts only root objects that carry Unity's clone name, so instances parked under
            // another object are not counted.
            return SceneManager.GetActiveScene().GetRootGameObjects().Count(g => g.name == name + "(Clone)");
        }

        [Fact]
        public void SpawnDespawnRespawnReusesTheInstanceWithItsStageCallbacks()
        {
            TestSupport.Boot();
            var prefab = NewPrefab();

            var first = Pools.SpawnObject(prefab, new Vector3(1f, 2f, 3f), Quaternion.identity);
            // Cloned while the prefab was switched off: it waits for the pool's next update.
            Assert.False(first.gameObject.activeSelf);
            // The prefab is active again once the clone has been taken.
            Assert.True(prefab.gameObject.activeSelf);
            Assert.Equal(new Vector3(1f, 2f, 3f), first.transform.position);
            // Both the created stage and the activated stage ran at spawn time, before the
            // instance became active.
            Assert.Equal((1, 1), (first.Created, first.Activated));
            // The instance records its prefab's transform as the parent to return to before
            // despawning.
            Assert.Same(prefab.transform, first.InstanceParent);
            Assert.Same(prefab, first.AuthoredPrefab);
            StandInPlayer.RunFrame();
            Assert.True(first.gameObject.activeSelf);

            Despawn(first);
            // Despawn deactivates the instance, runs its disable stage once and parks it under the
            // pool's holder object.
            Assert.False(first.gameObject.activeSelf);
            Assert.Equal(1, first.Disabled);
            Assert.Equal("DontDestroyGenericPool", first.transform.parent.name);

            var second = Pools.SpawnObject(prefab, new Vector3(4f, 5f, 6f), Quaternion.Euler(0f, 90f, 0f));
            // Reuse hands back the parked instance. It is active at once, has no parent and is
            // moved to the new position.
            Assert.Same(first, second);
            Assert.True(second.gameObject.activeSelf);
            Assert.Null(second.transform.parent);
            Assert.Equal(new Vector3(4f, 5f, 6f), second.transform.position);
            // Reuse runs the created and activated stages again, so both counters reach 2.
            Assert.Equal((2, 2), (second.Created, second.Activated));

            // first is still out, so a new instance is cloned, and the args overload receives
            // "blue".
            var third = Pools.SpawnObjectWithArgs(prefab, Vector3.zero, Quaternion.identity, "blue");
            Assert.NotSame(first, third);
            Assert.Equal("blue", third.Args);
            // The pool is listed under the prefab's name.
            Assert.Contains("Probe", Pools.GetSpawnPoolPrefabStrings());
        }

        [Fact]
        public void GameObjectPoolRestoresRendererFlagsAndStaticDespawnDestroysStrays()
        {
            TestSupport.Boot();
            var prefab = new GameObject("Crate");
            var lid = new GameObject("Lid");
            lid.transform.SetParent(prefab.transform);
            lid.AddComponent<MeshRenderer>();
            var glow = new GameObject("Glow");
            glow.transform.SetParent(prefab.transform);
            glow.AddComponent<MeshRenderer>().enabled = false;

            var crate = Pools.SpawnObject(prefab, Vector3.one, Quaternion.identity);
            // GetComponentsInChildren follows hierarchy order, so Lid comes first and Glow second.
            var renderers = crate.GetComponentsInChildren<MeshRenderer>(true);
            // Flips both renderer flags on the instance, so the despawn has something to restore.
            renderers[0].enabled = false;
            renderers[1].enabled = true;
            SpawnPoolManager.Despawn(crate);
            Assert.False(crate.activeSelf);
            // Despawn restored the prefab's flags: Lid is enabled again and Glow disabled again.
            Assert.True(renderers[0].enabled);
            Assert.False(renderers[1].enabled);
            // The pool for a plain GameObject prefab also reuses the same crate.
            Assert.Same(crate, Pools.SpawnObject(prefab, Vector3.zero, Quaternion.identity));

            // The static despawn of an object no pool holds destroys it.
            var stray = new GameObject("Stray");
            SpawnPoolManager.Despawn(stray);
            StandInPlayer.RunFrame();
            // Unity's == reports a destroyed object as null, and the destroy has completed by the
            // end of the frame.
            Assert.True(stray == null);
        }

        [Fact]
        public void RateLimitedPoolRefusesPastTheLimitUntilTheNextFrame()
        {
            TestSupport.Boot();
            var prefab = NewPrefab();

            // Creates the pool with at most two spawns per frame, and this spawn is the first of
            // them.
            Pools.SpawnObjectLimited(prefab, Vector3.zero, Quaternion.identity, Limits(0, SpawnProperties.kNoLimitValue, 2));
            Pools.SpawnObject(prefab, Vector3.zero, Quaternion.identity);
            // The third spawn in the same frame is refused, and the refusal surfaces as a
            // NullReferenceException.
            Assert.Throws<NullReferenceException>(() => Pools.SpawnObject(prefab, Vector3.zero, Quaternion.identity));

            StandInPlayer.RunFrame();
            // The next frame resets the per-frame count, so spawning works again.
            Assert.NotNull(Pools.SpawnObject(prefab, Vector3.zero, Quaternion.identity));
        }

        [Fact]
        public void MaxInstancesRefusesACreationButNotAReuse()
        {
            TestSupport.Boot();
            var prefab = NewPrefab();
            var limits = Limits(0, 1, SpawnProperties.kNoLimitValue);
            Assert.True(Pools.TryCreatePoolAwareSpawnPoolWithConfig(prefab, limits));
            // The second creation fails because a pool for this prefab already exists.
            Assert.False(Pools.TryCreatePoolAwareSpawnPoolWithConfig(prefab, limits));

            var only = Pools.SpawnObject(prefab, Vector3.zero, Quaternion.identity);
            // A second live instance would exceed MaxInstances of 1, so this spawn throws.
            Assert.Throws<NullReferenceException>(() => Pools.SpawnObject(prefab, Vector3.zero, Quaternion.identity));

            Despawn(only);
            // Reusing the despawned instance is not counted as a creation, so it is allowed.
            Assert.Same(only, Pools.SpawnObject(prefab, Vector3.zero, Quaternion.identity));
        }

        [Fact]
        public void DelayedSpawnAndDespawnHappenWhenTimeReachesTheDelay()
        {
            TestSupport.Boot();
            // Each frame now advances time by 0.2 seconds.
            StandInPlayer.FrameStep = 0.2f;
            // Time.time is past the delay itself, so a relative delay taken as absolute would fire at once.
            StandInPlayer.RunFrames(3);
            var prefab = NewPrefab("Late");
            var target = new Vector3(7f, 0f, 7f);

            Pools.SpawnObjectWithDelay(prefab, 0.5f, target, Quaternion.identity);
            // With 0.2-second frames, two frames fall short of the 0.5-second delay, and the third
            // frame reaches it.
            StandInPlayer.RunFrames(2);
            Assert.Equal(0, CountClones("Late"));
            StandInPlayer.RunFrame();
            // Single also checks that exactly one clone was spawned.
            var late = SceneManager.GetActiveScene().GetRootGameObjects().Single(g => g.name == "Late(Clone)").GetComponent<PoolProbe>();
            Assert.Equal(target, late.transform.position);
            // The delayed spawn ran the activation stage once.
            Assert.Equal(1, late.Activated);

            // A later batch reuses the fired list, which must come back empty: one more spawn only.
            Pools.SpawnObjectWithDelay(prefab, 0.1f, Vector3.zero, Quaternion.identity);
            StandInPlayer.RunFrame();
            Assert.Equal(2, CountClones("Late"));

            // Moved back under the prefab, as Despawn does, because the delayed despawn also has
            // to find the pool.
            late.transform.SetParent(late.InstanceParent);
            Pools.DespawnObjectWithDelay(late, 0.5f);
            StandInPlayer.RunFrames(2);
            // The instance is still out before the delay elapses. It is despawned on the third
            // frame, with one disable stage.
            Assert.True(late.gameObject.activeSelf);
            StandInPlayer.RunFrame();
            Assert.False(late.gameObject.activeSelf);
            Assert.Equal(1, late.Disabled);
        }

        [Fact]
        public void PrewarmCachesPreloadCountAndTheDefaultPreloadsOneWithNoLimits()
        {
            TestSupport.Boot();
            var prefab = NewPrefab();
            // A preload of 3 clones three instances and despawns them ahead of use.
            Pools.PrewarmPoolAssociatedWithPrefab(prefab, Limits(3, SpawnProperties.kNoLimitValue, SpawnProperties.kNoLimitValue));

            // The three cached instances come back first (despawned once by the prewarm); the fourth is new.
            var spawned = Enumerable.Range(0, 4).Select(_ => Pools.SpawnObject(prefab, Vector3.zero, Quaternion.identity)).ToList();
            // Disabled equal to 1 marks an instance that went through the prewarm's despawn, and 0
            // marks a fresh clone.
            Assert.Equal(new[] { 1, 1, 1, 0 }, spawned.Select(p => p.Disabled));

            var plain = NewPrefab("Plain");
            // kDefault preloads one instance.
            Pools.PrewarmPoolAssociatedWithPrefab(plain, SpawnProperties.kDefault);
            var many = Enumerable.Range(0, 40).Select(_ => Pools.SpawnObject(plain, Vector3.zero, Quaternion.identity)).ToList();
            Assert.Equal(new[] { 1, 0 }, many.Take(2).Select(p => p.Disabled));
            // Forty spawns in one frame all succeed and are all distinct, so kDefault caps neither
            // the instance count nor the spawns per frame.
            Assert.Equal(40, many.Distinct().Count());
        }

        [Fact]
        public void DespawnAllReturnsEveryInstanceAndCancelsDelayedDespawns()
        {
            TestSupport.Boot();
            var prefab = NewPrefab();
            var a = Pools.SpawnObject(prefab, Vector3.zero, Quaternion.identity);
            var b = Pools.SpawnObject(prefab, Vector3.zero, Quaternion.identity);
            a.transform.SetParent(a.InstanceParent);
            Pools.DespawnObjectWithDelay(a, 0.1f);

            // DespawnAll despawns both live instances, and a's pending delayed despawn does not
            // fire afterwards.
            Pools.DespawnAll();
            StandInPlayer.RunFrames(12);
            // Twelve frames later, each disable stage has still run only once, so the delayed
            // entry did not despawn a a second time.
            Assert.Equal((1, 1), (a.Disabled, b.Disabled));
            Assert.False(a.gameObject.activeSelf || b.gameObject.activeSelf);
        }

        [Fact]
        public void ManualDespawnCancelsThePendingDelayedDespawn()
        {
            TestSupport.Boot();
            var prefab = NewPrefab();
            var probe = Pools.SpawnObject(prefab, Vector3.zero, Quaternion.identity);
            probe.transform.SetParent(probe.InstanceParent);
            Pools.DespawnObjectWithDelay(probe, 0.1f);
            // Despawned by hand before the delay fires.
            Despawn(probe);

            // The reused instance must not be despawned by the cancelled entry.
            Assert.Same(probe, Pools.SpawnObject(prefab, Vector3.zero, Quaternion.identity));
            StandInPlayer.RunFrames(12);
            // After the frames, the reused probe is still active, and its disable stage ran only
            // for the manual despawn.
            Assert.True(probe.gameObject.activeSelf);
            Assert.Equal(1, probe.Disabled);
        }

        [Fact]
        public void PrewarmOfAPoolAtMaxInstancesCreatesNothing()
        {
            TestSupport.Boot();
            var prefab = NewPrefab();
            // Preload 1 with MaxInstances 1. Creating the pool this way preloads nothing, since
            // only.Disabled stays 0 below.
            Assert.True(Pools.TryCreatePoolAwareSpawnPoolWithConfig(prefab, Limits(1, 1, SpawnProperties.kNoLimitValue)));
            var only = Pools.SpawnObject(prefab, Vector3.zero, Quaternion.identity);

            // The prewarm asks for one instance, but the pool is already at its maximum.
            Pools.PrewarmPoolAssociatedWithPrefab(prefab, SpawnProperties.kDefault);
            Assert.Equal(1, CountClones("Probe"));
            // The live instance was neither cloned again nor despawned by the prewarm.
            Assert.Equal(0, only.Disabled);
        }

        [Fact]
        public void DespawningAnInstanceOfNoPoolThrows()
        {
            TestSupport.Boot();
            var stray = new GameObject("Stray");
            // An object with no parent makes the despawn throw Unity's
            // UnassignedReferenceException.
            Assert.Throws<UnassignedReferenceException>(() => Pools.DespawnObject(stray));

            stray.transform.SetParent(new GameObject("Holder").transform);
            // A parent that is not a pooled prefab makes the pool lookup throw
            // KeyNotFoundException.
            Assert.Throws<KeyNotFoundException>(() => Pools.DespawnObject(stray));

            // A pool-aware parent whose prefab has no pool.
            stray.transform.SetParent(NewPrefab("Lone").transform);
            Assert.Throws<KeyNotFoundException>(() => Pools.DespawnObjectWithDelay(stray, 1f, null));
            Assert.Throws<KeyNotFoundException>(() => Pools.GetInstanceParentForPoolFromInstancedObject(stray));
        }
    }
}
