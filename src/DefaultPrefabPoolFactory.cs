/*
 * Chooses a pool implementation by prefab kind: a pool-aware script prefab gets a typed
 * UnityPrefabPool, a plain GameObject prefab gets a UnityGameObjectPrefabPool, and both receive
 * the spawn properties unchanged.
 */
namespace Carbon.Core.Unity
{
    using UnityEngine;

    public sealed class DefaultPrefabPoolFactory : IPrefabPoolFactory
    {
        /// <summary>
        /// Constraint requires a MonoBehaviour that is also pool-aware, as UnityPrefabPool does.
        /// </summary>
        public PrefabPoolBase CreatePrefabPoolFor<TPoolableType>(TPoolableType prefab, UnityObjectPoolAttributes.PoolsSpawnProperties spawnPoolProperties)
            where TPoolableType : MonoBehaviour, IPoolAwareScript
        {
            // Only callable when the prefab's type satisfies both constraints, so a GameObject
            // argument resolves to the other overload.
            return new UnityPrefabPool<TPoolableType>(prefab, spawnPoolProperties);
        }


        public PrefabPoolBase CreatePrefabPoolFor(GameObject prefab, UnityObjectPoolAttributes.PoolsSpawnProperties spawnPoolProperties)
        {
            return new UnityGameObjectPrefabPool(prefab, spawnPoolProperties);
        }
    }
}
