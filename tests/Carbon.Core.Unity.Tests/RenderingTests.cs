/*
 * Tests rendering helpers. It covers material family swaps, renderer lookup through children and
 * layer numbers. It also covers Blur's blit sequence and temporary textures, the FXAA component's
 * active flag, and applying a world light rig to RenderSettings and shader globals. The last tests
 * cover shader property ids, and the profiler's event id packing and its run on a camera. Each
 * test resets StandInPlayer first. Results are read from Unity's static state or from
 * Graphics.StandInBlits and RenderTexture.StandInHeldTemporaries, while ErrorLog collects anything
 * above a warning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.Rendering;
using Xunit;
using Profiler = Carbon.Core.Unity.CarbonRenderingProfilerManager;

namespace Carbon.Core.Unity.Tests
{
    public class RenderingTests
    {
        /// <summary>
        /// Keeps errors, asserts and exceptions, and drops plain logs and warnings. An empty list
        /// therefore means none of those three kinds was logged.
        /// </summary>
        private sealed class ErrorLog : ILogHandler
        {
            public readonly List<string> Errors = new List<string>();

            public void LogFormat(LogType type, UnityEngine.Object context, string format, params object[] args)
            {
                if (type != LogType.Log && type != LogType.Warning) { Errors.Add(string.Format(format, args)); }
            }

            public void LogException(Exception exception, UnityEngine.Object context) => Errors.Add(exception.ToString());
        }

        private static Material NewMaterial(string name)
        {
            // Every test material uses the same shader, and the name is what lets the swap test
            // tell them apart.
            return new Material(Shader.Find("Carbon/Test")) { name = name };
        }

        [Fact]
        public void MaterialFamilySwapKeepsTheSlotsWhoseEntryIsNull()
        {
            StandInPlayer.Reset();
            var go = new GameObject("Model");
            var renderer = go.AddComponent<MeshRenderer>();
            renderer.sharedMaterials = new[] { NewMaterial("Body"), NewMaterial("Glass") };
            var red = NewMaterial("Red");
            var variants = go.AddComponent<ObjectMaterialVariants>();
            variants.MaterialFamilies = new[]
            {
                new ObjectMaterialFamily { Materials = new Material[2] },
                new ObjectMaterialFamily { Materials = new[] { red, null } },
            };

            // The variant count equals the number of families.
            Assert.Equal(2, go.GetObjectMaterialVariantCount());
            go.SetObjectMaterialVariant(1);

            Material[] now = renderer.sharedMaterials;
            Assert.Same(red, now[0]);
            // A null entry keeps the slot's current material. Here it comes back as an instance of
            // Glass, as the " (Instance)" suffix Unity gives instanced materials shows.
            Assert.Equal("Glass (Instance)", now[1].name);
        }

        [Fact]
        public void RendererLookupPrefersTheObjectsOwnThenItsChilds()
        {
            StandInPlayer.Reset();
            var root = new GameObject("Root");
            var child = new GameObject("Child");
            child.transform.SetParent(root.transform, false);

            // Neither the root nor its child has a renderer yet, so the lookup returns null.
            Assert.Null(RenderComponentHelper.GetRendererInclusive(root));
            var childRenderer = child.AddComponent<MeshRenderer>();
            Assert.Same(childRenderer, RenderComponentHelper.GetRendererInclusive(root));
            var ownRenderer = root.AddComponent<MeshRenderer>();
            // Once the root has its own renderer, that renderer wins over the child's.
            Assert.Same(ownRenderer, RenderComponentHelper.GetRendererInclusive(root));
        }

        [Fact]
        public void LayersComeFromTheTagManagerSettings()
        {
            StandInPlayer.Reset();
            // The layer numbers are looked up by name in the tag manager settings, and an unknown
            // name gives Unity's -1.
            Assert.Equal(0, CarbonRenderLayers.DefaultLayer);
            Assert.Equal(8, CarbonRenderLayers.TerrainLayer);
            Assert.Equal(13, CarbonRenderLayers.TacticalMap);
            Assert.Equal(-1, LayerMask.NameToLayer("NoSuchLayer"));

            // Only the DecalLayer bit is set, and ContainsLayer tests a single bit.
            LayerMask mask = 1 << CarbonRenderLayers.DecalLayer;
            Assert.True(mask.ContainsLayer(CarbonRenderLayers.DecalLayer));
            Assert.False(mask.ContainsLayer(CarbonRenderLayers.TerrainLayer));
        }

        [Fact]
        public void BlurRecordsItsPassesInOrderAndReleasesItsTemporaries()
        {
            StandInPlayer.Reset();
            var blur = new Blur(Shader.Find("Hidden/Carbon/Blur")) { BlurSize = 3f, BlurIterations = 2 };
            var source = new RenderTexture(256, 128, 0);
            var destination = new RenderTexture(256, 128, 0);

            blur.PostProcess(source, destination);

            var blits = Graphics.StandInBlits;
            // Pass -1, Unity's default for Blit, is used for the first and last blits. Between
            // them, each of the two iterations runs pass 1 and then pass 2.
            Assert.Equal(new[] { -1, 1, 2, 1, 2, -1 }, blits.Select(b => b.Pass));
            RenderTexture buffer = blits[0].Dest;
            Assert.Same(source, blits[0].Source);
            // The buffer is 128x64, half of the 256x128 source in each direction.
            Assert.Equal((128, 64), (buffer.width, buffer.height));
            // The buffers ping-pong: pass 1 reads the buffer into a second temporary, and pass 2
            // reads that temporary back into the buffer.
            Assert.Equal((buffer, blits[1].Dest), (blits[1].Source as RenderTexture, blits[2].Source as RenderTexture));
            // The last blit copies the buffer into destination.
            Assert.Equal((buffer, buffer, destination), (blits[2].Dest, blits[5].Source as RenderTexture, blits[5].Dest));
            // The second iteration's kernel: 3 * (1 / ((1 << 1) - 1) + 1).
            Assert.Equal(6f, blits[3].Material.GetFloat("_Size"));
            // Every temporary taken during the passes has been released.
            Assert.Empty(RenderTexture.StandInHeldTemporaries);

            // At 0 steps the kernel's divisor (1 << 0) - 1 is taken as 1, as for one step.
            blur.DownsampleSteps = 0;
            blur.PostProcess(source, destination);
            Assert.Equal(6f, blits[3].Material.GetFloat("_Size"));
        }

        [Fact]
        public void FxaaIsActiveOnlyWhenItsOwnFlagIsSet()
        {
            StandInPlayer.Reset();
            FxaaComponent Make(bool setActive)
            {
                // The model is enabled and set to FXAA, so the active result can only come from
                // the flag passed in.
                var model = new AntialiasingModel { enabled = true };
                model.settings.method = AntialiasingModel.Method.Fxaa;
                return new FxaaComponent { model = model, context = new PostProcessingContext { antialiasingModel = model }, active = setActive };
            }

            Assert.True(Make(true).active);
            Assert.False(Make(false).active);
        }

        [Fact]
        public void LightRigSetsTheRenderSettingsAndShaderGlobals()
        {
            StandInPlayer.Reset();
            var skybox = NewMaterial("Sky");
            var reflection = new Cubemap(64, TextureFormat.RGBA32, false);
            var rig = new WorldLightRigAsset
            {
                Data = new WorldLightRigAsset.EnvironmentalLighting
                {
                    SkyboxMat = skybox,
                    AmbientColour = new Color(0.2f, 0.3f, 0.4f, 1f),
                    AmbientIntensity = 0.7f,
                    ReflectionMap = reflection,
                    ReflectionIntensity = 1.5f,
                }
            };

            rig.ApplyToScene();

            Assert.True(RenderSettings.fog);
            Assert.Same(skybox, RenderSettings.skybox);
            // Ambient lighting is set to flat, with the rig's colour and intensity.
            Assert.Equal((AmbientMode.Flat, new Color(0.2f, 0.3f, 0.4f, 1f), 0.7f), (RenderSettings.ambientMode, RenderSettings.ambientLight, RenderSettings.ambientIntensity));
            Assert.Equal(DefaultReflectionMode.Custom, RenderSettings.defaultReflectionMode);
            Assert.Same(reflection, RenderSettings.customReflection);
            // The environment is refreshed exactly once.
            Assert.Equal(1, DynamicGI.StandInUpdateEnvironmentCount);
            // The reflection intensity of 1.5 is published as the global _Exposure.
            Assert.Equal(1.5f, Shader.GetGlobalFloat(ShaderPropertyIDs._Exposure));
            Assert.Equal(Matrix4x4.identity, Shader.GetGlobalMatrix(ShaderPropertyIDs._SkyMatrix));
        }

        [Fact]
        public void ViewProjectionInverseIsTheShaderPropertysId()
        {
            StandInPlayer.Reset();
            Assert.Equal(Shader.PropertyToID("_ViewProjectionInverse"), CarbonShaderConstants.Matrices.kViewProjectionInverse);
        }

        [Fact]
        public void ProfilerEventIdsPackAndTheOffProfilerStartsOnACamera()
        {
            StandInPlayer.Reset();
            // Bit 31 holds the flag, bits 24 to 30 hold the camera id, and the low bits hold the
            // event. Lighting (2) with camera 3 gives 0x03000002, plus 0x80000000 when the flag is
            // true.
            Assert.Equal(0x83000002u, Profiler.PackProfilerDataIntoEventID(Profiler.GPUProfilerDeferred.Lighting, 3, true));
            Assert.Equal(0x03000002u, Profiler.PackProfilerDataIntoEventID(Profiler.GPUProfilerDeferred.Lighting, 3, false));
            // The camera id keeps its low 7 bits: 200 becomes 72.
            Assert.Equal(0xC8000006u, Profiler.PackProfilerDataIntoEventID(Profiler.GPUProfilerDeferred.ImageEffects, 200, true));

            var log = new ErrorLog();
            Debug.unityLogger.logHandler = log;
            var go = new GameObject("Camera");
            var camera = go.AddComponent<Camera>();
            go.AddComponent<CarbonRenderProfiler>();
            // One frame runs the profiler on the camera. Destroying the object and running another
            // frame lets its teardown happen.
            StandInPlayer.RunFrame();
            UnityEngine.Object.Destroy(go);
            StandInPlayer.RunFrame();

            // Enable is off, and neither frame logged an error.
            Assert.False(Profiler.Enable);
            Assert.Empty(log.Errors);
            // No command buffer is left on any camera event after the teardown.
            Assert.All(Enum.GetValues<CameraEvent>(), e => Assert.Empty(camera.GetCommandBuffers(e)));
        }
    }
}
