/*
 * Altitude setter for the value and its instrument source.
 */
namespace NaviModel.ROV_Protocols.Sensor_Data_Handlers.Heave_Handling
{
    interface IAltitudeSourceSetter
    {
        void SetAltitude(double altitude);

        void SetInstrumentSource(AltitudeInstrumentSource instrumentSource);

    }
}
