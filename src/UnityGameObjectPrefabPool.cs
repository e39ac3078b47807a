/*
 * Pools plain GameObject prefabs. On each despawn, it sets every renderer in the instance back to
 * the enabled state recorded from the prefab, so renderer changes made while spawned do not carry
 * over to the next spawn.
 */
using System;
using System.Collections.Generic;

namespace Carbon.Core.Unity
{
    public sealed class UnityGameObjectPrefabPool : PrefabPoolBase
    {
        // --- Constants ---
        private const int kExpectedRenderers = 10;

        // -- Fields ---
        private List<bool> mInitialRendererStates = null;
        /// <summary>
        /// Reused for every renderer query and cleared after each one, so a despawn does not
        /// allocate a new list.
        /// </summary>
        private readonly List<UnityEngine.Renderer> mRenderersScratchpad = new(kExpectedRenderers);

        // --- Constructors ---
        /// <summary>
        /// Records the enabled flag of each of the prefab's renderers, inactive children included.
        /// </summary>
        public UnityGameObjectPrefabPool(UnityEngine.GameObject prefab, UnityObjectPoolAttributes.PoolsSpawnProperties spawnPoolProperties, UnityEngine.SceneManagement.Scene poolScene)
            : base(prefab, spawnPoolProperties, poolScene)
        {
            // Passing true includes inactive children. The order of this list is what the despawn
            // relies on.
            prefab.GetComponentsInChildren(true, mRenderersScratchpad);
            mInitialRendererStates = new List<bool>(mRenderersScratchpad.Count);
            foreach (var renderer in mRenderersScratchpad)
            {
                mInitialRendererStates.Add(renderer.enabled);
            }
            mRenderersScratchpad.Clear();
        }

        /// <summary>
        /// The pool parks its instances in the Default spawn pool manager's scene.
        /// </summary>
        public UnityGameObjectPrefabPool(UnityEngine.GameObject prefab, UnityObjectPoolAttributes.PoolsSpawnProperties spawnPoolProperties)
            : this(prefab, spawnPoolProperties, SpawnPoolManager.Default.PoolScene)
        {
        }

        protected override void PreObjectDeactivation(UnityEngine.Object instance, object data)
        {
            var gameObject = instance as UnityEngine.GameObject;
            // A pool of this kind handles only GameObjects. Anything else throws before any
            // renderer is changed.
            if (null == gameObject)
                throw new ArgumentException($"{nameof(UnityGameObjectPrefabPool)}.{nameof(PreObjectDeactivation)}: Cannot deactivate instance... Expected UnityEngine.GameObject instance but got {instance.GetType().Name}");

            gameObject.GetComponentsInChildren(true, mRenderersScratchpad);
            var index = 0;
            foreach (var renderer in mRenderersScratchpad)
            {
                // Flags are paired by position: the third renderer found on the instance gets the
                // third flag recorded from the prefab. The instance must keep the prefab's
                // renderer hierarchy, because an extra renderer runs past the list and throws.
                renderer.enabled = mInitialRendererStates[index++];
            }
            mRenderersScratchpad.Clear();
        }
    }
}
