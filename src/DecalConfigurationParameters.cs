/*
 * Bundles the textures, tint, tiling and shading values that configure a decal into one value type
 * that compares and hashes by its fields. The main constructor takes a sort order and optional
 * maps. A second constructor chains to it with the arguments in another order and then sets
 * EmissionStrength.
 */
using UnityEngine;
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Core.Unity
{
	public struct DecalConfigurationParameters : IEquatable<DecalConfigurationParameters>
	{
		public Texture2D DiffuseMap;
		public int SortOrder;
		public Color Tint;
		public Vector2 Tiling;
		public Texture2D Bumpmap;
		public Texture2D SurfaceMap;
		public float EmissionStrength;
		public float SpecularPassThru;
		public bool DrawOverSetDressing;
        public bool UseNormalsOnly;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public DecalConfigurationParameters(Texture2D diffuseMap, int sortOrder, Color tint, 
			Vector2 tiling, Texture2D bumpmap = null, Texture2D surfaceMap = null, float specPassThru = 1.0f, 
			bool drawOverSetDressing = false, bool useNormalsOnly = false)
		{
			DiffuseMap = diffuseMap;
			SortOrder = sortOrder;
			Tint = tint;
			Tiling = tiling;
			Bumpmap = bumpmap;
			SurfaceMap = surfaceMap;
			SpecularPassThru = specPassThru;
			DrawOverSetDressing = drawOverSetDressing;
            UseNormalsOnly = useNormalsOnly;
		}

		/// <summary>
		/// The decal control object's field order; the sort order is left at 0.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public DecalConfigurationParameters(Texture2D diffuseMap, Texture2D bumpmap, Texture2D surfaceMap, Color tint,
			Vector2 tiling, float emissionStrength, float specPassThru, bool drawOverSetDressing, bool useNormalsOnly)
			: this(diffuseMap, 0, tint, tiling, bumpmap, surfaceMap, specPassThru, drawOverSetDressing, useNormalsOnly)
		{
			EmissionStrength = emissionStrength;
		}

		/// <summary>
		/// Uses Unity's overloaded inequality operator, so a destroyed diffuse texture counts as
		/// missing just as a null one does.
		/// </summary>
		public bool IsValid { [MethodImpl(MethodImplOptions.NoInlining)] get { return DiffuseMap != null; } }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool operator !=(DecalConfigurationParameters a, DecalConfigurationParameters b) { return !a.Equals(b); }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool operator ==(DecalConfigurationParameters a, DecalConfigurationParameters b) { return a.Equals(b); }
		/// <summary>
		/// Textures are compared with Unity's == operator, so they match only when they are the
		/// same object. The colour and vectors are compared with their own Equals, and the floats
		/// with float.Equals, under which NaN equals NaN.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool Equals(DecalConfigurationParameters other)
		{
			return DiffuseMap == other.DiffuseMap && SortOrder == other.SortOrder && Tint.Equals(other.Tint) &&
				Tiling.Equals(other.Tiling) && Bumpmap == other.Bumpmap && SurfaceMap == other.SurfaceMap &&
				EmissionStrength.Equals(other.EmissionStrength) && SpecularPassThru.Equals(other.SpecularPassThru) && DrawOverSetDressing == other.DrawOverSetDressing &&
				UseNormalsOnly == other.UseNormalsOnly;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool Equals(object o) { return o is DecalConfigurationParameters && Equals((DecalConfigurationParameters)o); }
		/// <summary>
		/// Mixes in a subset of the fields that Equals compares; the two bools are left out. A null
		/// texture skips its step instead of adding zero. With SortOrder 2, the first step gives 17
		/// × 23 + 2 = 393.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override int GetHashCode()
		{
			unchecked // Overflow is fine, just allow it to go negative.
			{
				int hash = 17;

				hash = (hash * 23) + SortOrder;
				hash = (hash * 23) + Tint.GetHashCode();
				hash = (hash * 23) + Tiling.GetHashCode();

				if (DiffuseMap != null) hash = (hash * 23) + DiffuseMap.GetHashCode();
				if (Bumpmap != null) hash = (hash * 23) + Bumpmap.GetHashCode();
				if (SurfaceMap != null) hash = (hash * 23) + SurfaceMap.GetHashCode();

				hash = (hash * 23) + EmissionStrength.GetHashCode();
				hash = (hash * 23) + SpecularPassThru.GetHashCode();
				return hash;
			}
		}
	}
}
