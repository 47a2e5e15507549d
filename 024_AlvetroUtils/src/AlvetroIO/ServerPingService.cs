using System;
using System.Net;
using System.Net.Sockets;

namespace Alvetro.Utils.AlvetroIO
{
    public class ServerPingService : IServerPingService
    {
        public bool PingHost(IPAddress ip, int port)
        {
            try
            {
                using (TcpClient tcpClient = new TcpClient() {
                    SendTimeout = 1000,
                    ReceiveTimeout = 1000
                })
                {
                    tcpClient.Connect(ip, port);
                }
                return true;
            }
            catch(Exception)
            {
                return false;
            }
        }
    }
}
