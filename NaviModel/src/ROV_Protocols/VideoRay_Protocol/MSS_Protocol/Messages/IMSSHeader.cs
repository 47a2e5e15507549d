/*
 * MSS header contract: network id, length, and conversion to and from bytes.
 */
namespace NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol.Messages
{
    interface IMSSHeader
    {
        byte GetNetworkId();
        int GetLength();
        byte[] ToByteArray();
        void FromByteArray(byte[] headerBytes);
    }
}
