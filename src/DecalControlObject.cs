/*
 * Represents one projected decal, whether cube or spline, along with the pool such decals come
 * from. Shared static materials, one per combination of content, over-set flag and shape, are
 * built together by InitializeSceneDecalMaterials and reused by every decal. A decal is obtained
 * from GetDecal and configured through properties that set a dirty flag. UpdateDecal then picks
 * its material from the texture and flag state and registers it with DecalsRenderer on the first
 * call. RemoveFromDecalSystem undoes the registration, and Release hands the object back to the
 * pool, whose callback restores defaults.
 */
using Carbon.Core.Pooling;
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Carbon.Core.Unity
{
    public sealed partial class DecalControlObject
    {
        /// <summary>
        /// Given to GetDecal and stored in mDecalType. It decides between the cube and the spline
        /// material of each kind.
        /// </summary>
        public enum DecalType
        {
            CubeDecal = 0,
            SplineDecal,
        }

        /// <summary>
        /// Sixteen shared materials: four kinds (diffuse only, normal only, diffuse with normal,
        /// lit), each with and without over-set, each for cube and spline. Every decal with the
        /// same settings points at the same instance, so a change to the Material itself affects
        /// all of them, while per-decal values go in the property block.
        /// </summary>
        private static Material sDiffuseOnlyMaterial;
        private static Material sNormalOnlyMaterial;
        private static Material sDiffNormalMaterial;
        private static Material sLitMaterial;
        private static Material sDiffuseOnlyOverSetMaterial;
        private static Material sNormalOnlyOverSetMaterial;
        private static Material sDiffNormalOverSetMaterial;
        private static Material sLitOverSetMaterial;
        private static Material sDiffuseOnlySplineMaterial;
        private static Material sNormalOnlySplineMaterial;
        private static Material sDiffNormalSplineMaterial;
        private static Material sLitSplineMaterial;
        private static Material sDiffuseOnlyOverSetSplineMaterial;
        private static Material sNormalOnlyOverSetSplineMaterial;
        private static Material sDiffNormalOverSetSplineMaterial;
        private static Material sLitOverSetSplineMaterial;

        /// <summary>
        /// The copy and merge materials for occlusion and roughness are public and built with the
        /// rest, but no selector here returns one as a decal's Mat.
        /// </summary>
        public static Material sCopyOcclusionMat;
        public static Material sCopyRoughnessMat;
        public static Material sMergeOcclusionMat;
        public static Material sMergeRoughnessMat;

        /// <summary>
        /// Holds every material built by InitializeAllShadersAndMaterials, 21 in all, so that
        /// DestroyStaleMaterials can free them. It is null before the first build and right after a
        /// destroy.
        /// </summary>
        private static Material[] sAllMaterials;
        /// <summary>
        /// Returned in place of the normal choice, for every decal kind, whenever
        /// DecalDebugUI.DecalDebugColorsToggled is set. It is built from the lit decal shader.
        /// </summary>
        private static Material sInvalidDecalMaterial;

        private MaterialPropertyBlock mPropertyBlock;
        private bool mSplineSwapUVs;

        /// <summary>
        /// Set only in GetDecal and in the pool callback, with no property for it, so a decal's
        /// shape is fixed once it has been obtained.
        /// </summary>
        private DecalType mDecalType;

        /// <summary>
        /// Stops UpdateDecal from registering twice. AddToDecalSystem sets it and
        /// RemoveFromDecalSystem clears it.
        /// </summary>
        private bool mRegisteredWithDecalSystem;
        private Mesh mOverrideMesh;
        private Texture2D mDiffuse;
        private Texture2D mBumpmap;
        private Texture2D mSurfacemap;
        private Color mTint;
        private Vector2 mTiling;
        private float mEmissionStrength;
        private float mSpecPassthrough;
        private bool mDrawOverSetDressing;
        private int mSortOrder;
        private bool mUseNormalsOnly;
        private Matrix4x4 mLocalToWorldMatrix;
        private bool mIsVisible;
        private SplineShaderData mSplineShaderData;
        /// <summary>
        /// Set by MarkDirty from every setter except IsVisible. Because GetDecal assigns through
        /// those setters, a freshly obtained decal is always dirty.
        /// </summary>
        private bool mIsDirty;
        /// <summary>
        /// Every setter below calls MarkDirty, which flags the decal as changed for the renderer.
        /// </summary>
        public Mesh OverrideMesh
        {
            get => mOverrideMesh;
            set
            {
                mOverrideMesh = value;
                MarkDirty();
            }
        }
        public Texture2D DiffuseMap
        {
            get => mDiffuse;
            set
            {
                mDiffuse = value;
                MarkDirty();
            }
        }
        public DecalConfigurationParameters DecalConfigurationParameters
        {
            // Each read builds a new value from the current fields, so editing the returned object
            // changes nothing on the decal until it is assigned back.
            get => new DecalConfigurationParameters(DiffuseMap, Bumpmap, SurfaceMap, Tint, Tiling,
                                                    EmissionStrength, SpecularPassThru, DrawOverSetDressing, UseNormalsOnly);
            set
            {
                // Assignment goes through the individual setters, so MarkDirty runs nine times.
                // Sort order, the override mesh and the spline data are not part of this group and
                // keep their values.
                DiffuseMap = value.DiffuseMap;
                Bumpmap = value.Bumpmap;
                SurfaceMap = value.SurfaceMap;
                Tint = value.Tint;
                Tiling = value.Tiling;
                EmissionStrength = value.EmissionStrength;
                SpecularPassThru = value.SpecularPassThru;
                DrawOverSetDressing = value.DrawOverSetDressing;
                UseNormalsOnly = value.UseNormalsOnly;
            }
        }
        public Texture2D Bumpmap
        {
            get => mBumpmap;
            set
            {
                mBumpmap = value;
                MarkDirty();
            }
        }
        public Texture2D SurfaceMap
        {
            get => mSurfacemap;
            set
            {
                mSurfacemap = value;
                MarkDirty();
            }
        }
        public Color Tint
        {
            get => mTint;
            set
            {
                mTint = value;
                MarkDirty();
            }
        }
        public Vector2 Tiling
        {
            get => mTiling;
            set
            {
                mTiling = value;
                MarkDirty();
            }
        }
        public float EmissionStrength
        {
            get => mEmissionStrength;
            set
            {
                mEmissionStrength = value;
                MarkDirty();
            }
        }
        public float SpecularPassThru
        {
            get => mSpecPassthrough;
            set
            {
                mSpecPassthrough = value;
                MarkDirty();
            }
        }
        public bool DrawOverSetDressing
        {
            get => mDrawOverSetDressing;
            set
            {
                mDrawOverSetDressing = value;
                MarkDirty();
            }
        }

        /// <summary>
        /// CreateOrUpdateMaterial replaces the block whenever IsValid is false, so a block assigned
        /// here is kept only while the decal also has a usable material.
        /// </summary>
        public MaterialPropertyBlock PropertyBlock
        {
            get => mPropertyBlock;
            set
            {
                mPropertyBlock = value;
                MarkDirty();
            }
        }
        public int SortOrder
        {
            get => mSortOrder;
            set
            {
                mSortOrder = value;
                MarkDirty();
            }
        }
        public bool UseNormalsOnly
        {
            get => mUseNormalsOnly;
            set
            {
                mUseNormalsOnly = value;
                MarkDirty();
            }
        }
        public Matrix4x4 LocalToWorldMatrix
        {
            get => mLocalToWorldMatrix;
            set
            {
                mLocalToWorldMatrix = value;
                MarkDirty();
            }
        }

        public bool IsVisible
        {
            get => mIsVisible;
            // Unlike the other setters, this one does not call MarkDirty. It raises
            // VisbilityChanged on every assignment, even when the value is unchanged.
            set
            {
                mIsVisible = value;
                VisbilityChanged?.Invoke(this, mIsVisible);
            }
        }

        public SplineShaderData SplineShaderData
        {
            get => mSplineShaderData;
            set 
            { 
                mSplineShaderData = value;
                MarkDirty();
            }
        }
        
        public bool SplineSwapUVs
        {
            get => mSplineSwapUVs;
            set
            {
                mSplineSwapUVs = value;
                MarkDirty();
            }
        }

        public event Action<DecalControlObject, bool> VisbilityChanged;

        public Material Mat { get; private set; }

        /// <summary>
        /// True only when the property block exists and Mat is a live material with a shader. The
        /// Equals(null) checks are there because a destroyed Unity object compares equal to null
        /// even though the C# reference itself is not null.
        /// </summary>
        public bool IsValid => mPropertyBlock != null && !mPropertyBlock.Equals(null) && Mat != null && Mat.shader != null && !Mat.Equals(null);

        private bool IsCubeDecal => mDecalType == DecalType.CubeDecal;

        #region Initialization 
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InitializeSceneDecalMaterials()
        {
            // Make sure the materials are destroyed from prior scene and are not null
            DestroyStaleMaterials();
            // DestroyStaleMaterials always leaves sAllMaterials null, so this branch runs on every
            // call and each call produces a fresh set of materials. Decals still holding a Mat
            // from before point at a destroyed material until CreateOrUpdateMaterial runs for them
            // again.
            if (null == sAllMaterials)
            {
                InitializeAllShadersAndMaterials();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void DestroyStaleMaterials()
        {
            if (null != sAllMaterials)
            {
                // Object.Destroy defers the actual destruction to the end of the current frame, so
                // these materials stay usable for the rest of that frame.
                for (int i = 0; i < sAllMaterials.Length; ++i)
                {
                    if (null != sAllMaterials[i])
                    {
                        Material.Destroy(sAllMaterials[i]);
                    }
                }
                sAllMaterials = null;
            }
        }

        // Initialize all the custom shaders and materials used for the decal system
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void InitializeAllShadersAndMaterials()
        {
            // Clean up the static pooled multi-usage invalid decal material first
            Material.Destroy(sInvalidDecalMaterial);

            // Unsupported shader
            InitializeMaterialFromShader(ref sInvalidDecalMaterial, CarbonShaderConstants.Decals.kDecal_Lit);

            // Normal decals
            InitializeMaterialFromShader(ref sDiffuseOnlyMaterial, CarbonShaderConstants.Decals.kDecal_Diffuse);
            // Each call builds a new Material from a shader found by name. Which of these four a
            // decal receives is decided in GetDecalMaterial.
            InitializeMaterialFromShader(ref sNormalOnlyMaterial, CarbonShaderConstants.Decals.kDecal_BumpOnly);
            InitializeMaterialFromShader(ref sDiffNormalMaterial, CarbonShaderConstants.Decals.kDecal_BumpedDiffuse);
            InitializeMaterialFromShader(ref sLitMaterial, CarbonShaderConstants.Decals.kDecal_Lit);

            // Oversetting decals
            InitializeMaterialFromShader(ref sDiffuseOnlyOverSetMaterial, CarbonShaderConstants.Decals.kDecal_Diffuse);
            // The same four shaders as the block above, but as separate Material instances, so an
            // over-set decal never shares a material object with an ordinary one.
            InitializeMaterialFromShader(ref sNormalOnlyOverSetMaterial, CarbonShaderConstants.Decals.kDecal_BumpOnly);
            InitializeMaterialFromShader(ref sDiffNormalOverSetMaterial, CarbonShaderConstants.Decals.kDecal_BumpedDiffuse);
            InitializeMaterialFromShader(ref sLitOverSetMaterial, CarbonShaderConstants.Decals.kDecal_Lit);

            // Splines Decal
            InitializeMaterialFromShader(ref sDiffuseOnlySplineMaterial, CarbonShaderConstants.Decals.kDecal_Diffuse_Spline);
            // The spline set uses the -Spline shader variants; IsCubeDecal decides between this
            // set and the cube set.
            InitializeMaterialFromShader(ref sNormalOnlySplineMaterial, CarbonShaderConstants.Decals.kDecal_BumpOnly_Spline);
            InitializeMaterialFromShader(ref sDiffNormalSplineMaterial, CarbonShaderConstants.Decals.kDecal_BumpedDiffuse_Spline);
            InitializeMaterialFromShader(ref sLitSplineMaterial, CarbonShaderConstants.Decals.kDecal_Lit_Spline);

            // Oversetting Splines Decal
            InitializeMaterialFromShader(ref sDiffuseOnlyOverSetSplineMaterial, CarbonShaderConstants.Decals.kDecal_Diffuse_Spline);
            InitializeMaterialFromShader(ref sNormalOnlyOverSetSplineMaterial, CarbonShaderConstants.Decals.kDecal_BumpOnly_Spline);
            InitializeMaterialFromShader(ref sDiffNormalOverSetSplineMaterial, CarbonShaderConstants.Decals.kDecal_BumpedDiffuse_Spline);
            InitializeMaterialFromShader(ref sLitOverSetSplineMaterial, CarbonShaderConstants.Decals.kDecal_Lit_Spline);

            // Occlusion and roughness copy/merge materials
            InitializeMaterialFromShader(ref sCopyOcclusionMat, CarbonShaderConstants.Decals.kDecal_Copy_Occlusion);
            // These four sit at the end of sAllMaterials, so they are destroyed and rebuilt along
            // with the decal materials.
            InitializeMaterialFromShader(ref sCopyRoughnessMat, CarbonShaderConstants.Decals.kDecal_Copy_Roughness);
            InitializeMaterialFromShader(ref sMergeOcclusionMat, CarbonShaderConstants.Decals.kDecal_Merge_Occlusion);
            InitializeMaterialFromShader(ref sMergeRoughnessMat, CarbonShaderConstants.Decals.kDecal_Merge_Roughness);

            // Cache all materials for when this is called again after re-initialization
            sAllMaterials = new Material[] {sInvalidDecalMaterial,
                                            sDiffuseOnlyMaterial, sNormalOnlyMaterial, sDiffNormalMaterial, sLitMaterial,
                                            sDiffuseOnlyOverSetMaterial, sNormalOnlyOverSetMaterial, sDiffNormalOverSetMaterial, sLitOverSetMaterial,
                                            sDiffuseOnlySplineMaterial, sNormalOnlySplineMaterial, sDiffNormalSplineMaterial, sLitSplineMaterial,
                                            sDiffuseOnlyOverSetSplineMaterial, sNormalOnlyOverSetSplineMaterial, sDiffNormalOverSetSplineMaterial, sLitOverSetSplineMaterial,
                                            sCopyOcclusionMat, sCopyRoughnessMat, sMergeOcclusionMat, sMergeRoughnessMat};
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void InitializeMaterialFromShader(ref Material materialToInitialize, string initializationShaderConstant)
        {
            // Overwrites the reference without destroying the old instance; the previous one is
            // freed by DestroyStaleMaterials through sAllMaterials. Shader.Find returns null for a
            // shader that is not in the build.
            materialToInitialize = new Material(Shader.Find(initializationShaderConstant));
        }
        #endregion

        #region Public API 
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateDecal()
        {
            // The material is reselected on every call, so texture or flag changes made since the
            // last call take effect here. Registration happens only the first time, and later
            // calls do not pass a newly selected Mat to DecalsRenderer.
            CreateOrUpdateMaterial();
            if (!mRegisteredWithDecalSystem)
            {
                AddToDecalSystem();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddToDecalSystem()
        {
            // Registers Mat as it is right now, which is null on a decal straight from GetDecal
            // until CreateOrUpdateMaterial has run.
            DecalsRenderer.RegisterDecalMaterialWithSystem(Mat);
            DecalsRenderer.RegisterControlObject(this);
            mRegisteredWithDecalSystem = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveFromDecalSystem()
        {
            // Uses Mat as it is now, so the material deregistered is the one currently selected,
            // which need not be the one passed at registration.
            DecalsRenderer.DeregisterDecalMaterialWithSystem(Mat);
            DecalsRenderer.DeregisterControlObject(this);
            mRegisteredWithDecalSystem = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CreateOrUpdateMaterial()
        {
            // Example: a fresh decal has PropertyBlock null, so IsValid is false and a new block
            // is created. On later calls with a valid material, the existing block and any values
            // set on it are kept.
            Mat = GetDecalMaterial();
            if (!IsValid)
            {
                PropertyBlock = new MaterialPropertyBlock();
            }
        }

        /// <summary>
        /// Texture2D converts to bool as false when it is null or destroyed. Order matters:
        /// normals-only or a surface map wins over any diffuse/bump mix, then a missing bump map
        /// means diffuse only, then a missing diffuse means normal only. For example, with no
        /// surface map, a bump map and a null diffuse, the decal gets the normal-only material.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Material GetDecalMaterial()
        {
            // Atlas-Occlusion or Atlas-Roughness decal type
            if (mUseNormalsOnly || SurfaceMap)
            {
                return GetDecalSurfaceMapMaterial();
            }

            // Diffuse map only decal type
            if (!Bumpmap)
            {
                // Reached only when normals-only is off and there is no surface map. A decal with
                // neither a bump map nor a diffuse map also lands here and gets the diffuse-only
                // material.
                return GetDiffuseOnlyMaterial();
            }

            // Normal map only decal type
            if (!DiffuseMap)
            {
                return GetNormalOnlyMaterial();
            }

            // Return default diffuse with normals map decal type
            return GetDiffNormalMaterial();
        }

        /// <summary>
        /// Because mUseNormalsOnly is tested first, a normals-only decal that also has a surface
        /// map still gets a normal-only material. That branch ignores DrawOverSetDressing, so it
        /// never yields an over-set material.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Material GetDecalSurfaceMapMaterial()
        {
            // A normals-only decal gets the normal-only cube or spline material; a decal with a
            // surface map gets the lit one, over-set or not.
            return DecalDebugUI.DecalDebugColorsToggled ? sInvalidDecalMaterial : mUseNormalsOnly ? (IsCubeDecal ? sNormalOnlyMaterial : sNormalOnlySplineMaterial) :  (DrawOverSetDressing ? (IsCubeDecal ? sLitOverSetMaterial : sLitOverSetSplineMaterial) : (IsCubeDecal ? sLitMaterial : sLitSplineMaterial));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Material GetDiffuseOnlyMaterial()
        {
            // The debug toggle is checked first, then shape, then the over-set flag. For example,
            // a spline decal with DrawOverSetDressing true gets sDiffuseOnlyOverSetSplineMaterial.
            return DecalDebugUI.DecalDebugColorsToggled ? sInvalidDecalMaterial : IsCubeDecal ? (DrawOverSetDressing ? sDiffuseOnlyOverSetMaterial : sDiffuseOnlyMaterial) : (DrawOverSetDressing ? sDiffuseOnlyOverSetSplineMaterial : sDiffuseOnlySplineMaterial);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Material GetNormalOnlyMaterial()
        {
            return DecalDebugUI.DecalDebugColorsToggled ? sInvalidDecalMaterial : IsCubeDecal ? (DrawOverSetDressing ? sNormalOnlyOverSetMaterial : sNormalOnlyMaterial) : (DrawOverSetDressing ? sNormalOnlyOverSetSplineMaterial : sNormalOnlySplineMaterial);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Material GetDiffNormalMaterial()
        {
            return DecalDebugUI.DecalDebugColorsToggled ? sInvalidDecalMaterial : IsCubeDecal ? (DrawOverSetDressing ? sDiffNormalOverSetMaterial : sDiffNormalMaterial) : (DrawOverSetDressing ? sDiffNormalOverSetSplineMaterial : sDiffNormalSplineMaterial);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Bounds GetBoundingBox()
        {
            return GetDefaultBoundingBox();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Bounds GetDefaultBoundingBox()
        {
            // Uses only the first three matrix columns, so translation is not part of the result.
            // The centre is half, and the size 1.05 times, of each column's MagnitudeVector3 along
            // its own axis. If those come out as 4, 2 and 6, the centre is (2, 1, 3) and the size
            // is (4.2, 2.1, 6.3).
            return new Bounds(LocalToWorldMatrix.GetColumn(0).MagnitudeVector3() * 0.5f * Vector3.right +
                              LocalToWorldMatrix.GetColumn(1).MagnitudeVector3() * 0.5f * Vector3.up +
                              LocalToWorldMatrix.GetColumn(2).MagnitudeVector3() * 0.5f * Vector3.forward,
                              LocalToWorldMatrix.GetColumn(0).MagnitudeVector3() * 1.05f * Vector3.right +
                              LocalToWorldMatrix.GetColumn(1).MagnitudeVector3() * 1.05f * Vector3.up +
                              LocalToWorldMatrix.GetColumn(2).MagnitudeVector3() * 1.05f * Vector3.forward);
        }
        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void MarkDirty()
        {
            mIsDirty = true;
        }

        #region Pooling
        /// <summary>
        /// The callback assigns through the setters, so it also marks the decal dirty. It clears
        /// Mat and PropertyBlock, which makes IsValid false until CreateOrUpdateMaterial runs.
        /// OverrideMesh, SplineSwapUVs, IsVisible and the registration flag are not touched and
        /// keep their values.
        /// </summary>
        private static readonly StackPool<DecalControlObject> sDecalPool = new StackPool<DecalControlObject>(null, decal =>
        {
            decal.Tint = Color.white;
            decal.Tiling = Vector2.one;
            decal.EmissionStrength = 1f;
            decal.SpecularPassThru = 1f;
            decal.DrawOverSetDressing = false;
            decal.SortOrder = 0;
            decal.LocalToWorldMatrix = Matrix4x4.identity;
            decal.DiffuseMap = null;
            decal.Bumpmap = null;
            decal.SurfaceMap = null;
            decal.UseNormalsOnly = false;
            decal.mDecalType = DecalType.CubeDecal;
            decal.Mat = null;
            decal.PropertyBlock = null;
            decal.mSplineShaderData = null;
        }, null);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DecalControlObject GetDecal(Texture2D diffuseMap, Matrix4x4 localToWorldMatrix, int sortOrder, Color tint, Vector2 tiling,
                                                  Texture2D bumpmap = null, Texture2D surfacemap = null,
                                                  float emissionStrength = 1, float specPassthru = 1.0f, bool drawOverSetDressing = false, bool useNormalsOnly = false,
                                                  DecalType decalType = DecalType.CubeDecal)
        {
            // Every setting is assigned through its setter, apart from mDecalType, which has none.
            // The material and property block are not chosen here; that happens later in
            // UpdateDecal or CreateOrUpdateMaterial.
            DecalControlObject ret = Reserve();
            ret.DiffuseMap = diffuseMap;
            ret.LocalToWorldMatrix = localToWorldMatrix;
            ret.SortOrder = sortOrder;
            ret.Tint = tint;
            ret.Tiling = tiling;
            ret.Bumpmap = bumpmap;
            ret.SurfaceMap = surfacemap;
            ret.EmissionStrength = emissionStrength;
            ret.SpecularPassThru = specPassthru;
            ret.DrawOverSetDressing = drawOverSetDressing;
            ret.UseNormalsOnly = useNormalsOnly;
            ret.mDecalType = decalType;
            return ret;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DecalControlObject GetDecal(DecalConfigurationParameters configuration, DecalType decalType = DecalType.CubeDecal, Matrix4x4 localToWorld = default)
        {
            // The default matrix is all zeros, not identity, which gives a bounding box of zero size.
            return GetDecal(configuration.DiffuseMap, localToWorld,
                configuration.SortOrder, configuration.Tint, configuration.Tiling, configuration.Bumpmap, configuration.SurfaceMap,
                configuration.EmissionStrength, configuration.SpecularPassThru, configuration.DrawOverSetDressing, configuration.UseNormalsOnly, decalType);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static DecalControlObject Reserve()
        {
            return sDecalPool.Reserve();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Release()
        {
            // Release only returns the object to the pool. Removal from DecalsRenderer is separate
            // and done through RemoveFromDecalSystem.
            sDecalPool.Release(this);
        }
        #endregion
    }
}
