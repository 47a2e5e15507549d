/*
 * Origins of rate data; IMU is 0 and the default.
 */
namespace NaviModel.ROV_Protocols.Sensor_Data_Handlers.Rate_Handling
{
    public enum RateInstrumentSource
    {
        IMU,
        External,
        Other
    }
}
