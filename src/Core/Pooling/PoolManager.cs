namespace Carbon.Core.Pooling
{
    /// <summary>
    /// The service that creates pools for the code bound to it.
    /// </summary>
    public class PoolManager
    {
        /// <summary>
        /// Pools made here grow by their initial size each time they run dry.
        /// </summary>
        public StackPool<T> CreateStackPool<T>(int size) where T : class, new()
        {
            return new StackPool<T>(size, size);
        }
    }
}
