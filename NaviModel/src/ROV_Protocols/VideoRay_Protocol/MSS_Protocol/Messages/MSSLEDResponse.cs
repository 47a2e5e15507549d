/*
 * LED reply with Pack = 1: three 4-byte floats followed by one fault byte, 13 bytes with no
 * padding.
 */
using System.Runtime.InteropServices;

namespace NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol.Messages
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct MSSLEDResponse
    {
        public float BusVoltage;
        public float BusCurrent;
        public float Temperature;
        public byte Fault;
    };
}
