/*
 * Keeps the last n values in a ring buffer: Add writes at next and wraps it, and count grows to
 * the buffer length and stays there. The statistics read the first count slots, which are exactly
 * the stored values whether or not the buffer has wrapped.
 */
using System;
using System.Linq;

namespace Alvetro.Utils
{
    /// <summary>
    /// Statistics over the last n values added (a sliding window of fixed size).
    /// </summary>
    public class MovingFilter : IMovingFilter
    {
        private readonly double[] buffer;
        private int count;
        private int next;

        public MovingFilter(int size)
        {
            // A size below 1 is raised to 1.
            buffer = new double[Math.Max(1, size)];
        }

        public void Add(double val)
        {
            buffer[next] = val;
            next = (next + 1) % buffer.Length;
            if (count < buffer.Length)
                count++;
        }

        public void Clear()
        {
            // Old values stay in the buffer but are ignored, because Values only reads count
            // slots.
            count = 0;
            next = 0;
        }

        public void InitializeBuffer(double val)
        {
            for (int i = 0; i < buffer.Length; i++)
                buffer[i] = val;
            count = buffer.Length;
            next = 0;
        }

        private double[] Values => buffer.Take(count).ToArray();

        public double Average => count == 0 ? double.NaN : Values.Average();

        public double Max => count == 0 ? double.NaN : Values.Max();

        public double Min => count == 0 ? double.NaN : Values.Min();

        public double Median
        {
            get
            {
                if (count == 0)
                    return double.NaN;
                var v = Values.OrderBy(x => x).ToArray();
                // An even count averages the two middle values: sorted {1, 2, 5, 9} gives (2 + 5)
                // / 2 = 3.5.
                return count % 2 == 1 ? v[count / 2] : (v[count / 2 - 1] + v[count / 2]) / 2;
            }
        }
    }
}
