using System.Net.Sockets;

namespace Alvetro.Utils.AlvetroIO
{
    /// <summary>
    /// One accepted connection of a TCP server, handed to its TcpServiceProvider.
    /// </summary>
    public class ConnectionState
    {
        public Socket Connection;
    }
}
