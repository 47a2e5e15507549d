/*
 * Origins of position data; INS is 0 and the default.
 */
namespace NaviModel.ROV_Protocols.Sensor_Data_Handlers.Position_Handling
{
    public enum PositionInstrumentSource
    {
        INS,
        DVL,
        Other
    }
}
