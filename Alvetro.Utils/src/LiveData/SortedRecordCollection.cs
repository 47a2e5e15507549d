/*
 * Keeps records ordered by timestamp in a circular array that grows and shrinks. Add inserts by
 * shifting later records up from the tail, and it replaces any record with an equal timestamp.
 * RemoveOlderThan trims from the head, and Remove uses a binary search on timestamp. The Capacity
 * setter is the one place that reallocates. It unwraps the ring so the oldest record lands at
 * index 0, and Add and ReduceCapacityIfNeeded rely on it. Add, Clear, RemoveOlderThan and the
 * Capacity setter lock on syncRoot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Alvetro.Utils.LiveData
{
    /// <summary>
    /// Class to store sorted linked records 
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class SortedRecordCollection<T> : ICollection<Record<T>>
    {
        private readonly object syncRoot = new object();

        private const int initialArraySize = 32;
        private const double growFactor = 2;

        /// <summary>
        /// Used as a ring: the live records run from Head up to, but not including, Tail, wrapping
        /// past the end. Unused slots are null.
        /// </summary>
        private Record<T>[] array;

        /// <summary>
        /// Index of the oldest record.
        /// </summary>
        private int _head = 0;
        /// <summary>
        /// Index of the free slot after the newest record. It equals Head both when the collection
        /// is empty and when it is full.
        /// </summary>
        private int _tail = 0;

        /// <inheritdoc />
        public bool IsReadOnly => false;

        /// <inheritdoc />
        public int Count { get; private set; }

        /// <summary>
        /// Initializes a new instance of the SortedRecordCollection.
        /// </summary>
        public SortedRecordCollection()
        {
            _head = 0;
            _tail = 0;
            array = new Record<T>[initialArraySize];
        }

        /// <summary>
        /// Gets or sets the current capacy of the collection.
        /// </summary>
        public int Capacity
        {
            get => array.Length;
            set
            {
                lock (syncRoot)
                {
                    // Shrinking below Count would drop records, so it is refused.
                    if (value < Count) throw new ArgumentOutOfRangeException();

                    var newArray = new Record<T>[value];

                    if (Count != 0)
                    {
                        // When the records are not wrapped, they are one run. Otherwise, including
                        // when the array is full and Head equals Tail, they are copied in two
                        // parts: Head to the end, then 0 to Tail.
                        if (Head < Tail)
                        {
                            Array.Copy(array, Head, newArray, 0, Count);
                        }
                        else
                        {
                            var tailLength = Capacity - Head;
                            Array.Copy(array, Head, newArray, 0, tailLength);
                            Array.Copy(array, 0, newArray, tailLength, Tail);
                        }
                    }
                    array = newArray;
                    _head = 0;
                    // The modulo makes Tail 0 when the new array is exactly full, as in Count 32
                    // with value 32.
                    _tail = Count % value;
                }
            }
        }

        private int Head
        {
            get => _head;
            // Adding Capacity before the modulo lets a decrement from 0 wrap to Capacity - 1.
            set => _head = (value + Capacity) % Capacity;
        }

        private int Tail
        {
            get => _tail;
            set => _tail = (value + Capacity) % Capacity;
        }

        /// <summary>
        /// Add a new Record to the collection
        /// </summary>
        /// <param name="newRecord"></param>
        public void Add(Record<T> newRecord)
        {
            lock (syncRoot)
            {
                // A full ring is doubled, for example from 32 to 64, which also unwraps it before
                // the insert.
                if (Count == array.Length)
                {
                    Capacity = (int)(array.Length * growFactor);
                }
                int position = Tail;
                if (Count > 0)
                {
                    // Insertion step: walks back from Tail and moves each record newer than the
                    // new one up a slot. For timestamps 1, 3, 5 in slots 0 to 2, adding 4 moves 5
                    // to slot 3 and stops at slot 2.
                    for (int prev = (position - 1 + Capacity) % Capacity; position != Head && array[prev].TimeStamp > newRecord.TimeStamp; position = prev, prev = (prev - 1 + Capacity) % Capacity)
                    {
                        array[position] = array[prev];
                    }
                }

                // A record with the same timestamp is replaced instead of added, so timestamps
                // stay unique and Count is unchanged. The run shifted up by the loop is then moved
                // back down to close the gap.
                if (position != Head &&
                    array[(position - 1 + Capacity) % Capacity].TimeStamp == newRecord.TimeStamp)
                {
                    array[(position - 1 + Capacity) % Capacity] = newRecord;

                    if (position <= Tail)
                    {
                        Array.Copy(array, position + 1, array, position, Tail - position);
                    }
                    else
                    {
                        // When the gap lies before the wrap, the last slot takes the record from
                        // slot 0 before the front run moves down.
                        Array.Copy(array, position + 1, array, position, Capacity - position - 1);
                        array[Capacity - 1] = array[0];
                        Array.Copy(array, 1, array, 0, Tail);
                    }

                    array[Tail] = null;
                    return;
                }

                array[position] = newRecord;
                Tail++;
                Count++;
            }
        }

        /// <inheritdoc />
        public void Clear()
        {
            lock (syncRoot)
            {
                _head = 0;
                _tail = 0;
                Count = 0;
                array = new Record<T>[initialArraySize];
            }
        }

        /// <inheritdoc />
        public bool Contains(Record<T> record) => this.Any(r => ReferenceEquals(r, record));

        /// <inheritdoc />
        public void CopyTo(Record<T>[] array, int arrayIndex)
        {
            if (array == null)
                throw new ArgumentNullException(nameof(array));

            if (arrayIndex < 0)
                throw new ArgumentOutOfRangeException(nameof(arrayIndex), "arrayIndex can not be less than 0.");

            if (array.Length < arrayIndex + Count)
                throw new ArgumentException("Not enough space in array", nameof(array));

            if (Count == 0)
                return;

            // The same two-part unwrap as the Capacity setter, writing oldest first into the
            // caller's array.
            if (Head < Tail)
            {
                Array.Copy(this.array, Head, array, arrayIndex, Count);
            }
            else
            {
                var tailLength = Capacity - Head;
                var headLength = Tail;

                Array.Copy(this.array, Head, array, arrayIndex, tailLength);
                Array.Copy(this.array, 0, array, arrayIndex + tailLength, headLength);
            }
        }

        private class RecordTimestampComparer : IComparer<Record<T>>
        {
            public int Compare(Record<T> x, Record<T> y) => x.TimeStamp.CompareTo(y.TimeStamp);
        }

        /// <inheritdoc />
        public bool Remove(Record<T> item)
        {
            // The search matches on timestamp alone. Because Add keeps timestamps unique, a match
            // is the record stored with that timestamp, which need not be the same instance as
            // item.
            var comparer = new RecordTimestampComparer();

            if (Head < Tail)
            {
                int index = Array.BinarySearch(array, Head, Count, item, comparer);
                if (index < 0) return false;

                Array.Copy(array, index + 1, array, index, Tail - index);
            }
            else
            {
                // In the wrapped case, the run from Head to the end is searched first, then the
                // run from 0 to Tail.
                int index = Array.BinarySearch(array, Head, Capacity - Head, item, comparer);
                if (index > 0)
                {
                    Array.Copy(array, index + 1, array, index, Capacity - 1 - index);
                    array[Capacity - 1] = array[0];
                    Array.Copy(array, 1, array, 0, Tail);
                }
                else
                {
                    index = Array.BinarySearch(array, 0, Tail, item, comparer);
                    if (index < 0) return false;

                    Array.Copy(array, index + 1, array, index, Tail - index);
                }
            }
            Count--;
            Tail--;
            // After the shift, the old last slot holds a duplicate, so it is cleared once Tail has
            // moved back.
            array[Tail] = null;
            ReduceCapacityIfNeeded();
            return true;
        }

        /// <summary>
        /// Removes all records with a dateTime older than the given value.
        /// </summary>
        /// <param name="dateTime"></param>
        public void RemoveOlderThan(DateTime dateTime)
        {
            lock (syncRoot)
            {
                var removed = 0;

                // Records are sorted, so the scan stops at the first one not older than dateTime.
                // For timestamps 1, 2, 5 and cutoff 3, two records are cleared and Head advances
                // by 2.
                for (int i = 0; i < Count; i++)
                {
                    var index = (Head + i) % Capacity;
                    if (array[index].TimeStamp >= dateTime)
                        break;

                    array[index] = null;
                    removed++;
                }

                Count -= removed;
                Head += removed;

                ReduceCapacityIfNeeded();
            }
        }

        private class RecordEnumertor : IEnumerator<Record<T>>
        {
            private readonly SortedRecordCollection<T> recordCollection;
            private int index;

            public RecordEnumertor(SortedRecordCollection<T> recordCollection)
            {
                this.recordCollection = recordCollection;
                Reset();
            }

            /// <summary>
            /// Reads Head, Capacity and Count from the collection on each call instead of keeping a
            /// snapshot.
            /// </summary>
            public Record<T> Current => recordCollection.array[(recordCollection.Head + index) % recordCollection.Capacity];

            object IEnumerator.Current => Current;

            public void Dispose()
            {
            }

            public bool MoveNext()
            {
                index++;
                return index < recordCollection.Count;
            }

            /// <summary>
            /// Starts before the first record, so the first MoveNext moves to offset 0.
            /// </summary>
            public void Reset() => index = -1;
        }

        public IEnumerator<Record<T>> GetEnumerator() => new RecordEnumertor(this);
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private void ReduceCapacityIfNeeded()
        {
            // Shrinks only when at most half the capacity is used.
            if (Count > Capacity / growFactor)
            {
                // Don't revert until the allocation is significantly less than the grow factor
                return;
            }

            // Halves once, then keeps halving while Count is under a quarter of the candidate and
            // the candidate is at least 32. For Capacity 128 and Count 3: 64, then 32, then 16,
            // which is kept.
            var newCapacity = Capacity / growFactor;
            while (Count < newCapacity / 4 && newCapacity >= initialArraySize)
            {
                newCapacity /= 2;
            }

            var p = (int)newCapacity;
            // Guards against a zero-length array when Capacity is 1.
            if (p > 0)
            {
                Capacity = p;
            }
        }
    }
}
