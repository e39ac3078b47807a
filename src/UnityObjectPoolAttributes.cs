/*
 * Describes a pooled asset: the streamable asset, its target among four pools, and the spawn
 * limits a pool for it uses. PoolsSpawnProperties is the value the pools read. PrefabPoolBase
 * checks MaxInstances and MaxSpawnsPerFrame against kNoLimitValue, and Prewarm reads PreloadCount.
 */
using System.Runtime.InteropServices;
using Carbon.Attributes;

namespace Carbon.Core.Unity
{
    [AttributeTypeAttribute]
    public sealed class UnityObjectPoolAttributes : ObjectBase
    {
        // --- Types ---
        public enum TargetPool { FX, HUD, Minimap, Models }

        /// <summary>
        /// Sequential layout keeps the three ints in declared order in memory.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct PoolsSpawnProperties
        {
            // --- Constants ---
            public const int kNoLimitValue = -1;

            // --- Fields ---
            private int mMaxInstances;
            /// <summary>
            /// Prewarm spawns up to this many instances without rate limiting, and zero prewarms
            /// nothing.
            /// </summary>
            private int mPreloadCount;
            /// <summary>
            /// Counted per pool between two Update calls. Prewarming does not count toward it, but
            /// delayed spawns that fire do.
            /// </summary>
            private int mMaxSpawnsPerFrame;

            // --- Static Properties ---
            public static readonly PoolsSpawnProperties kDefault = new PoolsSpawnProperties()
            {
                PreloadCount = 1,
                MaxInstances = kNoLimitValue,
                MaxSpawnsPerFrame = kNoLimitValue
            };

            // --- Properties ---
            [property: PropertyMetadata(
                true,
                "Maximum Instances",
                "Spawn pool",
                "The maximum number of instances which will be spawned for this pool")]
            public int MaxInstances
            {
                // Checked only when no parked instance is available. With a limit of 3 and three
                // instances already tracked, 3 + 1 > 3 refuses a new one.
                get => mMaxInstances;
                set => mMaxInstances = value;
            }

            [property: PropertyMetadata(
                true,
                "Preloaded Instances",
                "Spawn pool",
                "The number of instances to preload")]
            public int PreloadCount
            {
                get => mPreloadCount;
                set => mPreloadCount = value;
            }

            [property: PropertyMetadata(
                true,
                "Max spawns per frame",
                "Spawn pool",
                "The maxmimum number of instances which can be spawned in a given frame")]
            public int MaxSpawnsPerFrame
            {
                get => mMaxSpawnsPerFrame;
                set => mMaxSpawnsPerFrame = value;
            }
        }

        // --- Fields ---

        private StreamableAssetDescriptor mUnityAsset;
        private TargetPool mTarget;

        private PoolsSpawnProperties mSpawnProperties = PoolsSpawnProperties.kDefault;

        // --- Properties ---
        [StreamableAssetTypeProperty]
        public StreamableAssetDescriptor UnityAsset
        {
            get => mUnityAsset;
            set => this.SetPropertyFast(ref mUnityAsset, value);
        }

        public TargetPool Target
        {
            get => mTarget;
            set => this.SetPropertyFast(ref mTarget, value);
        }

        /// <summary>
        /// The struct comes back as a copy. To change one limit, read it, edit the copy and assign
        /// the copy back.
        /// </summary>
        public PoolsSpawnProperties SpawnProperties
        {
            get => mSpawnProperties;
            set => this.SetPropertyFast(ref mSpawnProperties, value);
        }
    }
}
