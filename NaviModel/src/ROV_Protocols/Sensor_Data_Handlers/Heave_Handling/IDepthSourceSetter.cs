/*
 * Depth setter for the value and its instrument source.
 */
namespace NaviModel.ROV_Protocols.Sensor_Data_Handlers.Heave_Handling
{
    interface IDepthSourceSetter
    {
        void SetDepth(double depth);

        void SetInstrumentSource(DepthInstrumentSource instrumentSource);
    }
}
