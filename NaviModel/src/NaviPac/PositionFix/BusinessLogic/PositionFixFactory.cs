/*
 * Creates position fix model objects from sample data, and hands out one calculator built from the
 * service and helper chain.
 */
using NaviModel.NaviPac.PositionFix.BusinessLogic.Calculator;
using NaviModel.NaviPac.PositionFix.Model;

namespace NaviModel.NaviPac.PositionFix.BusinessLogic
{
    public class PositionFixFactory : IPositionFixFactory
    {
        /// <summary>
        /// Static, so every factory instance returns the same calculator object.
        /// </summary>
        static PositionFixCalculator positionFixCalculator = new PositionFixCalculator(new PositionFixCalculatorService(new PositionFixCalculatorHelper()));
        public IPositionFix CreatePositionFixInstance(PositionalFixDataContainer data)
        {
            return new NaviModel.NaviPac.PositionFix.Model.PositionFix(data);
        }

        public IPositionFixCalculator CreateCalculatorInstance()
        {
            return positionFixCalculator;
        }
    }
}
