/*
 * Holds the seven bytes of a PRO4 packet header: six single-byte fields followed by one checksum
 * byte. FromByteArray reads only the first six bytes. ComputeChecksum derives Checksum from those
 * six through Utility.PRO4Checksum, so derived classes call it after changing any field.
 */
namespace NaviModel.ROV_Protocols.VideoRay_Protocol.VideoRay_PRO4.Header_Information
{
    class PRO4Header
    {
        public byte Sync1;
        public byte Sync2;
        public byte Id;
        public byte Flags;
        public byte CSRAddress;
        public byte Length;
        public byte[] Checksum;

        public PRO4Header()
        {
            Checksum = new byte[1];
        }
        public byte[] ToByteArray()
        {
            return new byte[] { Sync1, Sync2, Id, Flags, CSRAddress, Length, Checksum[0] };
        }

        public void FromByteArray(byte[] buffer)
        {
            Sync1 = buffer[0];
            Sync2 = buffer[1];
            Id = buffer[2];
            Flags = buffer[3];
            CSRAddress = buffer[4];
            Length = buffer[5];
        }

        protected void ComputeChecksum()
        {
            Checksum = Utility.PRO4Checksum(Utility.SubArray(ToByteArray(), 0, 6), 6);
        }
    }
}
