/*
 * Immutable thruster response parsed in the constructor from the 17-byte layout: four floats at 0,
 * 4, 8 and 12 and a fault byte at 16. MSSMessage picks this type for device id 0x81.
 */
using System;

namespace NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol.Messages
{
    internal class MSSResponseThrusterStandard2 : IMSSResponsePayload
    {
        public const byte DeviceId = 0x81;

        public float RPM { get; }

        public float BusVoltage { get; }

        public float BusCurrent { get; }

        public float Temperature { get; }
        public byte FaultFlags { get; }

        /// <summary>
        /// Fewer than 17 bytes throws, and MSSMessage turns the failure into an unknown payload.
        /// </summary>
        public MSSResponseThrusterStandard2(byte[] payload)
        {
            var payloadSize = payload.Length;
            var expectedPayloadSize = Size;

            RPM = BitConverter.ToSingle(payload, 0);
            BusVoltage = BitConverter.ToSingle(payload, 4);
            BusCurrent = BitConverter.ToSingle(payload, 8);
            Temperature = BitConverter.ToSingle(payload, 12);
            FaultFlags = payload[16];
        }

        public int Size => 17;
    }
}
