/*
 * Origins of motion data; IMU is 0 and the default.
 */
namespace NaviModel.ROV_Protocols.Sensor_Data_Handlers.Attitude_Handling
{
    public enum MotionInstrumentSource
    {
        IMU,
        External,
        Simulator,
        Other
    }
}
