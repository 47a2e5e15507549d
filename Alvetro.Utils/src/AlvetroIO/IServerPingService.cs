/*
 * Declares a ping check against an IP address and port, returning a bool.
 */
using System.Net;
namespace Alvetro.Utils.AlvetroIO
{
    public interface IServerPingService
    {
        bool PingHost(IPAddress ip, int port);
    }
}
