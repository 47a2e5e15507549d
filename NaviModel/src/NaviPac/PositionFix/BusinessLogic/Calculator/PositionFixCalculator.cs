/*
 * Computes a position fix in two steps through an injected service: the samples are split into
 * per-quantity lists, then those lists are reduced to a result with the chosen technique.
 */
using NaviModel.NaviPac.PositionFix.Model;

namespace NaviModel.NaviPac.PositionFix.BusinessLogic.Calculator
{
    public class PositionFixCalculator : IPositionFixCalculator
    {
        protected IPositionFixCalculatorService _service;

        public PositionFixCalculator(IPositionFixCalculatorService service)
        {
            _service = service;
        }

        public PositionFixResult CalculatePositionFix(PositionalFixDataContainer data, PositionalFixTechnique positionalFixTechnique)
        {
            // The split must come first, because the second call works only on the lists it
            // returns.
            var positionalFixSplitLists = _service.CalculatePositionFixData(data, positionalFixTechnique);
            return _service.CalculatePositionFixFromList(positionalFixSplitLists, positionalFixTechnique);
        }
    }
}
