/*
 * Response payloads report their size as an int.
 */
namespace NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol.Messages
{
    interface IMSSResponsePayload
    {
        int Size { get; }
    }
}
