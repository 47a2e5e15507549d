/*
 * Builds light-control packets. The constructor stores which light action was asked for.
 * HandleRequest turns that action into an illumination payload and updates the shared
 * ROVCommunication.Light level on the way. It then passes the payload to
 * CommunicationHandler.BuildRequest with id 1. The level is static, so every handler instance
 * steps from the value the last request left, whichever instance set it.
 */
using NaviModel.ROV_Protocols.PRO4PROTOCOL.Communication_Protocols.Serial_Communication_Information;
using NaviModel.ROV_Protocols.PRO4PROTOCOL.Packet_Information.Header_Information;
using NaviModel.ROV_Protocols.PRO4PROTOCOL.Packet_Information.Payload_Information.Request_Information;




namespace NaviModel.ROV_Protocols.PRO4PROTOCOL.Communication_Handlers
{
    class IlluminationHandler : CommunicationHandler
    {
        private NaviModel.ROV_Protocols.PRO4PROTOCOL.Communication_Protocols.Serial_Communication_Information.ROVCommunication.ROV_REQUESTS illumRequest;

        public IlluminationHandler(NaviModel.ROV_Protocols.PRO4PROTOCOL.Communication_Protocols.Serial_Communication_Information.ROVCommunication.ROV_REQUESTS illumRequest)
        {
            this.illumRequest = illumRequest;
        }

        public override byte[] HandleRequest(bool rovRespond)
        {
            // Asking for a reply sets the flag byte to RESPONSE_FULL_ATTITUDE_DEPTH_HEALTH (0x04);
            // otherwise the flag byte is 0.
            byte flags = (byte)(rovRespond ? (byte)ROV_RESPONSES.RESPONSE_FULL_ATTITUDE_DEPTH_HEALTH : (byte)0x00);
            return BuildRequest(BuildIlluminationRequestPayload(), 1, flags);
        }

        private NaviModel.ROV_Protocols.PRO4PROTOCOL.Packet_Information.Payload_Information.Request_Information.RequestPayload BuildIlluminationRequestPayload()
        {
            NaviModel.ROV_Protocols.PRO4PROTOCOL.Packet_Information.Payload_Information.Request_Information.RequestIlluminationPayload illuminationPayload = new NaviModel.ROV_Protocols.PRO4PROTOCOL.Packet_Information.Payload_Information.Request_Information.RequestIlluminationPayload();

            switch (illumRequest)
            {
                case NaviModel.ROV_Protocols.PRO4PROTOCOL.Communication_Protocols.Serial_Communication_Information.ROVCommunication.ROV_REQUESTS.LIGHT_ON:
                    // On and off jump straight to the ends of the 0-100 range, so a later up or
                    // down steps from there.
                    ROVCommunication.Light = 100;
                    illuminationPayload.LightRequest(100);
                    return illuminationPayload;

                case NaviModel.ROV_Protocols.PRO4PROTOCOL.Communication_Protocols.Serial_Communication_Information.ROVCommunication.ROV_REQUESTS.LIGHT_OFF:
                    ROVCommunication.Light = 0;
                    illuminationPayload.LightRequest(0);
                    return illuminationPayload;

                case NaviModel.ROV_Protocols.PRO4PROTOCOL.Communication_Protocols.Serial_Communication_Information.ROVCommunication.ROV_REQUESTS.LIGHT_UP:
                    // Steps of 10 are capped at 100: from 95 the sum is 105, which is clamped back
                    // to 100.
                    ROVCommunication.Light += 10;
                    if (ROVCommunication.Light > 100) { ROVCommunication.Light = 100; }
                    illuminationPayload.LightRequest(ROVCommunication.Light);
                    return illuminationPayload;

                case NaviModel.ROV_Protocols.PRO4PROTOCOL.Communication_Protocols.Serial_Communication_Information.ROVCommunication.ROV_REQUESTS.LIGHT_DOWN:
                    // Light is a byte, so in the default unchecked context going below zero wraps
                    // instead of going negative, and the test against 100 catches the wrap. From
                    // 5, 5 - 10 wraps to 251, which is above 100 and becomes 0.
                    ROVCommunication.Light -= 10;
                    if (ROVCommunication.Light > 100) { ROVCommunication.Light = 0; }
                    illuminationPayload.LightRequest(ROVCommunication.Light);
                    return illuminationPayload;

                // Any request other than the four light actions yields a RequestNullPayload and
                // leaves Light as it was.
                default:
                    return new NaviModel.ROV_Protocols.PRO4PROTOCOL.Packet_Information.Payload_Information.Request_Information.RequestNullPayload();
            }
            
        }
    }
}
