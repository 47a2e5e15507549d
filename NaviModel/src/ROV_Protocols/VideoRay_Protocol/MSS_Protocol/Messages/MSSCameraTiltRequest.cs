/*
 * Request payload that carries a single 16-bit tilt PWM value.
 */
using System;

namespace NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol.Messages
{
    internal class MSSCameraTiltRequest : IMSSPayload
    {
        public const int Size = 2;

        public UInt16 TiltPWM;

        public void FromByteArray(byte[] payloadBytes)
        {

        }

        public byte[] ToByteArray()
        {

            // BitConverter writes two bytes in the machine's byte order, which matches Size.
            return BitConverter.GetBytes(TiltPWM);
        }
    }

}
