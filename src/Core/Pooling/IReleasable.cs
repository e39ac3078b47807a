namespace Carbon.Core.Pooling
{
    /// <summary>
    /// An object that goes back to where it came from (usually a pool) when released.
    /// </summary>
    public interface IReleasable
    {
        void Release();
    }
}
