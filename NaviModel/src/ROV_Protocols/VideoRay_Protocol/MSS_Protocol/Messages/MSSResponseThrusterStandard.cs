/*
 * Standard thruster response payload of 17 bytes. RPM, bus voltage, bus current and temperature
 * are floats at offsets 0, 4, 8 and 12 in machine byte order, followed by a fault byte at offset
 * 16. It is filled either by FromByteArray or by copying an MSSThrusterResponse, and ToByteArray
 * returns an empty array.
 */
using System;

namespace NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol.Messages
{
    internal class MSSResponseThrusterStandard : IMSSPayload
    {
        public const byte DeviceId = 0x81;

        private const int Size = 17;

        public float RPM { get; private set; }

        public float BusVoltage { get; private set; }

        public float BusCurrent { get; private set; }

        public float Temperature { get; private set; }
        public byte FaultFlags { get; private set; }

        public MSSResponseThrusterStandard(MSSThrusterResponse thrusterResponse)
        {
            RPM = thrusterResponse.RPM;
            BusVoltage = thrusterResponse.BusVoltage;
            BusCurrent = thrusterResponse.BusCurrent;
            Temperature = thrusterResponse.Temperature;
            FaultFlags = thrusterResponse.Fault;
        }

        public MSSResponseThrusterStandard()
        {

        }

        public byte[] ToByteArray()
        {
            return new byte[0];
        }

        /// <summary>
        /// MSSFactory passes the header length minus one bytes here, so a header length of 18
        /// supplies exactly the 17 bytes read, and fewer makes it throw.
        /// </summary>
        public void FromByteArray(byte[] payloadBytes)
        {
            RPM = BitConverter.ToSingle(payloadBytes, 0);
            BusVoltage = BitConverter.ToSingle(payloadBytes, 4);
            BusCurrent = BitConverter.ToSingle(payloadBytes, 8);
            Temperature = BitConverter.ToSingle(payloadBytes, 12);
            FaultFlags = payloadBytes[16];
        }
    }
}
