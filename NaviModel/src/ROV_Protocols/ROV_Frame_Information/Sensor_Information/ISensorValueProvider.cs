/*
 * Read-write holder for one value of type T.
 */
namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information
{
    public interface ISensorValueProvider<T>
    {
        T Value { get; set; }
    }
}
