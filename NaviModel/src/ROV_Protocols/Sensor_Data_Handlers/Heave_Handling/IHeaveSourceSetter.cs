/*
 * Joins the depth and altitude setters; their two SetInstrumentSource overloads are told apart by
 * enum type.
 */
namespace NaviModel.ROV_Protocols.Sensor_Data_Handlers.Heave_Handling
{
    interface IHeaveSourceSetter : IDepthSourceSetter, IAltitudeSourceSetter
    {
        bool HasSource { get; }

        void SetSource(IHeaveSource heaveSource);
    }
}
