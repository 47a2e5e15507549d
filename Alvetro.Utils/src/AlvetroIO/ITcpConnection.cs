using static Alvetro.Utils.AlvetroIO.AlvetroOnline;
using System.Net;

namespace Alvetro.Utils.AlvetroIO
{
    /// <summary>
    /// The connection that closed is passed so one handler can serve many connections.
    /// </summary>
    public delegate void onCloseDel(ITcpConnection con);
    /// <summary>
    /// The sender's endpoint comes with each packet so replies can be addressed.
    /// </summary>
    public delegate void onReadDel(ITcpConnection connection, IPEndPoint remote, onlinePacket pkt);

    public interface ITcpConnection
    {
        event onReadDel onRead;
        event onCloseDel onClose;

        /// <summary>
        /// Tries to create a TCP connection. Returns true if connection is to be created.
        /// </summary>
        bool Connect(IPEndPoint remote);

        /// <summary>
        /// This will block until connection is complete or has failed (beware!!!)
        /// </summary>
        void ConnectTCP(IPEndPoint remote);

        void Close();

        void Close(bool doFlush);

        void Send(string data);

        void SendTo(string data, IPEndPoint remote);

        /// <summary>
        /// Reports the outgoing backlog, for example to wait before Close(true).
        /// </summary>
        int GetSizeOfQueueToSend();

        IPEndPoint GetRemoteEndPoint();

        IPEndPoint GetLocalEndPoint();

        /// <summary>
        /// Tells whether this side started the connection, not whether it is still open.
        /// </summary>
        bool IsOutgoingConnection();
        bool IsOutgoingBinaryConnection();

        searchResult GetTargetResult();

        bool IsConnected();
    }
}
