/*
 * Connection state check and an available count.
 */
namespace NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol.Transport_Information
{
    interface IMSSConnection
    {
        bool IsConnected();
        int GetAvailable();
    }
}
