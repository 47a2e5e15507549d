/*
 * Builds outgoing MSS frames and computes the CRC-32 that protects them. GetBytes serializes a
 * package's header and payload, frames them between the two sync bytes and two checksums, and
 * calls Checksum for each checksum. Checksum builds the shared static lookup table on first use
 * through InitializeCRC32Table and Reflect, then reuses it for every later call.
 */
using NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol.Messages;
using System;

namespace NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol
{
    internal static class MSSUtility
    {
        public const int MessageExcludingPayloadSize = 12;
        public const int ChecksumSize = 4;
        public const int HeaderSize = 4;

        private const uint InitialXORChecksumSeed = 0xFFFFFFFF;
        private const uint FinalXORChecksumSeed = 0xFFFFFFFF;

        // CRC Lookup Table
        private static int[] CRC32Table = null;

        /// <summary>
        /// Frame layout is sync pair, header, header CRC, payload, payload CRC; for example a
        /// 4-byte header and 6-byte payload give 2+4+4+6+4 = 20 bytes, with the header CRC at
        /// offset 6, payload at 10 and payload CRC at 16.
        /// </summary>
        public static byte[] GetBytes(IMSSPackage mssPackage)
        {
            byte[] headerByteArray = mssPackage.Header.ToByteArray();

            byte[] payloadByteArray = mssPackage.Payload.ToByteArray();

            // Frame layout is 2 sync bytes, the header, a 4-byte header CRC, the payload and a
            // 4-byte payload CRC; the size is computed from the actual header and payload lengths.
            byte[] returnArray = new byte[2 + headerByteArray.Length + ChecksumSize + payloadByteArray.Length + ChecksumSize];
            returnArray[0] = 0xF5; //MSS Standard
            returnArray[1] = 0x5F; //MSS Standard

            Buffer.BlockCopy(headerByteArray, 0, returnArray, 2, headerByteArray.Length);

            // The header CRC covers the two sync bytes as well as the header, so a separate array
            // holding both is built just for the checksum.
            byte[] headerExcludingSync = new byte[2 + headerByteArray.Length];
            headerExcludingSync[0] = 0xF5; //MSS Standard
            headerExcludingSync[1] = 0x5F; //MSS Standard
            Buffer.BlockCopy(headerByteArray, 0, headerExcludingSync, 2, headerByteArray.Length);

            byte[] headerCRC = Checksum(headerExcludingSync);

            Buffer.BlockCopy(headerCRC, 0, returnArray, headerExcludingSync.Length, headerCRC.Length);

            int payloadIndex = headerExcludingSync.Length + headerCRC.Length;

            Buffer.BlockCopy(payloadByteArray, 0, returnArray, payloadIndex, payloadByteArray.Length);

            // Unlike the header CRC, the payload CRC covers only the payload bytes.
            byte[] payloadCRC = Checksum(payloadByteArray);

            Buffer.BlockCopy(payloadCRC, 0, returnArray, payloadIndex + payloadByteArray.Length, payloadCRC.Length);

            return returnArray;
        }

        //Checksum using the default MSS seed
        public static byte[] Checksum(byte[] buffer)
        {
            return Checksum(buffer, buffer.Length);
        }

        /// <summary>
        /// Table-driven CRC-32 over the first size bytes, one byte per step, starting from all ones
        /// and inverting at the end; a size larger than the buffer throws IndexOutOfRangeException.
        /// </summary>
        public static byte[] Checksum(byte[] buffer, int size)
        {
            if (CRC32Table == null)
            {
                InitializeCRC32Table();
            }

            uint ulCRC = 0xFFFFFFFF;

            for (int i = 0; i < size; i++)
            {
                ulCRC = (uint)(((ulCRC) >> 8) ^ CRC32Table[(ulCRC & 0xFF) ^ buffer[i]]);
            }

            ulCRC ^= 0xFFFFFFFF;


            // BitConverter emits the four CRC bytes in the machine's byte order.
            return BitConverter.GetBytes(ulCRC);
        }

        /// <summary>
        /// Builds the reflected table for polynomial 0x04C11DB7: each index is bit-reversed into
        /// the top byte, shifted eight times with a conditional XOR, then reversed as a whole,
        /// matching the low-bit-first loop in Checksum.
        /// </summary>
        private static void InitializeCRC32Table()
        {
            if (CRC32Table != null)
            {
                return;
            }

            CRC32Table = new int[256];

            for (int i = 0; i < 256; i++)
            {
                CRC32Table[i] = Reflect(i, 8) << 24;
                for (int j = 0; j < 8; j++)
                {
                    CRC32Table[i] = ((CRC32Table[i] << 1) ^ ((CRC32Table[i] & (1 << 31)) != 0 ? 0x04c11db7 : 0));
                }

                CRC32Table[i] = Reflect(CRC32Table[i], 32);
            }
        }

        /// <summary>
        /// Returns the low b bits of val in reverse order, dropping any higher bits; for example
        /// Reflect(1, 8) is 0x80 and Reflect(0x0B, 4) is 0x0D.
        /// </summary>
        private static int Reflect(int val, byte b)
        {
            int result = 0;

            // Swap bit 0 for bit 7, bit 1 for bit 6, etc. for every byte
            for (int i = 1; i < (b + 1); i++)
            {
                if ((val & 1) != 0)
                {
                    result |= 1 << (b - i);
                }
                val >>= 1;
            }
            return result;
        }
    }
}
