using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvetro.Common.MGeometry
{
    /// <summary>
    /// Running statistics of a series of values (count, mean, spread, extremes). Constructed with
    /// keepValues the values are stored too, which Median and AbsInput need. The static methods
    /// rate a fit: data values against fitted values, the degree giving degree + 1 parameters.
    /// </summary>
    public class EStatistics
    {
        readonly bool m_bKeepValues;
        readonly List<double> m_vValues = new List<double>();
        bool m_bAbsInput;
        int m_nNum;
        double m_dSum, m_dSqSum, m_dMin, m_dMax;

        public EStatistics(bool keepValues)
        {
            m_bKeepValues = keepValues;
            Reset();
        }

        public void Reset()
        {
            m_vValues.Clear();
            m_nNum = 0;
            m_dSum = 0;
            m_dSqSum = 0;
            m_dMin = double.MaxValue;
            m_dMax = -double.MaxValue;
        }

        public void AddValue(double v)
        {
            if (m_bAbsInput)
                v = Math.Abs(v);
            m_nNum++;
            m_dSum += v;
            m_dSqSum += v * v;
            if (v < m_dMin) m_dMin = v;
            if (v > m_dMax) m_dMax = v;
            if (m_bKeepValues)
                m_vValues.Add(v);
        }

        public void Add(double v)
        {
            AddValue(v);
        }

        /// <summary>
        /// Takes in all values of other: one by one when other keeps them, else as its totals.
        /// </summary>
        public void Add(EStatistics other)
        {
            if (other.m_bKeepValues)
            {
                AddValue(other.m_vValues);
                return;
            }
            m_nNum += other.m_nNum;
            m_dSum += other.m_dSum;
            m_dSqSum += other.m_dSqSum;
            m_dMin = Math.Min(m_dMin, other.m_dMin);
            m_dMax = Math.Max(m_dMax, other.m_dMax);
        }

        public void AddValue(IEnumerable<double> values)
        {
            foreach (double v in values)
                AddValue(v);
        }

        /// <summary>
        /// From now on values count by their size; stored values are turned to their size at once.
        /// </summary>
        public void AbsInput()
        {
            m_bAbsInput = true;
            if (!m_bKeepValues)
                return;
            List<double> v = m_vValues.ToList();
            Reset();
            AddValue(v);
        }

        public int Num() { return m_nNum; }
        public bool Valid() { return m_nNum > 0; }
        public double Min() { return m_dMin; }
        public double Max() { return m_dMax; }

        /// <summary>
        /// NaN when no value was added.
        /// </summary>
        public double Mean() { return m_dSum / m_nNum; }

        /// <summary>
        /// Mean of the squared values.
        /// </summary>
        public double SQmean() { return m_dSqSum / m_nNum; }

        /// <summary>
        /// Variance about the mean (divided by the count).
        /// </summary>
        public double Var()
        {
            double m = Mean();
            return Math.Max(0.0, SQmean() - m * m);
        }

        public double Stddev() { return Math.Sqrt(Var()); }

        /// <summary>
        /// Spread about zero instead of the mean: the root mean square.
        /// </summary>
        public double StddevZero() { return Math.Sqrt(SQmean()); }

        /// <summary>
        /// The value below which the given fraction of the stored values lies (0.5 gives the
        /// median); NaN when values are not kept or none was added.
        /// </summary>
        public double Median(double fraction)
        {
            if (m_vValues.Count == 0)
                return double.NaN;
            List<double> s = m_vValues.OrderBy(k => k).ToList();
            double pos = fraction * (s.Count - 1);
            int i = (int)Math.Floor(pos);
            if (i >= s.Count - 1)
                return s[s.Count - 1];
            return s[i] + (s[i + 1] - s[i]) * (pos - i);
        }

        static double residualSumOfSquares(List<double> data, List<double> fit)
        {
            double rss = 0;
            for (int i = 0; i < data.Count; i++)
            {
                double d = data[i] - fit[i];
                rss += d * d;
            }
            return rss;
        }

        /// <summary>
        /// 1 - RSS/TSS; 1 for a perfect fit.
        /// </summary>
        public static double CalculateRsquare(List<double> data, List<double> fit)
        {
            double mean = data.Average();
            double tss = data.Sum(d => (d - mean) * (d - mean));
            return 1.0 - residualSumOfSquares(data, fit) / tss;
        }

        public static double CalculateAdjustedRsquare(List<double> data, List<double> fit, int degree)
        {
            int n = data.Count;
            return 1.0 - (1.0 - CalculateRsquare(data, fit)) * (n - 1) / (n - degree - 1);
        }

        /// <summary>
        /// Bayesian information criterion for Gaussian residuals: n ln(RSS/n) + k ln(n).
        /// </summary>
        public static double CalculateBIC(List<double> data, List<double> fit, int degree)
        {
            int n = data.Count;
            return n * Math.Log(residualSumOfSquares(data, fit) / n) + (degree + 1) * Math.Log(n);
        }

        /// <summary>
        /// Akaike information criterion for Gaussian residuals: n ln(RSS/n) + 2k.
        /// </summary>
        public static double CalculateAIC(List<double> data, List<double> fit, int degree)
        {
            int n = data.Count;
            return n * Math.Log(residualSumOfSquares(data, fit) / n) + 2 * (degree + 1);
        }
    }
}
