/*
 * Fallback handler whose request is a single zero byte.
 */
namespace NaviModel.ROV_Protocols.PRO4PROTOCOL.Communication_Handlers
{
    class NullHandler : CommunicationHandler
    {
        public override byte[] HandleRequest(bool rovRespond)
        {
            return new byte[1];
        }
    }
}
