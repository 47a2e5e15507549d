using NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol.Messages;
using System;

namespace NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol.Transport_Information
{
    /// <summary>
    /// This utility provides the necesssary functions to build an MSS message block containing a message request.
    /// </summary>
    internal class MSSTransportUtility
    {
        /// <summary>
        /// Assembles a message block and returns the assembled block
        /// </summary>
        /// <param name="header"></param>
        /// <param name="payload"></param>
        /// <returns></returns>
        public static byte[] CreatePacket(byte[] header, IMSSRequestPayload payload)
        {
            //Extract message content
            var payloadArray = payload.ToByteArray();

            //Calculate message block
            var packet = new byte[2 + 4 + 4 + payloadArray.Length + 4];

            //Add message block preamble (given by transport protocol)
            packet[0] = 0xf5;
            // The same two preamble bytes are also prefixed to the header before its checksum is
            // computed, so the header CRC covers the preamble too.
            packet[1] = 0x5f;

            //Add message block header (given by message place holder class)
            Buffer.BlockCopy(header, 0, packet, 2, header.Length);

            //Build header checksum
            var headerForChecksum = new byte[2 + header.Length];
            // The header is assumed to be exactly 4 bytes. A longer header would overlap the
            // checksum at offset 6, and a shorter one would leave zero bytes in the packet.
            headerForChecksum[0] = 0xf5;
            headerForChecksum[1] = 0x5f;
            Buffer.BlockCopy(header, 0, headerForChecksum, 2, header.Length);
            // Layout: preamble [0..1], header [2..5], header CRC [6..9], payload [10..], payload
            // CRC in the last 4 bytes. Example: a 3-byte payload gives a 17-byte packet.
            var checkSumHeader = Checksum(headerForChecksum, headerForChecksum.Length);

            //Add header checksum
            Buffer.BlockCopy(checkSumHeader, 0, packet, 6, checkSumHeader.Length);

            //Add message content
            Buffer.BlockCopy(payloadArray, 0, packet, 10, payloadArray.Length);

            //Add message content checksum
            var checkSumData = Checksum(payloadArray, payloadArray.Length);
            // BitConverter uses the machine's byte order, so on Windows x86/x64 both CRCs are
            // written little-endian.
            Buffer.BlockCopy(checkSumData, 0, packet, 10 + payloadArray.Length, checkSumData.Length);

            // The returned array is ready to hand to MSSTransportOutgoingHandler.NewMessage with
            // no further framing.
            return packet;
        }

        /// <summary>
        /// Calculates checksum using 32-bit XOR CRC algorithm
        /// </summary>
        public static byte[] Checksum(byte[] buffer, int size)
        {
            //Check if CRC32 table is present - calculate if not present
            if (CRC32Table == null)
                InitializeCRC32Table();

            //Calculate checksum
            var xorChecksum = InitialXORChecksumSeed;
            // Table-driven reflected CRC-32: the low byte of the running value selects the table
            // entry. Starting from all ones and inverting the result at the end matches the common
            // CRC-32 variant.
            for (var i = 0; i < size; i++)
                xorChecksum = (xorChecksum >> 8) ^ (uint)CRC32Table[((int)xorChecksum & 0xFF) ^ buffer[i]];
            // Only the first size bytes of buffer are covered, so size must not exceed
            // buffer.Length.
            xorChecksum ^= FinalXORChecksumSeed;

            //Return calculated checksum
            return BitConverter.GetBytes(xorChecksum);
        }

        /// <summary>
        /// XOR initial checksum seed
        /// </summary>
        private const uint InitialXORChecksumSeed = 0xffffffffu;

        /// <summary>
        /// XOR final checksum seed
        /// </summary>
        private const uint FinalXORChecksumSeed = 0xffffffffu;

        /// <summary>
        /// Look up table for CRC32
        /// </summary>
        private static int[] CRC32Table;

        /// <summary>
        /// Generates look up table for CRC32
        /// </summary>
        private static void InitializeCRC32Table()
        {
            //Check if already initialized
            if (CRC32Table != null)
                return;

            //Setup CRC32 table
            CRC32Table = new int[256];

            //Calculate CRC32 table
            for (var i = 0; i < 256; i++)
            {
                // The table is built lazily without a lock. Two threads may both build it, but
                // each builds identical entries.
                CRC32Table[i] = Reflect(i, 8) << 24;
                for (var j = 0; j < 8; j++)
                {
                    // Shifts left through 8 bits using polynomial 0x04C11DB7 and int arithmetic.
                    // Bit 31 is the sign bit, and overflow wraps in the default unchecked context.
                    CRC32Table[i] = (CRC32Table[i] << 1) ^ ((CRC32Table[i] & (1 << 31)) != 0 ? 0x04c11db7 : 0);
                }

                // Reflecting the 32-bit result gives the table for the reflected, right-shifting
                // loop in Checksum.
                CRC32Table[i] = Reflect(CRC32Table[i], 32);
            }
        }

        /// <summary>
        /// Calculates reflection of the given value
        /// </summary>
        private static int Reflect(int val, byte b)
        {
            // Reverses the low b bits of val. Example: Reflect(1, 8) = 0x80 and Reflect(0x03, 8) =
            // 0xC0.
            var returnVal = 0;
            for (var i = 1; i < (b + 1); i++)
            {
                if ((val & 1) != 0)
                    returnVal |= 1 << (b - i);
                // val is shifted arithmetically, but only the low b bits are ever examined, so
                // sign extension does not affect the result.
                val >>= 1;
            }
            return returnVal;
        }
    }
}
