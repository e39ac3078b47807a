/*
 * Renders a square PNG thumbnail for each streamable asset descriptor. For each one it spawns an
 * instance of the pedestal object, loads and spawns the asset into it, frames a preview camera
 * from the instance's FramingCollider bounds and DisplayCameraBounds, and reads the render back to
 * disk. It runs synchronously, sleeping the calling thread while bundles and assets load. A
 * temporary pool and a copy of the camera object exist only for the run. Returns true once the
 * loop finishes every descriptor, or false as soon as one asset reports a failed load.
 */
using System.Runtime.CompilerServices;
using System.Threading;
using Carbon.Attributes;
using Carbon.Core.Collections;
using UnityEngine;
using UnityEngine.Assertions;

namespace Carbon.Core.Unity
{
    public static class CarbonThumbnailGenerator
    {
        #region Static Data

        private static SpawnPoolManager PreviewObjectPool;

        /// <summary>
        /// Limits on the largest half-extent of the framing bounds, which choose how the camera is
        /// framed; set in the static constructor.
        /// </summary>
        private static readonly float kMinPreviewExtents;
        private static readonly float kMaxPreviewExtents;
        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool GenerateThumbnails(AssetBundleManager assetBundleManager, StreamableAssetDescriptor[] setPieces, GameObject pedestalObject,
            GameObject thumbnailCameraObject, string OutputPath, int bitmapSize = 128, int bpp = 16)
        {
            Assert.IsNotNull(pedestalObject);
            // The pedestal is both the spawn template for every set piece and the parent they are
            // framed under.
            var setPieceObject = pedestalObject;

            SpawnPoolManager.Pool pool = null;

            // A temporary pooler object for this run; it is destroyed at the end, or on the early
            // return for a failed load.
            var g = new GameObject("PreviewTempPooler");
            var poolManager = g.AddComponent<SpawnPoolManager>();
            // The pool's capacity matches the number of descriptors.
            pool = new SpawnPoolManager.Pool(setPieces.Length);
            poolManager.Initialize();

            // A copy of the camera object, so moving it and setting its target leave the given
            // object untouched; destroyed at the end.
            var previewCameraObject = UnityEngine.Object.Instantiate(thumbnailCameraObject);
            var previewCamera = previewCameraObject.GetComponent<Camera>();

            Assert.IsNotNull(previewCamera);

                for (int i = 0; i < setPieces.Length; i++)
                {
                    GameObject setPieceInstance = pool.SpawnObject(setPieceObject);
                    var assetDescriptor = setPieces[i];

                    setPieceInstance.transform.SetParent(pedestalObject.transform);

                    // spawn the set piece
                    using (var ab = assetBundleManager.LoadBundle(assetDescriptor.AssetPath))
                    {
                        // Waits for up to 1000 sleeps of 1 ms for the bundle. The spawn goes ahead
                        // even if the bundle is not done by then.
                        for (int j = 0; j < 1000; j++)
                        {
                            if (ab.IsDone) break;
                            Thread.Sleep(1);
                        }
                        assetDescriptor.SpawnAtRoot(0, setPieceInstance, ab.InstanceCache);
                    }

                    // Detached from the pedestal and reset to the origin, with unit scale and no
                    // rotation, before framing.
                    ObjectPool.SetParent(setPieceInstance, null);
                    setPieceInstance.transform.localPosition = Vector3.zero;
                    setPieceInstance.transform.localScale = Vector3.one;
                    setPieceInstance.transform.rotation = Quaternion.identity;

                    // configure the camera
                    var framingCollider = setPieceInstance.transform.Find("FramingCollider");
                Assert.IsNotNull(framingCollider);
                    var framingBox = framingCollider.GetComponent<BoxCollider>();
                Assert.IsNotNull(framingBox);

                    // The collider is enabled only long enough to read its world bounds, because
                    // Unity reports empty bounds for a disabled collider.
                    framingBox.enabled = true;
                    var framingBounds = framingBox.bounds;
                    framingBox.enabled = false;

                    // Moved under the pedestal while the camera is framed.
                    framingCollider.transform.SetParent(pedestalObject.transform);
                    framingBox.transform.SetParent(pedestalObject.transform);

                    var camBounds = pedestalObject.GetComponentInChildren<DisplayCameraBounds>();
                Assert.IsNotNull(camBounds);
                    camBounds.enabled = ThumbnailDisplayMode.ForceCameraBounds;
                    camBounds.Initialize();

                    // The largest half-extent on any axis. Example: extents (1, 3, 2) give 3,
                    // which lies between 0.5 and 5, so the camera offset is zeroed.
                    var maximumExtent = Mathf.Max(framingBounds.extents.x, Mathf.Max(framingBounds.extents.y, framingBounds.extents.z));

                    if (maximumExtent < kMinPreviewExtents)
                    {
                        // Below the lower limit, the pivot keeps only its height (x and z become
                        // 0) and the camera bounds are turned off.
                        camBounds.CameraPivot.localPosition = new Vector3(0.0f, camBounds.CameraPivot.localPosition.y);
                        camBounds.enabled = false;
                    }
                    else if (maximumExtent > kMaxPreviewExtents)
                    {
                        // Above the upper limit, the bounds are calibrated to the extent.
                        camBounds.Calibrate(maximumExtent);
                    }
                    else
                    {
                        camBounds.CameraOffset.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
                    }

                    camBounds.FramingCollider = framingBox;

                    // setup a render texture with which to grab the framing
                    var setPieceThumbnail = new RenderTexture(bitmapSize, bitmapSize, 32, RenderTextureFormat.ARGB32);

                    // Blocks the calling thread while loading; a Failed state cleans up and
                    // returns false.
                    while ( ( assetDescriptor.State == StreamableAssetDescriptor.LoadState.InProgress ) )
                    {
                        Thread.Sleep(1);

                        if ( ( assetDescriptor.State == StreamableAssetDescriptor.LoadState.Loaded ) )
                        {
                            break;
                        }
                        else if ( ( assetDescriptor.State == StreamableAssetDescriptor.LoadState.Failed ) )
                        {
                            framingCollider.transform.SetParent(setPieceInstance.transform);
                            Object.Destroy(setPieceInstance);
                            setPieceThumbnail.Release();
                            Object.Destroy(setPieceThumbnail);
                            Object.Destroy(g);
                            Object.Destroy(previewCameraObject);
                            return false;
                        }
                    }

                    // The loop above exits on Loaded or when the state was never InProgress, so
                    // any other state reaching here fails this assert.
                    Assert.AreEqual(assetDescriptor.State, StreamableAssetDescriptor.LoadState.Loaded, "Asset Load State Not Finished ( " + assetDescriptor.AssetPath + " )");

                    //Object has finished loading, render the thumbnail for it.
                    previewCamera.transform.localPosition = camBounds.CameraTransform.localPosition;
                    previewCamera.transform.localRotation = camBounds.CameraTransform.localRotation;
                    previewCamera.transform.localScale = camBounds.CameraTransform.localScale;
                    previewCamera.targetTexture = setPieceThumbnail;
                    // A square aspect to match the square render texture.
                    previewCamera.aspect = 1.0f;

                    previewCamera.Render();

                    Texture2D setPieceThumnailPNG = new Texture2D(bitmapSize, bitmapSize, TextureFormat.ARGB32, false);

                    // The camera target is cleared, then the render is read back into the
                    // texture's CPU data, which EncodeToPNG writes.
                    previewCamera.targetTexture = null;
                    RenderTexture.active = setPieceThumbnail;
                    // ReadPixels copies from the active render texture, so it must run between
                    // setting and clearing RenderTexture.active.
                    setPieceThumnailPNG.ReadPixels(new Rect(0, 0, bitmapSize, bitmapSize), 0, 0);
                    setPieceThumnailPNG.Apply();
                    RenderTexture.active = null;

                    byte[] bytes = setPieceThumnailPNG.EncodeToPNG();
                    // One file per descriptor, named by its Id under OutputPath; an existing file
                    // of that name is overwritten.
                    System.IO.File.WriteAllBytes(OutputPath + "/" + assetDescriptor.Id + ".png", bytes);

                    setPieceThumbnail.Release();
                    Object.Destroy(setPieceThumbnail);
                    Object.Destroy(setPieceThumnailPNG);

                    // Loaded bundles are evicted after each thumbnail, before the next asset
                    // loads.
                    assetBundleManager.EvictBundles();

                    // The framing collider goes back to its set piece, so the pedestal, the spawn
                    // template, does not gather it.
                    framingCollider.transform.SetParent(setPieceInstance.transform);
                    pool.DespawnObject(setPieceInstance);
                }
            

            // Reached only when every descriptor has been rendered.
            Object.Destroy(g);
            Object.Destroy(previewCameraObject);

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static CarbonThumbnailGenerator()
        {
            // Example: a largest extent of 0.3 is below 0.5 and takes the low branch, while 6 is
            // above 5 and is calibrated.
            kMinPreviewExtents = 0.5f;
            kMaxPreviewExtents = 5.0f;
        }
    }
}
