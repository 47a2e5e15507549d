/*
 * Computes a position fix result from the fix data, using the chosen technique.
 */
using NaviModel.NaviPac.PositionFix.Model;

namespace NaviModel.NaviPac.PositionFix.BusinessLogic.Calculator
{
    public interface IPositionFixCalculator
    {
        PositionFixResult CalculatePositionFix(PositionalFixDataContainer data, PositionalFixTechnique positionalFixTechnique);
    }
}
