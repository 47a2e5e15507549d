/*
 * Position setter that writes X, Y and the instrument source or attaches an IPositionSource; it
 * has no coordinate system setter.
 */
namespace NaviModel.ROV_Protocols.Sensor_Data_Handlers.Position_Handling
{
    interface IPositionSourceSetter
    {
        bool HasSource { get; }

        void SetX(double x);

        void SetY(double y);

        void SetInstrumentSource(PositionInstrumentSource instrumentSource);

        void SetSource(IPositionSource positionSource);
    }
}
