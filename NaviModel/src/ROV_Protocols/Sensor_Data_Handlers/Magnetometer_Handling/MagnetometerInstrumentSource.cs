/*
 * Origins of magnetometer data; IMU is 0 and the default.
 */
namespace NaviModel.ROV_Protocols.Sensor_Data_Handlers.Magnetometer_Handling
{
    public enum MagnetometerInstrumentSource
    {
        IMU,
        External,
        Simulator,
        Other
    }
}
