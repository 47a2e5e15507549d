/*
 * Reports whether a TCP connection to ip:port can be opened within about one second. The
 * connection is disposed right after, and any error counts as unreachable.
 */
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
                    IAsyncResult connectResult = tcpClient.BeginConnect(ip, port, null, null);
                    // This wait is what bounds the connect. SendTimeout and ReceiveTimeout don't
                    // apply to connecting.
                    if (!connectResult.AsyncWaitHandle.WaitOne(1000))
                    {
                        return false;
                    }
                    // Throws if the connect failed, for example when it is refused. The catch
                    // turns that into false.
                    tcpClient.EndConnect(connectResult);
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
