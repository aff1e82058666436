/*
 * Memoizes a function by key. The most recently requested values are held strongly in a list
 * ordered newest first, and every computed value is also held weakly so it can be returned without
 * recomputing until it is collected. Get checks the strong list, then the weak map, and only then
 * calls the function.
 */
using System;
using System.Collections.Generic;
using ElleTro.Library;

namespace Utilities
{
    public class WeakMRUCache<TKey, TValue>
        where TKey : IEquatable<TKey>
        where TValue : class
    {
        private Func<TKey, TValue> func;
        /// <summary>
        /// Maximum number of strong entries; zero or less keeps values only weakly.
        /// </summary>
        private int size;
        private List<KeyValuePair<TKey, TValue>> strong = new List<KeyValuePair<TKey, TValue>>();
        private Dictionary<TKey, WeakReference> weak = new Dictionary<TKey, WeakReference>();

        public WeakMRUCache(int size, Func<TKey, TValue> func)
        {
            this.size = size;
            this.func = func;
        }

        public TValue Get(TKey key)
        {
            for (int ii = 0; ii < this.strong.Count; ii++)
            {
                if (this.strong[ii].Key.Equals(key))
                {
                    KeyValuePair<TKey, TValue> kvp = this.strong[ii];
                    // Moving a hit to the front keeps the list in recency order.
                    if (ii > 0)
                    {
                        this.strong.RemoveAt(ii);
                        this.strong.Insert(0, kvp);
                    }
                    return kvp.Value;
                }
            }

            TValue value = default(TValue);

            WeakReference weakRef;
            if (this.weak.TryGetValue(key, out weakRef))
            {
                object target = weakRef.Target;
                if (target == null)
                {
                    // The value was collected, so the stale entry is dropped and the function runs
                    // again below.
                    this.weak.Remove(key);
                }
                else
                {
                    value = target as TValue;
                }
            }

            if (value == null)
            {
                value = this.func(key);
                this.weak[key] = new WeakReference(value);
            }

            if (this.size > 0)
            {
                this.strong.Insert(0, new KeyValuePair<TKey, TValue>(key, value));
                if (this.strong.Count > this.size)
                {
                    // Example with size 2: [A, B] plus C becomes [C, A, B] and is trimmed to [C,
                    // A]; B stays reachable only weakly.
                    this.strong.RemoveRange(this.size, this.strong.Count - this.size);
                }
            }

            return value;
        }

        public IEnumerable<KeyValuePair<TKey, TValue>> Entries
        {
            get
            {
                // Yields only values that have not been collected, so strongly held keys always
                // appear. Changing the weak map during enumeration makes the dictionary enumerator
                // throw.
                foreach (var kvp in this.weak)
                {
                    object result = kvp.Value.Target;
                    if (result != null)
                    {
                        yield return new KeyValuePair<TKey, TValue>(kvp.Key, result as TValue);
                    }
                }
            }
        }

        public void RemoveKey(TKey key)
        {
            foreach (var kvp in this.strong)
            {
                if (kvp.Key.Equals(key))
                {
                    this.strong.Remove(kvp);
                    // Breaking right after the removal keeps the foreach from advancing over the
                    // changed list.
                    break;
                }
            }
            this.weak.Remove(key);
        }
    }
}
