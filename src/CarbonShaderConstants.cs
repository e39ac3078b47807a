/*
 * Gathers the shader names, keyword strings and property IDs that the rendering code shares,
 * grouped into nested classes by feature: decals, model and unit shaders, outlines, terrain,
 * sight, fog of war, game fog, lighting, minimap, grid map, debug views, occlusion, the tactical
 * map and editor tools. Every int field is filled once, during type initialization, by
 * Shader.PropertyToID. Later material and property-block calls can then pass an int instead of
 * hashing a string each time. String constants hold shader paths for Shader.Find, keyword names, a
 * tag key and a name suffix. NamedLightProbeGroup turns a group name into seven spherical-harmonic
 * property IDs, and two instances of it are kept here.
 */
using UnityEngine;

namespace Carbon.Core.Unity
{
    public static partial class CarbonShaderConstants
    {
        /// <summary>
        /// Shader properties are floats, so boolean toggles are written as 1 for on and 0 for off
        /// through these two values.
        /// </summary>
        public const float kShaderTrueValue = 1;
        public const float kShaderFalseValue = 0;

        // Lighting probes
        public static readonly NamedLightProbeGroup kDefaultBBILightProbeGroup = new NamedLightProbeGroup("Global");
        /// <summary>
        /// The "Units" group yields "_Units_SHAr" through "_Units_SHC". Because these names differ
        /// from the "Global" group's, the two sets of probe coefficients get separate IDs and can
        /// hold different values at the same time.
        /// </summary>
        public static readonly NamedLightProbeGroup kUnitBBILightProbeGroup = new NamedLightProbeGroup("Units");

        // Matrices
        public static class Matrices
        {
            /// <summary>
            /// PropertyToID returns the same int for the same name for the whole run, but not
            /// across runs, so IDs like this one belong in memory only and are not something to
            /// save to disk or into assets.
            /// </summary>
            public static readonly int kViewProjectionInverse = Shader.PropertyToID("_ViewProjectionInverse");
        }

        // Decals
        public static class Decals
        {
            #region Shader keywords
            
            /// <summary>
            /// Shader paths looked up by name with Shader.Find, which returns null when no shader
            /// with that exact name is in the build. Each string here must therefore match the
            /// shader's declared name character for character.
            /// </summary>
            public const string kDecal_Diffuse = "Carbon/Decals/Decals-Alpha-Diffuse";
            public const string kDecal_BumpedDiffuse = "Carbon/Decals/Decals-Alpha-BumpedDiffuse";
            public const string kDecal_BumpOnly = "Carbon/Decals/Decals-Alpha-BumpedOnly";
            public const string kDecal_Lit = "Carbon/Decals/Decals-Lit";
            /// <summary>
            /// The four spline variants pair one to one with the four shaders above.
            /// DecalControlObject builds a material from each and picks between the cube and spline
            /// set by decal type.
            /// </summary>
            public const string kDecal_Diffuse_Spline = "Carbon/Decals/Decals-Alpha-Diffuse-Only-Spline";
            public const string kDecal_BumpedDiffuse_Spline = "Carbon/Decals/Decals-Alpha-BumpedDiffuse-Spline";
            public const string kDecal_BumpOnly_Spline = "Carbon/Decals/Decals-Alpha-BumpedOnly-Spline";
            public const string kDecal_Lit_Spline = "Carbon/Decals/Decals-Lit-Spline";
            /// <summary>
            /// Of the UI, map overlay, debug and copy/merge names from here down, only the four
            /// copy and merge occlusion/roughness shaders are turned into materials in
            /// DecalControlObject.
            /// </summary>
            public const string kDecal_Alpha_UI = "Carbon/Decals/Decals-Alpha-Simple-UI";
            public const string kDecal_Cone_UI = "Carbon/Decals/Decals-Alpha-Cone-UI";
            public const string kDecal_Ring_UI = "Carbon/Decals/Decals-Alpha-Ring-UI";
            public const string kDecal_Placement_UI = "Carbon/Decals/Decals-Alpha-Placement-UI";
            public const string kDecal_PowerRingOffscreen_UI = "Carbon/Decals/Decals-Power-Ring-Offscreen-UI";
            public const string kDecal_PowerRingPrimer_UI = "Carbon/Decals/Decals-Power-Ring-Primer-UI";
            public const string kDecal_PowerRing_UI = "Carbon/Decals/Decals-Power-Ring-UI";
            public const string kDecal_Map_Overlay = "Carbon/Decals/Decals-Map-Overlay";
            public const string kDecal_Map_Overlay_Terrain = "Carbon/Decals/Decals-Map-Overlay-Terrain-Only";
            public const string kDecal_Debug_Ovedraw = "Carbon/Decals/DecalDebugOverdraw";
            public const string kDecal_Copy_Occlusion = "Carbon/Decals/CopyOcclusion";
            public const string kDecal_Copy_Roughness = "Carbon/Decals/CopyRoughness";
            public const string kDecal_Merge_Occlusion = "Carbon/Decals/MergeOcclusion";
            public const string kDecal_Merge_Roughness = "Carbon/Decals/MergeRoughness";

            /// <summary>
            /// Holds the four cube decal shader names only, without the spline or UI ones. It is a
            /// writable static array rather than a readonly field.
            /// </summary>
            public static string[] sDeferredDecalShaderNames = new string[]
            {
                kDecal_Diffuse,
                kDecal_BumpedDiffuse,
                kDecal_BumpOnly,
                kDecal_Lit,
            };

            /// <summary>
            /// Per-decal parameter IDs. The string on the right is what the shader sees, so it has
            /// to match the property declared in the decal shaders exactly; the constant name on
            /// the left is only the C# handle.
            /// </summary>
            public static readonly int kTintColour = Shader.PropertyToID("_TintColour");
            public static readonly int kProjectionDiffuseTexture = Shader.PropertyToID("_ProjectionDiffuseTexture");
            public static readonly int kProjectionBumpmap = Shader.PropertyToID("_ProjectionBumpmap");
            public static readonly int kProjectionSurfaceMap = Shader.PropertyToID("_ProjectionSurfaceMap");
            public static readonly int kSpecularityPassThrough = Shader.PropertyToID("_SpecularityPassThrough");
            public static readonly int kDecalEmissionStrength = Shader.PropertyToID("_DecalEmissionStrength");
            public static readonly int kDecalTiling = Shader.PropertyToID("_DecalTiling");
            public static readonly int kDecalRingOuterRadius = Shader.PropertyToID("_DecalRingOuterRadius");
            public static readonly int kDecalRingInnerRadius = Shader.PropertyToID("_DecalRingInnerRadius");
            public static readonly int kDecalPlacementTiling = Shader.PropertyToID("_DecalPlacementTiling");
            public static readonly int kDecalPlacementTogglePowerSample = Shader.PropertyToID("_PlacementTogglePowerSample");
            public static readonly int kDecalPlacementToggleNavSample = Shader.PropertyToID("_PlacementToggleNavSample");
            public static readonly int kDecalPlacementPowerMap = Shader.PropertyToID("_PlacementPowerMap");
            public static readonly int kDecalPlacementNavMap = Shader.PropertyToID("_PlacementNavMap");
            public static readonly int kDecalPlacementGridExtents = Shader.PropertyToID("_DecalPlacementGridExtents");
            /// <summary>
            /// Several constant names differ from their shader strings. The valid, invalid, preview
            /// and foundation colours map to _ValidColor, _InvalidColor, _PreviewColor and
            /// _FoundationColor, and the placement toggles and maps above drop the Decal prefix, so
            /// search by the string when tracing a property into a shader.
            /// </summary>
            public static readonly int kDecalPlacementValid = Shader.PropertyToID("_ValidColor");
            public static readonly int kDecalPlacementInvalid = Shader.PropertyToID("_InvalidColor");
            public static readonly int kDecalPlacementPreview = Shader.PropertyToID("_PreviewColor");
            public static readonly int kDecalPlacementFoundation = Shader.PropertyToID("_FoundationColor");
            /// <summary>
            /// The constant says half angle but the shader property is _DecalToConeAngle. Likewise
            /// kDecalSplineHeightData below maps to _SlopeData and kDecalSplineSwapUVs to _SwapUVs.
            /// </summary>
            public static readonly int kDecalHalfAngle = Shader.PropertyToID("_DecalToConeAngle");
            public static readonly int kDecalSplineSubdivisionData = Shader.PropertyToID("_SplineSubDivision");
            public static readonly int kDecalSplineArcLengthData = Shader.PropertyToID("_SplineArcLength");
            public static readonly int kDecalSplineHeightData = Shader.PropertyToID("_SlopeData");
            public static readonly int kDecalSplineSwapUVs = Shader.PropertyToID("_SwapUVs");
            public static readonly int kDecalOverdrawPixelCount = Shader.PropertyToID("_DecalPixelCount");

            /// <summary>
            /// A plain name suffix, not a property ID, so it is used by string concatenation rather
            /// than through PropertyToID.
            /// </summary>
            public const string kDrawOverSetDressingSuffix = "_OverSet";

            /// <summary>
            /// Unlike its neighbours, this property name has no leading underscore. PropertyToID
            /// compares names exactly, so "MaxAlphaTex" and "_MaxAlphaTex" would give different
            /// IDs.
            /// </summary>
            public static readonly int kDecalMaxAlphaTexProperty = Shader.PropertyToID("MaxAlphaTex");
            public static readonly int kDecalMapOverlayGridLineOptions = Shader.PropertyToID("_OverlayGridLineOptions");
            public static readonly int kDecalMapOverlayGridLineFade = Shader.PropertyToID("_OverlayGridLineFade");
            public static readonly int kDecalMapOverlayGridLineColor = Shader.PropertyToID("_OverlayGridLineColor");

            /// <summary>
            /// These are keyword strings, not property IDs, so they go to keyword enable/disable
            /// calls by name. UNITY_HDR_ON and LIGHTPROBE_SH are also keyword names used by Unity's
            /// built-in shader code.
            /// </summary>
            public const string kHDROnShaderKeyword = "UNITY_HDR_ON";
            public const string kLightrpobeSHShaderKeyword = "LIGHTPROBE_SH";
            #endregion
        }

        // Model shader
        public static class ModelShader
        {
            /// <summary>
            /// The model and unit shaders both use _GhostOverlay and _GhostOverlayColour.
            /// PropertyToID gives equal ints for equal strings, so ModelShader.kGhostOverlay and
            /// UnitShader.kGhostOverlay hold the same value at runtime.
            /// </summary>
            public const string kShaderName = "Carbon/Standard Shader (Opaque)";

            public static readonly int kGhostOverlay = Shader.PropertyToID("_GhostOverlay");
            public static readonly int kGhostOverlayColour = Shader.PropertyToID("_GhostOverlayColour");
        }

        // Unit shader
        public static class UnitShader
        {
            public const string kShaderName = "Carbon/UnitShader_2.0";
            /// <summary>
            /// A keyword, not a property. The team ramp data below comes in two forms: a single
            /// _TeamRamp texture, and a _TeamRampsArray paired with a _TeamRampIndex. Base ramps
            /// likewise have both _BaseRamp and _BaseRampsArray.
            /// </summary>
            public const string kUseInstancedTeamRampTexturesKeyword = "_USE_INDEXED_TEAM_RAMPS";

            // Unit shader
            public static readonly int kShieldOverlay = Shader.PropertyToID("_ShieldOverlay");
            public static readonly int kGhostOverlay = Shader.PropertyToID("_GhostOverlay");
            public static readonly int kGhostOverlayColour = Shader.PropertyToID("_GhostOverlayColour");
            public static readonly int kSurfaceMapProperty = Shader.PropertyToID("_SurfaceMap");
            public static readonly int kTeamMapProperty = Shader.PropertyToID("_TeamMap");
            public static readonly int kTeamRampProperty = Shader.PropertyToID("_TeamRamp");
            public static readonly int kTeamRampsArrayProperty = Shader.PropertyToID("_TeamRampsArray");
            public static readonly int kTeamRampIndexProperty = Shader.PropertyToID("_TeamRampIndex");
            public static readonly int kBaseRampProperty = Shader.PropertyToID("_BaseRamp");
            public static readonly int kBaseRampsArrayProperty = Shader.PropertyToID("_BaseRampsArray");
            /// <summary>
            /// _MainTex also appears in GameFog and TacticalMap, so all three constants hold the
            /// same ID.
            /// </summary>
            public static readonly int kMainTexProperty = Shader.PropertyToID("_MainTex");
            public static readonly int kNormalMapProperty = Shader.PropertyToID("_NormalMap");
            public static readonly int kAlbedoEmissiveProperty = Shader.PropertyToID("_AlbedoEmissive");
        }

        // Outline shader
        public static class Outline
        {
            public const string kSplatOutlineShaderName = "Carbon/SelectionOutline/Splat";
            public const string kApplyOutlineShaderName = "Carbon/SelectionOutline/ApplyOutline";

            public static readonly int kSplatTextureProperty = Shader.PropertyToID("_SplatTexture");
            public static readonly int kBlurredTextureProperty = Shader.PropertyToID("_BlurredTexture");
            public static readonly int kClearOutlineColorProperty = Shader.PropertyToID("_ClearOutlineColor");
            public static readonly int kPlayerColorProperty = Shader.PropertyToID("_PlayerColor");
            public static readonly int kAllyColorProperty = Shader.PropertyToID("_AllyColor");
            public static readonly int kEnemyColorProperty = Shader.PropertyToID("_EnemyColor");
            public static readonly int kNeutralColorProperty = Shader.PropertyToID("_NeutralColor");
            public static readonly int kBandboxColorProperty = Shader.PropertyToID("_BandboxColor");
            public static readonly int kSelectScaleProperty = Shader.PropertyToID("_SelectScale");
            public static readonly int kOutlineMaxIntensity = Shader.PropertyToID("_OutlineMaxIntensity");
        }


        // Terrain shader
        public static class Terrain
        {
            public static readonly int kMapCellSizeProperty = Shader.PropertyToID("_MapCellSize");

            public static readonly int kDisplacementMapProperty = Shader.PropertyToID("_DisplacementMap");
            public static readonly int kSplatMapProperty = Shader.PropertyToID("_SplatMap");
            public static readonly int kSplat2MapProperty = Shader.PropertyToID("_Splat2Map");
            public static readonly int kHeightStrengthProperty = Shader.PropertyToID("_HeightStrength");
            public static readonly int kDepthRangeProperty = Shader.PropertyToID("_DepthRange");
            public static readonly int kBottomHeightStrengthProperty = Shader.PropertyToID("_BottomHeightStrength");
            public static readonly int kInverseScaleProperty = Shader.PropertyToID("_InverseScale");
            public static readonly int kNoSplatTileRotationProperty = Shader.PropertyToID("_NoSplatTileRotation");

            public static readonly int kTerrainTextureArrayDiffuse = Shader.PropertyToID("_TerrainTextureArrayDiffuse");
            public static readonly int kTerrainTextureArrayNormals = Shader.PropertyToID("_TerrainTextureArrayNormals");
            public static readonly int kTerrainTextureArraySurface = Shader.PropertyToID("_TerrainTextureArraySurface");
            public static readonly int kTerrainTexturesTilingProperty = Shader.PropertyToID("_Tiling");

            public static readonly int kNaturalObjectDetailsTextureArray = Shader.PropertyToID("_NaturalObjectDetailsTextureArray");

            public static readonly int kOverlayEnableProperty = Shader.PropertyToID("_OverlayEnable");

            public static readonly int kPathfindBuffer = Shader.PropertyToID("_PathfindBuffer");
            public static readonly int kAirPathfindBuffer = Shader.PropertyToID("_AirPathfindBuffer");
            public static readonly int kHiddenTerrainBuffer = Shader.PropertyToID("_HiddenTerrainBuffer");
            public static readonly int kUnbuildableBuffer = Shader.PropertyToID("_UnbuildableBuffer");
        }

        // Sight
        public static class Sight
        {
            public static readonly int kUnitElevationProperty = Shader.PropertyToID("_UnitElevation");
        }

        // Fog of war
        public static class FogOfWar
        {
            /// <summary>
            /// kEaseVisionMaterialName holds a Materials path, while the two names above hold
            /// shader paths, so it does not name something for Shader.Find.
            /// </summary>
            public const string kFilterExploredStateShaderName = "Carbon/FogOfWar/FilterExploredState";
            public const string kCombineStatesShaderName = "Carbon/FogOfWar/CombineStates";
            public const string kEaseVisionMaterialName = "Carbon/Materials/EaseVision";

            // Common
            public static readonly int kInVisionTextureProperty = Shader.PropertyToID("_InVisionTexture");
            public static readonly int kEaseVisionTextureProperty = Shader.PropertyToID("_EaseVisionTexture");
            public static readonly int kExploredTextureProperty = Shader.PropertyToID("_ExploredTexture");
            public static readonly int kFowTextureProperty = Shader.PropertyToID("_FowTexture");
            public static readonly int kOverlayTextureProperty = Shader.PropertyToID("_OverlayTexture");

            public static readonly int kFogOfWarColorProperty = Shader.PropertyToID("_FogOfWarColor");
            public static readonly int kExploredIntensityProperty = Shader.PropertyToID("_ExploredIntensity");
            public static readonly int kUnexploredIntensityProperty = Shader.PropertyToID("_UnexploredIntensity");
            public static readonly int kInverseMapWidthProperty = Shader.PropertyToID("_InverseMapWidth");
            public static readonly int kInverseMapHeightProperty = Shader.PropertyToID("_InverseMapHeight");
            public static readonly int kInverseMapBoundsProperty = Shader.PropertyToID("_InverseMapBounds");

            /// <summary>
            /// Note the capital W in _FoWUVOffset, unlike the _Fow prefix of _FowTexture. Property
            /// names are case-sensitive, so the two spellings are not interchangeable.
            /// </summary>
            public static readonly int kFowUVOffsetProperty = Shader.PropertyToID("_FoWUVOffset");
        }

        // Game fog
        public static class GameFog
        {
            /// <summary>
            /// Shaders under the Hidden/ prefix do not appear in Unity's shader selection menu, so
            /// they are reached by name. The same applies to the debug and tactical map shaders
            /// below that share the prefix.
            /// </summary>
            public const string kShaderName = "Hidden/Game Fog";
            public const string kParticleFogEnableKeyword = "_PARTICLE_FOG_ENABLE";

            public static readonly int kMainTexture = Shader.PropertyToID("_MainTex");
            public static readonly int kDistanceFogSettings = Shader.PropertyToID("_DistanceFog");
            public static readonly int kFogMaxDensity = Shader.PropertyToID("_FogMaxDensity");
            /// <summary>
            /// A keyword placed among property IDs: FOG_HEIGHT_ENABLE goes through keyword calls,
            /// while _HeightFog carries the height fog values as a property.
            /// </summary>
            public const string kHeightFogEnabledKeyord = "FOG_HEIGHT_ENABLE";
            public static readonly int kHeightFogSettings = Shader.PropertyToID("_HeightFog");
            public static readonly int kCameraFrustumVectors = Shader.PropertyToID("_FrustumCorners");
            /// <summary>
            /// _WorldSpaceCameraPos and _MainTex_TexelSize match names Unity fills in itself, for
            /// the rendering camera and for a texture bound as _MainTex respectively.
            /// </summary>
            public static readonly int kCameraWorldSpacePosition = Shader.PropertyToID("_WorldSpaceCameraPos");
            public static readonly int kMainTextureTexelSize = Shader.PropertyToID("_MainTex_TexelSize");
            public static readonly int kSceneFogParams = Shader.PropertyToID("_SceneFogParams");
            public static readonly int kSceneFogModes = Shader.PropertyToID("_SceneFogMode");
            public static readonly int kFakeScatterBGColour = Shader.PropertyToID("_FakeScatterBGColour");
            public static readonly int kFakeScatterTightness = Shader.PropertyToID("_FakeScatterTightness");
        }

        // Lighting
        public static class Lighting
        {
            public static readonly int kKeyLightColour = Shader.PropertyToID("_KeyLightColour");
            public static readonly int kKeyLightDirection = Shader.PropertyToID("_KeyLightDirection");

            public static readonly int kCloudShadowMaxIntensity = Shader.PropertyToID("_CloudShadowMaxIntensity");
            public static readonly int kCloudMovementSpeed = Shader.PropertyToID("_CloudMovementSpeed");
            public static readonly int kCloudTexture = Shader.PropertyToID("_CloudTexture");
            /// <summary>
            /// The constant says plane size, but the shader property is _CloudTex_TilingOffset.
            /// </summary>
            public static readonly int kCloudPlaneSize = Shader.PropertyToID("_CloudTex_TilingOffset");
        }

        // Minimap
        public static class Minimap
        {
            public static readonly int kOffsetScaleTexCoord = Shader.PropertyToID("_OffsetScaleTexCoord");
            public static readonly int kPowerGridTexture = Shader.PropertyToID("_PowerGridTexture");
        }

        // Grid map
        public static class GridMap
        {
            public static readonly int kCellSize = Shader.PropertyToID("_CellSize");
            /// <summary>
            /// The cell size and its reciprocal are separate properties, so whatever sets one has
            /// to set the other to match; for example, a cell size of 4 goes with 0.25.
            /// </summary>
            public static readonly int kOneOverCellSize = Shader.PropertyToID("_OneOverCellSize");
        }

        // Debug Visualization
        public class Debug
        {
            public const string kOverdrawDebuggerShaderName = "Hidden/Transparent Overdraw Debugger";
            /// <summary>
            /// RenderType is the SubShader tag key that Unity matches when rendering with a
            /// replacement shader, so this string is a tag name, not a property.
            /// </summary>
            public const string kOverdrawDebuggerTag = "RenderType";
            public static readonly int kOverdrawCountThresholdProperty = Shader.PropertyToID("_OverdrawCountThreshold"); 
        }

        // Occlusion objects
        public class Occlusion
        {
            public const string kOcclusionMaskBlitShaderName = "Hidden/MaskBlit";
            public const string kOcclusionStencilBitClearShaderName = "Unlit/Occlusion Clear";
            public const string kOcclusionStencilMaskShaderName = "Unlit/Occlusion Splat";

            /// <summary>
            /// _Alpha and _TempTex are short, generic names. Any other shader or code that uses the
            /// same strings gets these same IDs, because PropertyToID maps equal strings to equal
            /// ints no matter which class asks.
            /// </summary>
            public static readonly int kOcclusionSplatAlphaProperty = Shader.PropertyToID("_Alpha");
            public static readonly int kOcclusionTextureArrayIndexProperty = Shader.PropertyToID("_TextureArrayIndex");
            public static readonly int kTemporarySplatTextureProperty = Shader.PropertyToID("_TempTex");
            public static readonly int kBlurInversePixelRadiusProperty = Shader.PropertyToID("_InverseBlurSizePixel");
            public static readonly int kColourBoostProperty = Shader.PropertyToID("_ColourBoost");
        }

        // Tactical map shaders
        public class TacticalMap
        {
            public const string kTacticalMapFogOfWarShaderName = "Hidden/TacticalMapFogOfWarPostProcess";
            public const string kTacticalMapUnitShaderName = "Hidden/TacticalMap Unit";

            public static readonly int kTacticalMapFogOfWarTextureProperty = Shader.PropertyToID("_FogOfWarTexture");
            public static readonly int kUnitColorProperty = Shader.PropertyToID("_UnitColor");
            public static readonly int kUnitMainTextureProperty = Shader.PropertyToID("_MainTex");
            public static readonly int kUnitColorMaskTextureProperty = Shader.PropertyToID("_ColorMaskTex");
        }

        // Editor Only
        public static class EditorOnly
        {
            public const string kSimpleTintableShaderName = "Carbon/Utils/SimpleTintable";
            public static readonly int kTintOverrideProperty = Shader.PropertyToID("_TintOverride");
        }

        public sealed partial class NamedLightProbeGroup
        {
            /// <summary>
            /// The IDs are instance fields, so each group object carries its own seven. Code that
            /// sets probe values picks the group object, and the fields on it name the right
            /// properties.
            /// </summary>
            public readonly int kL0L1_R_Property;
            public readonly int kL0L1_G_Property;
            public readonly int kL0L1_B_Property;
            public readonly int kL2_R_Property;
            public readonly int kL2_G_Property;
            public readonly int kL2_B_Property;
            public readonly int kQuadratic_Property;

            /// <summary>
            /// The built names are kept alongside the IDs. The constructor fills both from the same
            /// group name, names first and IDs second.
            /// </summary>
            private readonly string kL0L1_R_Name;
            private readonly string kL0L1_G_Name;
            private readonly string kL0L1_B_Name;
            private readonly string kL2_R_Name;
            private readonly string kL2_G_Name;
            private readonly string kL2_B_Name;
            private readonly string kQuadratic_Name;

            /// <summary>
            /// Builds the group's names after Unity's SH probe properties (unity_SHAr ... unity_SHC)
            /// with the group name in them, e.g. "_Global_SHAr", and hashes each to its ID.
            /// </summary>
            public NamedLightProbeGroup(string groupName)
            {
                // String concatenation treats a null group name as empty, so null and "" both give
                // "__SHAr" and would share IDs. As another example, "Units" gives "_Units_SHBg"
                // for the green L2 term.
                kL0L1_R_Name = "_" + groupName + "_SHAr";
                kL0L1_G_Name = "_" + groupName + "_SHAg";
                kL0L1_B_Name = "_" + groupName + "_SHAb";
                kL2_R_Name = "_" + groupName + "_SHBr";
                kL2_G_Name = "_" + groupName + "_SHBg";
                kL2_B_Name = "_" + groupName + "_SHBb";
                kQuadratic_Name = "_" + groupName + "_SHC";

                // Each ID is computed once, here. Two groups built from the same name end up with
                // identical IDs and would write to the same shader properties.
                kL0L1_R_Property = Shader.PropertyToID(kL0L1_R_Name);
                kL0L1_G_Property = Shader.PropertyToID(kL0L1_G_Name);
                kL0L1_B_Property = Shader.PropertyToID(kL0L1_B_Name);
                kL2_R_Property = Shader.PropertyToID(kL2_R_Name);
                kL2_G_Property = Shader.PropertyToID(kL2_G_Name);
                kL2_B_Property = Shader.PropertyToID(kL2_B_Name);
                kQuadratic_Property = Shader.PropertyToID(kQuadratic_Name);
            }
        }
    }
}
