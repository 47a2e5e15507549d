/*
 * Builds, serializes and reads the seven-byte packet header: two sync bytes, id, flags, CSR
 * address, payload length and checksum, in that order. BuildRequestHeader fills the first six
 * fields, serializes the header, and takes the checksum over those six bytes. ToByteArray writes
 * all seven bytes, while FromByteArray reads back only the first six.
 */
using System;

namespace NaviModel.ROV_Protocols.PRO4PROTOCOL.Packet_Information.Header_Information
{
    class Header
    {
        public byte[] Sync;

        public byte Id;

        public byte Flags;

        public byte CSRAddress;

        public byte Length;

        public byte Checksum;

        #region Constructors

        public Header()
        {
            Sync = new byte[2];
        }

        #endregion

        #region StaticMethods

        public static Header BuildRequestHeader(byte id, byte flags, byte csrAddress, byte payloadSize)
        {
            Header header = new Header();

            header.Sync[0] = 0xFA;
            header.Sync[1] = 0xAF;
            header.Id = id;
            header.Flags = flags;
            header.CSRAddress = csrAddress;
            header.Length = payloadSize;

            // The checksum byte is not yet set at this point, so it is cut off and only bytes 0 to
            // 5 are passed to Utility.Checksum.
            byte[] subArray = Utility.SubArray(header.ToByteArray(), 0, 6);
            header.Checksum = Utility.Checksum(subArray, 0x06);

            return header;
        }

        #endregion

        #region Public Methods

        public byte[] ToByteArray()
        {
            byte[] buffer = new byte[7]{ Sync[0], Sync[1], Id, Flags, CSRAddress, Length, Checksum };

            return buffer;
        }

        public void FromByteArray(byte[] buffer)
        {
            // A buffer shorter than six bytes throws here, and the Checksum field keeps whatever
            // value it had before.
            Sync[0] = buffer[0];
            Sync[1] = buffer[1];
            Id = buffer[2];
            Flags = buffer[3];
            CSRAddress = buffer[4];
            Length = buffer[5];
        }

        #endregion
    }
}
