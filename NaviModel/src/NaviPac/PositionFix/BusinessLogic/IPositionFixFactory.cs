/*
 * Creates a calculator instance, and a position fix instance built around the given fix data.
 */
using NaviModel.NaviPac.PositionFix.BusinessLogic.Calculator;
using NaviModel.NaviPac.PositionFix.Model;

namespace NaviModel.NaviPac.PositionFix.BusinessLogic
{
    public interface IPositionFixFactory
    {
        IPositionFixCalculator CreateCalculatorInstance();

        IPositionFix CreatePositionFixInstance(PositionalFixDataContainer data);

    }
}
