/*
 * Keeps the project's render layer names as constants, next to the layer indices Unity resolves
 * for them, so other code can test or assign layers by index without looking each name up again.
 */
using UnityEngine;
using System.Runtime.CompilerServices;

namespace Carbon.Core.Unity
{
    public static class CarbonRenderLayers
    {
        public const string kDefaultLayerName = "Default";
        public const string kTerrainLayerName = "Terrain";
        public const string kHiddenLayerName = "Hidden";
        public const string kDecorationLayerName = "Decoration";
        public const string kDecalLayerName = "Decals";
        public const string kEditorPlacementLayerName = "EditorPlacement";
        public const string kTacticalMapLayerName = "TacticalMap";

        /// <summary>
        /// Each index is looked up once, when the class is first initialized. LayerMask.NameToLayer
        /// returns -1 for a name the project's layer settings do not define, so such a field stays
        /// -1.
        /// </summary>
        public static readonly int DefaultLayer = LayerMask.NameToLayer(kDefaultLayerName);
        public static readonly int TerrainLayer = LayerMask.NameToLayer(kTerrainLayerName);
        public static readonly int HiddenLayer = LayerMask.NameToLayer(kHiddenLayerName);
        public static readonly int DecorationLayer = LayerMask.NameToLayer(kDecorationLayerName);
        public static readonly int DecalLayer = LayerMask.NameToLayer(kDecalLayerName);
        public static readonly int TacticalMap = LayerMask.NameToLayer(kTacticalMapLayerName);
        public static readonly int EditorPlacementLayer = LayerMask.NameToLayer(kEditorPlacementLayerName);
    }
}
