/*
 * Base class for request payloads: subclasses set Data, Checksum and CSRAddress, and ToByteArray
 * serializes only Data followed by the checksum byte.
 */
using System;

namespace NaviModel.ROV_Protocols.PRO4PROTOCOL.Packet_Information.Payload_Information.Request_Information
{
    abstract class RequestPayload
    {
        public byte[] Data;

        public byte Checksum;

        public byte CSRAddress;

        #region Public Methods

        public byte[] ToByteArray()
        {
            int dataLength = Data.Length;
            byte[] result = new byte[dataLength + 1];    //reserve space for Checksum...

            Buffer.BlockCopy(Data, 0, result, 0, dataLength);
            // For two data bytes the result is three bytes long, with the checksum at index 2.
            result[dataLength] = Checksum;

            return result;
        }

        #endregion
    }
}
