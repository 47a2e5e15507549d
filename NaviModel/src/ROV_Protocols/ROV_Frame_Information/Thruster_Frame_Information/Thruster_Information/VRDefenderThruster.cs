using NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information.Instrument_Geometry;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information.Thruster_Information
{
    /// <summary>
    /// The VideoRay Defender's thruster as the VideoRay (MSS) link drives it: the same node, motor
    /// and group ids and curve as the Defender thruster, under its own type name.
    /// </summary>
    class VRDefenderThruster : DefenderThruster
    {
        public VRDefenderThruster(int nodeId, byte motorId, byte groupId, bool reverseRotationEnabled,
            SpinDirection spinDirection,
            InstrumentPosition position,
            InstrumentAttitude attitude) : base(nodeId, motorId, groupId, reverseRotationEnabled, spinDirection, position, attitude)
        {
        }

        public VRDefenderThruster()
        {
        }

        public override string GetTypeName()
        {
            return "VRDefenderThruster";
        }
    }
}
