/*
 * Request payloads serialize to bytes but, unlike IMSSPayload, have no FromByteArray.
 */
namespace NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol.Messages
{
    interface IMSSRequestPayload
    {
        byte[] ToByteArray();
    }
}
