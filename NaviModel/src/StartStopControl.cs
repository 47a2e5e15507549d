/*
 * Start/stop command where Start is 0, so the default value is Start.
 */
namespace NaviModel
{
    public enum StartStopControl
    {
        Start = 0,
        Stop = 1,
    }
}
