/*
 * Decodes the port and starboard stern thruster powers as two signed shorts and stores them in the
 * shared ThrusterState when processed.
 */
using System;

namespace NaviModel.ROV_Protocols.PRO4PROTOCOL.Packet_Information.Payload_Information.Response_Information.ROV_Custom_Response_Information
{
    class ResponseSternThrusterPayload:ResponsePayload
    {
        byte deviceType;

        short portThruster;
        short starboardThruster;
        
        #region Constructor

        public ResponseSternThrusterPayload(byte deviceType, byte[] payloadData)
        {
            this.deviceType = deviceType;
            ParsePayloadData(payloadData);
        }
        #endregion

        #region Response Parsing

        void ParsePayloadData(byte[] payloadData)
        {
            // Port power is in bytes 0 and 1 and starboard power in bytes 2 and 3, the same as the
            // first four bytes of the full CSR. A payload shorter than 4 bytes throws.
            portThruster = BitConverter.ToInt16(payloadData, 0);
            starboardThruster = BitConverter.ToInt16(payloadData, 2);
            
        }
        #endregion

        #region Process Response

        public override void ProcessResponse()
        {
            PRO4ROV.Status.ThrusterState.PortThrusterPower = portThruster;
            PRO4ROV.Status.ThrusterState.StarboardThrusterPower = starboardThruster;
            
        }
        #endregion

    }
}
