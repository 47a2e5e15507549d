/*
 * Transport handlers are initialized and are handed the NetworkStream when a connection is
 * signalled.
 */
using NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol.Messages;
using System.Net.Sockets;

namespace NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol.Transport_Information
{
    interface IMSSTransportHandler
    {
        void Initialize();
        void SignalConnected(NetworkStream stream);
    }
}
