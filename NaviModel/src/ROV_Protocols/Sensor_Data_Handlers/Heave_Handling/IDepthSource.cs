/*
 * Read side of depth and the instrument that produced it.
 */
namespace NaviModel.ROV_Protocols.Sensor_Data_Handlers.Heave_Handling
{
    public interface IDepthSource
    {
        double Depth { get; }

        DepthInstrumentSource DepthInstrumentSource { get; }

    }
}
