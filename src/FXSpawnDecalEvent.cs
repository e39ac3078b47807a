/*
 * On each Spawned event it creates a decal at this component's world position and rotation. The
 * decal is set up from the serialized textures, tiling, tint, emission and specular values. The
 * decal is despawned on the root's Despawned event or when this component is destroyed, and the
 * despawn path then asks the root element to despawn too.
 */
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core.Pooling;
using UnityEngine;

namespace Carbon.Core.Unity
{
    /// <summary>
    /// Bridge/wrapper to spawning decals. This should ONLY be used as part of particle effects. if you want a decal without
    /// anything else, you should create a prefab for it instead.
    /// </summary>
    public sealed class FXSpawnDecalEvent : FXEventBase
    {
        [UnityStreamableAssetTypeProperty(".tga;.png;.jpg", typeof(Texture2D))]
        [SerializeField]
        private StreamableAssetDescriptor m_Diffuse;

        [UnityStreamableAssetTypeProperty(".tga;.png;.jpg", typeof(Texture2D))]
        [SerializeField]
        private StreamableAssetDescriptor m_Bumpmap;

        [UnityStreamableAssetTypeProperty(".tga;.png;.jpg", typeof(Texture2D))]
        [SerializeField]
        private StreamableAssetDescriptor m_Surfacemap;

        [SerializeField]
        private Vector2 m_Tiling;

        [SerializeField]
        private Color m_Tint;

        [SerializeField]
        private float m_EmissionStrength;

        [Range(0, 1)]
        [SerializeField]
        private float m_SpecularPassthrough;

        /// <summary>
        /// Set by OnSpawned and cleared by CleanupDecal.
        /// </summary>
        private DecalControlObject mAssignedDecalControlObject;

        private AssetBundleManager mBundleManager;

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnDestroy()
        {
            CleanupDecal();
        }

        /// <summary>
        /// Left empty: the decal work happens in OnSpawned and OnDespawned, which the base calls
        /// for every Spawned and Despawned event.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnQualifiedEvent(FXElement fromElement, FXElement.FXEvents ev, FXSpawnOptions data)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnSpawned(FXSpawnOptions data)
        {
            TransformData dt = new TransformData();
            dt.Position = transform.position;
            dt.Orientation = transform.rotation;

            // Uses the spawn options' bundle manager. The default options, used for spawns without
            // arguments, leave BundleMan null.
            DecalControlObject control = new DecalControlObject(data.BundleMan, dt);

            control.SetTiling(m_Tiling);
            // Texture slots 0, 1 and 2 take the diffuse, bump and surface maps.
            control.SetTexture(0, m_Diffuse);
            control.SetTexture(1, m_Bumpmap);
            control.SetTexture(2, m_Surfacemap);
            control.SetTint(m_Tint);
            control.SetEmissionStrength(m_EmissionStrength);
            control.SetSpecularPassthrough(m_SpecularPassthrough);

            mBundleManager = data.BundleMan;
            mAssignedDecalControlObject = control;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnDespawned(FXSpawnOptions data)
        {
            CleanupDecal();
            // Runs while the root is still posting its own Despawned event, and asks the root to
            // despawn as well.
            RootFXElement.Despawn();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CleanupDecal()
        {
            // The null check lets cleanup run more than once: OnDestroy after a despawn finds
            // nothing to do.
            if (mAssignedDecalControlObject != null)
            {
                // drop reference to the control object.
                mAssignedDecalControlObject.Despawn();
                mAssignedDecalControlObject = null;

                mBundleManager = null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnDrawGizmosSelected()
        {
        }
    }
}
