namespace NaviModel.ROV_Protocols.Manipulator.Inuktun2.PackageInformation {
    using HeaderInformation;
    using PayloadInformation;
    using System;

    internal class Inuktun2Package {
        private Inuktun2Header header;
        private Inuktun2IPayload payload;
        private byte[] crc;

        /// <summary>
        /// Header.ToByteArray already holds the sync byte at index 0, so ToByteArray below does not
        /// put a second 0xAA in front of it.
        /// </summary>
        public Inuktun2Package(Inuktun2Header header, Inuktun2IPayload payload) {
            this.header = header;
            this.payload = payload;

            int headerLength = header.ToByteArray().Length;
            int payloadLength = payload.ToByteArray().Length;
            byte[] chksmBuffer = new byte[headerLength + payloadLength];

            Buffer.BlockCopy(header.ToByteArray(), 0, chksmBuffer, 0, header.ToByteArray().Length);
            Buffer.BlockCopy(payload.ToByteArray(), 0, chksmBuffer, header.ToByteArray().Length, payload.ToByteArray().Length);

            // The CRC covers the header bytes and the payload, is computed once here, and is
            // stored reversed; later payload changes are not reflected.
            crc = Utility.Inuktun2CRC(chksmBuffer);
            Array.Reverse(this.crc);
        }

        public byte[] ToByteArray() {
            // Size is the header, which begins with the start byte, plus payload plus 2 CRC bytes;
            // with the 8-byte header and a 4-byte amplitude payload this is 14.
            byte[] packet = new byte[header.ToByteArray().Length + payload.ToByteArray().Length + 2];
            Buffer.BlockCopy(header.ToByteArray(), 0, packet, 0, header.ToByteArray().Length);
            Buffer.BlockCopy(payload.ToByteArray(), 0, packet, header.ToByteArray().Length, payload.ToByteArray().Length);
            Buffer.BlockCopy(crc, 0, packet, payload.ToByteArray().Length + header.ToByteArray().Length, crc.Length);

            return packet;
        }
    }
}
