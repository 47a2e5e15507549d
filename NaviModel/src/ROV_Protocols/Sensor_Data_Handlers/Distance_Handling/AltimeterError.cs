/*
 * Altimeter error kinds; an unset value reads as BadData (0), not None (3).
 */
namespace NaviModel.ROV_Protocols.Sensor_Data_Handlers.Distance_Handling
{
    public enum AltimeterError { BadData, UnderRange, Error, None };

}
