/*
 * Altimeter distance source that also reports an error flag and an error kind.
 */
namespace NaviModel.ROV_Protocols.Sensor_Data_Handlers.Distance_Handling
{
    interface IAltimeterSource: IDistanceSource
    {
        bool HasError { get; }

        AltimeterError Error { get; }
    }
}
