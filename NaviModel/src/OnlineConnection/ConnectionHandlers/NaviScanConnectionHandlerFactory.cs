/*
 * Creates the DDS and TCP connection handlers for a given connection node, drawing shared services
 * from the global singleton wrapper.
 */
using NaviModel.DDS;
using NaviScanCommunication;
using NaviScanCommunication.Instruments;

namespace NaviModel.OnlineConnection.ConnectionHandlers
{
    public class NaviScanConnectionHandlerFactory : INaviScanConnectionHandlerFactory
    {
        private readonly IGlobalSingletonWrapper _globalSingletonWrapper;
        public NaviScanConnectionHandlerFactory(IGlobalSingletonWrapper globalSingletonWrapper)
        {
            _globalSingletonWrapper = globalSingletonWrapper;
        }

        public INaviScanDdsConnectionHandler CreateDdsConnectionHandler(NMOnlineConnection naviScanConnectionNode)
        {
            // Each DDS handler gets its own new controller and mapper, while the live-data handler
            // comes from whatever the wrapper returns at the moment of creation.
            return new NaviScanDdsConnectionHandler(naviScanConnectionNode, new DDSConnectionController(), new NaviScanDDSMapper(), _globalSingletonWrapper.GetLiveDataHandler());
        }

        public INaviScanTcpConnectionHandler CreateTcpConnectionHandler(NMOnlineConnection naviScanConnectionNode)
        {
            return new NaviScanTcpConnectionHandler(naviScanConnectionNode, _globalSingletonWrapper);
        }
    }
}
