/*
 * Three-level status: Good is 0 and the default, and Bad is 2.
 */
namespace NaviModel.RawIoMonitor
{
    public enum TrafficLight { Good, Warning, Bad };
}
