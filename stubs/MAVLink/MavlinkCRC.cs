// Stand-in for the MAVLink message library's checksum (MAVLink.MavlinkCRC), which no registry serves.
// CRC-16/MCRF4XX (X.25) as the public MAVLink v1/v2 frame format uses it: seeded 0xFFFF, over every frame
// byte after the start byte, then the message's CRC extra.
public partial class MAVLink
{
    public static class MavlinkCRC
    {
        public static ushort crc_accumulate(byte data, ushort crc)
        {
            byte tmp = (byte)(data ^ (byte)(crc & 0xFF));
            tmp ^= (byte)(tmp << 4);
            return (ushort)((crc >> 8) ^ (tmp << 8) ^ (tmp << 3) ^ (tmp >> 4));
        }

        /// <summary>length counts the start byte at index 0, which the checksum leaves out
        /// (MavLinkTransport passes header length + payload length).</summary>
        public static ushort crc_calculate(byte[] buffer, int length)
        {
            ushort crc = 0xFFFF;
            for (int i = 1; i < length; i++) crc = crc_accumulate(buffer[i], crc);
            return crc;
        }

        internal static ushort crc_accumulate(string text, ushort crc)
        {
            foreach (char c in text) crc = crc_accumulate((byte)c, crc);
            return crc;
        }
    }
}
