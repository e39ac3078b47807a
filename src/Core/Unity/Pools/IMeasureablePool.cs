namespace Carbon.Core.Unity
{
    /// <summary>
    /// Marks a pool whose contents can be measured.
    /// </summary>
    public interface IMeasureablePool
    {
    }
}
