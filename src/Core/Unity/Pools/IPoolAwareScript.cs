using UnityEngine;

namespace Carbon.Core.Unity
{
    /// <summary>
    /// A script on a pooled prefab. The pools call the stage hooks and set InstanceParent; the
    /// spawn pool manager finds an instance's pool through AuthoredPrefab; the script keeps the
    /// pool it came from and hears when it is instantiated, spawned and despawned.
    /// </summary>
    public interface IPoolAwareScript
    {
        /// <summary>
        /// The pool's instance parent (its prefab's transform), copied in by the pool when the
        /// instance is spawned.
        /// </summary>
        Transform InstanceParent { get; set; }

        /// <summary>
        /// The prefab this instance was made from (the key of its pool in the spawn pool manager),
        /// or the script itself when no pool made it, as on the prefab. The spawn pool manager
        /// reads it on the first pool-aware script above a despawned instance.
        /// </summary>
        Object AuthoredPrefab { get; }

        /// <summary>
        /// The pool this instance belongs to, or null when it was not made by a pool.
        /// </summary>
        PrefabPoolBase SpawnedFromPool { get; }

        /// <summary>
        /// Called by the pool each time the instance is spawned, before activation completes.
        /// </summary>
        void OnInstanceCreated();

        /// <summary>
        /// Called by the pool right after the spawn; a new clone made while its prefab was switched
        /// off is still inactive until the pool's next update.
        /// </summary>
        void OnPostActivationStage();

        /// <summary>
        /// Called by the pool before the despawned instance is deactivated.
        /// </summary>
        void OnDisableStage();

        /// <summary>
        /// The instance was made; fromPool is the pool that made it (the pool calls this when it
        /// clones the prefab), or null.
        /// </summary>
        void OnInstantiated(PrefabPoolBase fromPool);

        /// <summary>
        /// The instance was spawned, with the spawn's data.
        /// </summary>
        void OnSpawned(object data);

        /// <summary>
        /// The instance was despawned, with the despawn's data.
        /// </summary>
        void OnDespawned(object data);
    }

    /// <summary>
    /// A pool-aware script that is spawned with arguments of type T.
    /// </summary>
    public interface IPoolAwareScriptWithArgs<T> : IPoolAwareScript
    {
        /// <summary>
        /// Called by the pool right after the spawn with args, as OnPostActivationStage().
        /// </summary>
        void OnPostActivationStage(T args);

        /// <summary>
        /// The instance was spawned with args and the spawn's data.
        /// </summary>
        void OnSpawned(T args, object data);
    }
}
