/*
 * Marks the start and end of a paint pass; the end receives the graphics and the live data.
 */
using Alvetro.Utils;
using Alvetro.Utils.LiveData;

namespace NaviModel.Dashboard
{
    public interface IPerformanceLogger
    {

        void PaintEnd(GraphicsWrapper gw, ILiveDataProvider provider);
        void PaintStart();
    }
}
