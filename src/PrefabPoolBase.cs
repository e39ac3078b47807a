using System.Diagnostics;
using System.Runtime;
using Carbon.Core.Collections;
using Carbon.Core.Diagnostics;
using Carbon.Core.Memory;
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

namespace Carbon.Core.Unity
{
    public abstract partial class PrefabPoolBase
    {
        // --- Fields ---

        private PoolSpawnScheduler mSpawnScheduler;
        private PoolDespawnScheduler mDespawnScheduler;

        /// <summary>
        /// The prefab's own transform: an instance placed under it is found by the spawn pool
        /// manager through the prefab's pool-aware script (its AuthoredPrefab).
        /// </summary>
        public Transform InstanceParent = null;
        public readonly string PrefabName = null;
        private Object mPrefabObject;

        // Spawned but waiting to activate
        private readonly BBIHashSet<Object> mSpawnedInstances;

        // Despawned but waiting to deactivate
        private readonly BBIHashSet<Object> mDespawnedInstances;
        private UnityEngine.Transform mPrefabTransform;

        private UnityObjectPoolAttributes.PoolsSpawnProperties mPoolProperties;

        private Scene mPoolScene;
        private int mSpawnCountThisFrame;

        private int mLimitSpamTrySpawn;


        // --- Properties ---
        public int TotalActive => mSpawnedInstances.Count + mDespawnedInstances.Count;
        public int TotalObjects => CacheList.Count;
        public int MaxInstances => mPoolProperties.MaxInstances;

        /// <summary>
        /// The despawned instances parked in the pool scene, ready to be spawned again.
        /// </summary>
        private BBIHashSet<Object> CacheList => mDespawnedInstances;

        public Object PrefabObject
        {
            get => mPrefabObject;
            private set => mPrefabObject = value;
        }

        // --- Constructors ---
        protected PrefabPoolBase(Object prefab, UnityObjectPoolAttributes.PoolsSpawnProperties poolProperties, Scene poolScene)
        {
            PrefabObject = prefab;
            PrefabName = prefab.name;
            mPrefabTransform = GetInstanceTransform(prefab);
            InstanceParent = mPrefabTransform;
            mPoolProperties = poolProperties;
            mPoolScene = poolScene;
            mSpawnedInstances = new BBIHashSet<Object>();
            mDespawnedInstances = new BBIHashSet<Object>();
            mSpawnScheduler = new PoolSpawnScheduler(this);
            mDespawnScheduler = new PoolDespawnScheduler(this);
        }


        /// <summary>
        /// Queues the spawn in the spawn scheduler at Time.time + delay; nothing is instantiated or
        /// taken from the cache until that scheduler fires.
        /// </summary>
        public void SpawnWithDelay(float delay, Vector3 position, Quaternion orientation, object data = null )
        {
            mSpawnScheduler.ScheduleSpawnAt(UnityEngine.Time.time + delay, position, orientation, data);
        }

        public Object Spawn(Vector3 position, Quaternion orientation, object data = null)
        {
            Debug.Log($"{nameof(PrefabPoolBase)}.{nameof(Spawn)} Spawned object...");
            // Returns null when the per-frame rate limit is hit or when no cached instance exists
            // and MaxInstances is already reached.
            var realInstance = TrySpawnObject(position, orientation);

            if (realInstance == null)
                throw new System.NullReferenceException($"{nameof(PrefabPoolBase)}.{nameof(Spawn)}: Failed to get from pool! This usually means that the object was over the MaxInstances threshold for this pool! To bypass this threshold, configure a SpawnProperties for the script type using UnityObjectPoolAttributes! Or you forgot to call PrewarmPoolAssociatedWithPrefab for preallocating!!");

            // The parent is captured here so the debug-only check at the end can assert the
            // activation hooks did not reparent the instance.
            var instanceTransform = GetInstanceTransform(realInstance);
            var instanceParent = instanceTransform.parent;

            // Recorded as spawned before the hooks run, so Contains and TotalActive already count
            // it while OnObjectInstanced executes.
            mSpawnedInstances.Add(realInstance);
            OnObjectInstanced(realInstance);

            // An instance spawned directly is dropped from the spawn scheduler so it is not
            // spawned a second time.
            if (mSpawnScheduler.Contains(realInstance))
                mSpawnScheduler.Remove(realInstance);

            PostObjectActivation(realInstance, data);

            DoDebugParent(realInstance, instanceParent);

            return realInstance;
        }

        public Object SpawnWithArgs<TArgsType>(Vector3 position, Quaternion orientation, TArgsType args, object data = null )
        {
            // This check runs before TrySpawnObject, so a null args takes no instance and no unit
            // of the per-frame spawn budget.
            if (args == null)
                throw new System.ArgumentException($"{nameof(PrefabPoolBase)}.{nameof(Spawn)}: args cannot be null!");

            var realInstance = TrySpawnObject(position, orientation);

            if (realInstance == null)
                throw new System.NullReferenceException($"{nameof(PrefabPoolBase)}.{nameof(Spawn)}: Failed to get from pool! This usually means that the object was over the MaxInstances threshold for this pool! To bypass this threshold, configure a SpawnProperties for the script type using UnityObjectPoolAttributes! Or you forgot to call PrewarmPoolAssociatedWithPrefab for preallocating!!");

            var instanceTransform = GetInstanceTransform(realInstance);
            var instanceParent = instanceTransform.parent;

            mSpawnedInstances.Add(realInstance);
            OnObjectInstanced(realInstance);

            if (mSpawnScheduler.Contains(realInstance))
                mSpawnScheduler.Remove(realInstance);


            PostObjectActivationWithArgs(realInstance, args, data);
            DoDebugParent(realInstance, instanceParent);
            return realInstance;
        }

        /// <summary>
        /// Creates PreloadCount instances without rate limiting, then despawns all of them so they
        /// land in the cache ready for reuse.
        /// </summary>
        public void Prewarm()
        {
            var spawnLimit = mPoolProperties.PreloadCount;

            var pool_depth = UnityObjectPoolManager.KSpawnPoolDepth;

            // The buffer takes the larger of the pool depth and PreloadCount; e.g. depth 16 and
            // PreloadCount 4 allocate 16 slots but fill 4.
            var prewarm_capacity = System.Math.Max(pool_depth, spawnLimit);

            var buffer = new Object[prewarm_capacity];

            for(int index = 0; index < spawnLimit; ++index)
            {
                Debug.Log($"{nameof(PrefabPoolBase)}.{nameof(Prewarm)} TrySpawnObject...");
                var instance = TrySpawnObject(Vector3.zero, Quaternion.identity, false);
                // A pool already at MaxInstances refuses the creation: prewarming stops there and
                // only the instances made so far are despawned.
                if (instance == null)
                {
                    spawnLimit = index;
                    break;
                }
                var instanceTransform = GetInstanceTransform(instance);
                // Instances are parked under the first root object of the pool scene, so that
                // scene must contain at least one root object.
                instanceTransform.SetParent(mPoolScene.GetRootGameObjects()[0].transform);
                SetObjectState(instance, false);
                buffer[index] = instance;
            }

            // Despawning is done in a second pass so each iteration of the first loop creates a
            // new instance instead of recycling the one just made.
            for(int index = 0; index < spawnLimit; ++index)
            {
                Despawn(buffer[index]);
            }
        }

        public void DespawnWithDelay(float delay, Object instance, object data = null)
        {
            // The delay is relative; it is turned into an absolute Time.time timestamp, which is
            // the key the scheduler sorts by. The instance is kept as Despawn names it, so a
            // manual despawn finds and cancels the entry.
            instance = GetPooledObject(instance);
            mDespawnScheduler.ScheduleDespawnAt(UnityEngine.Time.time + delay, instance, data);
        }

        public void Despawn(Object instance, object data = null)
        {
            instance = GetPooledObject(instance);

            // The hooks run while the instance is still active and parented, before it is
            // reparented into the pool scene and disabled.
            OnObjectDespawned(instance);
            PreObjectDeactivation(instance, data);

            RemoveInstance(instance);

            var instanceTransform = GetInstanceTransform(instance);
            instanceTransform.SetParent(mPoolScene.GetRootGameObjects()[0].transform);
            SetObjectState(instance, false);

            mDespawnedInstances.Add(instance, out _);

            // A manual despawn cancels any pending delayed despawn for the same instance by
            // dropping its entries from the schedule.
            if (mDespawnScheduler.Contains(instance))
                mDespawnScheduler.Remove(instance);
        }

        public void DespawnAll()
        {
            // The schedule is cleared first so a delayed despawn cannot fire later for an instance
            // that is despawned here.
            mDespawnScheduler.Clear();
            while (mSpawnedInstances.TryPop(out var instance))
            {
                Despawn(instance);
            }
        }

        public void Update()
        {
            // Resetting at the start of the pool's update makes MaxSpawnsPerFrame a budget per
            // Update call.
            mSpawnCountThisFrame = 0;

            // Delayed spawns that are due go first and count against this update's budget.
            mSpawnScheduler.Iterate();

            foreach(var instance in mSpawnedInstances)
            {
                OnObjectActivatedQueue(instance);
            }

            // Drains every bucket whose timestamp is at or before the current Time.time, so
            // several overdue buckets can be handled in one frame.
            while(mDespawnScheduler.HasNext())
            {
                mDespawnScheduler.Iterate();
            }
        }

        public bool Contains(Object instance)
        {
            instance = GetPooledObject(instance);
            return mDespawnedInstances.Contains(instance)
                || mSpawnedInstances.Contains(instance);
        }

        public void Clear()
        {
            // Assume that any objects that are queued for spawn/despawn, but not yet active/despawned have been cleared already
            ClearCacheList();
            mDespawnedInstances.Clear();
            mSpawnedInstances.Clear();
            mDespawnScheduler.Clear();
        }

        /// <summary>
        /// Spawns one instance for the spawn scheduler at the origin (the scheduler places it);
        /// null when the rate limit or MaxInstances refuses it.
        /// </summary>
        internal GameObject GetClone()
        {
            var realInstance = TrySpawnObject(Vector3.zero, Quaternion.identity);
            if (realInstance == null)
                return null;

            mSpawnedInstances.Add(realInstance);
            OnObjectInstanced(realInstance);
            PostObjectActivation(realInstance, null);
            return GetInstanceTransform(realInstance).gameObject;
        }

        protected virtual void OnObjectInstanced(Object instance) {}

        protected virtual void OnObjectDespawned(Object instance) {}

        protected virtual void PostObjectActivation(Object instance, object data) {}

        protected virtual void PostObjectActivationWithArgs<TArgsType>(UnityEngine.Object instance, TArgsType args, object data) {}

        protected virtual void PreObjectDeactivation(Object instance, object data) {}

        /// <summary>
        /// Activates a spawned instance that is still inactive, e.g. one cloned while its prefab
        /// was switched off by SpawnPoolManager's DisablePrefabScope.
        /// </summary>
        private static void OnObjectActivatedQueue(Object instance)
        {
            SetObjectState(instance, true);
        }

        private Object TryTakeFromPoolCache()
        {
            return CacheList.TryPop(out var instance) ? instance : null;
        }

        private void RemoveInstance(Object instance)
        {
            mSpawnedInstances.Remove(instance);
        }

        /// <summary>
        /// Destroys every instance parked in the pool.
        /// </summary>
        private void ClearCacheList()
        {
            foreach (var instance in CacheList)
            {
                DestroyObject(GetInstanceTransform(instance).gameObject);
            }
            CacheList.Clear();
        }

        /// <summary>
        /// A GameObject handed to a pool of scripts (SpawnPoolManager's DespawnObject and Despawn
        /// pass one) stands for its script of the prefab's type, when it has one.
        /// </summary>
        private Object GetPooledObject(Object instance)
        {
            if (instance is GameObject gameObject && PrefabObject is Component)
            {
                var script = gameObject.GetComponent(PrefabObject.GetType());
                if (script != null)
                    return script;
            }
            return instance;
        }

        private UnityEngine.Object TrySpawnObject(Vector3 position, Quaternion orientation, bool useRateLimiting = true)
        {
            {
                // Rate limiting applies only when MaxSpawnsPerFrame is not kNoLimitValue; e.g.
                // with a limit of 3, the fourth call in one frame returns null.
                if (useRateLimiting && mPoolProperties.MaxSpawnsPerFrame != UnityObjectPoolAttributes.PoolsSpawnProperties.kNoLimitValue && mSpawnCountThisFrame >= mPoolProperties.MaxSpawnsPerFrame)
                {
                    // Logs the first refusal and then one in every 150, so a hit limit does not
                    // flood the log.
                    if (mLimitSpamTrySpawn++ % 150 == 0)
                    {
                        Debug.Log($"[Carbon] Could not spawn new instance of {PrefabName} because the rate limiter has been hit.");
                    }
                    return null;
                }

                if (useRateLimiting)
                    ++mSpawnCountThisFrame;

                var instance = TryTakeFromPoolCache();
                if (instance == null)
                {
                    Debug.Log($"TryTakeFromPool ris null, spawning a new instance of ...");
                    // Only newly created instances count against MaxInstances; e.g. with
                    // MaxInstances 5 and TotalActive 5, a sixth creation returns null.
                    if (mPoolProperties.MaxInstances != UnityObjectPoolAttributes.PoolsSpawnProperties.kNoLimitValue && TotalActive + 1 > mPoolProperties.MaxInstances)
                    {
                        return null;
                    }

                    var newInstance = UnityEngine.GameObject.Instantiate(PrefabObject, position, orientation);
                    // A pool-aware script learns which pool made it.
                    (newInstance as IPoolAwareScript)?.OnInstantiated(this);

                    Debug.Log($"new instance of ({newInstance})");

                    return newInstance;
                }

                else
                {
                    Debug.Log($"TryTakeFromPool no ris null, spawning a recycled instance of ...");
                    var instanceTransform = GetInstanceTransform(instance);
                    // Unparents the instance from the pool scene container, keeping local values,
                    // before activating it and moving it to the requested pose.
                    instanceTransform.SetParent(null, false);
                    SetObjectState(instance, true);
                    instanceTransform.position = position;
                    instanceTransform.rotation = orientation;
                    return instance;
                }
            }
        }

        private static Transform GetInstanceTransform(Object obj)
        {
            Transform instanceTransform;

            if (obj is UnityEngine.GameObject gameObject)
                instanceTransform = gameObject.transform;
            else
            if (obj is UnityEngine.Component component)
                instanceTransform = component.transform;
            else
                throw new System.ArgumentException($"{nameof(PrefabPoolBase)}.{nameof(GetInstanceTransform)}: Expected instance to be of Type {nameof(GameObject)} or {nameof(Component)} but got {obj.GetType().Name}");

            return instanceTransform;
        }

        private static void SetObjectState(Object obj, bool active)
        {
            if(obj is UnityEngine.GameObject gameObject)
                gameObject.SetActive(active);
            else
            if (obj is UnityEngine.Component component)
                component.gameObject.SetActive(active);
            else
                throw new System.ArgumentException($"{nameof(PrefabPoolBase)}.{nameof(SetObjectState)}: Expected instance to be of Type {nameof(GameObject)} or {nameof(Component)} but got {obj.GetType().Name}");
        }

        private static void DestroyObject(Object obj)
        {
            // Object.Destroy is only allowed in play mode; DestroyImmediate is used otherwise.
            if(Application.isPlaying)
                Object.Destroy(obj);
            else
                Object.DestroyImmediate(obj);
        }

        /// <summary>
        /// Compiled away outside DEBUG builds, so the assertion adds no cost in release builds.
        /// </summary>
        [Conditional("DEBUG")]
        private static void DoDebugParent(Object instance, Transform instanceParent)
        {
            if(instance is UnityEngine.Component component)
                Debug.Assert(component.transform.parent == instanceParent);
            else
            if (instance is UnityEngine.GameObject gameObject)
                Debug.Assert(gameObject.transform.parent == instanceParent);
        }
    }
}
