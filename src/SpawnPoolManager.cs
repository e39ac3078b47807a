/*
 * Routes spawn and despawn calls to one pool per prefab, creating pools on first use and keying
 * them by the prefab object. The key is a GameObject for generic pools and the script component
 * for pool-aware ones. Initialize creates the scene the pools park despawned instances in. Update
 * must then run once per frame so each pool fires its delayed spawns, activates new instances and
 * despawns what is due. Despawn calls find the pool through the instance's parent chain, whose
 * IPoolAwareScript names the prefab through AuthoredPrefab. Spawn properties passed to a call take
 * effect only when that call creates the pool.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Profiling;
using UnityEngine.SceneManagement;
using System;
using Object = UnityEngine.Object;

namespace Carbon.Core.Unity
{
    public sealed class SpawnPoolManager : IMeasureablePool
    {
        // --- Constants ---

        private const int kExpectedPoolCount = 100;

        // -- Fields ---
        private readonly Dictionary<Object, PrefabPoolBase> mPrefabPools = new Dictionary<Object, PrefabPoolBase>(kExpectedPoolCount);
        /// <summary>
        /// Every pool receives this scene by value when it is created, since Scene is a struct. A
        /// pool created before Initialize keeps the scene value from before that call.
        /// </summary>
        private UnityEngine.SceneManagement.Scene mPoolScene;
        private string mName = "";


        /// <summary>
        /// The program's spawn pool manager; the start initializes and updates it.
        /// </summary>
        public static SpawnPoolManager Default { get; } = new SpawnPoolManager();

        /// <summary>
        /// The scene the pools park their instances in.
        /// </summary>
        internal Scene PoolScene => mPoolScene;

        public string Name
        {
            // A null name reads as an empty string.
            get => mName ?? string.Empty;
            private set => mName = value;
        }

        public void Initialize()
        {
            mPoolScene = SceneManager.CreateScene("Generic Prefab Pool Manager");

            // The helper object becomes a root of the pool scene. The pools parent parked
            // instances under the first root object of this scene when prewarming and despawning.
            var dontDestroyOnLoadHelper = new GameObject("DontDestroyGenericPool");
            dontDestroyOnLoadHelper.hideFlags = HideFlags.HideInInspector;
            dontDestroyOnLoadHelper.AddComponent<DontDestroyHelper>();
            SceneManager.MoveGameObjectToScene(dontDestroyOnLoadHelper, mPoolScene);

            // Pools already registered get one update here. It resets their spawn budget and runs
            // whatever is already due.
            foreach(var prefabPool in mPrefabPools.Values)
            {
                prefabPool.Update();
            }
        }

        public void Shutdown( bool clearPools = true )
        {
            // The pools stay registered in mPrefabPools after shutdown, with or without
            // clearPools.
            if(clearPools)
            {
                foreach(var prefabPool in mPrefabPools.Values)
                {
                    prefabPool.Clear();
                }
            }
            // The unload is asynchronous and returns without waiting. It unloads whatever is still
            // in the pool scene.
            SceneManager.UnloadSceneAsync(mPoolScene, UnloadSceneOptions.UnloadAllEmbeddedSceneObjects);
        }

        /// <summary>
        /// Uses or creates a generic pool with the default properties, then converts the pooled
        /// result to its GameObject.
        /// </summary>
        public GameObject SpawnObject(GameObject prefab, Vector3 position, Quaternion orientation )
        {
            var poolForPrefab = GetOrCreateGenericSpawnPool(prefab);

            var instance = poolForPrefab.Spawn(position, orientation);

            if(instance is GameObject gameObjectInstance)
            {
                return gameObjectInstance;
            }
            else
            if(instance is Component component)
            {
                return component.gameObject;
            }

            else
            {
                throw new System.Exception($"''");
            }
        }

        /// <summary>
        /// Only queues the spawn. The instance appears during a later Update of the pool once the
        /// delay has passed, so nothing is returned.
        /// </summary>
        public void SpawnObjectWithDelay( GameObject prefab, float delay, Vector3 position, Quaternion orientation )
        {
            var poolForPrefab = GetOrCreateGenericSpawnPool(prefab);
            poolForPrefab.SpawnWithDelay(delay, position, orientation);
        }

        public void PrewarmPoolAssociatedWithPrefab<TScriptType>(TScriptType prefab, UnityObjectPoolAttributes.PoolsSpawnProperties spawnPreloadLimits) where TScriptType : MonoBehaviour, IPoolAwareScript
        {
            // An existing pool prewarms with the properties it was created with, and
            // spawnPreloadLimits is ignored. A repeat prewarm takes parked instances from the
            // cache first: with PreloadCount 5 and five parked, it creates none.
            if(mPrefabPools.TryGetValue(prefab, out var poolBase))
            {
                poolBase.Prewarm();
            }
            else
            {
                var poolForPrefab = GetOrCreatePoolAwareSpawnPool(prefab, spawnPreloadLimits);
                poolForPrefab.Prewarm();
            }
        }

        public void DespawnObject(GameObject instance, object data = null)
        {
            var componentTransform = instance.transform;
            var instanceParent = componentTransform.parent;
            // An unparented instance cannot be traced to a pool, so it throws here before any pool
            // is touched.
            if (instanceParent == null)
                throw new UnityEngine.UnassignedReferenceException($"{nameof(SpawnPoolManager)}.{nameof(DespawnObject)}: Cannot return instance {instance.name} to its pool because its parent transform is null");

            // GetComponentInParent searches the parent itself and then upward, never the instance.
            // The instance must therefore still sit under an object whose pool-aware script's
            // AuthoredPrefab is a pool key.
            var prefabForThis = instanceParent.GetComponentInParent<IPoolAwareScript>();
            if (prefabForThis == null || !mPrefabPools.TryGetValue(prefabForThis.AuthoredPrefab, out var poolForInstance))
                throw new KeyNotFoundException($"{nameof(SpawnPoolManager)}.{nameof(DespawnObject)}: Failed to find the pool associated with the instance {instance.name}!");

            // For script pools, the pool maps the GameObject to its script of the prefab's type.
            // This lets the same entry point serve both kinds of pool.
            poolForInstance.Despawn(instance, data);

        }

        /// <summary>
        /// Returns the instance to the Default manager's pool that holds it, or destroys it when
        /// no pool holds it.
        /// </summary>
        public static void Despawn(GameObject instance)
        {
            // As a static method it always searches the Default manager's pools. The first pool
            // whose Contains matches, with the GameObject resolved to its script, takes the
            // instance.
            foreach (var pool in Default.mPrefabPools.Values)
            {
                if (pool.Contains(instance))
                {
                    pool.Despawn(instance);
                    return;
                }
            }
            // An instance that no pool tracks, spawned or parked, is destroyed rather than pooled.
            Object.Destroy(instance);
        }

        /// <summary>
        /// Uses the same lookup as DespawnObject, but the pool only schedules the despawn at
        /// Time.time + delay. The parent check runs now, so the instance must be parented at call
        /// time.
        /// </summary>
        public void DespawnObjectWithDelay(GameObject instance, float delay, object data)
        {
            var instanceParent = instance.transform.parent;
            if (instanceParent == null)
                throw new UnityEngine.UnassignedReferenceException($"{nameof(SpawnPoolManager)}.{nameof(DespawnObjectWithDelay)}: Cannot return instance {instance.name} to its pool because its parent transform is null");

            var prefabForThis = instanceParent.GetComponentInParent<IPoolAwareScript>();
            if (prefabForThis == null || !mPrefabPools.TryGetValue(prefabForThis.AuthoredPrefab, out var poolForInstance))
                throw new KeyNotFoundException($"{nameof(SpawnPoolManager)}.{nameof(DespawnObjectWithDelay)}: Failed to find the pool associated with the instance {instance.name}!");

            poolForInstance.DespawnWithDelay(delay, instance, data);
        }

        public TScriptType SpawnObject<TScriptType>(TScriptType prefab, Vector3 position, Quaternion orientation, Transform parent = null, object data = null) where TScriptType : MonoBehaviour, IPoolAwareScript
        {
            // The prefab is switched off from before the pool is looked up or created until this
            // method returns, so a new clone starts inactive until the pool's next update.
            using var disable_scope = new DisablePrefabScope(prefab);

            // A pool created here gets the default properties.
            var poolForPrefab = GetOrCreatePoolAwareSpawnPool(prefab);

            var instance = poolForPrefab.Spawn(position, orientation, data);

            return instance as TScriptType;
        }

        public TScriptType SpawnObjectLimited<TScriptType>(TScriptType prefab, Vector3 position, Quaternion orientation, UnityObjectPoolAttributes.PoolsSpawnProperties spawnLimits, Transform parent = null, object data = null) where TScriptType : MonoBehaviour, IPoolAwareScript
        {
            using var disable_scope  = new DisablePrefabScope(prefab);
            // spawnLimits apply only when this call creates the pool. An existing pool keeps its
            // own limits.
            var poolForPrefab = GetOrCreatePoolAwareSpawnPool(prefab, spawnLimits);


            var instance = poolForPrefab.Spawn(position, orientation, data);
            return instance as TScriptType;
        }
        
        public TScriptType SpawnObjectWithArgs<TScriptType, TArgsType>(
            TScriptType prefab,
            Vector3 position, Quaternion orientation,
            TArgsType args,
            object data = null) where TScriptType : MonoBehaviour, IPoolAwareScriptWithArgs<TArgsType>
        {
            using var disable_scope = new DisablePrefabScope(prefab);

            var poolForPrefab = GetOrCreatePoolAwareSpawnPool(prefab);

            // The args reach the instance through the pool's PostObjectActivationWithArgs. A null
            // args throws before any instance is taken.
            var instance = poolForPrefab.SpawnWithArgs(position, orientation, args, data);

            return instance as TScriptType;
        }

        /// <summary>
        /// No DisablePrefabScope is taken here. The clone is made later by the pool's spawn
        /// scheduler.
        /// </summary>
        public void SpawnObjectWithDelay<TScriptType>(TScriptType prefab, float delay, Vector3 position, Quaternion orientation, object data = null) where TScriptType : MonoBehaviour, IPoolAwareScript
        {
            var poolForPrefab = GetOrCreatePoolAwareSpawnPool(prefab);
            poolForPrefab.SpawnWithDelay(delay, position, orientation, data);
        }

        public void DespawnObject<TScriptType>(TScriptType instance, object data = null) where TScriptType : MonoBehaviour, IPoolAwareScript
        {
            // Goes through the GameObject overload, so the lookup follows the GameObject's parent
            // chain rather than this script's AuthoredPrefab.
            var instanceObject = instance.gameObject;
            DespawnObject(instanceObject, data);
        }

        public void DespawnObjectWithDelay<TScriptType>(TScriptType instance, float delay, object data = null) where TScriptType : MonoBehaviour, IPoolAwareScript
        {
            var instanceObject = instance.gameObject;
            DespawnObjectWithDelay(instanceObject, delay, data);
        }

        public void DespawnAll()
        {
            foreach(var pool in mPrefabPools)
            {
                // Each pool first drops its pending delayed despawns, then despawns every spawned
                // instance. Delayed spawns still queued are left as they are.
                pool.Value.DespawnAll();
            }
        }

        public Transform GetInstanceParentForPoolFromInstancedObject(GameObject instance)
        {
            return GetInstanceParentForPoolFromInstancedObjectInternal(instance);
        }

        public Transform GetInstanceParentForPoolFromInstancedObject<T>(T instance) where T : MonoBehaviour, IPoolAwareScript
        {
            return GetInstanceParentForPoolFromInstancedObjectInternal(instance);
        }

        /// <summary>
        /// Call once per frame. Each pool resets its spawn count here, so MaxSpawnsPerFrame counts
        /// the spawns made between two calls.
        /// </summary>
        public void Update()
        {
            foreach(var prefabPool in mPrefabPools.Values)
            {
                prefabPool.Update();
            }
        }

        /// <summary>
        /// Destroys every parked instance and forgets the spawned ones without destroying them. The
        /// pools stay registered.
        /// </summary>
        public void Clear()
        {
            foreach(var prefabPool in mPrefabPools.Values)
            {
                prefabPool.Clear();
            }
        }

        public bool TryCreateGenericSpawnPoolWithConfig(GameObject forPrefab, UnityObjectPoolAttributes.PoolsSpawnProperties spawnPoolProperties)
        {
            // Returns false without changing anything when a pool already exists under this key,
            // so the given properties are not applied to it.
            if (mPrefabPools.TryGetValue(forPrefab, out var existingPool))
            {
                return false;
            }

            _ = GetOrCreateGenericSpawnPool(forPrefab, spawnPoolProperties);
            return true;
        }

        public bool TryCreatePoolAwareSpawnPoolWithConfig<T>(T forPrefab, UnityObjectPoolAttributes.PoolsSpawnProperties spawnPoolProperties) where T : MonoBehaviour, IPoolAwareScript
        {
            if(mPrefabPools.TryGetValue(forPrefab, out var existingPool))
            {
                return false;
            }

            _ = GetOrCreatePoolAwareSpawnPool(forPrefab, spawnPoolProperties);
            return true;
        }

        /// <summary>
        /// The properties are read only on the path that creates a pool.
        /// </summary>
        private PrefabPoolBase GetOrCreateGenericSpawnPool(GameObject prefab, UnityObjectPoolAttributes.PoolsSpawnProperties spawnPoolProperties)
        {
            if(mPrefabPools.TryGetValue(prefab, out var poolForPrefab))
                return poolForPrefab;

            var poolInstance = CreateGenericPrefabPool(prefab, spawnPoolProperties);
            return poolInstance;
        }

        private PrefabPoolBase GetOrCreateGenericSpawnPool(GameObject prefab)
        {
            if(mPrefabPools.TryGetValue(prefab, out var poolForPrefab))
                return poolForPrefab;

            var poolInstance = CreateGenericPrefabPool(prefab);
            return poolInstance;
        }

        private PrefabPoolBase GetOrCreatePoolAwareSpawnPool<T>(T prefab, UnityObjectPoolAttributes.PoolsSpawnProperties spawnPoolProperties) where T : MonoBehaviour, IPoolAwareScript
        {
            if(mPrefabPools.TryGetValue(prefab, out var poolForPrefab))
                return poolForPrefab;

            var poolInstance = CreatePoolAwareSpawnPoolForPrefab(prefab, spawnPoolProperties);
            return poolInstance;
        }

        private PrefabPoolBase GetOrCreatePoolAwareSpawnPool<T>(T prefab) where T : MonoBehaviour, IPoolAwareScript
        {
            if(mPrefabPools.TryGetValue(prefab, out var poolForPrefab))
                return poolForPrefab;

            var poolInstance = CreatePoolAwareSpawnPoolForPrefab(prefab);
            return poolInstance;
        }

        private PrefabPoolBase CreatePoolAwareSpawnPoolForPrefab<T>(T obj, UnityObjectPoolAttributes.PoolsSpawnProperties spawnPoolProperties) where T : MonoBehaviour, IPoolAwareScript
        {
            var poolObject = new UnityPrefabPool<T>(obj, spawnPoolProperties, mPoolScene);
            // Dictionary.Add throws on a duplicate key. The GetOrCreate callers reach this line
            // only after TryGetValue has missed.
            mPrefabPools.Add(obj, poolObject);

            return poolObject;
        }

        private PrefabPoolBase CreatePoolAwareSpawnPoolForPrefab<T>(T obj) where T : MonoBehaviour, IPoolAwareScript
        {
            // kDefault preloads one instance and sets no instance or per-frame limit.
            return CreatePoolAwareSpawnPoolForPrefab(obj, UnityObjectPoolAttributes.PoolsSpawnProperties.kDefault);
        }

        private PrefabPoolBase CreateGenericPrefabPool(GameObject prefab, UnityObjectPoolAttributes.PoolsSpawnProperties spawnPoolProperties)
        {
            // A generic pool also records its prefab's renderer states when it is constructed.
            var poolObject = new UnityGameObjectPrefabPool(prefab, spawnPoolProperties, mPoolScene);
            mPrefabPools.Add(prefab, poolObject);
            return poolObject;
        }

        private PrefabPoolBase CreateGenericPrefabPool(GameObject prefab)
        {
            return CreateGenericPrefabPool(prefab, UnityObjectPoolAttributes.PoolsSpawnProperties.kDefault);
        }

        private Transform GetInstanceParentForPoolFromInstancedObjectInternal(Object instance)
        {
            // An instance that is neither a GameObject nor a Component fails this cast with an
            // InvalidCastException.
            var componentTransform = instance is GameObject gameObject ? gameObject.transform : ((Component)instance).transform;
            var instanceParent = componentTransform.parent;
            if (instanceParent == null)
                throw new UnassignedReferenceException($"{nameof(SpawnPoolManager)}.{nameof(GetInstanceParentForPoolFromInstancedObjectInternal)}: Cannot get the instance parent for the pool because the instance parent itself is null!");
            // The parent lookup is wrapped in a profiler sample so its cost shows on its own.
            Profiler.BeginSample("GetComponentInParent");
            var prefabForThis = instanceParent.GetComponentInParent<IPoolAwareScript>();
            Profiler.EndSample();
            if (prefabForThis == null)
                throw new NullReferenceException($"{nameof(SpawnPoolManager)}.{nameof(GetInstanceParentForPoolFromInstancedObjectInternal)}: Cannot despawn object because its parent is not a script that implements the {nameof(IPoolAwareScript)} interface!");
            if (mPrefabPools.TryGetValue(prefabForThis.AuthoredPrefab, out var poolBase))
            {
                // This is the prefab's transform, which the pool sets as InstanceParent when it is
                // constructed.
                return poolBase.InstanceParent;
            }
            throw new KeyNotFoundException($"{nameof(SpawnPoolManager)}.{nameof(GetInstanceParentForPoolFromInstancedObjectInternal)}: Failed to find the pool associated with the prefab {instanceParent.name}! Did you forget to pre-emptively create a pool using {nameof(PrewarmPoolAssociatedWithPrefab)}?");
        }

        public IEnumerable<string> GetSpawnPoolPrefabStrings()
        {
            // The method is deferred, so the dictionary is read only as the caller enumerates.
            // Creating a pool during enumeration makes the enumerator throw, and the order follows
            // the dictionary, not creation order.
            foreach (var pool in mPrefabPools)
            {
                yield return pool.Value.PrefabName;
            }
        }
    }
}
