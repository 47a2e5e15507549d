/*
 * MSS payloads convert to and from byte arrays.
 */
namespace NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol.Messages
{
    interface IMSSPayload
    {
        byte[] ToByteArray();
        void FromByteArray(byte[] payloadBytes);
    }
}
