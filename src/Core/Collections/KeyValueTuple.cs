using System;

namespace Carbon.Core.Collections
{
    /// <summary>
    /// A serializable key and value pair.
    /// </summary>
    [Serializable]
    public struct KeyValueTuple<TKey, TValue>
    {
        public TKey Key;
        public TValue Value;

        public KeyValueTuple(TKey key, TValue value)
        {
            Key = key;
            Value = value;
        }
    }
}
