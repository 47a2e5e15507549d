namespace NaviModel.ROV_Protocols.PRO4PROTOCOL.Packet_Information.Payload_Information.Response_Information
{
    /// <summary>
    /// Chosen for the none flag; nothing is updated.
    /// </summary>
    class NoResponsePayload : ResponsePayload
    {
        // Packages without a response are ignored
        public override void ProcessResponse()
        {

        }
    }
}
