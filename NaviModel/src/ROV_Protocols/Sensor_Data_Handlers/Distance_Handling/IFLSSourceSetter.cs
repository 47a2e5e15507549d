/*
 * The FLS setter adds writes for the slope and its availability to the distance setter.
 */
namespace NaviModel.ROV_Protocols.Sensor_Data_Handlers.Distance_Handling
{
    interface IFLSSourceSetter: IDistanceSourceSetter
    {
        void SetSlope(double slope);
        void SetSlopeAvailable(bool available);
    }
}
