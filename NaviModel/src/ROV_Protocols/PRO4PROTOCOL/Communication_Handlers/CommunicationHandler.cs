/*
 * Turns a named request kind into a packet ready for the serial link. The static factory picks a
 * subclass by string, and the subclass's HandleRequest chooses a payload and a flag byte. The
 * shared BuildRequest then puts a header in front of that payload. ROV_RESPONSES gives subclasses
 * the flag values that ask the vehicle for a reply.
 */
using System;

using NaviModel.ROV_Protocols.PRO4PROTOCOL.Communication_Protocols.Serial_Communication_Information;

namespace NaviModel.ROV_Protocols.PRO4PROTOCOL.Communication_Handlers
{
    abstract class CommunicationHandler
    {
        /// <summary>
        /// Matching is exact and case-sensitive. Only "illumination" yields a real handler; any
        /// other string, including null, falls to NullHandler and rovRequest is dropped.
        /// </summary>
        public static CommunicationHandler GetCommunicationRequestHandler(string handlerType, ROVCommunication.ROV_REQUESTS rovRequest)
        {
            switch (handlerType)
            {
                case "illumination":
                    return new IlluminationHandler(rovRequest);
                default:
                    return new NullHandler();
            }
        }

        protected enum ROV_RESPONSES
        {
            RESPONSE_ACK = 0x01,
            RESPONSE_FULL_ATTITUDE_DEPTH = 0x02,
            RESPONSE_FULL_ATTITUDE_DEPTH_WATER_TEMP = 0x3,
            RESPONSE_FULL_ATTITUDE_DEPTH_HEALTH = 0x4,
            RESPONSE_FULL_CSR = 0x5
        }

        public abstract byte[] HandleRequest(bool rovRespond);

        public static byte[] BuildRequest(NaviModel.ROV_Protocols.PRO4PROTOCOL.Packet_Information.Payload_Information.Request_Information.RequestPayload requestPayload, byte id, byte flags)
        {
            byte[] payload = requestPayload.ToByteArray();
            int payloadSize = payload.Length;

            // The header's length field is the payload size minus one, so a 7-byte payload is
            // announced as 6. Header and payload are then copied back to back into one array.
            NaviModel.ROV_Protocols.PRO4PROTOCOL.Packet_Information.Header_Information.Header requestHeader = NaviModel.ROV_Protocols.PRO4PROTOCOL.Packet_Information.Header_Information.Header.BuildRequestHeader(id, flags, requestPayload.CSRAddress, (byte)(payloadSize - 1));
            byte[] header = requestHeader.ToByteArray();
            int headerSize = header.Length;

            byte[] request = new byte[headerSize + payloadSize];
            Buffer.BlockCopy(header, 0, request, 0, headerSize);
            Buffer.BlockCopy(payload, 0, request, headerSize, payloadSize);

            return request;
        }
    }
}
