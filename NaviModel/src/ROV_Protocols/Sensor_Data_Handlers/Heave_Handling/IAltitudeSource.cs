/*
 * Read side of altitude and the instrument that produced it.
 */
namespace NaviModel.ROV_Protocols.Sensor_Data_Handlers.Heave_Handling
{
    public interface IAltitudeSource
    {
        double Altitude { get; }

        AltitudeInstrumentSource AltitudeInstrumentSource { get; }
    }
}
