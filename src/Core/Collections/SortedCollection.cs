using System.Collections.Generic;

namespace Carbon.Core.Collections
{
    /// <summary>
    /// Values kept in ascending order of unique keys; index 0 is the smallest key.
    /// </summary>
    public class SortedCollection<TKey, TValue>
    {
        // --- Fields ---
        private readonly SortedList<TKey, TValue> mItems = new SortedList<TKey, TValue>();

        // --- Properties ---
        public int Count => mItems.Count;

        /// <summary>
        /// The smallest key; the collection must not be empty.
        /// </summary>
        public TKey MinTimestamp => mItems.Keys[0];

        /// <summary>
        /// The values in key order.
        /// </summary>
        public IList<TValue> Values => mItems.Values;

        // --- Methods ---
        public TKey PeekKey()
        {
            return mItems.Keys[0];
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return mItems.TryGetValue(key, out value);
        }

        /// <summary>
        /// Adds a value under a new key; a key that is already present throws ArgumentException.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            mItems.Add(key, value);
        }

        public void RemoveAt(int index)
        {
            mItems.RemoveAt(index);
        }

        /// <summary>
        /// Removes and returns the value with the smallest key when that key is at or before key.
        /// </summary>
        public bool TryPopDataAt(TKey key, out TValue value)
        {
            if (mItems.Count > 0 && mItems.Comparer.Compare(mItems.Keys[0], key) <= 0)
            {
                value = mItems.Values[0];
                mItems.RemoveAt(0);
                return true;
            }

            value = default(TValue);
            return false;
        }

        public void Clear()
        {
            mItems.Clear();
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return mItems.GetEnumerator();
        }
    }
}
