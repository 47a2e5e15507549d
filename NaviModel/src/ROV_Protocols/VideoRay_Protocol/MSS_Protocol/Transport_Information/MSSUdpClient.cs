using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol.Messages;

namespace NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol.Transport_Information
{
    /// <summary>
    /// MSS over UDP: bound to the local address and port given at construction, sending each
    /// package (MSSUtility.GetBytes) to the remote end given to Initialize, and raising every
    /// package MSSParser finds in the datagrams received.
    /// </summary>
    internal class MSSUdpClient : IMSSClient
    {
        public event MessageReceivedDelegate OnMessageReceived;
        public event ConnectedDelegate OnConnected;

        public bool Connected { get; private set; }

        private readonly IPEndPoint localEndPoint;
        private IPEndPoint remoteEndPoint;
        private UdpClient udpClient;

        public MSSUdpClient(string localIP, int localPort)
        {
            localEndPoint = new IPEndPoint(IPAddress.Parse(localIP), localPort);
        }

        public void Initialize(string remoteIP, int remoteport)
        {
            remoteEndPoint = new IPEndPoint(IPAddress.Parse(remoteIP), remoteport);
        }

        /// <summary>
        /// A failed bind (address not on this machine, port taken) leaves the client not connected.
        /// </summary>
        public void Connect()
        {
            if (Connected)
                return;
            try
            {
                udpClient = new UdpClient(localEndPoint);
            }
            catch (SocketException)
            {
                return;
            }
            Connected = true;
            UdpClient client = udpClient;
            Task.Run(() => ReceiveLoop(client));
            OnConnected?.Invoke();
        }

        public void Send(IMSSPackage package)
        {
            if (!Connected || remoteEndPoint == null)
                return;
            byte[] bytes = MSSUtility.GetBytes(package);
            udpClient.Send(bytes, bytes.Length, remoteEndPoint);
        }

        public void Close()
        {
            Connected = false;
            udpClient?.Close();
            udpClient = null;
        }

        private void ReceiveLoop(UdpClient client)
        {
            IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
            while (Connected && client == udpClient)
            {
                byte[] data;
                try
                {
                    data = client.Receive(ref from);
                }
                catch (Exception)
                {
                    return;
                }
                // The parser gives one package per call and keeps the rest queued.
                while (MSSParser.TryParse(data, out IMSSPackage package))
                {
                    OnMessageReceived?.Invoke(package);
                    data = new byte[0];
                }
            }
        }
    }
}
