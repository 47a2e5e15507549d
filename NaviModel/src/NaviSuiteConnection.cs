using System.Linq;
using SelroNor;
using NaviSuiteCommunication;

namespace NaviModel
{
    /// <summary>
    /// Chooses the status icon names for the navigation and acquisition links.
    /// </summary>
    public static class NaviSuiteConnection
    {
        /// <summary>
        /// hasConnection says whether any link is configured; isConnected is only meaningful when
        /// hasConnection is true.
        /// </summary>
        public struct ConnectionStatus
        {
            public bool hasConnection;
            public bool isConnected;
        }

        /// <summary>
        /// Gets if NMClient has a NaviPac connection.
        /// </summary>
        /// <returns></returns>
        public static bool HasNaviPacConnection()
        {
            // Having a NaviPac node in the model counts as having a connection, whether or not it
            // is connected.
            return GlobalSingleton.DataModel.getSelectable<NaviPacConnectionNode>() != null;
        }

        /// <summary>
        /// Gets the NaviSuite connection icon name.
        /// </summary>
        /// <returns>The icon name.</returns>
        public static string GetNaviSuiteConnectionIcon()
        {
            // Grey means nothing configured, green means all connected, red means at least one
            // link is down.
            string iconName = "status_grey";
            ConnectionStatus con = GetConnectionStatus();
            if (con.hasConnection == true)
            {
                if (con.isConnected == true)
                {
                    iconName = "status_green";
                }
                else
                {
                    iconName = "status_red";
                }
            }

            return iconName;
        }

        /// <summary>
        /// isConnected starts as true and each configured link is ANDed in, so with no links it
        /// stays true and hasConnection is false.
        /// </summary>
        public static ConnectionStatus GetConnectionStatus()
        {
            ConnectionStatus result = new ConnectionStatus()
            {
                hasConnection = false,
                isConnected = true
            };

            //
            // Naipac connection status
            //
            DataModel dataModel = GlobalSingleton.DataModel;
            // The data model may be null here, and the null-conditional call then yields null,
            // leaving no connection.
            NaviPacConnectionNode pacCon = dataModel?.getSelectable<NaviPacConnectionNode>();
            if (pacCon != null)
            {
                result.hasConnection = true;
                result.isConnected &= (pacCon.ConnectionStatus == NaviSuiteComSocketEventKind.Connected);
            }

            //
            // NaviScan connection status
            //
            EOnline onlineCons = dataModel?.getSelectable<EOnline>();
            // Without an online manager the NaviPac result alone is returned.
            if (onlineCons == null)
            {
                return result;
            }

            var naviScanConnections = onlineCons?.m_Children.OfType<NaviModel.OnlineConnection.NMOnlineConnection>().Where(x => x.hasNaviScanConnection()).ToList();

            if (naviScanConnections.Any())
            {
                result.hasConnection = true;
                result.isConnected &= naviScanConnections.All(x => x.isNaviScanConnected());
            }

            //
            // Final pass for status of connection
            //
            if (result.isConnected)
            {
                // Only reached when every link is connected; any NaviScan status bulb of ERROR
                // also turns the result false.
                result.isConnected &= naviScanConnections.All(x => x.GetNaviScanStatus() != SelroNor.StatusBulbs.Type.ERROR);
            }

            return result;
        }

        /// <summary>
        /// Gets the NaviSuite logging icon name.
        /// </summary>
        /// <returns>The icon name.</returns>
        public static string GetNaviSuiteLoggingIcon()
        {
            // Same colour scheme as the connection icon, but green needs every configured link
            // logging.
            string iconName = "status_grey";
            bool hasConnection = false;
            bool isLogging = true; // true to make logic easier, when looping through dialogs in NMOnlineConnections AND-ing them together

            DataModel dataModel = GlobalSingleton.DataModel;
            if (dataModel == null)
            {
                return iconName;
            }

            //
            // Naipac connection status
            //
            NaviPacConnectionNode pacCon = dataModel.getSelectable<NaviPacConnectionNode>();
            if (pacCon != null)
            {
                hasConnection = true;

                // NOTE, hard coded value '1' for true from Sensors.SensorStatus.Logging. 
                // This hard coding is done in order to reduce compile time only to compile this project (RenriNix)
                bool isThisLogging = false;
                // NaviPac counts as logging only when connected and a last log record exists;
                // otherwise it is false.
                if (pacCon.ConnectionStatus == NaviSuiteComSocketEventKind.Connected && NaviPacConnectionNode.lastLogData != null) // Must be logging and have data to be logging
                {
                    // A status of 1 means logging.
                    isThisLogging = (NaviPacConnectionNode.lastLogData.value.status == 1);
                }

                isLogging &= isThisLogging;
            }

            //
            // NaviScan connection status
            //
            var naviScanConnections = dataModel.GetOnlineManager(true)?.m_Children.OfType<NaviModel.OnlineConnection.NMOnlineConnection>().Where(x => x.hasNaviScanConnection()).ToList();

            // Need to have NaviScan connection to report anything
            if (naviScanConnections != null && naviScanConnections.Any())
            {
                hasConnection = true;

                foreach (NaviModel.OnlineConnection.NMOnlineConnection naviscan in naviScanConnections)
                {
                    // The logging status is represented by dialog id "SECTION255|0" (Sensors.SensorStatus.Logging)
                    SelroNor.Dialog dialog = naviscan.dialog;
                    // A NaviScan connection without a dialog cannot report logging and is counted
                    // as not logging.
                    if (dialog == null)
                    {
                        isLogging = false;
                        continue;
                    }

                    // Specific NaviScan dialog property for checking Naviscan logging status
                    var ns_loggingProperty = dialog.properties.FirstOrDefault(x => x.id == "SECTION255|0") as Dialog.RemoteBool;
                    // A missing property or one of another type counts as not logging.
                    isLogging &= ns_loggingProperty?.val ?? false;
                }

                // Only check if all NaviSuite componets are logging IFF logging
                isLogging &= naviScanConnections.All(x => x.isNaviScanConnected());
            }

            // If something is connected, enable icons and check status
            if (hasConnection)
            {
                if (isLogging)
                {
                    iconName = "status_green";
                }
                else
                {
                    iconName = "status_red";
                }
            }

            return iconName;
        }
    }
}
