using System.Collections.Generic;

namespace Carbon.Core.Collections
{
    /// <summary>
    /// Reuses scratch lists: GetPooledList hands out an empty list, FreePooledList takes it back.
    /// </summary>
    public static class ObjectPool
    {
        // --- Types ---
        private static class ListPool<T>
        {
            public static readonly Stack<List<T>> sFree = new Stack<List<T>>();
        }

        // --- Methods ---
        public static List<T> GetPooledList<T>(int capacity)
        {
            lock (ListPool<T>.sFree)
            {
                if (ListPool<T>.sFree.Count > 0)
                {
                    var list = ListPool<T>.sFree.Pop();
                    if (list.Capacity < capacity)
                    {
                        list.Capacity = capacity;
                    }
                    return list;
                }
            }

            return new List<T>(capacity);
        }

        /// <summary>
        /// Clears the list and keeps it for the next GetPooledList; the caller must not use it
        /// afterwards.
        /// </summary>
        public static void FreePooledList<T>(List<T> list)
        {
            list.Clear();
            lock (ListPool<T>.sFree)
            {
                ListPool<T>.sFree.Push(list);
            }
        }
    }
}
