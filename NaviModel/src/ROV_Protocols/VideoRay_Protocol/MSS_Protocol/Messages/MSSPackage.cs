/*
 * Pairs a parsed header with its payload. MSSFactory sets ResponseType after construction because
 * the constructor does not take it.
 */
namespace NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol.Messages
{
    internal class MSSPackage : IMSSPackage
    {
        public MSSPackage(IMSSHeader header, IMSSPayload payload)
        {
            Header = header;
            Payload = payload;
        }

        public MSSResponseType ResponseType { get; set; }

        public IMSSHeader Header { get; }
        public IMSSPayload Payload { get; }
    }

}
