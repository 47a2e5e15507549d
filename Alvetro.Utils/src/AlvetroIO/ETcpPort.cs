/*
 * A TCP client port for one remote endpoint that reads through a chain of asynchronous receives
 * and raises events for incoming data, socket errors and connection state. Open connects
 * synchronously through Connect, while BeginOpen starts an asynchronous connect that finishes in
 * ConnectCallback. After a connect succeeds, WaitForData arms a single BeginReceive, and
 * OnDataReceived re-arms it after each completion. A SocketException while receiving or finishing
 * an asynchronous connect clears m_socClient and, if auto-reconnect is on, starts a repeating
 * timer that calls Connect until it succeeds. Close sets _keepClosed, Open and BeginOpen clear it
 * under _socketOpenCloseLock, and while it is set every connect attempt and the timer stop.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Timers;
using System.Runtime.InteropServices;
using Timer = System.Timers.Timer;

namespace Alvetro.Utils.AlvetroIO
{
    public partial class ETcpPort : ITCPPort, IDisposable
    {
        #region Private fields
        /// <summary>
        /// Tick count at the Unix epoch. Subtracting it from DateTime.UtcNow.Ticks and dividing by
        /// TicksPerMillisecond gives the receive timestamp in milliseconds since that epoch.
        /// </summary>
        const long _Ticks1970 = 621355968000000000;
        private IAsyncResult m_asynResult;
        /// <summary>
        /// Created on the first call to WaitForData and reused for every later receive.
        /// </summary>
        private AsyncCallback pfnCallBack;

        private IPEndPoint _RemoteEndPoint;

        private bool _autoReconnect;
        /// <summary>
        /// A System.Timers.Timer keeps AutoReset on, so it fires on each interval until Stop is
        /// called on success, in Close, or by its own handler. Its ticks run on thread-pool
        /// threads.
        /// </summary>
        private Timer _ReconnectTimer;
        /// <summary>
        /// When true, new sockets get TCP keep-alive, and a zero-byte read goes through Close and a
        /// reopen instead of a direct socket close.
        /// </summary>
        private bool _activeConnectionCheck;
        private bool _repeatReconnectEvent;

        /// <summary>
        /// Null means there is no socket. Every failure path sets it to null, and a timer tick
        /// attempts a connect only while it is null.
        /// </summary>
        private Socket m_socClient;
       /// <summary>
       /// One buffer is shared by all receives, so at most 8192 bytes arrive per PortDataReceived
       /// call. OnDataReceived copies the bytes out before it re-arms the receive.
       /// </summary>
       private byte[] m_DataBuffer = new byte[8192];

        private bool _keepClosed;
        /// <summary>
        /// Guards _keepClosed and socket creation and teardown, so Close cannot interleave with the
        /// setup in Connect or BeginConnect.
        /// </summary>
        private readonly object _socketOpenCloseLock = new object();

        #endregion

        #region Public fields

        public event TCPPortDataReceivedEventHandler PortDataReceived;
        public event TCPPortExceptionEventHandler PortException;
        public event TCPPortConnectionStateEventHandler PortStateChanged;
        #endregion

        public ETcpPort(string ipAdr, int port, bool autoReconnect, bool activeConnectionCheck = false)
        {
            // IPAddress.Parse throws FormatException on an unparsable string. Sockets are created
            // as InterNetwork, so only an IPv4 address can be connected.
            _RemoteEndPoint = new IPEndPoint(IPAddress.Parse(ipAdr), port);

            _autoReconnect = autoReconnect;
            // Retries every 5 s; the IPEndPoint overload below uses 10 s. Nothing starts the timer
            // until a failure occurs.
            _ReconnectTimer = new Timer(5000);
            _ReconnectTimer.Elapsed += _ReconnectTimer_Elapsed;

            _activeConnectionCheck = activeConnectionCheck;
        }

        public ETcpPort(IPEndPoint remoteEndPoint, bool autoReconnect, bool activeConnectionCheck = false)
        {
            _RemoteEndPoint = remoteEndPoint;

            _autoReconnect = autoReconnect;
            _ReconnectTimer = new Timer(10000);
            _ReconnectTimer.Elapsed += _ReconnectTimer_Elapsed;

            _activeConnectionCheck = activeConnectionCheck;
        }

        public ETcpPort(IPEndPoint remoteEndPoint, uint reconnectInterval_ms, bool autoReconnect, bool activeConnectionCheck = false, bool repeatReconnectEvent=false)
        {
            _RemoteEndPoint = remoteEndPoint;

            _autoReconnect = autoReconnect;
            // The interval is in milliseconds, so passing 2000 retries every 2 s. The Timer
            // constructor rejects an interval of zero.
            _ReconnectTimer = new Timer(reconnectInterval_ms);
            _ReconnectTimer.Elapsed += _ReconnectTimer_Elapsed;

            _activeConnectionCheck = activeConnectionCheck;
            _repeatReconnectEvent = repeatReconnectEvent;
        }

        ~ETcpPort()
        {
            // Passing false skips Close, so no socket work or events run on the finalizer thread.
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        protected void Dispose(bool disposing)
        {
            // Close raises PortStateChanged, so Dispose can raise Disconnected to listeners.
            if (disposing)
                this.Close();
        }

        public bool Open()
        {
            lock (_socketOpenCloseLock)
            {
                // Clearing the flag lets a port that was closed earlier reopen; Connect refuses to
                // run while it is set.
                _keepClosed = false;
            }
            // Blocks until the connect ends, and returns false after a SocketException, which is
            // already reported through PortException.
            return this.Connect();
        }

        public bool BeginOpen()
        {
            lock (_socketOpenCloseLock)
            {
                _keepClosed = false;
            }
            // True means only that the attempt has started; success or failure is reported later
            // in ConnectCallback.
            return BeginConnect();
        }

        public bool ChangeRemote(IPEndPoint remoteEndPoint)
        {
            // Close always returns true, so the result depends on BeginOpen. Close sets
            // _keepClosed and BeginOpen clears it again.
            bool result = Close();

            _RemoteEndPoint = remoteEndPoint;

            return result && BeginOpen();
        }



        private static readonly byte[] buffer = new byte[0];
        public bool Write(byte[] data)
        {
            try {
                if (m_socClient != null)
                {
                    // A blocking send of the whole array. A SocketException here raises
                    // PortException, drops the socket and starts the reconnect timer.
                    m_socClient.Send(data);
                }
                else
                {
                    return false;
                }
            } catch (ObjectDisposedException)
            {
                Debugger.Log(0, "1", "ETcpPort.Write(): Socket has been closed\n");
                m_socClient = null;
            } catch (SocketException se)
            {
                if (PortException != null)
                    PortException(this, se);
                m_socClient = null;
                StartReconnectTimer();
                return false;
            }


            return true;
        }

        /// <summary>
        /// Sends the first bytesPending bytes of data and returns the count that Socket.Send
        /// reports. It returns 0 when there is no socket or after a caught exception.
        /// </summary>
        public int OnSendData(long timestamp, byte[] data, int bytesPending)
        {
            try
            {
                if (m_socClient != null)
                {                    
                    return m_socClient.Send(data, bytesPending, SocketFlags.None);
                }
            }
            catch (ObjectDisposedException)
            {
                Debugger.Log(0, "1", "ETcpPort.OnSendData(): Socket has been closed\n");
                m_socClient = null;
            }
            catch (SocketException se)
            {
                if (PortException != null)
                    PortException(this, se);
                m_socClient = null;
                StartReconnectTimer();
            }

            return 0;
        }

        public bool Close()
        {
            // Stays true whenever a socket object exists, even one whose asynchronous connect is
            // still pending, so Disconnected is raised for that socket too.
            bool wasConnected = true;
            try
            {
                lock (_socketOpenCloseLock)
                {
                    // A timer tick that is already running will see _keepClosed inside Connect and
                    // return false.
                    _ReconnectTimer.Stop();
                    _keepClosed = true;
                    if (m_socClient != null)
                    {
                        SetKeepAlive(false);
                        // Every socket created here is bound before it connects. Shutdown on a
                        // socket whose connect never completed throws a SocketException, which is
                        // caught below.
                        if (m_socClient.IsBound)
                        {
                            Debugger.Log(0, "1", "ETcpPort.Close(): shutting down\n");
                            m_socClient.Shutdown(SocketShutdown.Both);
                        }
                        Debugger.Log(0, "1", "ETcpPort.Close(): closing\n");
                        m_socClient.Close();
                    }
                    else
                    {
                        wasConnected = false;
                    }
                }
            }
            catch (SocketException)
            {
                Debugger.Log(0, "1", "ETcpPort.Close(): Socket not connected?\n");
            }
            catch (ObjectDisposedException)
            {
                Debugger.Log(0, "1", "ETcpPort.Close(): Socket has already been closed\n");
            }

            // Cleared on every path, including after a caught exception.
            m_socClient = null;

            if (wasConnected && PortStateChanged != null)
            {
                Debugger.Log(0, "1", "ETcpPort.Close(): Socket disconnected\n");
                PortStateChanged(TCPConState.Disconnected);
            }

            return true;
        }

        public bool Connected
        {
            get
            {
                // Socket.Connected reflects the last operation, so a peer that has silently gone
                // stays true until a send or receive fails.
                return m_socClient != null && m_socClient.Connected;
            }
        }

        /// <summary>
        /// Each tick checks whether the port should stay closed. Otherwise it attempts a blocking
        /// connect, and the timer keeps firing until one succeeds.
        /// </summary>
        private void _ReconnectTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (_socketOpenCloseLock)
            {
                if (_keepClosed || !_autoReconnect)
                {
                    _ReconnectTimer.Stop();
                    return;
                }
            }

            if (_repeatReconnectEvent && PortStateChanged!=null)
            {
                PortStateChanged(TCPConState.Reconnecting);
            }

            Trace.WriteLine("Trying to connect...");
            // A non-null socket, such as one from a pending BeginOpen, skips the attempt and
            // leaves the timer running. Because the timer repeats, another tick can start while
            // Connect is still blocking.
            if (m_socClient == null && Connect()) {
                _ReconnectTimer.Stop();
                Trace.WriteLine("Connect success...");
            }
            else
            { 
                Trace.WriteLine("Connect failed...");
            }
        }

        private void WaitForData()
        {
            try
            {
                if (pfnCallBack == null)
                {
                    pfnCallBack = new AsyncCallback(OnDataReceived);
                }
                if (m_socClient != null)
                {
                    // The socket itself is the async state, so OnDataReceived can tell a
                    // completion from a socket that has since been replaced. BeginReceive may
                    // complete synchronously on this thread.
                    m_asynResult = m_socClient.BeginReceive(m_DataBuffer, 0, m_DataBuffer.Length, SocketFlags.None, pfnCallBack, m_socClient);
                }
            }
            catch (ObjectDisposedException)
            {
                Debugger.Log(0, "1", "WaitForData: Socket has been closed\n");
                m_socClient = null;
            }
            catch (SocketException se)
            {
                if (PortException != null)
                    PortException(this, se);
                m_socClient = null;
                StartReconnectTimer();
            }
        }

        private void OnDataReceived(IAsyncResult asyn)
        {
            try
            {
                int iRx = 0;
                // A completion for a replaced socket, or one that arrives after Close set the
                // field to null, is dropped without EndReceive and without re-arming.
                if (m_socClient!=null && ReferenceEquals(asyn.AsyncState, m_socClient))
                {
                    iRx = m_socClient.EndReceive(asyn);
                    if (iRx > 0)
                    {
                        byte[] data = new byte[iRx];
                        Array.Copy(m_DataBuffer, data, iRx);
                        // If UtcNow.Ticks exceeds the constant by 15,000,000, the timestamp is
                        // 15,000,000 / 10,000 = 1500 ms.
                        long Timestamp = (DateTime.UtcNow.Ticks - _Ticks1970) / TimeSpan.TicksPerMillisecond;
                        if (PortDataReceived != null) 
                        { 
                            // Listeners get their own array of exactly iRx bytes. The next receive
                            // is armed only after the handlers return, so a slow handler delays
                            // reading.
                            PortDataReceived(Timestamp, data,_RemoteEndPoint);
                        }
                    }
                    else if (!_activeConnectionCheck)
                    {
                        // A zero-byte read: the remote closed the link (under Mono also a reset). Re-arming the
                        // receive would complete at once again; it goes the way of a failed receive instead.
                        m_socClient.Close();
                        // The catch below raises PortException and Reconnecting and starts the
                        // timer. With auto-reconnect off, the port stays down with m_socClient
                        // null.
                        throw new SocketException((int)SocketError.ConnectionReset);
                    }

                    // Reached only when _activeConnectionCheck is true, because the branch above
                    // has already thrown. Close sets _keepClosed and raises Disconnected; clearing
                    // the flag afterward lets the timer started in the catch reconnect.
                    if (iRx == 0)
                    {
                        // A zero-byte receive means the peer closed the connection.
                        Close();
                        lock (_socketOpenCloseLock) {
                            _keepClosed = false;
                        }
                        throw new SocketException(10053);
                    }

                    // Re-arm the receive after every completion that delivered data, so exactly
                    // one receive is pending while the socket is non-null.
                    WaitForData();
                }
                
            }
            catch (ObjectDisposedException)
            {
                Debugger.Log(0, "1", "OnDataReceived: Socket has been closed\n");
                m_socClient = null;
            }
            catch (SocketException se)
            {
                // Reconnecting is raised even when auto-reconnect is off, in which case no retry
                // follows.
                if (PortException != null)
                    PortException(this, se);
                if (PortStateChanged != null)
                {
                    PortStateChanged(TCPConState.Reconnecting);
                }
                m_socClient = null;
                StartReconnectTimer();
            }
            catch (Exception)
            {
                // Any other exception, including one thrown by a PortDataReceived handler, ends
                // the receive chain. The socket is cleared with no event and no reconnect timer.
                Debugger.Log(0, "1", "OnDataReceived: Socket has been bad\n");
                m_socClient = null;
            }
        }

        private void StartReconnectTimer()
        {
            if (_autoReconnect)
            {
                // Starting a timer that is already running has no further effect.
                _ReconnectTimer.Start();
            }
        }

        private bool Connect()
        {
            try
            {
                // Socket.Connect blocks while the lock is held, so a Close on another thread waits
                // until the attempt ends.
                lock (_socketOpenCloseLock)
                {
                    if (_keepClosed)
                    {
                        return false;
                    }

                    m_socClient = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    m_socClient.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    // Binding to port 0 lets the OS choose an ephemeral local port.
                    m_socClient.Bind(new IPEndPoint(IPAddress.Any, 0));

                    if (_activeConnectionCheck)
                    {
                        this.SetKeepAlive(true);
                    }

                    m_socClient.Connect(_RemoteEndPoint);
                }

                // The receive is armed before listeners hear Connected.
                this.WaitForData();
                if (PortStateChanged != null)
                {
                    PortStateChanged(TCPConState.Connected);
                }

            }
            catch (SocketException se)
            {
                if (PortException != null)
                    PortException(this, se);
                m_socClient = null;
                return false;
            }

            return true;
        }

        // from http://stackoverflow.com/a/19081813
        protected void SetKeepAlive(bool active, uint timeBeforeFirst_ms = 5000, uint interval_ms = 5000)
        {
            // The size is 4, so the array is 12 bytes: the on/off flag, the idle time before the
            // first probe, and the probe interval, in the tcp_keepalive layout that
            // KeepAliveValues expects. The defaults give 1, 5000 and 5000.
            int size = Marshal.SizeOf<uint>(default(uint));
            byte[] keepAlive = new byte[size * 3];

            Buffer.BlockCopy(BitConverter.GetBytes(active ? (uint)1 : 0), 0, keepAlive, 0, size);
            Buffer.BlockCopy(BitConverter.GetBytes(timeBeforeFirst_ms), 0, keepAlive, size, size);
            Buffer.BlockCopy(BitConverter.GetBytes(interval_ms), 0, keepAlive, size * 2, size);

            // Callers invoke this only when m_socClient is non-null.
            m_socClient.IOControl(IOControlCode.KeepAliveValues, keepAlive, null);
        }

        private bool BeginConnect()
        {
            try
            {
                lock (_socketOpenCloseLock)
                {
                    if (_keepClosed)
                    {
                        return false;
                    }

                    m_socClient = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    m_socClient.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    m_socClient.Bind(new IPEndPoint(IPAddress.Any, 0));

                    if (_activeConnectionCheck)
                    {
                        this.SetKeepAlive(true);
                    }

                    // No state is passed, so ConnectCallback works on whatever m_socClient holds
                    // when the connect completes.
                    m_socClient.BeginConnect(_RemoteEndPoint, new AsyncCallback(ConnectCallback), null);
                }
            }
            catch (SocketException se)
            {
                if (PortException != null)
                    PortException(this, se);
                m_socClient = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// On success, arms the receive and then raises Connected. On a SocketException, raises
        /// PortException and Reconnecting, clears the socket and starts the timer.
        /// </summary>
        private void ConnectCallback(IAsyncResult result)
        {
            try
            {
                if (m_socClient != null)
                {
                    // If Close disposed the socket first, EndConnect throws
                    // ObjectDisposedException, which is caught below without starting a reconnect.
                    m_socClient.EndConnect(result);

                    this.WaitForData();
                    if (PortStateChanged != null)
                    {
                        PortStateChanged(TCPConState.Connected);
                    }
                }

            }
            catch (ObjectDisposedException)
            {
                Debugger.Log(0, "1", "beginconnect: Socket has been closed\n");
                m_socClient = null;
            }
            catch (SocketException se)
            {
                if (PortException != null)
                    PortException(this, se);
                if (PortStateChanged != null)
                {
                    PortStateChanged(TCPConState.Reconnecting);
                }
                m_socClient = null;
                StartReconnectTimer();
            }
        }
    }
}
