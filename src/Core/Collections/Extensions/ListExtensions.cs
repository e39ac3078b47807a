using System;
using System.Collections.Generic;

namespace Carbon.Core.Collections.Extensions
{
    public static class ListExtensions
    {
        /// <summary>
        /// Removes the first item that matches and returns it, or default when none matches.
        /// </summary>
        public static T FindAndRemoveFirstWhere<T>(this List<T> list, Predicate<T> match)
        {
            int index = list.FindIndex(match);
            if (index < 0)
            {
                return default(T);
            }

            T item = list[index];
            list.RemoveAt(index);
            return item;
        }
    }
}
