using System.Collections.Generic;

namespace Carbon.Core.Collections
{
    /// <summary>
    /// A list kept by the engine code; enumerating it while it is changed throws, as List does.
    /// </summary>
    public class Collection<T>
    {
        // --- Fields ---
        private readonly List<T> mItems;

        // --- Properties ---
        public int Count => mItems.Count;

        public T this[int index]
        {
            get => mItems[index];
            set => mItems[index] = value;
        }

        // --- Constructors ---
        public Collection()
        {
            mItems = new List<T>();
        }

        public Collection(int capacity)
        {
            mItems = new List<T>(capacity);
        }

        // --- Methods ---
        public void Add(T item)
        {
            mItems.Add(item);
        }

        public bool Remove(T item)
        {
            return mItems.Remove(item);
        }

        public int IndexOf(T item)
        {
            return mItems.IndexOf(item);
        }

        public void Clear()
        {
            mItems.Clear();
        }

        /// <summary>
        /// Replaces the contents of target with this collection's items, in order.
        /// </summary>
        public void CopyTo(List<T> target)
        {
            target.Clear();
            target.AddRange(mItems);
        }

        public List<T>.Enumerator GetEnumerator()
        {
            return mItems.GetEnumerator();
        }
    }
}
