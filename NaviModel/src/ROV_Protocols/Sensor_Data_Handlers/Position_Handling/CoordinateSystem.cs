/*
 * Coordinate system kinds; Geographic is 0 and the default.
 */
namespace NaviModel.ROV_Protocols.Sensor_Data_Handlers.Position_Handling
{
    public enum CoordinateSystem
    {
        Geographic,
        Projected
    }
}
