/*
 * Read side of a distance value and the instrument that produced it.
 */
namespace NaviModel.ROV_Protocols.Sensor_Data_Handlers.Distance_Handling
{
    interface IDistanceSource
    {
        double Distance { get; }

        DistanceInstrumentSource DistanceInstrumentSource { get; } 
    }
}
