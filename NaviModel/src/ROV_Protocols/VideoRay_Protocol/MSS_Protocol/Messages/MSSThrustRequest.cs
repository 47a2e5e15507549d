/*
 * Builds the same 30-byte layout as MSSThrustCommand, with command byte 0xAA, the reply node id
 * and seven floats, but as an IMSSPayload.
 */
using System;

namespace NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol.Messages
{
    internal class MSSThrustRequest : IMSSPayload
    {
        public const int Size = SizeOfThrustArray + 2;

        public float[] Thrust = new float[NumberOfThrustersSupported];
        public byte NodeIdToReply = (byte)MSSNode.VRCS;

        private const int SizeOfThrustArray = sizeof(float) * NumberOfThrustersSupported; // 4 bytes * 7 thrusters
        private const int NumberOfThrustersSupported = 7;
        private const byte CommandByte = 0xAA;

        public void FromByteArray(byte[] payloadBytes)
        {

        }

        public byte[] ToByteArray()
        {
            var payload = new byte[Size];

            payload[0] = CommandByte;
            payload[1] = NodeIdToReply;

            // Copies 28 bytes to offset 2, so Thrust must hold at least seven floats or the copy
            // throws. Entries past the seventh are not sent.
            Buffer.BlockCopy(Thrust, 0, payload, 2, SizeOfThrustArray);

            return payload;
        }
    }

}
