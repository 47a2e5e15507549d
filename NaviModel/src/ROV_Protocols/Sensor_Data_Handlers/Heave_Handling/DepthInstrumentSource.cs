/*
 * Origins of depth data; PressureSensor is 0 and the default.
 */
namespace NaviModel.ROV_Protocols.Sensor_Data_Handlers.Heave_Handling
{
    public enum DepthInstrumentSource
    {
        PressureSensor,
        External,
        Other
    }
}
