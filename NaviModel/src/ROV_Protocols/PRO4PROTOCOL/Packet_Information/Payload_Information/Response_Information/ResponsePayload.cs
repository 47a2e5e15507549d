using NaviModel.ROV_Protocols.PRO4PROTOCOL.Packet_Information.Payload_Information.Response_Information.ROV_Custom_Response_Information;
using NaviModel.ROV_Protocols.PRO4PROTOCOL.Packet_Information.Payload_Information.Response_Information.ROV_Device_Specific_Response_Information;
using static NaviModel.ROV_Protocols.PRO4PROTOCOL.Communication_Protocols.Serial_Communication_Information.ROVCommunication;

namespace NaviModel.ROV_Protocols.PRO4PROTOCOL.Packet_Information.Payload_Information.Response_Information
{
    abstract class ResponsePayload
    {
        protected ResponsePayload()
        {
        }

        /// <summary>
        /// The whole flags byte is matched exactly, so a flag with any extra bits set falls through
        /// to the invalid payload.
        /// </summary>
        public static ResponsePayload GetDeviceSpecificResponsePayload(byte flag, byte deviceType,byte[] payloadData)
        {
            switch (flag)
            {
                case ((byte)PRO4RESPONSE_FLAGS.FLAGS_RESPONSE_NONE):
                    return new NoResponsePayload();
                case ((byte)PRO4RESPONSE_FLAGS.FLAGS_RESPONSE_ACK):
                    return new ResponseAcknowledged(deviceType);
                case ((byte)PRO4RESPONSE_FLAGS.FLAGS_RESPONSE_ATTITUDE):
                    return new ResponseAttitudePayload(deviceType, payloadData);
                case ((byte)PRO4RESPONSE_FLAGS.FLAGS_RESPONSE_ATTITUDE_WATER):
                    return new ResponseAttitudeWaterTemperaturePayload(deviceType, payloadData);
                case ((byte)PRO4RESPONSE_FLAGS.FLAGS_RESPONSE_HEALTH):
                    return new ResponseHealthPayload(deviceType, payloadData);
                case ((byte)PRO4RESPONSE_FLAGS.FLAGS_RESPONSE_CSR):
                    return new ResponseFullCSR(deviceType, payloadData);
                default:
                    return new InvalidResponsePayload();
            }
        }

        // From the manual (in the description of the response payload)
        //        "Other, and equally valid, response types can be defined at
        //         this address by future additions and changes to the
        //         ROV thruster controller firmware." 
        public static ResponsePayload GetCustomResponsePayload(byte csrAddress, byte deviceType, byte[] payloadData)
        {
            switch (csrAddress)
            {
                case ((byte)ROV_CSR.HORIZONTAL):
                    return new ResponseSternThrusterPayload(deviceType, payloadData);
                case ((byte)ROV_CSR.VERTICAL):
                    return new ResponseVerticalThrusterPayload(deviceType, payloadData);
                case ((byte)ROV_CSR.DEAD_BAND):
                    return new ResponseThrusterDeadBandPayload(deviceType, payloadData);
                case ((byte)ROV_CSR.PID_K):
                    return new ResponsePIDKPayload(deviceType, payloadData);
                case ((byte)ROV_CSR.PID_ERRORS):
                    return new ResponsePIDErrorPayload(deviceType, payloadData);
                default:
                    return new InvalidResponsePayload();
            }
        }

        public abstract void ProcessResponse();
    }
}
