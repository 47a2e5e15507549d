/*
 * Immutable form of the LED response, parsed in the constructor with the same 13-byte layout:
 * floats at 0, 4 and 8 and a fault byte at 12. MSSMessage matches DeviceId 0x83 to choose this
 * type.
 */
using System;

namespace NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol.Messages
{
    internal class MSSResponseLEDStandard2 : IMSSResponsePayload
    {
        public const byte DeviceId = 0x83;

        public float BusVoltage { get; }

        public float BusCurrent { get; }

        public float Temperature { get; }
        public byte FaultFlags { get; }

        /// <summary>
        /// A payload shorter than 13 bytes throws here, and MSSMessage catches it.
        /// </summary>
        public MSSResponseLEDStandard2(byte[] payload)
        {
            var payloadSize = payload.Length;
            var expectedPayloadSize = Size;

            BusVoltage = BitConverter.ToSingle(payload, 0);
            BusCurrent = BitConverter.ToSingle(payload, 4);
            Temperature = BitConverter.ToSingle(payload, 8);
            FaultFlags = payload[12];
        }

        public int Size => 13;

        // For us to determine the package type
        public byte DeviceType => DeviceId;
    }

}
