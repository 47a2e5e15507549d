/*
 * An MSS package pairs a response type with a header and a payload.
 */
namespace NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol.Messages
{
    interface IMSSPackage
    {
        MSSResponseType ResponseType { get; }

        IMSSHeader Header { get; }

        IMSSPayload Payload { get; }


    }
}
