namespace NaviModel.ROV_Protocols.PRO4PROTOCOL.Packet_Information.Payload_Information.Response_Information
{
    /// <summary>
    /// CSR addresses whose custom responses the PRO4 vehicle sends (flags bit 0x80 set); the values
    /// are the response addresses in Constants.
    /// </summary>
    public enum ROV_CSR : byte
    {
        HORIZONTAL = Constants.RESPONSE_STERN_THRUSTER_POWER,
        VERTICAL = Constants.RESPONSE_VERTICAL_THRUSTER_POWER,
        DEAD_BAND = Constants.RESPONSE_THRUSTER_DEAD_BAND,
        PID_K = Constants.RESPONSE_PIDK,
        PID_ERRORS = Constants.RESPONSE_PID_ERROR
    }
}
