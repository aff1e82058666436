/*
 * Memoizes func for up to size keys in a list ordered from most recently used to least. A hit
 * moves its entry to the front. A miss calls func, inserts the result at the front and cuts the
 * list back to size, dropping the least recently used entries. Lookup is a linear scan using the
 * key's Equals.
 */
using System;
using System.Collections.Generic;

namespace Utilities
{
    /// <summary>
    /// Similar to a dictionary, but when a key is retrieved, it moves the key to the top, so that
    /// when cache entries expire, the ones that are used the least are removed first (MRU = Most
    /// Recently Used).  In fact a key's entry is removed after every key is retrieved that appears
    /// earlier in cache than it.
    /// </summary>
    public class MRUCache<TKey, TValue> where TKey : IEquatable<TKey> where TValue : class
    {
        private List<KeyValuePair<TKey, TValue>> cache = new List<KeyValuePair<TKey, TValue>>();
        private Func<TKey, TValue> func;
        private int size;

        /// <summary>
        /// Public constructor.
        /// </summary>
        /// <param name="size">Number of items to allow in cache.</param>
        /// <param name="func">The function used to handle uncached requests. It should take
        /// a key as input and return an output dictated by its knowledge of the key.</param>
        public MRUCache(int size, Func<TKey, TValue> func)
        {
            this.size = size;
            this.func = func;
        }

        /// <summary>
        /// Returns the output for a cached item with the given key, or runs the constructor func
        /// that was given if there is no cached item with the given key.
        /// </summary>
        /// <param name="key">The key whose cached item to return.</param>
        public TValue Get(TKey key)
        {
            int i;
            for (i = 0; i < cache.Count; i++)
            {
                if (cache[i].Key.Equals(key))
                {
                    KeyValuePair<TKey, TValue> item = cache[i];
                    if (i > 0)
                    {
                        cache.RemoveAt(i);
                        cache.Insert(0, item);
                    }
                    return item.Value;
                }
            }

            // no item currently cached
            TValue output = func(key);
            // With size 0 or less nothing is stored, so func runs on every call. With size 2,
            // getting A, B, then C leaves [C, B] and A is dropped.
            if (size > 0)
            {
                cache.Insert(0, new KeyValuePair<TKey, TValue>(key, output));
                if (cache.Count > size)
                {
                    cache.RemoveRange(size, cache.Count - size);
                }
            }
            return output;
        }
    }
}
