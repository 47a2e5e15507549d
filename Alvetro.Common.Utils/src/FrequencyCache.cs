/*
 * A keyed cache that counts reads per entry and, when it fills, removes the entry with the fewest
 * reads. Storage is a ConcurrentDictionary; only the eviction step takes a lock.
 */
using System;
using System.Collections.Concurrent;
using Alvetro.Common.SystemExtensions;
namespace Alvetro.Common.Utils
{
    public class FrequencyCache<TKey, TValue> where TKey : notnull
    {
        private readonly int capacity;
        private readonly ConcurrentDictionary<TKey, CacheItem<TValue>> cache;

        private class CacheItem<T>
        {
            public TKey Key { get; }
            public T Value { get; set; }
            public int AccessCount { get; private set; }

            public CacheItem(TKey key, T value)
            {
                this.Key = key;
                this.Value = value;
                this.AccessCount = 1;
            }

            public void Accessed()
            {
                AccessCount++;
            }
        }

        public int Count => cache.Count;


        private readonly object lockObj = new object();


        public FrequencyCache(int capacity)
        {
            if (capacity <= 0)
            {
                throw new ArgumentException("The cache capacity must be greater than zero.", nameof(capacity));
            }

            this.capacity = capacity;
            this.cache = new ConcurrentDictionary<TKey, CacheItem<TValue>>();
        }

        public void Add(TKey key, TValue value)
        {
            var cacheItem = new CacheItem<TValue>(key, value);
            // Replacing an existing key puts in a new item, so its access count starts again at 1.
            cache[key] = cacheItem;

            // Eviction runs once the count reaches capacity, so after Add the cache holds fewer
            // than capacity entries; with capacity 3, adding a third entry drops one back to two.
            if (cache.Count >= capacity)
            {
                RemoveLeastFrequentlyUsedItem();
            }
        }

        private void RemoveLeastFrequentlyUsedItem()
        {
            lock (lockObj)
            {
                // Picks an item with the lowest AccessCount.
                var leastFrequentlyUsedItem = cache.Values.MinBy(item => item.AccessCount);
                Remove(leastFrequentlyUsedItem.Key);

            }
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            if (cache.TryGetValue(key, out var cacheItem))
            {
                value = cacheItem.Value;
                // Each successful read raises the entry's count, which makes it less likely to be
                // evicted.
                cacheItem.Accessed();
                return true;
            }

            value = default(TValue);
            return false;
        }

        public void Clear()
        {
            cache.Clear();
        }

        public bool Remove(TKey key)
        {
            return cache.TryRemove(key, out var _);
        }
    }
}
