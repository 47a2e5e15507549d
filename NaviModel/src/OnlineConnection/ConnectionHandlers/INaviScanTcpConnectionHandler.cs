/*
 * TCP connection handler: con_onRead takes a packet with its connection and remote endpoint, and
 * AddMessage accepts raw bytes with a payload type. It also disconnects and reports packets per
 * second.
 */
using static NaviScanCommunication.NaviScanPackages;
using System.Net;
using Alvetro.Utils.AlvetroIO;
using static Alvetro.Utils.AlvetroIO.AlvetroOnline;

namespace NaviModel.OnlineConnection.ConnectionHandlers
{
    public interface INaviScanTcpConnectionHandler
    {
        void con_onRead(ITcpConnection con, IPEndPoint remote, onlinePacket pkt);

        void AddMessage(byte[] data, PayloadType type);

        void Disconnect();

        double GetPacketsPerSecond();
    }
}
