/*
 * Fills a request payload with one light-level byte addressed to CSR 0x06, plus a checksum taken
 * over that single byte.
 */
namespace NaviModel.ROV_Protocols.PRO4PROTOCOL.Packet_Information.Payload_Information.Request_Information
{
    class RequestIlluminationPayload : RequestPayload
    {
        // LightRequest
        public void LightRequest(byte lightValue)
        {
            CSRAddress = 0x06;
            
            Data = new byte[] { lightValue };

            Checksum = Utility.Checksum(Data, 0x01);

        }
    }
}
