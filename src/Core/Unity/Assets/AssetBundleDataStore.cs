using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Carbon.Core.Unity
{
    /// <summary>
    /// The bundle manifest: what each bundle holds and which bundles it depends on, read from
    /// bundles_manifest.json in the manifest folder. The file is a JSON array with one object per
    /// bundle, its paths relative to the player's data folder:
    /// [ { "BundlePath": "Bundles/props", "AssetPaths": [ "Assets/Props/Crate.prefab" ],
    ///     "ScenePaths": [], "DirectDependencies": [ "Bundles/shared" ] } ]
    /// A player without a manifest file has no bundles.
    /// </summary>
    public sealed class AssetBundleDataStore
    {
        /// <summary>
        /// One bundle of the manifest.
        /// </summary>
        public sealed class BundleNode
        {
            public string BundlePath { get; set; }
            public string[] AssetPaths { get; set; }
            public string[] ScenePaths { get; set; }
            public string[] DirectDependencies { get; set; }
        }

        // --- Fields ---
        private readonly Dictionary<string, BundleNode> mBundleNodes = new Dictionary<string, BundleNode>();

        /// <summary>
        /// The bundles by bundle path; a later entry with the same path replaces an earlier one.
        /// </summary>
        public IReadOnlyDictionary<string, BundleNode> BundleNodes => mBundleNodes;

        /// <summary>
        /// Reads the manifest file again and replaces the nodes with its bundles.
        /// </summary>
        public void Initialize()
        {
            var manifestPath = Path.Combine(AssetBundleManager.kAssetBundleManifestFolder, AssetBundleManager.kBundleManifestFileName);
            mBundleNodes.Clear();
            if (!File.Exists(manifestPath))
            {
                return;
            }

            var nodes = JsonSerializer.Deserialize<List<BundleNode>>(File.ReadAllText(manifestPath));
            foreach (var node in nodes)
            {
                mBundleNodes[node.BundlePath] = node;
            }
        }
    }
}
