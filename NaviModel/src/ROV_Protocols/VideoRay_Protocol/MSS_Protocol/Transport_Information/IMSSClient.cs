/*
 * MSS client contract: initialize with a remote IP string and port, connect, send IMSSPackage
 * values and close. Incoming packages and connection arrive through events typed by the two
 * delegates declared here.
 */
using NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol.Messages;

namespace NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol.Transport_Information
{
    delegate void MessageReceivedDelegate(IMSSPackage message);
    delegate void ConnectedDelegate();

    interface IMSSClient
    {
        event MessageReceivedDelegate OnMessageReceived;
        event ConnectedDelegate OnConnected;

        bool Connected { get; }

        void Initialize(string remoteIP, int remoteport);

        void Connect();

        void Send(IMSSPackage package);

        void Close();
    }
}
