namespace Carbon.Core.Unity
{
    public static class DecalDebugUI
    {
        /// <summary>
        /// While set, every decal picks the invalid-decal material, so decals show in their debug
        /// colour.
        /// </summary>
        public static bool DecalDebugColorsToggled { get; set; }
    }
}
