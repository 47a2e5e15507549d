/*
 * Standard LED response payload read from 13 bytes. Bus voltage, bus current and temperature are
 * floats at offsets 0, 4 and 8 in machine byte order, and a fault byte sits at offset 12. It can
 * also be built by copying the fields of an MSSLEDResponse, and ToByteArray returns an empty
 * array.
 */
using System;

namespace NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol.Messages
{
    internal class MSSResponseLEDStandard : IMSSPayload
    {
        public const byte DeviceId = 0x83;

        private const int Size = 13;

        public float BusVoltage { get; private set; }

        public float BusCurrent { get; private set; }

        public float Temperature { get; private set; }
        public byte FaultFlags { get; private set; }


        public MSSResponseLEDStandard(MSSLEDResponse ledResponse)
        {
            BusVoltage = ledResponse.BusVoltage;
            BusCurrent = ledResponse.BusCurrent;
            Temperature = ledResponse.Temperature;
            FaultFlags = ledResponse.Fault;
        }

        public MSSResponseLEDStandard()
        {

        }

        /// <summary>
        /// Fewer than 13 bytes makes a conversion or the index at 12 throw.
        /// </summary>
        public void FromByteArray(byte[] payloadBytes)
        {
            var payloadSize = payloadBytes.Length;

            BusVoltage = BitConverter.ToSingle(payloadBytes, 0);
                BusCurrent = BitConverter.ToSingle(payloadBytes, 4);
                Temperature = BitConverter.ToSingle(payloadBytes, 8);
                FaultFlags = payloadBytes[12];
              
        }

        public byte[] ToByteArray()
        {
            return new byte[0];
        }
    }

}
