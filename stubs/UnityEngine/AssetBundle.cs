// Stand-in for the Unity engine (not Unity's code): AssetBundle and its requests. A bundle file is the stand-in's own plain format:
// a zip whose entries are the assets, named by asset path ("assets/art/foo.prefab"); entries ending ".unity" are scenes.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        private static readonly List<AssetBundle> sLoaded = new List<AssetBundle>();

        private readonly string mFullPath;
        private readonly List<string> mAssetNames = new List<string>();
        private readonly Dictionary<string, byte[]> mContents = new Dictionary<string, byte[]>();
        // The object made from each asset, so loading it again gives the same object.
        private readonly Dictionary<string, Object> mLoadedObjects = new Dictionary<string, Object>();

        // Named as it was built: its path under the data folder, as the manifest lists it.
        private AssetBundle(string path)
        {
            name = Path.GetRelativePath(Application.dataPath, path).Replace('\\', '/');
            mFullPath = Path.GetFullPath(path);
            using (var archive = ZipFile.OpenRead(path))
            {
                foreach (var entry in archive.Entries)
                {
                    if (entry.Name.Length == 0)
                    {
                        continue;
                    }
                    using (var stream = entry.Open())
                    using (var memory = new MemoryStream())
                    {
                        stream.CopyTo(memory);
                        mContents[entry.FullName] = memory.ToArray();
                    }
                    if (!entry.FullName.EndsWith(".unity", StringComparison.OrdinalIgnoreCase))
                    {
                        mAssetNames.Add(entry.FullName);
                    }
                }
            }
        }

        // Null, with an error logged, when the file cannot be read or is already loaded.
        public static AssetBundle LoadFromFile(string path)
        {
            if (sLoaded.Exists(b => b.mFullPath == Path.GetFullPath(path)))
            {
                Debug.LogError("The AssetBundle '" + path + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            if (!File.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            AssetBundle bundle;
            try
            {
                bundle = new AssetBundle(path);
            }
            catch (InvalidDataException)
            {
                Debug.LogError("Failed to read data for the AssetBundle '" + path + "'.");
                return null;
            }
            sLoaded.Add(bundle);
            return bundle;
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            AssetBundleCreateRequest request = null;
            request = new AssetBundleCreateRequest(() => request.mAssetBundle = LoadFromFile(path));
            return request;
        }

        public Object LoadAsset(string name)
        {
            return LoadAsset(name, typeof(Object));
        }

        // Found by full path, else by file name with or without extension, ignoring case; null
        // when there is no such asset or it is not of the type.
        public Object LoadAsset(string name, Type type)
        {
            var assetName = mAssetNames.Find(n => n.Equals(name, StringComparison.OrdinalIgnoreCase))
                ?? mAssetNames.Find(n => Path.GetFileName(n).Equals(name, StringComparison.OrdinalIgnoreCase)
                                         || Path.GetFileNameWithoutExtension(n).Equals(name, StringComparison.OrdinalIgnoreCase));
            if (assetName == null)
            {
                return null;
            }
            var asset = GetOrCreateObject(assetName);
            return type.IsInstanceOfType(asset) ? asset : null;
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return (T)LoadAsset(name, typeof(T));
        }

        public AssetBundleRequest LoadAssetAsync(string name)
        {
            AssetBundleRequest request = null;
            request = new AssetBundleRequest(() =>
            {
                var asset = LoadAsset(name);
                request.mAsset = asset;
                request.mAllAssets = asset != null ? new[] { asset } : new Object[0];
            });
            return request;
        }

        // Every asset, in the bundle's order.
        public AssetBundleRequest LoadAllAssetsAsync()
        {
            AssetBundleRequest request = null;
            request = new AssetBundleRequest(() =>
            {
                request.mAllAssets = mAssetNames.ConvertAll(GetOrCreateObject).ToArray();
                request.mAsset = request.mAllAssets.Length > 0 ? request.mAllAssets[0] : null;
            });
            return request;
        }

        // The bundle goes; with true, so does every object loaded from it.
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
            {
                foreach (var asset in mLoadedObjects.Values)
                {
                    DestroyImmediate(asset);
                }
            }
            StandInDestroy();
        }

        internal override void StandInDestroy()
        {
            sLoaded.Remove(this);
            base.StandInDestroy();
        }

        internal static void StandInReset()
        {
            foreach (var bundle in sLoaded.ToArray())
            {
                bundle.Unload(true);
            }
        }

        // By extension: .prefab a GameObject, an image a Texture2D of the image's size, .mat a
        // Material whose shader is named by the entry's text, anything else a TextAsset.
        private Object GetOrCreateObject(string assetName)
        {
            if (mLoadedObjects.TryGetValue(assetName, out var loaded) && loaded != null)
            {
                return loaded;
            }
            var bytes = mContents[assetName];
            var objectName = Path.GetFileNameWithoutExtension(assetName);
            Object asset;
            switch (Path.GetExtension(assetName).ToLowerInvariant())
            {
                case ".prefab":
                    asset = GameObject.StandInCreateAsset(objectName);
                    break;
                case ".png":
                case ".jpg":
                case ".tga":
                case ".dds":
                    var size = ImageSize(Path.GetExtension(assetName).ToLowerInvariant(), bytes);
                    asset = new Texture2D(size.Item1, size.Item2) { name = objectName };
                    break;
                case ".mat":
                    var shaderName = Encoding.UTF8.GetString(bytes).Trim();
                    asset = new Material(Shader.Find(shaderName.Length > 0 ? shaderName : "Standard")) { name = objectName };
                    break;
                default:
                    asset = new TextAsset(Encoding.UTF8.GetString(bytes)) { name = objectName };
                    break;
            }
            mLoadedObjects[assetName] = asset;
            return asset;
        }

        // Width and height from the image header; 0 x 0 when it cannot be read.
        private static Tuple<int, int> ImageSize(string extension, byte[] b)
        {
            if (extension == ".png" && b.Length >= 24)
            {
                return Tuple.Create(BinaryPrimitives.ReadInt32BigEndian(b.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(b.AsSpan(20)));
            }
            if (extension == ".tga" && b.Length >= 16)
            {
                return Tuple.Create((int)BinaryPrimitives.ReadUInt16LittleEndian(b.AsSpan(12)), (int)BinaryPrimitives.ReadUInt16LittleEndian(b.AsSpan(14)));
            }
            if (extension == ".dds" && b.Length >= 20)
            {
                return Tuple.Create(BinaryPrimitives.ReadInt32LittleEndian(b.AsSpan(16)), BinaryPrimitives.ReadInt32LittleEndian(b.AsSpan(12)));
            }
            if (extension == ".jpg")
            {
                // Walks the segments to the start-of-frame marker (0xFFC0 to 0xFFC3).
                for (int i = 2; i + 9 < b.Length && b[i] == 0xFF; i += 2 + BinaryPrimitives.ReadUInt16BigEndian(b.AsSpan(i + 2)))
                {
                    if (b[i + 1] >= 0xC0 && b[i + 1] <= 0xC3)
                    {
                        return Tuple.Create((int)BinaryPrimitives.ReadUInt16BigEndian(b.AsSpan(i + 7)), (int)BinaryPrimitives.ReadUInt16BigEndian(b.AsSpan(i + 5)));
                    }
                }
            }
            return Tuple.Create(0, 0);
        }
    }

    public sealed class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundle mAssetBundle;

        internal AssetBundleCreateRequest(Action work) : base(work)
        {
        }

        // Read before the request is done, it loads the bundle at once.
        public AssetBundle assetBundle
        {
            get
            {
                StandInComplete();
                return mAssetBundle;
            }
        }
    }

    public sealed class AssetBundleRequest : AsyncOperation
    {
        internal Object mAsset;
        internal Object[] mAllAssets;

        internal AssetBundleRequest(Action work) : base(work)
        {
        }

        // Read before the request is done, these load the assets at once.
        public Object asset
        {
            get
            {
                StandInComplete();
                return mAsset;
            }
        }

        public Object[] allAssets
        {
            get
            {
                StandInComplete();
                return mAllAssets;
            }
        }
    }
}
