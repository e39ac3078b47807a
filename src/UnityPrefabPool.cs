/*
 * Pools prefabs that carry a pool-aware script of type TPoolableType and forwards each pool stage
 * to that script. The stages are each spawn, activation with or without args, and deactivation
 * before despawn.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Carbon.Core.Unity
{
    public sealed class UnityPrefabPool<TPoolableType> : PrefabPoolBase where TPoolableType : MonoBehaviour, IPoolAwareScript
    {
        // --- Constructors ---
        public UnityPrefabPool(TPoolableType prefab, UnityObjectPoolAttributes.PoolsSpawnProperties spawnPoolProperties, Scene poolScene)
            : base(prefab, spawnPoolProperties, poolScene)
        {
        }

        /// <summary>
        /// The pool parks its instances in the Default spawn pool manager's scene.
        /// </summary>
        public UnityPrefabPool(TPoolableType prefab, UnityObjectPoolAttributes.PoolsSpawnProperties spawnPoolProperties)
            : this(prefab, spawnPoolProperties, SpawnPoolManager.Default.PoolScene)
        {
        }

        // --- Methods ---

        protected override void OnObjectInstanced(UnityEngine.Object instance)
        {
            // Runs on every spawn, recycled instances included. The script receives the pool's
            // InstanceParent, which is the prefab's transform.
            var uobject = instance as TPoolableType;
            uobject.InstanceParent = this.InstanceParent;
            uobject.OnInstanceCreated();
        }

        protected override void PostObjectActivation(UnityEngine.Object instance, object data)
        {
            var uobject = instance as TPoolableType;
            // Called after the instance is placed, positioned and registered as spawned.
            uobject.OnPostActivationStage();
        }

        protected override void PostObjectActivationWithArgs<TArgsType>(UnityEngine.Object instance, TArgsType args, object data)
        {
            // The double cast yields null when the script does not implement the args interface
            // for TArgsType, and that case throws below.
            var instanceAsArgsScript = instance as TPoolableType as IPoolAwareScriptWithArgs<TArgsType>;
            if (null == instanceAsArgsScript)
                throw new ArgumentException($"{nameof(UnityPrefabPool<TPoolableType>)}.{nameof(PostObjectActivationWithArgs)}: args cannot be used with this instance because it does not implement an instance of {nameof(IPoolAwareScriptWithArgs<TArgsType>)}!");

            instanceAsArgsScript.OnPostActivationStage(args);
        }

        protected override void PreObjectDeactivation(UnityEngine.Object instance, object data)
        {
            // Despawn calls this before the instance is reparented to the pool scene and
            // deactivated.
            var uobject = instance as TPoolableType;
            uobject.OnDisableStage();
        }
    }
}
