using System;

namespace NaviModel.Pointcloud.Memory
{
    /// <summary>
    /// Sum and count over a fixed number of slots that may be filled from several threads at once: each slot i
    /// takes one value (Accumulate from a Parallel.For over the slots), Sum and Count cover the slots filled.
    /// </summary>
    public class GlobalStatisticsContainer<T>
    {
        private readonly double[] values;
        private readonly bool[] filled;

        public GlobalStatisticsContainer(int length)
        {
            values = new double[length];
            filled = new bool[length];
        }

        /// <summary>Puts the number that selector takes from value into slot i.</summary>
        public void Accumulate(int i, T value, Func<T, double> selector)
        {
            values[i] = selector(value);
            filled[i] = true;
        }

        public double Sum
        {
            get
            {
                double sum = 0;
                for (int i = 0; i < values.Length; i++)
                    if (filled[i]) sum += values[i];
                return sum;
            }
        }

        public double Count
        {
            get
            {
                int count = 0;
                for (int i = 0; i < filled.Length; i++)
                    if (filled[i]) count++;
                return count;
            }
        }
    }
}
