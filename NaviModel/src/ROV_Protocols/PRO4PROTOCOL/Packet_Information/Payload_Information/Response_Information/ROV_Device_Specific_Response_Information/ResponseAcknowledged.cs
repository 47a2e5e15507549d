namespace NaviModel.ROV_Protocols.PRO4PROTOCOL.Packet_Information.Payload_Information.Response_Information.ROV_Device_Specific_Response_Information
{
    class ResponseAcknowledged : ResponsePayload
    {
        /// <summary>
        /// Stored but not used by ProcessResponse.
        /// </summary>
        byte deviceType;

        public ResponseAcknowledged(byte deviceType)
        {
            this.deviceType = deviceType;
        }

        public override void ProcessResponse()
        {
        }
    }
}
