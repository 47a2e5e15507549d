using System;
using System.Diagnostics;
using System.Net;
using System.Runtime.InteropServices;

namespace NaviSuiteCommunication
{
    /// <summary>
    /// Header and checksum helpers for marshalled HK2_PACKET bytes. A packet is valid when it holds
    /// the header plus head.length payload bytes and head.checksum equals the byte sum of those
    /// bytes, counted with the checksum field as zero.
    /// </summary>
    public static class HKInterf
    {
        /// <summary>
        /// Bytes of one packet on the link: the size of UNION_packet_marshal_helper.
        /// </summary>
        public const int PACKET_SIZE = 640;

        private static readonly int header_size = Marshal.SizeOf(typeof(HK2_HEADER));
        private static readonly int length_offset = (int)Marshal.OffsetOf(typeof(HK2_HEADER), "length");
        private static readonly int checksum_offset = (int)Marshal.OffsetOf(typeof(HK2_HEADER), "checksum");

        /// <summary>
        /// Whether a value read from a packet holds a measurement: NaN and magnitudes of 1e300 or
        /// more mark a value as not given (1e300 is the program's own marker for that).
        /// </summary>
        public static bool isDefined(double value)
        {
            return !double.IsNaN(value) && Math.Abs(value) < 1e300;
        }

        public static void Initialize_HK2_HEADER(ref HK2_HEADER head, HK_CMD cmd, IPAddress ip, uint length)
        {
            head.cmd = cmd;
            head.length = length;
            head.checksum = 0;
            head.sender.ipAddress = ip == null ? 0 : BitConverter.ToUInt32(ip.GetAddressBytes(), 0);
            head.sender.pid = Process.GetCurrentProcess().Id;
            head.sender.user = Environment.UserName;
        }

        public static void SetPacketChecksum(byte[] raw_msg)
        {
            uint sum = Checksum(raw_msg, (int)PacketLength(raw_msg));
            Array.Copy(BitConverter.GetBytes(sum), 0, raw_msg, checksum_offset, 4);
        }

        /// <summary>
        /// False for a packet shorter than its header and payload, or whose checksum differs.
        /// </summary>
        public static bool VerifyPacketChecksum(byte[] raw_msg)
        {
            if (raw_msg == null || raw_msg.Length < header_size)
                return false;
            long length = PacketLength(raw_msg);
            if (length > raw_msg.Length)
                return false;
            return BitConverter.ToUInt32(raw_msg, checksum_offset) == Checksum(raw_msg, (int)length);
        }

        /// <summary>
        /// The rx_buffer_callback of NaviSuiteComSocket for fixed PACKET_SIZE frames.
        /// </summary>
        public static int PacketBytesToRead(byte[] rx_buffer, int rx_buffer_used)
        {
            return PACKET_SIZE - rx_buffer_used;
        }

        private static long PacketLength(byte[] raw_msg)
        {
            return header_size + (long)BitConverter.ToUInt32(raw_msg, length_offset);
        }

        private static uint Checksum(byte[] raw_msg, int length)
        {
            uint sum = 0;
            for (int i = 0; i < length; ++i)
            {
                if (i < checksum_offset || i >= checksum_offset + 4)
                    sum += raw_msg[i];
            }
            return sum;
        }
    }
}
