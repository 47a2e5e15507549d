/*
 * Four-byte message header kept in wire order: network id, flags, CSR address and length.
 * ToByteArray writes the bytes in the same order FromByteArray reads them, so each reverses the
 * other. The parameterless constructor leaves every field zero until FromByteArray fills them.
 */
namespace NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol.Messages
{
    internal class MSSHeader : IMSSHeader
    {
        private byte networkId;

        private byte flags;

        private byte csrAddress;

        private byte length;

        public MSSHeader(byte networkId, byte flags, byte csrAddress, byte length)
        {
            this.networkId = networkId;
            this.flags = flags;
            this.csrAddress = csrAddress;
            this.length = length;
        }

        public MSSHeader()
        {

        }

        public int GetLength()
        {
            return length;
        }

        public byte GetNetworkId()
        {
            return networkId;
        }

        public byte[] ToByteArray()
        {
            return new byte[] { networkId, flags, csrAddress, length };
        }

        /// <summary>
        /// Needs at least four bytes, and anything past index 3 is ignored.
        /// </summary>
        public void FromByteArray(byte[] headerBytes)
        {
            this.networkId = headerBytes[0];
            this.flags = headerBytes[1];
            this.csrAddress = headerBytes[2];
            this.length = headerBytes[3];
        }
    }

}
