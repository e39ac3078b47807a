namespace Carbon.Core.Unity
{
    /// <summary>
    /// Level of detail, ordered from Off to VeryHigh so levels can be compared and capped.
    /// </summary>
    public enum LOD
    {
        Off,
        Low,
        Medium,
        High,
        VeryHigh
    }
}
