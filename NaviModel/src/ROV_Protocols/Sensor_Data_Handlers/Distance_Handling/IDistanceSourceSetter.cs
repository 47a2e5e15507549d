/*
 * Distance setter: write a distance directly or attach an IDistanceSource, with a HasSource flag.
 */
namespace NaviModel.ROV_Protocols.Sensor_Data_Handlers.Distance_Handling
{
    interface IDistanceSourceSetter
    {
        bool HasSource { get; }

        void SetDistance(double distance);

        void SetSource(IDistanceSource distanceSource);
    }
}
