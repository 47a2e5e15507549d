/*
 * Thrust command payload of 30 bytes: command byte 0xAA, the id of the node that should reply,
 * then seven thrust floats.
 */
using System;

namespace NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol.Messages
{
    internal class MSSThrustCommand : IMSSRequestPayload
    {
        public const int Size = SizeOfThrustArray + 2;

        public float[] Thrust = new float[NumberOfThrustersSupported];
        public byte NodeIdToReply = (byte)MSSNode.VRCS;

        private const int SizeOfThrustArray = sizeof(float) * NumberOfThrustersSupported; // 4 bytes * 7 thrusters
        private const int NumberOfThrustersSupported = 7;
        private const byte CommandByte = 0xAA;

       

        public byte[] ToByteArray()
        {
            var payload = new byte[Size];

            payload[0] = CommandByte;
            payload[1] = NodeIdToReply;

            // Buffer.BlockCopy counts in bytes, so 28 bytes cover all seven floats in machine byte
            // order. A Thrust array with fewer than seven entries makes the copy throw.
            Buffer.BlockCopy(Thrust, 0, payload, 2, SizeOfThrustArray);

            return payload;
        }
    }

}
