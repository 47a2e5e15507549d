/*
 * Keeps reusable int and float arrays in two separate pools, so callers can take an array of an
 * exact length and hand it back instead of allocating again. Each pool searches its list for an
 * array of the requested length and removes and returns a match. Only if none is found does it
 * create a new array and count it as an allocation. Every list access happens under a lock on that
 * pool's list.
 */
using System.Collections.Generic;

namespace NaviModel.VideoImaging
{
    public class MemoryAllocator
    {
        public int numAvailableIntBuffers 
        { get { return Int.Count; } }
        public int numIntAllocations 
        { get { return Int.allocations; } }
        public int numAvailableFloatBuffers
        { get { return Float.Count; } }
        public int numFloatAllocations
        { get { return Float.allocations; } }
        public int[] getIntArray(int size)
        {
            return Int.getArray(size);
        }
        /// <summary>
        /// When the array is pooled, the caller's variable is set to null, so the caller stops
        /// holding an array that a later getIntArray may hand out.
        /// </summary>
        public void Return(ref int[] a)
        {
            Int.Return(ref a);
        }
        public float[] getFloatArray(int size)
        {
            return Float.getArray(size);
        }
        /// <summary>
        /// The array is taken by value, so the caller's own variable stays set even when the pool
        /// clears its copy.
        /// </summary>
        public void Return(float[] a)
        {
            Float.Return(ref a);
        }

        class Buffers<T>
        {
            public int allocations = 0;
            public int Count
            {
                get { lock (buffers) { return buffers.Count; } }
            }
            List<T[]> buffers = new List<T[]>();
            public T[] getArray(int size)
            {
                lock (buffers)
                {
                    // Searching from the end hands out the most recently returned array of that
                    // length first.
                    for (var i = buffers.Count-1; i >= 0; i--)
                    {
                        if (buffers[i].Length == size)
                        {
                            var a = buffers[i];
                            buffers.RemoveAt(i);
                            return a;
                        }
                    }
                    // Only fresh allocations are counted, and the new array is created after the
                    // lock is released.
                    allocations++;
                }
                return new T[size];
            }
            public void Return(ref T[] a)
            {
                // Null and zero-length arrays are never pooled.
                if (a == null) return;
                if (a.Length == 0) return;
                lock (buffers)
                {
                    // Once more than 100 arrays are held, further returns are dropped, and the
                    // caller's variable is not cleared.
                    if (buffers.Count > 100) return;
                    buffers.Add(a);
                    a = null;
                }
            }
        }

        Buffers<int> Int = new Buffers<int>();
        Buffers<float> Float = new Buffers<float>();
    }
}
