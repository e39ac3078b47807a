using System.Collections.Generic;

namespace Carbon.Core.Collections
{
    /// <summary>
    /// A set whose items are also kept packed in an array: each item knows its index, so Add,
    /// Remove, Contains and TryPop are O(1) and enumeration walks the array. Remove moves the last
    /// item into the freed slot, so the order is not kept.
    /// </summary>
    public class BBIHashSet<T>
    {
        // --- Fields ---
        private readonly List<T> mItems = new List<T>();
        private readonly Dictionary<T, int> mIndices = new Dictionary<T, int>();

        // --- Properties ---
        public int Count => mItems.Count;

        // --- Methods ---
        public bool Add(T item)
        {
            return Add(item, out _);
        }

        /// <summary>
        /// Adds item if it is not in the set; index is where the item sits either way.
        /// </summary>
        public bool Add(T item, out int index)
        {
            if (mIndices.TryGetValue(item, out index))
            {
                return false;
            }

            index = mItems.Count;
            mItems.Add(item);
            mIndices.Add(item, index);
            return true;
        }

        public bool Contains(T item)
        {
            return mIndices.ContainsKey(item);
        }

        public bool Remove(T item)
        {
            if (!mIndices.TryGetValue(item, out int index))
            {
                return false;
            }

            int last = mItems.Count - 1;
            if (index != last)
            {
                T moved = mItems[last];
                mItems[index] = moved;
                mIndices[moved] = index;
            }

            mItems.RemoveAt(last);
            mIndices.Remove(item);
            return true;
        }

        /// <summary>
        /// Removes and returns the last item of the array.
        /// </summary>
        public bool TryPop(out T item)
        {
            if (!mItems.TryTakeLast(out item))
            {
                return false;
            }

            mIndices.Remove(item);
            return true;
        }

        public void Clear()
        {
            mItems.Clear();
            mIndices.Clear();
        }

        public List<T>.Enumerator GetEnumerator()
        {
            return mItems.GetEnumerator();
        }
    }
}
