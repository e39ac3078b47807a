/*
 * These tests write a JSON manifest and zip bundle files, then boot. They exercise
 * AssetBundleManager through blocking and async loads of bundles and assets, unloads, group
 * preloads and the static asset-kind checks. Async work is finished by advancing frames with
 * StandInPlayer, so each test's frame counts are part of what it expects. ErrorLog replaces
 * Debug.unityLogger's handler and keeps the logged errors, so tests can assert that a message was
 * or was not logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text.Json;
using Carbon.Attributes;
using UnityEngine;
using Xunit;
using Types = Carbon.Attributes.UnityStreamableAssetTypePropertyAttribute.Types;

namespace Carbon.Core.Unity.Tests
{
    public class BundleTests
    {
        private const string kProps = "Bundles/props";
        private const string kFx = "Bundles/fx";
        /// <summary>
        /// This path is in the manifest, but BootWithBundles writes no file for it, so loading it
        /// fails.
        /// </summary>
        private const string kMissing = "Bundles/missing";
        private const string kCrate = "Assets/Props/Crate.prefab";
        /// <summary>
        /// The type descriptor for a .txt asset loaded as a TextAsset.
        /// </summary>
        private static readonly UnityStreamableAssetTypePropertyAttribute kText = new UnityStreamableAssetTypePropertyAttribute(".txt", typeof(TextAsset));

        /// <summary>
        /// Keeps only LogType.Error messages, formatted with string.Format, and the message of each
        /// logged exception.
        /// </summary>
        private sealed class ErrorLog : ILogHandler
        {
            public readonly List<string> Errors = new List<string>();

            public void LogFormat(LogType logType, UnityEngine.Object context, string format, params object[] args)
            {
                if (logType == LogType.Error)
                {
                    Errors.Add(string.Format(format, args));
                }
            }

            public void LogException(Exception exception, UnityEngine.Object context)
            {
                Errors.Add(exception.Message);
            }
        }

        // Test data: the manifest and the bundle files (zips whose entries are the assets) where
        // the player looks, written before the start reads the manifest. "Bundles/missing" has no
        // file; q0..q9 fill the ten load slots.
        private static AssetBundleManager BootWithBundles()
        {
            // Maps each bundle path to its asset paths. Tests look bundles up by path, so the keys
            // must match the constants above.
            var bundles = new Dictionary<string, string[]>
            {
                [kProps] = new[] { kCrate, "Assets/Props/Note.txt" },
                [kFx] = new[] { "Assets/FX/Spark.txt" },
            };
            for (int i = 0; i < 10; i++)
            {
                bundles["Bundles/q" + i] = new[] { "Assets/Q/q" + i + ".txt" };
            }

            // kMissing goes into the manifest with empty arrays but is left out of the bundles
            // loop, so it gets a node and no file.
            var nodes = new List<AssetBundleDataStore.BundleNode>
            {
                new AssetBundleDataStore.BundleNode { BundlePath = kMissing, AssetPaths = new string[0], ScenePaths = new string[0], DirectDependencies = new string[0] },
            };
            foreach (var bundle in bundles)
            {
                nodes.Add(new AssetBundleDataStore.BundleNode { BundlePath = bundle.Key, AssetPaths = bundle.Value, ScenePaths = new string[0], DirectDependencies = new string[0] });
                var file = AssetBundleLoaderContainer.BundleFilePath(bundle.Key);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                // ZipArchiveMode.Create opens the file as a new file and fails if it already
                // exists, so any file left by an earlier run is deleted first. File.Delete does
                // nothing when there is no file.
                File.Delete(file);
                using (var zip = ZipFile.Open(file, ZipArchiveMode.Create))
                {
                    foreach (var asset in bundle.Value)
                    {
                        // Each entry holds its own asset path as text, which is why tests compare
                        // TextAsset.text with the path, for example "Assets/FX/Spark.txt".
                        using (var writer = new StreamWriter(zip.CreateEntry(asset).Open()))
                        {
                            writer.Write(asset);
                        }
                    }
                }
            }

            Directory.CreateDirectory(AssetBundleManager.kAssetBundleManifestFolder);
            File.WriteAllText(Path.Combine(AssetBundleManager.kAssetBundleManifestFolder, AssetBundleManager.kBundleManifestFileName),
                              JsonSerializer.Serialize(nodes));
            return TestSupport.Boot().AssetBundleManager;
        }

        /// <summary>
        /// Builds a descriptor whose guid comes from AssetGuidLookup for the path. type is either a
        /// Types value or a UnityStreamableAssetTypePropertyAttribute such as kText.
        /// </summary>
        private static StreamableAssetDescriptor Desc(string bundlePath, string assetPath, object type)
        {
            return new StreamableAssetDescriptor
            {
                bundlePath = bundlePath,
                assetGuid = AssetGuidLookup.AssetPathToGuid(assetPath),
                propertyName = "Asset",
                propertyValueType = type
            };
        }

        [Fact]
        public void BlockingBundleLoadReturnsTheLoadedBundle()
        {
            var manager = BootWithBundles();

            var bundle = manager.LoadBundleBlocking(kProps, default);

            Assert.True(bundle != null);
            Assert.True(manager.IsBundleLoaded(kProps));
            // Once the bundle is loaded, an async request is expected to answer at once, with the
            // same AssetBundle object that the blocking call returned.
            Assert.Same(bundle, manager.LoadBundleAsync(kProps, default).InstantResult);
        }

        [Fact]
        public void AsyncBundleLoadResolvesInALaterFrameThroughTheQueue()
        {
            var manager = BootWithBundles();
            AssetBundle loaded = null;

            // The load is expected to report as in progress at once, to have no result after one
            // frame and to resolve in the second frame.
            manager.LoadBundleAsync(kFx, default).Then(bundle => loaded = bundle);
            Assert.True(manager.IsBundleLoading(kFx));
            Assert.True(manager.IsLoadingAssets);
            StandInPlayer.RunFrame();
            Assert.True(loaded == null);
            StandInPlayer.RunFrame();

            Assert.True(loaded != null);
            Assert.True(manager.IsBundleLoaded(kFx));
        }

        [Fact]
        public void AtMostTenBundleLoadsRunAtOnce()
        {
            var manager = BootWithBundles();
            // Ten loads fill the slots, so kFx, the eleventh, has to wait in the queue.
            for (int i = 0; i < 10; i++)
            {
                manager.LoadBundleAsync("Bundles/q" + i, default);
            }
            manager.LoadBundleAsync(kFx, default);

            // After two frames the ten queued loads are done and kFx is still waiting. One more
            // frame finishes it and empties the queue.
            StandInPlayer.RunFrames(2);
            Assert.True(manager.IsBundleLoaded("Bundles/q9"));
            Assert.False(manager.IsBundleLoaded(kFx));
            StandInPlayer.RunFrame();

            Assert.True(manager.IsBundleLoaded(kFx));
            Assert.False(manager.IsLoadingAssets);
        }

        [Fact]
        public void AssetLoadsByDescriptorBlockingAndAsync()
        {
            var manager = BootWithBundles();

            // The GameObject's name is expected to be the file name without folder or extension,
            // "Crate".
            var crate = manager.LoadAssetBlocking<GameObject>(Desc(kProps, kCrate, Types.GameObject));
            UnityEngine.Object spark = null;
            int calls = 0;
            // The call returns true when the request is accepted, and the callback must run
            // exactly once within three frames.
            Assert.True(manager.LoadAssetAsync<TextAsset>(Desc(kFx, "Assets/FX/Spark.txt", kText), (desc, asset) => { calls++; spark = asset; }));
            StandInPlayer.RunFrames(3);

            Assert.Equal("Crate", crate.name);
            Assert.Equal(1, calls);
            Assert.Equal("Assets/FX/Spark.txt", ((TextAsset)spark).text);
        }

        [Fact]
        public void MissingAssetBadDescriptorAndUnknownBundleFail()
        {
            var manager = BootWithBundles();
            var log = new ErrorLog();
            Debug.unityLogger.logHandler = log;
            bool called = false;
            UnityEngine.Object asyncAsset = null;

            var missing = Desc(kProps, "Assets/Props/Nothing.prefab", Types.GameObject);
            // An asset path that is not in the bundle gives null from a blocking load. The async
            // callback still runs, with a null asset.
            Assert.True(manager.LoadAssetBlocking<GameObject>(missing) == null);
            manager.LoadAssetAsync<GameObject>(missing, (desc, asset) => { called = true; asyncAsset = asset; });
            StandInPlayer.RunFrame();
            Assert.True(called && asyncAsset == null);

            // The descriptor built from an empty path is expected to return null and to log the
            // invalid-guid error.
            Assert.Null(manager.LoadAssetBlocking<GameObject>(Desc(kProps, "", Types.GameObject)));
            Assert.Contains("Request to load asset has invalid guid", log.Errors);
            // A bundle path that is not in the manifest throws rather than returning null.
            Assert.Throws<KeyNotFoundException>(() => manager.LoadBundleBlocking("Bundles/unknown", default));
        }

        [Fact]
        public void UnloadedBundleStaysUnloadedAndKeepsItsAssetsUnlessAsked()
        {
            var manager = BootWithBundles();
            var crateDesc = Desc(kProps, kCrate, Types.GameObject);
            manager.LoadBundleBlocking(kProps, default);
            var crate = manager.LoadAssetBlocking<GameObject>(crateDesc);
            Assert.True(manager.LoadAllAssetsAsync(kProps));

            // With false the bundle is unloaded, but an asset already loaded from it stays alive.
            manager.UnloadBundle(kProps, false);
            StandInPlayer.RunFrames(2);
            Assert.False(manager.IsBundleLoaded(kProps));
            Assert.True(crate != null);

            // After a blocking reload, unloading with true destroys the loaded asset at once,
            // without a frame, so the Unity-style comparison with null is true.
            crate = manager.LoadAssetBlocking<GameObject>(crateDesc);
            manager.UnloadBundle(kProps, true);
            Assert.True(crate == null);
        }

        [Fact]
        public void BundleUnloadsByTheBundleObjectTheManagerHandedOut()
        {
            var manager = BootWithBundles();
            var props = manager.LoadBundleBlocking(kProps, default);
            AssetBundle fx = null;
            manager.LoadBundleAsync(kFx, default).Then(bundle => fx = bundle);
            StandInPlayer.RunFrames(2);

            // Unloading by the AssetBundle object, whether from a blocking load or from an async
            // Then, is expected to work like unloading by path.
            manager.UnloadBundle(props, false);
            manager.UnloadBundle(fx, false);
            StandInPlayer.RunFrames(2);

            Assert.False(manager.IsBundleLoaded(kProps));
            Assert.False(manager.IsBundleLoaded(kFx));
        }

        [Fact]
        public void UnloadAllPreservesListedAssetsAndDropsLoadsInProgress()
        {
            var manager = BootWithBundles();
            var crate = manager.LoadAssetBlocking<GameObject>(Desc(kProps, kCrate, Types.GameObject));
            var q0 = manager.LoadAssetBlocking<TextAsset>(Desc("Bundles/q0", "Assets/Q/q0.txt", kText));
            // This async load is still in flight when UnloadAll runs.
            manager.LoadBundleAsync(kFx, default);

            // The list holds full bundle file paths. Assets from listed bundles survive, while the
            // q0 asset is destroyed and the kFx load is dropped.
            manager.UnloadAll(new[] { Path.GetFullPath(AssetBundleLoaderContainer.BundleFilePath(kProps)) });
            StandInPlayer.RunFrames(2);

            Assert.False(manager.IsBundleLoadedOrLoading(kProps));
            Assert.False(manager.IsBundleLoadedOrLoading(kFx));
            Assert.True(crate != null);
            Assert.True(q0 == null);
        }

        [Fact]
        public void GroupPreloadCallsItsHandlerOnceAndCountsTheFailure()
        {
            var manager = BootWithBundles();
            manager.LoadBundleBlocking(kProps, default);
            // The group has one bundle already loaded, one to load and one with no file.
            var group = new AsyncAssetBundleGroupLoader(manager, new[] { kProps, kFx, kMissing }, default);
            int calls = 0;

            group.StartLoad(loader => calls++);
            StandInPlayer.RunFrames(4);

            // The handler is expected to run once for the whole group, the missing file counts as
            // one failed load, and the failed bundle is left neither loaded nor loading.
            Assert.Equal(1, calls);
            Assert.Equal(1, group.FailedLoads);
            Assert.True(manager.IsBundleLoaded(kFx));
            Assert.False(manager.IsBundleLoadedOrLoading(kMissing));
        }

        [Fact]
        public void AsyncAssetRequestsAreAllAnswered()
        {
            var manager = BootWithBundles();
            var spark = Desc(kFx, "Assets/FX/Spark.txt", kText);
            var answers = new List<UnityEngine.Object>();
            StreamableAssetContainer.AsyncLoadCompletedCallback answer = (desc, asset) => answers.Add(asset);

            // two requests while the bundle loads, one whose type allows no .txt, two once loaded
            manager.LoadAssetAsync<TextAsset>(spark, answer);
            manager.LoadAssetAsync<TextAsset>(spark, answer);
            // The .png-only type does not allow the .txt asset, so this answer is expected not to
            // be a TextAsset.
            manager.LoadAssetAsync<Texture2D>(Desc("Bundles/q0", "Assets/Q/q0.txt", new UnityStreamableAssetTypePropertyAttribute(".png", typeof(Texture2D))), answer);
            StandInPlayer.RunFrames(3);
            manager.LoadAssetAsync<TextAsset>(spark, answer);
            manager.LoadAssetAsync<TextAsset>(spark, answer);
            StandInPlayer.RunFrames(2);

            // Five requests give five answers: four TextAssets, two from requests made while the
            // bundle was loading and two from requests made after it loaded, plus the refused
            // request.
            Assert.Equal(5, answers.Count);
            Assert.Equal(4, answers.FindAll(a => a is TextAsset).Count);
        }

        [Fact]
        public void AsyncAssetRequestsHearOfACancelledOrFailedBundleLoad()
        {
            var manager = BootWithBundles();
            var answers = new List<UnityEngine.Object>();
            StreamableAssetContainer.AsyncLoadCompletedCallback answer = (desc, asset) => answers.Add(asset);

            manager.LoadBundleAsync(kFx, default);
            manager.LoadAssetAsync<TextAsset>(Desc(kFx, "Assets/FX/Spark.txt", kText), answer);
            // Unloading cancels the in-flight load, so the pending request is expected to be
            // answered with null.
            manager.UnloadBundle(kFx, false);
            // The file for kMissing was never written, so this request is also expected to be
            // answered with null.
            manager.LoadAssetAsync<TextAsset>(Desc(kMissing, "Assets/None.txt", kText), answer);
            StandInPlayer.RunFrames(3);

            Assert.Equal(new UnityEngine.Object[] { null, null }, answers);
        }

        [Fact]
        public void BlockingAssetLoadTakesOverTheBundleLoadInFlightOrAfterAnUnload()
        {
            var manager = BootWithBundles();
            var log = new ErrorLog();
            Debug.unityLogger.logHandler = log;

            // After one frame the async load is still in flight, since it needs two frames.
            manager.LoadBundleAsync(kFx, default);
            StandInPlayer.RunFrame();
            // The blocking load takes over the in-flight bundle load and returns the asset without
            // logging an error.
            var spark = manager.LoadAssetBlocking<TextAsset>(Desc(kFx, "Assets/FX/Spark.txt", kText));
            StandInPlayer.RunFrames(2);
            manager.UnloadBundle(kFx, false);
            // After an unload, a blocking asset load loads the bundle again, so LoadBundleBlocking
            // below is expected to return a bundle.
            manager.LoadAssetBlocking<TextAsset>(Desc(kFx, "Assets/FX/Spark.txt", kText));

            Assert.Equal("Assets/FX/Spark.txt", spark.text);
            Assert.Empty(log.Errors);
            Assert.True(manager.LoadBundleBlocking(kFx, default) != null);
        }

        [Fact]
        public void AssetKindChecksReadTheExtensionOrTheType()
        {
            // The path overloads go by file extension, ignoring case, as ".PNG" shows.
            Assert.True(AssetBundleManager.IsAssetATexture("Assets/Art/Rock.PNG"));
            Assert.False(AssetBundleManager.IsAssetATexture(kCrate));
            Assert.True(AssetBundleManager.IsAssetAVideo("Assets/Intro.mp4"));
            Assert.False(AssetBundleManager.IsAssetAVideo("Assets/Art/Rock.png"));
            Assert.True(AssetBundleManager.IsAssetAScene("Assets/Master.unity"));
            Assert.False(AssetBundleManager.IsAssetAScene(kCrate));

            // The descriptor overloads go by the descriptor's type, so a Video-typed descriptor is
            // neither a texture nor a scene, and a Scene-typed descriptor is not a video.
            var video = Desc(kProps, "Assets/Intro.mp4", Types.Video);
            Assert.False(AssetBundleManager.IsAssetATexture(video));
            Assert.False(AssetBundleManager.IsAssetAScene(video));
            Assert.False(AssetBundleManager.IsAssetAVideo(Desc(kProps, "Assets/Master.unity", Types.Scene)));
        }
    }
}
