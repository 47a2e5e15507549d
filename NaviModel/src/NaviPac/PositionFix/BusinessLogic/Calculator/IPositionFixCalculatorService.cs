/*
 * Two-step calculation: CalculatePositionFixData turns fix data into split lists, and
 * CalculatePositionFixFromList derives the result from those lists, both using the chosen
 * technique.
 */
using NaviModel.NaviPac.PositionFix.Model;
using static NaviModel.NaviPac.PositionFix.BusinessLogic.Calculator.PositionFixCalculatorService;

namespace NaviModel.NaviPac.PositionFix.BusinessLogic.Calculator
{
    public interface IPositionFixCalculatorService
    {
        PositionalFixSplitLists CalculatePositionFixData(PositionalFixDataContainer data, PositionalFixTechnique positionalFixTechnique);

        PositionFixResult CalculatePositionFixFromList(PositionalFixSplitLists pfLists, PositionalFixTechnique positionalFixTechnique);
    }
}
