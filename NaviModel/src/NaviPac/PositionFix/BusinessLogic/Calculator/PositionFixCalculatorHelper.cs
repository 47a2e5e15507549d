/*
 * Provides the statistics used for position fixes (median, sample standard deviation and
 * error-range summaries), and forwards unit-scale and KP conversions to GlobalUnitScheme.
 */
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel.NaviPac.PositionFix.BusinessLogic.Calculator
{
    public class PositionFixCalculatorHelper : IPositionFixCalculatorHelper
    {
        /// <summary>
        /// Sorts a copy of the values and averages the two middle entries. For a count of 4, mid is
        /// 1.5, so indices 1 and 2 are used. For a count of 5, mid is 2, so index 2 is used twice.
        /// An empty input makes the index lookup throw.
        /// </summary>
        public double Median(IEnumerable<double> values)
        {
            var ys = values.OrderBy(x => x).ToList();
            var mid = (ys.Count - 1) / 2.0;
            return (ys[(int)mid] + ys[(int)(mid + 0.5)]) / 2;
        }

        /// <summary>
        /// Uses a running (Welford) update of mean and squared deviations, so the values are
        /// enumerated only once. Null gives double.MinValue, and fewer than two values give 0.
        /// </summary>
        public double SampleStdDev(IEnumerable<double> values)
        {
            if(values is null)
                return double.MinValue;

            double mean = 0.0;
            double sum = 0.0;
            double stdDev = 0.0;
            int n = 0;
            foreach (double val in values)
            {
                n++;
                double delta = val - mean;
                mean += delta / n;
                sum += delta * (val - mean);
            }
            if (1 < n)
            {
                stdDev = Math.Sqrt(sum / (n - 1));
            }
            return stdDev;
        }

        public double GetXYUnitScale()
        {
            return GlobalUnitScheme.GetXYUnitScale();
        }

        public double GetZUnitScale()
        {
            return GlobalUnitScheme.GetZUnitScale();
        }

        public double GetKPValue(double value_km)
        {
            return GlobalUnitScheme.GetKPValue(value_km);
        }

        /// <summary>
        /// Root of the summed squares divided by count minus one, treating the values as deviations
        /// that are already centred. A single value gives double.MinValue.
        /// </summary>
        public double SampleStdDevErrorRange(List<double> values)
        {
            if (values == null || values.Count == 1)
                return double.MinValue;

            return Math.Sqrt(values.Select(e=>e*e).Sum()/(values.Count-1));
        }

        /// <summary>
        /// Half-width of a 95% interval for the mean, 1.96·s/√n. For s = 2 and n = 4 this gives
        /// 1.96.
        /// </summary>
        public double Sample95ErrRange(List<double> values)
        {
            if(values is null)
                return double.MinValue;

            var stdDev = SampleStdDev(values);
            var n = values.Count;
            return 1.96*stdDev/Math.Sqrt(n);
        }

        /// <summary>
        /// Mean of the absolute values, so deviations of opposite sign do not cancel out. Average,
        /// Min and Max in these methods throw on an empty list.
        /// </summary>
        public double SampleAverageErrorRange(List<double> values)
        {
            if(values is null)
                return double.MinValue;

            return values.Select(Math.Abs).Average();
        }

        public double SampleMinErrorRange(List<double> values)
        {
            if(values is null)
                return double.MinValue;

            return values.Min();
        }

        public double SampleMaxErrorRange(List<double> values)
        {
            if(values is null)
                return double.MinValue;

            return values.Max();
        }
    }
}
