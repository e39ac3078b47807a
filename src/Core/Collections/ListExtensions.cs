using System.Collections.Generic;

namespace Carbon.Core.Collections
{
    public static class ListExtensions
    {
        /// <summary>
        /// Removes and returns the last item; false when the list is empty.
        /// </summary>
        public static bool TryTakeLast<T>(this List<T> list, out T item)
        {
            int last = list.Count - 1;
            if (last < 0)
            {
                item = default(T);
                return false;
            }

            item = list[last];
            list.RemoveAt(last);
            return true;
        }
    }
}
