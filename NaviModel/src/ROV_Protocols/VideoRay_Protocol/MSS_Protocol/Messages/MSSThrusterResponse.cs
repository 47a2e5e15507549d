/*
 * Thruster reply with Pack = 1: four 4-byte floats (RPM, voltage, current, temperature) followed
 * by a fault byte, 17 bytes in total.
 */
using System.Runtime.InteropServices;

namespace NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol.Messages
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct MSSThrusterResponse
    {
        public float RPM;
        public float BusVoltage;
        public float BusCurrent;
        public float Temperature;
        public byte Fault;
    };
}
