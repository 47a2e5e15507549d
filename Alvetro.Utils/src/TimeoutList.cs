/*
 * Keeps items in a concurrent dictionary under increasing integer keys, each stamped with the time
 * it was added or last set, and a timer purges entries older than the timeout every 100 ms. The
 * IList index arguments and IndexOf results are these keys, not positions, and enumeration follows
 * the dictionary's order rather than insertion order. GetInterpolateValue hands the values and
 * their time offsets, sorted by timestamp, to a geometry routine.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using Timer = System.Timers.Timer;

namespace Alvetro.Utils
{
    

    public class TimeoutList<T> : IList<T>
    {
        private readonly TimeSpan _timeout;

        public TimeoutList(TimeSpan timeout)
        {
            _timeout = timeout;
            
            Timer t = new Timer(100);
            t.Elapsed += (sender, args) =>
            {
                // Stopping the timer during cleanup keeps a slow pass from overlapping the next
                // tick.
                t.Stop();
                CleanUp();
                t.Start();
            };
            t.Start();
        }
        
        /// <summary>
        /// Interlocked.Increment starts keys at 1, so key 0 never names a stored item, which
        /// IndexOf relies on.
        /// </summary>
        private int _key;
        private readonly ConcurrentDictionary<int, KeyValuePair<DateTime, T>> _Items =
            new ConcurrentDictionary<int, KeyValuePair<DateTime, T>>();

        private void CleanUp()
        {
            var time = DateTime.Now;
            // A ConcurrentDictionary may be modified while it is enumerated, so expired entries
            // are dropped in one pass.
            foreach (var item in _Items.Where(x => (time - x.Value.Key) > _timeout))
            {
                RemoveAt(item.Key);
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _Items.Values.Select(x => x.Value).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        
        public void Add(T item)
        {
            var key = Interlocked.Increment(ref _key);
            _Items.TryAdd(key, new KeyValuePair<DateTime, T>(DateTime.Now, item));
        }

        public void Clear()
        {
            _Items.Clear();
        }

        public bool Contains(T item)
        {
            return _Items.Values.Any(x => x.Value.Equals(item));
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            _Items.Values.Select(x => x.Value).ToArray().CopyTo(array, arrayIndex);
        }

        public bool Remove(T item)
        {
            int key = IndexOf(item);
            KeyValuePair<DateTime, T> removedItem;
            return key != -1 && _Items.TryRemove(key, out removedItem);
        }

        public int Count => _Items.Count;

        public bool IsReadOnly => false;
        public int IndexOf(T item)
        {
            // When nothing matches, FirstOrDefault yields a default pair whose key 0 signals
            // absence.
            var removeItem = _Items.FirstOrDefault(x => x.Value.Value.Equals(item));
            if (removeItem.Key != 0)
                return removeItem.Key;
            return -1;
        }

        public void Insert(int index, T item)
        {
            throw new NotSupportedException();
        }

        public void RemoveAt(int index)
        {
            KeyValuePair<DateTime, T> runi;
            _Items.TryRemove(index, out runi);
        }

        public T this[int index]
        {
            get { return _Items[index].Value; }
            set
            {
                // Replacing a value also refreshes its timestamp, so it survives another full
                // timeout.
                _Items.TryUpdate(index, new KeyValuePair<DateTime, T>(DateTime.Now, value),_Items[index]);
            }
        }

        public T GetInterpolateValue(DateTime time)
        {
            if (_Items.Any())
            {
                var minTime = _Items.Values.Min(x => x.Key);
                
                // Example: items stamped at 10:00:00 and 10:00:02, with time 10:00:01, give ts [0,
                // 2] and t = 1.
                var t = (time - minTime).TotalSeconds;
                var items = _Items.Values.OrderBy(x => x.Key).Select(x => x.Value).ToList();
                var ts = _Items.Values.OrderBy(x => x.Key).Select(x => (x.Key - minTime).TotalSeconds).ToList();

                var value = Alvetro.Common.MGeometry.Geometry.PointAlongLine(items, ts, t);
                return value;
            }
            else
            {
                return default(T);
            }
        }
    }
}
