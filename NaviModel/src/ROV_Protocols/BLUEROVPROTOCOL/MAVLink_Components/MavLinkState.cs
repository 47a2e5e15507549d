/*
 * Holds the fixed heartbeat sent as a ground station (type GCS), with custom_mode 19, the same
 * mode that SetManualMode requests.
 */
namespace NaviModel.ROV_Protocols.BLUEROVPROTOCOL.MAVLink_Components
{
    class MavLinkState
    {
        /// <summary>
        /// The field is public and can be changed, and any change shows up in later GetHeartbeat
        /// results.
        /// </summary>
        public MAVLink.mavlink_heartbeat_t heartbeatMessage= new MAVLink.mavlink_heartbeat_t()
        {
            type = (byte)MAVLink.MAV_TYPE.GCS,
            autopilot = (byte)MAVLink.MAV_AUTOPILOT.INVALID,
            base_mode = 1,
            custom_mode = 19,
            system_status = (byte)MAVLink.MAV_STATE.ACTIVE,
            mavlink_version = 3
        };

        public MAVLink.mavlink_heartbeat_t GetHeartbeat()
        {
            return heartbeatMessage;
        }
    }
}
