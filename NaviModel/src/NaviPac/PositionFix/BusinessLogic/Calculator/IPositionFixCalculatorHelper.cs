/*
 * Statistics and unit helpers for position fixes: median, sample standard deviation, XY and Z unit
 * scales, a KP value from a kilometre value, and error-range figures for lists.
 */
using System.Collections.Generic;

namespace NaviModel.NaviPac.PositionFix.BusinessLogic.Calculator
{
    public interface IPositionFixCalculatorHelper
    {
        double Median(IEnumerable<double> values);

        double SampleStdDev(IEnumerable<double> values);

        double GetXYUnitScale();

        double GetZUnitScale();

        double GetKPValue(double value_km);

        double Sample95ErrRange(List<double> values);

        double SampleAverageErrorRange(List<double> values);

        double SampleMinErrorRange(List<double> values);

        double SampleMaxErrorRange(List<double> values);

        double SampleStdDevErrorRange(List<double> values);
    }
}
