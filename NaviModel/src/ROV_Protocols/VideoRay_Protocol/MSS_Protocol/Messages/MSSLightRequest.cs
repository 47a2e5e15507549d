/*
 * Request payload that sets LED illumination by repeating one float value into two banks and
 * following them with a zeroed bank.
 */
using System;

namespace NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol.Messages
{
    internal class MSSLightRequest : IMSSPayload
    {
        private readonly byte[] emptyIllumination = new byte[4];
        /// <summary>
        /// 4 x 2 + 4 = 12 bytes.
        /// </summary>
        public const int Size = SizeOfIlluminationLEDBank * NumberOfLEDBanks + SizeOfEmptyLEDBank;
        
        public float Illumination;

        private const int SizeOfIlluminationPayload = 8;
        private const int SizeOfIlluminationLEDBank = 4;
        private const int SizeOfEmptyLEDBank = 4;
        private const int NumberOfLEDBanks = 2;

        public void FromByteArray(byte[] payloadBytes)
        {

        }

        /// <summary>
        /// For any Illumination value, bytes 0-3 and 4-7 each hold the float in machine byte order,
        /// and bytes 8-11 are the zeros from emptyIllumination. The running index is 8 when the
        /// loop ends, which is where the empty bank goes.
        /// </summary>
        public byte[] ToByteArray()
        {
            var payload = new byte[Size];
            var illuminationBytes = BitConverter.GetBytes(Illumination);
            var currentIndexInLEDMessage = 0;
           
            for (var i = 0; i < NumberOfLEDBanks; i++)
            {
                Buffer.BlockCopy(illuminationBytes, 0, payload, currentIndexInLEDMessage, SizeOfIlluminationLEDBank);
                currentIndexInLEDMessage += SizeOfIlluminationLEDBank;
            }
            
            Buffer.BlockCopy(emptyIllumination, 0, payload, currentIndexInLEDMessage, SizeOfEmptyLEDBank);
            return payload;
        }
    }

}
