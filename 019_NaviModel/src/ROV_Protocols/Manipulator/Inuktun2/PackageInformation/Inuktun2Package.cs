namespace NaviModel.ROV_Protocols.Manipulator.Inuktun2.PackageInformation {
    using HeaderInformation;
    using PayloadInformation;
    using System;

    internal class Inuktun2Package {
        private Inuktun2Header header;
        private Inuktun2IPayload payload;
        private const byte START_BYTE = 0xAA;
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
            // Size is the header plus payload plus 2 CRC bytes, with 1 start byte added only when
            // the header does not already begin with it.
            byte[] headerBytes = header.ToByteArray();
            int start = (headerBytes.Length > 0 && headerBytes[0] == START_BYTE) ? 0 : 1;
            byte[] packet = new byte[start + headerBytes.Length + payload.ToByteArray().Length + 2];
            if (start == 1) packet[0] = START_BYTE;
            Buffer.BlockCopy(headerBytes, 0, packet, start, headerBytes.Length);
            Buffer.BlockCopy(payload.ToByteArray(), 0, packet, headerBytes.Length + start, payload.ToByteArray().Length);
            Buffer.BlockCopy(crc, 0, packet, payload.ToByteArray().Length + headerBytes.Length + start, crc.Length);

            return packet;
        }
    }
}
