/*
 * Adds no members of its own, so callers use the base fields and ToByteArray unchanged.
 */
namespace NaviModel.ROV_Protocols.PRO4PROTOCOL.Packet_Information.Payload_Information.Request_Information
{
    class RequestNullPayload : RequestPayload
    {
    }
}
