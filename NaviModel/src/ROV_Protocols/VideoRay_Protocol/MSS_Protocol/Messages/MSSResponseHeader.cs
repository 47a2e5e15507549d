/*
 * MSS response header with Pack = 1: six single bytes and then the 4-byte checksum at offset 6, 10
 * bytes in total with no padding.
 */
using System;
using System.Runtime.InteropServices;

namespace NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol.Messages
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct MSSResponseHeader
    {
        public byte Sync1;
        public byte Sync2;
        public byte NetworkId;
        public byte Flags;
        public byte CSRAddress;
        public byte Length;
        //int is a 32bit value
        public int Checksum;
    };
}
