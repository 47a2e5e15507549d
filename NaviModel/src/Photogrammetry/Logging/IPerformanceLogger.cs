/*
 * Contract that logs one named double value per Log call.
 */
namespace NaviModel.Photogrammetry.Logging
{
    public interface IPerformanceLogger
    {
        void Log(string name, double val);
    }
}
