/*
 * Stores a light rig as a Unity asset and pushes it into the scene's global render settings. The
 * asset-level ApplyToScene forwards to Data, and Data's ApplyToScene writes fixed fog and flare
 * values into RenderSettings. It also writes the asset's skybox, flat ambient colour and
 * intensity, and custom reflection cubemap, then calls ApplyReflections. ApplyReflections asks
 * DynamicGI to refresh the environment and publishes ReflectionIntensity and a sky rotation matrix
 * as global shader values. Data must be assigned before ApplyToScene runs.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.Rendering;

namespace Carbon.Core.Unity
{
    public sealed class WorldLightRigAsset : ScriptableObject
    {
        /// <summary>
        /// Serializable, so Unity stores it inside the asset. The Range attributes below only bound
        /// the inspector sliders; values assigned from code are not clamped.
        /// </summary>
        [Serializable]
        public sealed class EnvironmentalLighting
        {
            //*************************************
            // Shadow Data
            //*************************************
            [Header("Shadows")]
            public LightShadows SceneShadowType;

            [Range(0f, 1f)]
            public float ShadowStrength;
            [Range(0f, 5f)]
            public float ShadowBias;
            [Range(0f, 3f)]
            public float ShadowNormalBias;


            //*************************************
            // Lighting Descriptors
            //*************************************
            [Header("Lighting")]
            public float LightPlacementRadius;
            public Flare KeyLightFlare;
            public Color AmbientColour;
            /// <summary>
            /// Hidden from the inspector, but still serialized because it is a public field.
            /// </summary>
            [HideInInspector]
            public Material SkyboxMat;

            //*************************************
            // Reflections
            //*************************************
            public ReflectionMode CurrentReflectionMode;
            public Cubemap ReflectionMap;
            [Range(0f, 4f)]
            public float ReflectionIntensity;
            [Range(0f, 4f)]
            public float AmbientIntensity;

            //*************************************
            // Environmental Exposure
            //*************************************
            [Range(0f, 1f)]
            public float UnitAlbedoEmissive;

            public ColorGradingModel ColorGrading;


            //*************************************
            // Multiple direct light sources are supported
            //*************************************
            [HideInInspector]
            public LightDescriptor[] LightRig;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void ApplyToScene()
            {
                // After this line no directional light is bound as the sun; only
                // SetLightAsMainLight assigns one.
                RenderSettings.sun = null;
                RenderSettings.fog = true;
                RenderSettings.fogColor = Color.white;
                RenderSettings.fogMode = FogMode.ExponentialSquared;
                // For ExponentialSquared fog, visibility is exp(-(density*distance)^2). At 10000
                // units that gives exp(-0.25), about 0.78, so the white fog builds up only over
                // long distances.
                RenderSettings.fogDensity = 0.00005f;
                RenderSettings.skybox = SkyboxMat;
                // A flare strength of 0 removes the scene's flare contribution.
                RenderSettings.flareFadeSpeed = 0;
                RenderSettings.flareStrength = 0;
                // Flat mode lights the whole scene with the single ambient colour.
                RenderSettings.ambientMode = AmbientMode.Flat;
                RenderSettings.ambientLight = AmbientColour;
                RenderSettings.ambientIntensity = AmbientIntensity;
                RenderSettings.defaultReflectionMode = DefaultReflectionMode.Custom;
                RenderSettings.customReflection = ReflectionMap;

                // Runs last, so the reflection cubemap and mode set above are in place before
                // DynamicGI refreshes the environment.
                ApplyReflections();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private Quaternion GetSkyboxRotation()
            {
                // Returns identity, so the sky matrix built in ApplyReflections carries no
                // rotation.
                return Quaternion.identity;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private void ApplyReflections()
            {
                Quaternion skyboxOrientation;

                RenderSettings.customReflection = ReflectionMap;
                RenderSettings.defaultReflectionMode = DefaultReflectionMode.Custom;
                // Recomputes environment lighting from the skybox, ambient and reflection settings
                // written just before.
                DynamicGI.UpdateEnvironment();
                // Rotate the skybox reflections cubemap to match a given Lightdata.

                // It works a little differently when changing skybox "Azimuth" values through
                // Render Settings rotation = Quaternion.Euler( 0, scenery.skyboxOrientation.Azimuth, 0 ).
                // Instead we invert our prior Lightdata Azimuth:
                skyboxOrientation = GetSkyboxRotation();
                // Zero translation and unit scale leave a pure rotation matrix; with the identity
                // rotation it is the identity matrix.
                Matrix4x4 m = Matrix4x4.TRS(new Vector3(0, 0, 0), skyboxOrientation, new Vector3(1, 1, 1));

                // Global shader values reach every material whose shader reads these property IDs.
                Shader.SetGlobalFloat(ShaderPropertyIDs._Exposure, ReflectionIntensity);
                Shader.SetGlobalMatrix(ShaderPropertyIDs._SkyMatrix, m);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private void SetLightAsMainLight(Light light)
            {
                // Only a non-null light is assigned as the sun. With null, the current sun is read
                // into the parameter and RenderSettings.sun stays unchanged.
                Light main = null;

                if (light != null)
                {
                    main = light;
                }
                else
                {
                    light = RenderSettings.sun;
                }

                if (main != null)
                {
                    RenderSettings.sun = main;
                }
            }

            /// <summary>
            /// One direct light's colour, intensity and orientation, serialized inside the LightRig
            /// array.
            /// </summary>
            [Serializable]
            public sealed class LightDescriptor
            {
                public Color LightColour;

                public float Intensity;

                public Quaternion Orientation;
            }

            /// <summary>
            /// The choice between probe-based reflections and the ReflectionMap cubemap, stored in
            /// CurrentReflectionMode.
            /// </summary>
            public enum ReflectionMode
            {
                ReflectionProbe,
                ReflectionMap
            }
        }

        /// <summary>
        /// Must be assigned before ApplyToScene, which calls through it without a null check.
        /// </summary>
        public EnvironmentalLighting Data;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ApplyToScene()
        {
            Data.ApplyToScene();
        }

        /// <summary>
        /// Approximates the gamma-to-linear conversion with a 2.2 power curve: 0.5 maps to about
        /// 0.218, while 0 and 1 map to themselves.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static float GammaToLinear(float gammaValue)
        {
            float result = Mathf.Pow(gammaValue, 2.2f);
            return result;
        }
    }
}
