/*
 * Magnetometer setter: write X, Y, Z and the source one by one, or attach a whole
 * IMagnetometerSource, with a HasSource flag.
 */
namespace NaviModel.ROV_Protocols.Sensor_Data_Handlers.Magnetometer_Handling
{
    interface IMagnetometerSourceSetter
    {
        bool HasSource { get; }

        void SetX(double x);

        void SetY(double y);

        void SetZ(double z);

        void SetMagnetometerInstrumentSource(MagnetometerInstrumentSource magnetometerInstrumentSource);

        void SetSource(IMagnetometerSource magnetometerSource);

    }
}
