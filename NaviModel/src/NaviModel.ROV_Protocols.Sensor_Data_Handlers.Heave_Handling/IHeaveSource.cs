namespace NaviModel.ROV_Protocols.Sensor_Data_Handlers.Heave_Handling
{
    /// <summary>The vehicle's depth and altitude together, with the instruments they come from.</summary>
    public interface IHeaveSource : IDepthSource, IAltitudeSource
    {
    }
}
