/*
 * Disposable MSS transport: initialize, connect to an IP given as bytes and a port either
 * synchronously or asynchronously, and send a header with a request payload.
 */
using NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol.Messages;
using System;

namespace NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol.Transport_Information
{
    interface IMSSTransport : IDisposable
    {
        void Initialize();
        void Connect(byte[] remoteIPAddress, int remotePort, bool connectAsync);
        void SendMessage(byte[] header, IMSSRequestPayload payload);
    }
}
