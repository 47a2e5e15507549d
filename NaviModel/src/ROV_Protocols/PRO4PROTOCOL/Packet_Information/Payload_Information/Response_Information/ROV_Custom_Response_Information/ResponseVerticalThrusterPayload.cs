/*
 * Decodes the two-byte vertical thruster form into a signed power value and stores it in
 * ThrusterState.VerticalThrusterPower.
 */
namespace NaviModel.ROV_Protocols.PRO4PROTOCOL.Packet_Information.Payload_Information.Response_Information.ROV_Custom_Response_Information
{
    class ResponseVerticalThrusterPayload:ResponsePayload
    {
        byte deviceType;

        short verticalThruster;
        
        #region Constructor

        public ResponseVerticalThrusterPayload(byte deviceType, byte[] payloadData)
        {
            this.deviceType = deviceType;

            // Reverses the encoding in RequestPropulsionPayload's vertical form: {40, 0} gives 40,
            // {0, 40} gives -40, and {0, 0} gives 0.
            if (payloadData[0] != 0x00)
            {
                verticalThruster = (short)payloadData[0];
            }
            else
            {
                verticalThruster = (short)(payloadData[1] * -1);
            }
        }
        #endregion

        #region Process Response

        public override void ProcessResponse()
        {
            PRO4ROV.Status.ThrusterState.VerticalThrusterPower = verticalThruster;
            
        }
        #endregion

    }
}
