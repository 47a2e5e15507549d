/*
 * Origins of altitude data; DVL is 0 and the default.
 */
namespace NaviModel.ROV_Protocols.Sensor_Data_Handlers.Heave_Handling
{
    public enum AltitudeInstrumentSource
    {
        DVL,
        External,
        Other
    }
}
