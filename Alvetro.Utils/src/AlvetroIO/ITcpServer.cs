/*
 * Declares connect and disconnect events for a TCP server. Both handlers receive only the remote
 * endpoint, so subscribers tell clients apart by address and port.
 */
using System.Net;

namespace Alvetro.Utils.AlvetroIO
{
    public delegate void TCPServerConnectedEventHandler(System.Net.IPEndPoint remoteEndPoint);
    public delegate void TCPServerDisconnectedEventHandler(System.Net.IPEndPoint remoteEndPoint);

    internal interface ITcpServer
    {
        event TCPServerConnectedEventHandler ClientConnected;
        event TCPServerDisconnectedEventHandler ClientDisconnected;
    }
}
