using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Alvetro.Common.SystemExtensions
{
    /// <summary>
    /// Sequence helpers the framework (net48) lacks: the element with the smallest or largest key.
    /// </summary>
    public static class EnumerableExtensions
    {
        public static TSource MinBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            return By(source, keySelector, -1);
        }

        public static TSource MaxBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            return By(source, keySelector, 1);
        }

        /// <summary>
        /// Splits the items into one list per key value, the lists in the order their keys first
        /// appear and each keeping the items' order.
        /// </summary>
        public static List<List<TSource>> GroupByAttribute<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            var groups = new List<List<TSource>>();
            var byKey = new Dictionary<TKey, List<TSource>>();
            foreach (TSource item in source)
            {
                TKey key = keySelector(item);
                List<TSource> group;
                if (!byKey.TryGetValue(key, out group))
                {
                    group = new List<TSource>();
                    byKey.Add(key, group);
                    groups.Add(group);
                }
                group.Add(item);
            }
            return groups;
        }

        /// <summary>
        /// Takes up to count items off the front of the queue (fewer when it runs empty).
        /// </summary>
        public static List<T> DequeueChunk<T>(this ConcurrentQueue<T> queue, int count)
        {
            var chunk = new List<T>(count);
            T item;
            while (chunk.Count < count && queue.TryDequeue(out item))
                chunk.Add(item);
            return chunk;
        }

        /// <summary>First element whose key compares with sign against all others; an empty sequence
        /// gives null for reference types and throws for value types.</summary>
        private static TSource By<TSource, TKey>(IEnumerable<TSource> source, Func<TSource, TKey> keySelector, int sign)
        {
            Comparer<TKey> comparer = Comparer<TKey>.Default;
            using (IEnumerator<TSource> e = source.GetEnumerator())
            {
                if (!e.MoveNext())
                {
                    if (default(TSource) == null)
                        return default(TSource);
                    throw new InvalidOperationException("Sequence contains no elements");
                }
                TSource best = e.Current;
                TKey bestKey = keySelector(best);
                while (e.MoveNext())
                {
                    TKey key = keySelector(e.Current);
                    if (Math.Sign(comparer.Compare(key, bestKey)) == sign)
                    {
                        best = e.Current;
                        bestKey = key;
                    }
                }
                return best;
            }
        }
    }
}
