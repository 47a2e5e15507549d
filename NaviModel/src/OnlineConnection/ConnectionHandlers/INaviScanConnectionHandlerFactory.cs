
/*
 * Builds the DDS or TCP connection handler for a given online connection node.
 */
namespace NaviModel.OnlineConnection.ConnectionHandlers
{
    public interface INaviScanConnectionHandlerFactory
    {
        INaviScanDdsConnectionHandler CreateDdsConnectionHandler(NMOnlineConnection naviScanConnectionNode);

        INaviScanTcpConnectionHandler CreateTcpConnectionHandler(NMOnlineConnection naviScanConnectionNode);
    }
}
