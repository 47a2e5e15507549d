/*
 * Rate reading as X, Y and Z with its instrument source.
 */
namespace NaviModel.ROV_Protocols.Sensor_Data_Handlers.Rate_Handling
{
    interface IRateSource
    {
        double X { get; }

        double Y { get; }

        double Z { get; }

        RateInstrumentSource RateInstrumentSource { get; }
    }
}
