using System.Runtime.CompilerServices;
using Carbon.Core.Pooling;

namespace Carbon.Core.Unity
{
    /// <summary>
    /// Pooled asset data allows us to create new instances of asset data, without having to create a whole
    /// new type of contexthook for each and everything that can handle storing more data.
    ///
    /// Before you create a new kind of contexthook for your data, consider simply storing some data here, and using it.
    /// </summary>
    /// <typeparam name="TDerived"></typeparam>
    public abstract class PooledAssetData<TDerived> : IReleasable where TDerived : PooledAssetData<TDerived>, new()
    {
        /// <summary>
        /// One pool per derived type, shared by every instance of that type.
        /// </summary>
        private static StackPool<TDerived> sPool;

        public static int PoolSize
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return sPool.TotalCapacity; }
        }

        /// <summary>
        /// check to see if this object is returned to its pool (has Release() been called)
        /// </summary>
        public bool IsReserved
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Initialize(int poolSize, int highWaterMarkGrowth)
        {
            // Creating a new pool replaces the old one; objects from the old pool are no longer
            // recognised by Release.
            sPool = new StackPool<TDerived>(poolSize, highWaterMarkGrowth);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Initialize(PoolManager poolManager)
        {
            // Without a pool manager a pool of 10 with no growth is created.
            sPool = poolManager != null
                ? poolManager.CreateStackPool<TDerived>(10)
                : new StackPool<TDerived>(10, 0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TDerived Reserve()
        {
            // ReSharper disable once PossibleNullReferenceException
            var i = sPool.GetOrCreate();

            i.IsReserved = true;

            return i;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HaveAllObjectsReturned()
        {
            return sPool.HaveAllObjectsReturned();
        }

        /// <summary>
        /// Return the instance to the pool. once a release() is done, its expected that no further references
        /// will be persisted.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Release()
        {
            // Only objects owned by this pool that are still reserved are reset and returned, so a
            // second Release does nothing.
            if (sPool.Contains((TDerived) this) && IsReserved)
            {
                Reset();
                IsReserved = false;
                sPool.Release((TDerived) this);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void Reset()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static TDerived CreateNewInstance()
        {
            return new TDerived();
        }
    }
}
