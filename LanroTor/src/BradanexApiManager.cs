/*
 * Collects serial numbers of newly connected devices. The wrapper created in the constructor
 * reports each connection, whose serial is appended to serialNumbers and announced through
 * onNewBradanexCamera. The wrapper field is static, so every new manager replaces it. Dispose only
 * clears the list.
 */
using System.Collections.Generic;

namespace LanroTor
{
    public class BradanexApiManager
    {
        private static IBradanexApiControllerWrapper bradanexApi;

        public delegate void BradanexApiInstaceEventHandler(string serialNumber);

        public event BradanexApiInstaceEventHandler onNewBradanexCamera;

        public List<string> serialNumbers = new List<string>();

        public BradanexApiManager()
        {
            bradanexApi = new BradanexApiControllerWrapperMapper(onNewConnectionCallback, onDeviceHealthIssueCallback, ddsDomain: 42, QosProfilePath: "BradanexQos.xml");
        }

        ~BradanexApiManager()
        {
            Dispose();
        }

        private void onNewConnectionCallback(JalriNor.Api.Device device)
        {
            // List allows duplicates, so a repeated connection report adds the same serial again.
            serialNumbers.Add(device.serialId);
            onNewBradanexCamera?.Invoke(device.serialId);
        }

        private void onDeviceHealthIssueCallback(JalriNor.Api.Device device)
        {
        }


        public void Dispose()
        {
            serialNumbers.Clear();
        }
    }
}
