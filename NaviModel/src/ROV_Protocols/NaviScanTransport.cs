/*
 * Opens a UDP listener on port 2340 on all local addresses as soon as it is constructed. Each
 * datagram is decoded as ASCII and passed to the NSTransportDataHandler. CleanUp unhooks the
 * handler and closes the port.
 */
using Alvetro.Utils.AlvetroIO;
using System;

namespace NaviModel.ROV_Protocols
{
    internal class NaviScanTransport
    {
        private readonly EUDPPort naviScanTransport;
        private NSTransportDataHandler nsDataHandler;

        public NaviScanTransport(NSTransportDataHandler dataHandler)
        {
            nsDataHandler = dataHandler;
            naviScanTransport = new EUDPPort("0.0.0.0", 2340);
            naviScanTransport.PortDataReceived += NaviScanTransport_PortDataReceived;
            naviScanTransport.Open();
        }

        public void CleanUp()
        {
            naviScanTransport.PortDataReceived -= NaviScanTransport_PortDataReceived;
            naviScanTransport?.Close();
        }

        /// <summary>
        /// Errors from decoding or handling are caught so that one bad datagram does not leave the
        /// receive callback. They are logged only in ROV.DebugMode and otherwise dropped silently.
        /// </summary>
        private void NaviScanTransport_PortDataReceived(long timestamp, byte[] data)
        {
            try
            {
                var localMessage = System.Text.Encoding.ASCII.GetString(data);
                nsDataHandler.HandleNSDataString(localMessage);
            }
            catch (Exception e)
            {
                if (ROV.DebugMode)
                    GlobalSingleton.LogError($"[Debug_NSTPDR]\t{e}");
            }
        }
    }
}
