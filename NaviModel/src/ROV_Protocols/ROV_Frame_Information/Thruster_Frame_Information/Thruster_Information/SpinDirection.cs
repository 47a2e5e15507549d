/*
 * Clockwise is 0 and the default value, not NotSet.
 */
namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information.Thruster_Information
{
    public enum SpinDirection { Clockwise, CounterClockwise, Error, NotSet };
}
