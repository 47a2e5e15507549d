/*
 * The altimeter setter adds an error value to the distance setter.
 */
namespace NaviModel.ROV_Protocols.Sensor_Data_Handlers.Distance_Handling
{
    interface IAltimeterSourceSetter: IDistanceSourceSetter
    {
        void SetError(AltimeterError error);
    }
}
