using UnityEngine;

namespace Carbon.Core.Unity
{
    /// <summary>
    /// Makes the pool for a prefab: a typed pool for a pool-aware script prefab, a GameObject pool
    /// for a plain GameObject prefab.
    /// </summary>
    public interface IPrefabPoolFactory
    {
        PrefabPoolBase CreatePrefabPoolFor<TPoolableType>(TPoolableType prefab, UnityObjectPoolAttributes.PoolsSpawnProperties spawnPoolProperties)
            where TPoolableType : MonoBehaviour, IPoolAwareScript;

        PrefabPoolBase CreatePrefabPoolFor(GameObject prefab, UnityObjectPoolAttributes.PoolsSpawnProperties spawnPoolProperties);
    }
}
