/*
 * Magnetometer reading as X, Y and Z with its instrument source.
 */
namespace NaviModel.ROV_Protocols.Sensor_Data_Handlers.Magnetometer_Handling
{
    interface IMagnetometerSource
    {
        double X { get; }

        double Y { get; }

        double Z { get; }

        MagnetometerInstrumentSource MagnetometerInstrumentSource { get; }
    }
}
