namespace NaviModel.ROV_Protocols.Manipulator.Inuktun2.PackageInformation
{
    using System;
    using static NaviModel.ROV_Protocols.Manipulator.Inuktun2.HeaderInformation.Inuktun2Header;

    internal class Inuktun2WristFeedbackPackage
    {
        HeaderInformation.Inuktun2Header gripperFeedbackHeader = new HeaderInformation.Inuktun2Header(SUBCOMPONENT.WRIST, INTERFACE.ENVIRONMENTAL_PARAMETER);
        ushort payloadData = 0xFFFF;

        /// <summary>
        /// Encodes the fields of the header into a 'payload' consisting of 10 bytes.
        /// 'gripperFeedbackHeader' (8 bytes), payloadData (2 bytes), checksum (2 bytes).
        /// </summary>
        public byte[] ToByteArray()
        {
            // 12 bytes: 10-byte payload followed by the 2-byte checksum.
            byte[] packet = new byte[12];
            byte[] payload = new byte[10];

            // The field is named gripperFeedbackHeader, but the header built here is for the WRIST
            // subcomponent.
            byte[] headerBytes = gripperFeedbackHeader.ToByteArray();
            byte[] dataBytes = BitConverter.GetBytes(payloadData);

            Array.Reverse(dataBytes);
            Buffer.BlockCopy(headerBytes, 0, payload, 0, 8);
            Buffer.BlockCopy(dataBytes, 0, payload, 8, 2);

            //Calculates the 16-bit ushort checksum based on the bytes in payload.
            byte[] checksum = Utility.Inuktun2CRC(payload);
            Array.Reverse(checksum);

            Buffer.BlockCopy(payload, 0, packet, 0, 10);
            Buffer.BlockCopy(checksum, 0, packet, 10, 2);
            return packet;
        }
    }
}
