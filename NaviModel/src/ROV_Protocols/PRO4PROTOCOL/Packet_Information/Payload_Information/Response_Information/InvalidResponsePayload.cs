namespace NaviModel.ROV_Protocols.PRO4PROTOCOL.Packet_Information.Payload_Information.Response_Information
{
    /// <summary>
    /// Used for unknown flags or addresses; its contents are dropped.
    /// </summary>
    class InvalidResponsePayload : ResponsePayload
    {
        // Broken packages are ignored
        public override void ProcessResponse()
        {

        }
    }
}
