/*
 * Extension methods over Dictionary. Keys wraps the dictionary in a struct whose GetEnumerator
 * returns the key collection's struct enumerator, so foreach over it allocates nothing.
 * ToDictionary and SetWith turn the entries into an array of the serializable KeyValueTuple and
 * back. ForEachValue runs an action on each value.
 */
using System;
using System.Collections.Generic;

namespace Carbon.Core.Collections.Extensions
{
    public static class DictionaryExtensions
    {
        // --- Types ---

        /// <summary>
        /// Enumerates a dictionary's keys without allocating.
        /// </summary>
        public readonly struct KeyIterator<TKey, TValue>
        {
            /// <summary>
            /// Holds a reference to the dictionary, not a copy, so keys added before GetEnumerator
            /// is called are included.
            /// </summary>
            private readonly Dictionary<TKey, TValue> mDictionary;

            public KeyIterator(Dictionary<TKey, TValue> dictionary)
            {
                mDictionary = dictionary;
            }

            public Dictionary<TKey, TValue>.KeyCollection.Enumerator GetEnumerator()
            {
                return mDictionary.Keys.GetEnumerator();
            }
        }

        // --- Methods ---
        public static KeyIterator<TKey, TValue> Keys<TKey, TValue>(this Dictionary<TKey, TValue> dictionary)
        {
            return new KeyIterator<TKey, TValue>(dictionary);
        }

        /// <summary>
        /// A snapshot of the entries as key/value tuples.
        /// </summary>
        public static KeyValueTuple<TKey, TValue>[] ToDictionary<TKey, TValue>(this Dictionary<TKey, TValue> dictionary)
        {
            // Sized to Count up front and filled in the dictionary's enumeration order, so {a:1,
            // b:2} gives a two-element array of (a,1) and (b,2).
            var result = new KeyValueTuple<TKey, TValue>[dictionary.Count];
            int i = 0;
            foreach (var pair in dictionary)
            {
                result[i++] = new KeyValueTuple<TKey, TValue>(pair.Key, pair.Value);
            }

            return result;
        }

        /// <summary>
        /// Replaces the entries with the given tuples; a later tuple with the same key wins.
        /// </summary>
        public static void SetWith<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, KeyValueTuple<TKey, TValue>[] entries)
        {
            // Clearing first drops keys that are absent from entries; an empty array leaves the
            // dictionary empty.
            dictionary.Clear();
            foreach (var entry in entries)
            {
                // The indexer overwrites instead of throwing, so entries (k,1) then (k,2) leave k
                // mapped to 2.
                dictionary[entry.Key] = entry.Value;
            }
        }

        public static void ForEachValue<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, Action<TValue> action)
        {
            // An action that adds an entry to the dictionary makes this enumeration throw
            // InvalidOperationException.
            foreach (var value in dictionary.Values)
            {
                action(value);
            }
        }
    }
}
