namespace NaviModel.ROV_Protocols.PRO4PROTOCOL.Packet_Information.Payload_Information.Response_Information
{
    /// <summary>
    /// The response a PRO4 request asks for (its flags byte), and so the kind of device response
    /// payload that comes back; the values are those of the requests' ROV_RESPONSES, with 0 for none.
    /// </summary>
    public enum PRO4RESPONSE_FLAGS : byte
    {
        FLAGS_RESPONSE_NONE = 0x00,
        FLAGS_RESPONSE_ACK = 0x01,
        FLAGS_RESPONSE_ATTITUDE = 0x02,
        FLAGS_RESPONSE_ATTITUDE_WATER = 0x03,
        FLAGS_RESPONSE_HEALTH = 0x04,
        FLAGS_RESPONSE_CSR = 0x05
    }
}
