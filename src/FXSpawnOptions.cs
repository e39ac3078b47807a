using System.Runtime.CompilerServices;
using UnityEngine;
using Carbon.Core.Grid;

namespace Carbon.Core.Unity
{
    /// <summary>
    /// Options for spawning an effect
    /// </summary>
    public struct FXSpawnOptions
    {
        /// <summary>
        /// PrefabDefaultValue keeps the prefab's own transform value for that part.
        /// </summary>
        public enum TransformOption
        {
            Absolute,
            Offset,
            PrefabDefaultValue
        }

        /// <summary>
        /// Copy this and change fields, not a zeroed struct; a default struct has black tint, scale
        /// 0 and BoneIndexToBind 0 rather than -1.
        /// </summary>
        public static readonly FXSpawnOptions kDefault;

        //
        // public data
        //
        /// <summary>
        /// Tint the effect instance by color
        /// </summary>
        public Color Tint;

        /// <summary>
        /// Scale to be applied
        /// </summary>
        public float Scale;

        /// <summary>
        /// Position option, either absolute, or an offset
        /// </summary>
        public TransformOption PositionOption;

        /// <summary>
        /// Absolute position in the world or world offset to apply to position
        /// </summary>
        public Vector3 Position;

        /// <summary>
        /// Rotation option, either absolute or an offset
        /// </summary>
        public TransformOption RotationOption;

        /// <summary>
        /// Absolute rotation in the world or world offset to apply to rotation
        /// </summary>
        public Quaternion Rotation;

        /// <summary>
        /// Manager storage engine
        /// </summary>
        public AssetBundleManager BundleMan;

        /// <summary>
        /// Pool that spawns and despawns the instance; defaults to SpawnPoolManager.Default.
        /// </summary>
        public SpawnPoolManager SpawnPool;

        /// <summary>
        /// LOD level this effect is spawned with. Defines perfect detail setting at which we expect it will be see
        /// </summary>
        public LOD InitialLOD;

        /// <summary>
        /// Some effects have 2 parts. A Start Point, and an EndPoint. EndPoint is the location at which we want
        /// the object to stop at. Things that use TargetHandles, will attach their cameras between the start and the end.
        /// </summary>
        public FXTarget EndPoint;

        /// <summary>
        /// Something that will animate on a animating mesh collider uses this to track what bone we want to target
        /// </summary>
        public int BoneIndexToBind;

        /// <summary>
        /// Skip stealth when applying force fields and stuff like that
        /// </summary>
        public bool IgnoreStealthVisibility;

        /// <summary>
        /// This allows us to tag an FX instance with the contexthook that asset was loaded with so that we can
        /// get the identifier information stored for handling FX things after an FX instance is spawned, I.E:
        /// set a weapon based FXInstance from an Pickup FX instance that spawned the weapon based fx.
        ///
        /// ItldR: pass whatever you loaded the instance with so you can get it to decide how and what it wants to do with
        /// the instance. notifying
        /// - in the previous example, it allowed us to take a pickup's FX instance, ask for its contexthook, which had the weaponid, and apply that to the
        /// FX instance that is spawned.
        /// </summary>
        public AssetContextHook ContextHookSource;

        //
        // Lifecycle
        //
        [MethodImpl(MethodImplOptions.NoInlining)]
        static FXSpawnOptions()
        {
            kDefault = new FXSpawnOptions
            {
                InitialLOD = LOD.VeryHigh,
                Tint = new Color(1, 1, 1, 1),
                Scale = 1,
                PositionOption = TransformOption.Offset,
                RotationOption = TransformOption.Offset,
                Position = new Vector3(0, 0, 0),
                Rotation = Quaternion.identity,
                BoneIndexToBind = -1,
                SpawnPool = SpawnPoolManager.Default
            };
        }
    }
}
