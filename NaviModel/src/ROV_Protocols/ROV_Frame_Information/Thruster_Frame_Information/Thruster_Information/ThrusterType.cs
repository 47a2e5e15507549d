/*
 * Thruster models; BlueROVThruster is 0 and the default, and Error is last.
 */
namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information.Thruster_Information
{
    public enum ThrusterType { BlueROVThruster, T200, T400, T500, DefenderThruster, VRDefenderThruster, Error };

}
