/*
 * Actuator kinds: Thruster is 0 and the default, Flap is 1.
 */
namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information
{
    public enum ActuatorType
    {
        Thruster,
        Flap
    }
}
