namespace NaviModel.ROV_Protocols.BLUEROVPROTOCOL.MAVLink_Components
{
    /// <summary>
    /// MAVLink facts the transport needs when it frames a message itself.
    /// </summary>
    internal static class MavLinkHelper
    {
        /// <summary>
        /// The CRC extra folded into a message's checksum, from the message definition.
        /// </summary>
        public static byte GetCrcExtraForId(int id)
        {
            return MAVLink.MAVLinkMessage.GetCrcExtra((uint)id);
        }
    }
}
