/*
 * Contract for an object that hands out its AdaptiveHistogram.
 */
using Alvetro.Utils;

namespace NaviModel
{
    public interface IHistogramOwner
    {
        AdaptiveHistogram getHistogram();
    }
}
