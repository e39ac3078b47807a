/*
 * Exercises pooled effects. SpawnPoolManager.Default spawns FXElement prefabs that are built
 * inactive in code. Each test checks what the element and its add-ons see across spawn, despawn
 * and reuse of the same instance. FxProbe records the events an element posts to its add-ons,
 * StandInPlayer.RunFrames advances time for delayed despawns and timers, and private serialized
 * settings are written by reflection. Later tests cover a context hook released on despawn, pooled
 * asset data, an element outside any pool, and target offsets.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Carbon.Core.Pooling;
using Carbon.Core.Services;
using UnityEngine;
using Xunit;
using Events = Carbon.Core.Unity.FXElement.FXEvents;

namespace Carbon.Core.Unity.Tests
{
    /// <summary>
    /// An add-on that records the events it qualifies for (all of them: its trigger is None).
    /// </summary>
    public sealed class FxProbe : FXEventBase
    {
        /// <summary>
        /// Events in the order heard; repeats are kept, so an event posted twice shows in the
        /// count.
        /// </summary>
        public readonly List<Events> Heard = new List<Events>();

        protected override void OnQualifiedEvent(FXElement fromElement, Events ev, FXSpawnOptions data)
        {
            Heard.Add(ev);
        }
    }

    /// <summary>
    /// A concrete notifier whose hooks are fetched by int id; its listeners receive that id with
    /// the attached instance.
    /// </summary>
    public sealed class WeaponNotifier : ContextNotifier<object, int, WeaponNotifier.Hook>
    {
        public sealed class Hook : ContextNotifier<object, int, Hook>.SpecializedContextHook<Hook>
        {
        }
    }

    public sealed class FxData : PooledAssetData<FxData>
    {
        public int Value;

        /// <summary>
        /// The pooled-data test checks that Release has run this.
        /// </summary>
        protected override void Reset()
        {
            Value = 0;
        }
    }

    public class FxTests
    {
        private static SpawnPoolManager Pools => SpawnPoolManager.Default;

        // A prefab as the pools take it: an inactive object with the element (arrays serialized empty).
        private static FXElement NewPrefab(string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            var fx = go.AddComponent<FXElement>();
            fx.Specializations = new FXElement.FXSpecializationContainer[0];
            return fx;
        }

        private static void Set(object target, string field, object value)
        {
            // Writes a private instance field by name, for serialized settings with no public
            // setter. A wrong name makes GetField return null and the call throw.
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }

        private static FXSpawnOptions Options(float scale, Color tint)
        {
            // Starts from kDefault and overrides only scale and tint.
            var options = FXSpawnOptions.kDefault;
            options.Scale = scale;
            options.Tint = tint;
            return options;
        }

        [Fact]
        public void SpawnPostsToAddOnsTintsEmittersAndRespawnReusesTheInstance()
        {
            TestSupport.Boot();
            var prefab = NewPrefab("Spark");
            prefab.gameObject.AddComponent<FxProbe>();
            var emitterObject = new GameObject("Emitter");
            emitterObject.transform.SetParent(prefab.transform);
            var emitter = emitterObject.AddComponent<ParticleSystem>();
            var main = emitter.main;
            // Authored start size 1 to 2 and a white start colour, the values a respawn must start
            // from again.
            main.startSize = new ParticleSystem.MinMaxCurve { constantMin = 1f, constantMax = 2f };
            main.startColor = new ParticleSystem.MinMaxGradient { mode = ParticleSystemGradientMode.Color, color = Color.white };
            // Half of the spawn scale and all of the tint reach this emitter.
            prefab.Specializations = new[] { new FXElement.FXSpecializationContainer { Emitter = emitter, ScaleApplication = 0.5f, TintApplication = 1f } };

            var fx = Pools.SpawnObjectWithArgs(prefab, new Vector3(1f, 2f, 3f), Quaternion.identity, Options(3f, Color.red));
            var probe = fx.GetComponent<FxProbe>();
            var clonedMain = fx.gameObject.GetComponentInChildren<ParticleSystem>().main;
            Assert.True(fx.gameObject.activeSelf && fx.IsSpawned);
            Assert.Equal(new Vector3(1f, 2f, 3f), fx.transform.position);
            Assert.Equal(new[] { Events.Spawned }, probe.Heard);
            // Scale 3 applied at half strength: 2 * lerp(1, 3, 0.5).
            Assert.Equal(4f, clonedMain.startSize.constantMax);
            Assert.Equal(Color.red, clonedMain.startColor.color);

            fx.Despawn();
            // Despawn deactivates the instance, and the probe hears Despawned after Spawned.
            Assert.False(fx.gameObject.activeSelf || fx.IsSpawned);
            Assert.Equal(new[] { Events.Spawned, Events.Despawned }, probe.Heard);

            // The add-on still hears the next spawn, whose tint and scale start from the authored values.
            var again = Pools.SpawnObjectWithArgs(prefab, Vector3.zero, Quaternion.identity, Options(1f, Color.white));
            Assert.Same(fx, again);
            Assert.Equal(new[] { Events.Spawned, Events.Despawned, Events.Spawned }, probe.Heard);
            // Scale 1 gives 2 * lerp(1, 1, 0.5) = 2. That holds only if scaling starts from the
            // authored 2, not from the 4 left by the last spawn.
            Assert.Equal(2f, clonedMain.startSize.constantMax);
            Assert.Equal(Color.white, clonedMain.startColor.color);
        }

        [Fact]
        public void DelayedDespawnReturnsTheElementOnTime()
        {
            TestSupport.Boot();
            var prefab = NewPrefab("Smoke");
            var fx = Pools.SpawnObject(prefab, Vector3.zero, Quaternion.identity);

            // Running 29 frames and then 2 more brackets the half second: the element is still
            // active after the first run and inactive after the second.
            fx.Despawn(0.5f);
            StandInPlayer.RunFrames(29);
            Assert.True(fx.gameObject.activeSelf);
            StandInPlayer.RunFrames(2);
            Assert.False(fx.gameObject.activeSelf);
            // The despawned element went back to the pool and is handed out again.
            Assert.Same(fx, Pools.SpawnObject(prefab, Vector3.zero, Quaternion.identity));
        }

        [Fact]
        public void DespawnTimerDetachesThenDespawnsTheRootOncePerSpawn()
        {
            TestSupport.Boot();
            var prefab = NewPrefab("Flash");
            prefab.gameObject.AddComponent<FxProbe>();
            var timer = prefab.gameObject.AddComponent<FXDespawnTimerEvent>();
            timer.EventTrigger = Events.Spawned;
            Set(timer, "m_DespawnTimer", 0.25f);

            var fx = Pools.SpawnObjectWithArgs(prefab, Vector3.zero, Quaternion.identity, FXSpawnOptions.kDefault);
            var probe = fx.GetComponent<FxProbe>();
            // 14 frames and then 4 more bracket the quarter-second timer that Spawned starts.
            StandInPlayer.RunFrames(14);
            Assert.True(fx.gameObject.activeSelf);
            StandInPlayer.RunFrames(4);
            Assert.False(fx.gameObject.activeSelf);
            // The timer detaches the root before despawning it, so Detached falls between the
            // other two.
            Assert.Equal(new[] { Events.Spawned, Events.Detached, Events.Despawned }, probe.Heard);

            // The reused instance runs its timer again.
            Assert.Same(fx, Pools.SpawnObjectWithArgs(prefab, Vector3.zero, Quaternion.identity, FXSpawnOptions.kDefault));
            StandInPlayer.RunFrames(18);
            Assert.False(fx.gameObject.activeSelf);
            // A second Spawned, Detached, Despawned run brings the total to six, one timer run per
            // spawn.
            Assert.Equal(6, probe.Heard.Count);
        }

        [Fact]
        public void DespawnTimerStopsEmissionWhenItStarts()
        {
            TestSupport.Boot();
            var prefab = NewPrefab("Jet");
            new GameObject("Emitter").AddComponent<ParticleSystem>().transform.SetParent(prefab.transform);
            var timer = prefab.gameObject.AddComponent<FXDespawnTimerEvent>();
            timer.EventTrigger = Events.Spawned;
            Set(timer, "m_DespawnTimer", 0.25f);
            // With this flag the timer stops emission as soon as it starts, well before the
            // despawn.
            Set(timer, "m_StopFXEmissionOnTimerStart", true);

            var fx = Pools.SpawnObjectWithArgs(prefab, Vector3.zero, Quaternion.identity, FXSpawnOptions.kDefault);
            StandInPlayer.RunFrame();
            Assert.True(fx.gameObject.activeSelf);
            // One frame in, the element is still active but its emitter no longer emits.
            Assert.False(fx.gameObject.GetComponentInChildren<ParticleSystem>().emission.enabled);
        }

        [Fact]
        public void RespawnedEmitterHasItsAuthoredEmissionAndSpeed()
        {
            TestSupport.Boot();
            var prefab = NewPrefab("Fountain");
            new GameObject("Emitter").AddComponent<ParticleSystem>().transform.SetParent(prefab.transform);

            var fx = Pools.SpawnObjectWithArgs(prefab, Vector3.zero, Quaternion.identity, FXSpawnOptions.kDefault);
            var emitter = fx.gameObject.GetComponentInChildren<ParticleSystem>();
            // Emission stopped before despawn must not carry over into the next spawn.
            fx.StopFXEmission();
            fx.Despawn();
            Assert.Equal(1f, emitter.main.simulationSpeed);

            Assert.Same(fx, Pools.SpawnObjectWithArgs(prefab, Vector3.zero, Quaternion.identity, FXSpawnOptions.kDefault));
            Assert.True(emitter.emission.enabled);
        }

        [Fact]
        public void RandomSubEffectIsCreatedUnderTheRootWithItsLodPinned()
        {
            TestSupport.Boot();
            var sub = NewPrefab("Ember");
            sub.CullingSphereRadius = 1f;
            var prefab = NewPrefab("Burst");
            prefab.CullingSphereRadius = 4f;
            // With a single entry, the random pick can only be Ember.
            Set(prefab.gameObject.AddComponent<FXSpawnRandomSubEffectEvent>(), "m_RandomSubFX", new[] { sub });

            var fx = Pools.SpawnObjectWithArgs(prefab, Vector3.one, Quaternion.identity, FXSpawnOptions.kDefault);
            var child = fx.gameObject.GetComponentsInChildren<FXElement>().Single(e => e != fx);
            Assert.Same(fx.transform, child.transform.parent);
            Assert.True(child.gameObject.activeSelf && child.IsSpawned);
            // The sub-effect's local scale stays within a quarter either side of 1.
            Assert.InRange(child.transform.localScale.x, 0.75f, 1.25f);
            Assert.Equal(fx.ElementLOD, child.ElementLOD);

            // LODChanged hears only real changes, with the old value.
            var changes = new List<(LOD, LOD)>();
            fx.LODChanged.Add((element, from, to) => changes.Add((from, to)));
            fx.ElementLOD = fx.ElementLOD;
            fx.ElementLOD = LOD.High;
            Assert.Equal(new[] { (LOD.Off, LOD.High) }, changes);

            // The sub-effect's LOD goes back to the root's whenever it changes.
            child.ElementLOD = LOD.Low;
            Assert.Equal(LOD.High, child.ElementLOD);
        }

        [Fact]
        public void RandomSubEffectDespawnLeavesTheRootsOwnEmitterUnderIt()
        {
            TestSupport.Boot();
            var prefab = NewPrefab("Burst");
            var emitterObject = new GameObject("Emitter");
            emitterObject.transform.SetParent(prefab.transform);
            prefab.Specializations = new[] { new FXElement.FXSpecializationContainer { Emitter = emitterObject.AddComponent<ParticleSystem>() } };
            // The root owns an emitter as a child, beside the sub-effect that will be spawned
            // under it.
            Set(prefab.gameObject.AddComponent<FXSpawnRandomSubEffectEvent>(), "m_RandomSubFX", new[] { NewPrefab("Ember") });

            var fx = Pools.SpawnObjectWithArgs(prefab, Vector3.zero, Quaternion.identity, FXSpawnOptions.kDefault);
            fx.Despawn();

            Assert.Same(fx, Pools.SpawnObjectWithArgs(prefab, Vector3.zero, Quaternion.identity, FXSpawnOptions.kDefault));
            // Despawning the sub-effect must not take the root's emitter with it: after reuse, the
            // emitter is still the root's child.
            Assert.Same(fx.transform, fx.Specializations[0].Emitter.transform.parent);
        }

        [Fact]
        public void ContextHookHandsTheInstanceToListenersAndIsReleasedOnceOnDespawn()
        {
            TestSupport.Boot();
            var notifier = new WeaponNotifier();
            var heard = new List<(int, GameObject)>();
            // Records each id and instance a hook announces.
            notifier.AddListener((id, instance) => heard.Add((id, instance)));
            ((IUse<PoolManager>)notifier).Bind(new PoolManager());
            ((ISetUp)notifier).SetUp();
            try
            {
                var hook = notifier.Get(7);
                var options = FXSpawnOptions.kDefault;
                // The hook travels in the spawn options, which ties its release to the element's
                // despawn.
                options.ContextHookSource = hook;
                var fx = Pools.SpawnObjectWithArgs(NewPrefab("Pickup"), Vector3.zero, Quaternion.identity, options);

                hook.AttachInstance(fx.gameObject);
                // Attaching the instance tells the listener once, with the id 7 the hook was
                // fetched for.
                Assert.Equal((7, fx.gameObject), heard.Single());
                Assert.True(hook.IsReserved);

                fx.Despawn();
                Assert.False(hook.IsReserved);
                // A second release does not put the hook back twice.
                hook.Release();
                // If the hook had gone back to the pool twice, two Gets could hand out the same
                // object; they must differ.
                Assert.NotSame(notifier.Get(1), notifier.Get(2));
            }
            finally
            {
                ((ISetUp)notifier).TearDown();
            }
        }

        [Fact]
        public void UnpooledElementStopsHidesDetachesOnceAndIsDestroyed()
        {
            TestSupport.Boot();
            var go = new GameObject("Loose");
            var part = new GameObject("Part");
            part.transform.SetParent(go.transform);
            var renderer = part.AddComponent<MeshRenderer>();
            var emitter = part.AddComponent<ParticleSystem>();
            // Added straight to a new object, not spawned from any pool.
            var fx = go.AddComponent<FXElement>();
            var probe = go.AddComponent<FxProbe>();

            fx.StopFXEmission();
            Assert.False(emitter.emission.enabled);
            fx.SetVisible(false);
            // SetVisible toggles the renderers under the element.
            Assert.False(renderer.enabled);
            fx.SetVisible(true);
            Assert.True(renderer.enabled);

            fx.DetachElement();
            fx.DetachElement();
            // Detaching twice posts Detached only once.
            Assert.Equal(new[] { Events.Detached }, probe.Heard);
            // With nothing pooled left under it the detached element despawns: without a pool it is destroyed.
            StandInPlayer.RunFrames(2);
            // A destroyed Unity object compares equal to null through Unity's == overload, which
            // is what this checks.
            Assert.True(fx == null);
        }

        [Fact]
        public void PooledAssetDataIsResetAndReturnedOnce()
        {
            StandInPlayer.Reset();
            // The pool is initialised before any Reserve.
            FxData.Initialize(2, 1);
            var data = FxData.Reserve();
            data.Value = 5;
            Assert.True(data.IsReserved);
            Assert.False(FxData.HaveAllObjectsReturned());

            data.Release();
            // The second Release is ignored; the first has already reset Value.
            data.Release();
            Assert.Equal(0, data.Value);
            Assert.True(FxData.HaveAllObjectsReturned());
            // Two reserves in a row give two different objects, so the pool holds no duplicate.
            Assert.NotSame(FxData.Reserve(), FxData.Reserve());
        }

        [Fact]
        public void TargetPositionOffsetsInTargetOrWorldSpace()
        {
            StandInPlayer.Reset();
            var target = new GameObject("Target").transform;
            target.position = new Vector3(10f, 0f, 0f);
            target.rotation = Quaternion.Euler(0f, 90f, 0f);
            // Target at x=10, turned 90 degrees about y, with a one-unit offset along z.
            var fxTarget = new FXTarget { Target = target, Offset = new Vector3(0f, 0f, 1f) };

            // A world-space offset is added as it is: (10,0,0) + (0,0,1).
            Assert.Equal(new Vector3(10f, 0f, 1f), fxTarget.TargetPosition);
            fxTarget.UseLocalSpaceOffset = true;
            // In local space the 90-degree turn maps +z to +x, so the offset becomes (1,0,0) and
            // the position (11,0,0).
            Assert.True((new Vector3(11f, 0f, 0f) - fxTarget.TargetPosition).magnitude < 1e-4f);
            Assert.True(fxTarget.IsValid());
            // The shared kNullTarget must report invalid.
            Assert.False(FXTarget.kNullTarget.IsValid());
        }
    }
}
