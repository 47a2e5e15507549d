/*
 * FLS distance source that adds a slope and a flag for whether the slope is available.
 */
namespace NaviModel.ROV_Protocols.Sensor_Data_Handlers.Distance_Handling
{
    interface IFLSSource: IDistanceSource
    {
        double Slope { get; }
        bool SlopeAvailable { get; }
    }
}
