/*
 * Sends datagrams to a configured host and port and receives incoming ones through a background
 * polling thread that raises events. Open creates a UdpClient bound to the port and hands it to a
 * PortThread. The port listens to that thread's data and error events and raises them again as its
 * own events. Close clears the thread's run flag and waits up to one second for it to exit, then
 * closes the client. Write and OnSendData rely on the client that Open creates.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Linq;

namespace Alvetro.Utils.AlvetroIO
{
    public class EUDPPort : IPort
    {
        bool _bOpen;
        UdpClient _UdpClient;
        PortThread _PortThread;
        Thread _ThreadRunner;
        string _sHost;
        int _nPort;

        public event PortDataEventHandler PortDataReceived;
        public event PortExceptionEventHandler PortException;

        public bool IsOpen
        {
            get{ return _bOpen; }
            set{ _bOpen = value; }
        }

        public string Host
        {
            set { _sHost = value; }
            get { return _sHost; }
        }

        public int Port
        {
            set { _nPort = value; }
            get { return _nPort; }
        }

        /// <summary>
        /// Contructor for a new udp port
        /// </summary>
        /// <param name="sHost"></param>
        /// <param name="nPort"></param>
        public EUDPPort(string sHost, int nPort)
        {
            _sHost = sHost;
            _nPort = nPort;
        }

        /// <summary>
        /// Sends bytes to the remote endpooint.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool Write(byte[] data)
        {
            try
            {
                // Any failure is swallowed and reported as false, including a null client before
                // Open or after Close.
                _UdpClient.Send(data, data.Length, _sHost, _nPort);
            }
            catch
            {
                return false;
            }

            return true;
        }

        void OnDataFromThread(long timestamp, byte[] data)
        {
            //Raise the event handler
            if (PortDataReceived != null)
                PortDataReceived(timestamp, data);
        }
        /// <summary>
        /// The sender passed on is the PortThread, not this port.
        /// </summary>
        void OnErrorFromThread(object sender, SocketException e)
        {
            if (PortException != null)
                PortException(sender, e);
        }

        /// <summary>
        /// (Demonstration) Simulates a received udp packet
        /// </summary>
        /// <param name="data"></param>
        public void Simulate(long time, byte[] data)
        {
            // Raises the same event as real traffic, without touching any socket, so it works
            // whether or not the port is open.
            if (PortDataReceived != null)
                PortDataReceived(time, data);
        }

        /// <summary>
        /// Starts udpclient reader thread.
        /// </summary>
        /// <returns></returns>
        public bool Open()
        {
            try
            {
                //Attempt to open the port
                _UdpClient = new UdpClient();
                _UdpClient.EnableBroadcast = true;

                // ReuseAddress is set before Bind so other sockets on the machine can bind the
                // same port number.
                _UdpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);

                // Binds to every local address (0) on _nPort, which is also the destination port
                // used by Write, so the local and remote port numbers are the same.
                _UdpClient.Client.Bind(new IPEndPoint(0, _nPort));

                //Create the port thread
                _PortThread = new PortThread(ref _UdpClient, _sHost);
                _PortThread.PortDataReceived += OnDataFromThread;
                _PortThread.PortException += OnErrorFromThread;
                ThreadStart ts = new ThreadStart(_PortThread.ThreadProc);

                //Create a thread to run the port in
                _ThreadRunner = new Thread(ts);
                _ThreadRunner.Start();
            }
            catch (SocketException ex)
            {
                //The port could not be created
                if (PortException != null)
                    PortException(this, ex);
                // Returns before _bOpen is set, so IsOpen keeps its previous value after a failed
                // open.
                return false;
            }

            _bOpen = true;		

            return true;
        }

        /// <summary>
        /// Closes the udpclient.
        /// </summary>
        /// <returns></returns>
        public bool Close()
        {
            //Ensure that thread is created
            if (_ThreadRunner != null && _PortThread != null)
            {
                //Send the stop signal to the port
                _PortThread.Run = false;

                //Wait for the thread to stop
                _ThreadRunner.Join(1000);
            }

            //Close the port (if open)
            if (_UdpClient != null)
            {
                // The thread is stopped before this point because its loop calls Available and
                // Receive on this same client, and it catches only SocketException.
                _UdpClient.Close();
                _UdpClient = null;
            }

            // Thread stopped, set to null
            _PortThread = null;
            
            _bOpen = false;  // Custom flag

            return true;
        }

        /// <summary>
        /// Sends only the first bytesPending bytes of data and returns the count the client reports
        /// as sent. It returns 0 when the client is null or the send throws. A disposed client is
        /// reported with a null exception.
        /// </summary>
        public int OnSendData(long timestamp, byte[] data, int bytesPending)
        {
            try
            {
                if (_UdpClient != null)
                    return _UdpClient.Send(data, bytesPending, _sHost, _nPort);
            }
            catch (ObjectDisposedException)
            {
                if (PortException != null)
                    PortException(this, null);
            }
            catch (SocketException ex)
            {
                if (PortException != null)
                    PortException(this, ex);
            }

            return 0;
        }

        private class PortThread
        {
            const long _Ticks1970 = 621355968000000000L;
            UdpClient _UdpClient;
            bool _bRun;
            IPAddress _sHostAddress;

            public event PortDataEventHandler PortDataReceived;
            public event PortExceptionEventHandler PortException;

            public bool Run
            {
                set { _bRun = value; }
                get { return _bRun; }
            }
            public PortThread(ref UdpClient udpclient, string sHost)
            {
                _UdpClient = udpclient;
                _bRun = true;
                // A host that does not parse as an IP address, such as a DNS name, falls back to
                // IPAddress.Any. The address only seeds the endpoint passed to Receive.
                if (!IPAddress.TryParse(sHost, out _sHostAddress))
                    _sHostAddress = IPAddress.Any;
            }

            public void ThreadProc()
            {
                byte[] data = null;
                long timestamp = 0;
                IPEndPoint localEP = new IPEndPoint(_sHostAddress, 0);

                while (_bRun)
                {
                    // Polling Available keeps the loop from blocking in Receive, so a cleared Run
                    // flag is seen within about one 10 ms sleep.
                    if (_UdpClient.Available > 0)  // If Udp data is available
                    {
                        try
                        {
                            // Receive overwrites localEP with the sender's endpoint, and that
                            // endpoint is not forwarded with the event.
                            data = _UdpClient.Receive(ref localEP); // Get it
                            // DateTime ticks are 100 ns units, so subtracting the Unix-epoch tick
                            // count and dividing by 10000 gives milliseconds; for example, 25,000
                            // ticks past the epoch yields 2 ms.
                            timestamp = (DateTime.UtcNow.Ticks - _Ticks1970) / 10000;

                            // Raise the port data received event
                            if (PortDataReceived != null)
                                PortDataReceived(timestamp, data);
                        }
                        catch (SocketException ex)
                        {
                            // Raise the port error event
                            if (PortException != null)
                                PortException(this, ex);
                        }
                    }
                    else
                        Thread.Sleep(10);
                }
            }
        }
    }
}
