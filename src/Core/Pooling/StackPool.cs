using System;
using System.Collections.Generic;

namespace Carbon.Core.Pooling
{
    /// <summary>
    /// A pool of reusable objects kept on a stack. Objects handed out are tracked until they are
    /// released; when the pool runs dry it creates highWaterMarkGrowth more objects (at least one).
    /// </summary>
    public class StackPool<T> where T : class, new()
    {
        // --- Fields ---
        private readonly Stack<T> mFree = new Stack<T>();
        private readonly HashSet<T> mReserved = new HashSet<T>(ReferenceEqualityComparer.Instance);
        private readonly Func<T> mFactory;
        private readonly Action<T> mOnRelease;
        private readonly Action<T> mOnReserve;
        private readonly int mHighWaterMarkGrowth;
        private int mTotalCapacity;

        // --- Properties ---

        /// <summary>
        /// The number of objects this pool has created, free or handed out.
        /// </summary>
        public int TotalCapacity => mTotalCapacity;

        // --- Constructors ---

        /// <summary>
        /// Creates size objects up front.
        /// </summary>
        public StackPool(int size, int highWaterMarkGrowth)
        {
            mHighWaterMarkGrowth = highWaterMarkGrowth;
            Grow(size);
        }

        /// <summary>
        /// Starts empty. factory makes new objects (new T() when null), onRelease runs on each
        /// object released back, onReserve on each object handed out; either may be null.
        /// </summary>
        public StackPool(Func<T> factory, Action<T> onRelease, Action<T> onReserve)
        {
            mFactory = factory;
            mOnRelease = onRelease;
            mOnReserve = onReserve;
        }

        // --- Methods ---

        /// <summary>
        /// Hands out a free object, creating more when none is free.
        /// </summary>
        public T GetOrCreate()
        {
            if (mFree.Count == 0)
            {
                Grow(System.Math.Max(mHighWaterMarkGrowth, 1));
            }

            T item = mFree.Pop();
            mReserved.Add(item);
            mOnReserve?.Invoke(item);
            return item;
        }

        public T Reserve()
        {
            return GetOrCreate();
        }

        /// <summary>
        /// Takes back an object handed out by this pool, running the release action on it; an
        /// object that is not out (already released, or from another pool) is ignored.
        /// </summary>
        public void Release(T item)
        {
            if (!mReserved.Remove(item))
            {
                return;
            }

            mOnRelease?.Invoke(item);
            mFree.Push(item);
        }

        /// <summary>
        /// Takes back every object still handed out.
        /// </summary>
        public void ReleaseAll()
        {
            var reserved = new List<T>(mReserved);
            foreach (var item in reserved)
            {
                Release(item);
            }
        }

        /// <summary>
        /// True while item is handed out by this pool and not yet released.
        /// </summary>
        public bool Contains(T item)
        {
            return mReserved.Contains(item);
        }

        public bool HaveAllObjectsReturned()
        {
            return mReserved.Count == 0;
        }

        private void Grow(int count)
        {
            for (int i = 0; i < count; ++i)
            {
                mFree.Push(mFactory != null ? mFactory() : new T());
            }

            mTotalCapacity += count;
        }
    }
}
