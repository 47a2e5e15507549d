/*
 * Origins of distance data; Altimeter is 0 and the default.
 */
namespace NaviModel.ROV_Protocols.Sensor_Data_Handlers.Distance_Handling
{
    public enum DistanceInstrumentSource
    {
        Altimeter,
        FLS,
        Other
    }
}
