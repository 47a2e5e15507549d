namespace NaviModel.Live_Data.Live_Data_Logger
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading.Tasks;
    using Alvetro.Common.AlertCenter;
    using Alvetro.Common.ESerializer;
    using SelroNor;
    using Alvetro.Utils;
    using Alvetro.Utils.AlvetroIO;

    /// <summary>
    /// Create a TCP logger for logging to a TCP endpoint.
    /// </summary>
    internal class TCPLogger : NetworkLogger
    {
        /// <summary>
        /// Lower bound for the reconnect period. It is also the default when a save has no value.
        /// </summary>
        private const int MIN_RECONNECT_TIME_SECONDS = 10;
        private int MinReconnectTimeSeconds => MIN_RECONNECT_TIME_SECONDS;
        private int reconnectTime_s = MIN_RECONNECT_TIME_SECONDS;
        private readonly object socketLock = new object();

        /// <summary>
        /// Create logger for logging to TCP interface.
        /// </summary>
        /// <param name="ip">Client IP address.</param>
        /// <param name="port">Port on which to make connection.</param>
        public TCPLogger(IPAddress ip, int port)
            : base(ip, port)
        {
            this.protocolName = "TCP";
            // The timer runs for the whole life of the logger and acts only when the state is
            // DO_RECONNECT. CleanUp removes it.
            this.StartReconnectTimer();
        }

        /// <summary>
        /// Create TCP connection to the logging socket.
        /// </summary>
        /// <returns>True if the connection has been created. False if the connection failed.</returns>
        public bool Connect()
        {
            Socket newSocket = null;
            try
            {
                lock (this.socketLock)
                {
                    this.TryCloseExistingConnection();
                    this.socket = null;
                }

                // Only IPv4 is supported. An IPv6 endpoint fails here and leads into the reconnect
                // state.
                newSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                newSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                // Binds to any local address on a port chosen by the system.
                newSocket.Bind(new IPEndPoint(IPAddress.Any, 0));
                newSocket.Connect(this.endpoint);
            }
            catch (Exception)
            {
                this.Alert(AlertAbout.AlertType.Error, "Connect", string.Format("Failed to connect to: {0}:{1}", this.endpoint.Address, this.endpoint.Port));
                this.PrintLogMessage(string.Format("Failed to connect to: {0}:{1}", this.endpoint.Address, this.endpoint.Port), true);
                // The failure is handed to the reconnect timer rather than thrown to the caller.
                lock (this.socketLock)
                {
                    this.SetReconnectState();
                }

                return false;
            }

            this.PrintLogMessage("Successfully connected");
            lock (this.socketLock)
            {
                this.socket = newSocket;
                this.connectionState = CONNECTION_STATE.CONNECTED;
            }
            return true;
        }

        private void StartReconnectTimer()
        {
            // The existing registration is removed first so that this logger is never registered
            // on the timer twice.
            GlobalTimer.removeTimerTarget(this);
            GlobalTimer.addTimerTarget(this.ReconnectTimer_Elapsed, this.reconnectTime_s * 1000);
        }

        /// <summary>
        /// Set TCP connection to be in a state where it should attempt to reconnect.
        /// </summary>
        private void SetReconnectState()
        {
            this.socket = null;
            this.connectionState = CONNECTION_STATE.DO_RECONNECT;
        }

        /// <summary>
        /// Check whether the new value for reconnect time is a valid value, before it is changed.
        /// </summary>
        /// <param name="oldValue">Old reconnect time in seconds.</param>
        /// <param name="newValue">New reconnect time in seconds.</param>
        /// <returns>True indicates that the pre event was permitted; false indicates that it was prevented.</returns>
        private bool ReconnectTimePreChanged(object oldValue, object newValue)
        {
            // The grid passes a boxed int here.
            var reconnectTimeSeconds = (int)newValue;

            if (reconnectTimeSeconds < MIN_RECONNECT_TIME_SECONDS)
            {
                this.PrintLogMessage(string.Format("Reconnect time [{0}] was below allowed amount [{1}]. New reconnect time not set.", reconnectTimeSeconds, this.MinReconnectTimeSeconds), true);
                return false;
            }

            // The field is stored before the timer restarts, because StartReconnectTimer reads it
            // to set the period.
            this.reconnectTime_s = (int)newValue;
            this.StartReconnectTimer();
            return true;
        }

        private void CleanUpTimer()
        {
            GlobalTimer.removeTimerTarget(this);
        }

        /// <summary>
        /// Check connection status and reconnect to logging endpoint if logger is in reconnect state.
        /// </summary>
        private void ReconnectTimer_Elapsed()
        {
            // The RECONNECTING state blocks further attempts while one is still running. Connect
            // later sets either CONNECTED or DO_RECONNECT.
            if (this.connectionState == CONNECTION_STATE.DO_RECONNECT)
            {
                this.PrintLogMessage("Trying to reconnect", true);
                this.connectionState = CONNECTION_STATE.RECONNECTING;

                // Runs off the timer callback, because Connect blocks until the connection
                // succeeds or fails.
                Task.Run(() => this.Connect());
            }
        }

        /// <summary>
        /// Clean up all resources to prevent mem leaks.
        /// </summary>
        protected override void CleanUp()
        {
            base.CleanUp();
            this.CleanUpTimer();
        }

        /// <summary>
        /// Set information about the state of the logger.
        /// </summary>
        /// <param name="tni">Tree node information object.</param>
        public override void GetTreeNodeInfo(TreeNodeInfo tni)
        {
            base.GetTreeNodeInfo(tni);

            if (this.socket?.Connected ?? false)
            {
                tni.status_bulps.Add(StatusBulbs.Type.OK, "TCP logger connected");
            }
            else
            {
                tni.status_bulps.Add(StatusBulbs.Type.Error, "TCP logger not connected");
            }
        }

        /// <summary>
        /// Set new log location as described by the URI.
        /// </summary>
        /// <param name="uri">URI describing the new endpoint.</param>
        public override void SetLogLocation(EUri uri)
        {
            try
            {
                var ip = System.Net.IPAddress.Parse(uri.Host);
                int port = uri.Port;

                this.endpoint = new IPEndPoint(ip, port);
                _ = this.Connect();
            }
            catch (Exception ex)
            {
                this.SetLogLocationFailed();
                this.Close();
            }
        }

        /// <summary>
        /// Send the text to the logging endpoint.
        /// </summary>
        /// <param name="text">Text to be logged.</param>
        protected override void Log(string text)
        {
            var activeSocket = this.socket;
            try
            {
                // While there is no connection, records are dropped without reporting an error.
                if (activeSocket == null)
                {
                    return;
                }

                if (this.includeChecksum)
                {
                    text = this.InsertChecksum(text);
                }

                var msg = Encoding.ASCII.GetBytes(text);

                // Try to write to location
                activeSocket.Send(msg);
            }
            catch (Exception ex)
            {
                // The pause and resume around the reconnect setup keep the worker going. Resume
                // also resets startOfLog. Because WriteFailed is not called, logging is not
                // stopped by the error flag.
                this.PauseLogging();
                this.Alert(AlertAbout.AlertType.Error, "Logging", "Error encountered while logging");
                this.PrintLogMessage("Error encountered while logging", true);
                lock (this.socketLock)
                {
                    if (this.socket == activeSocket)
                    {
                        this.TryCloseExistingConnection();
                        this.SetReconnectState();
                    }
                }

                this.ResumeLogging();
            }
        }

        /// <summary>
        /// Get dynamic grid to be used when configuring the logger.
        /// </summary>
        /// <param name="dgc">Dynamic grid context object.</param>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            this.SetClientObject(dgc, this);

            dgc.addCategory(this.protocolName + " logger");

            var reconnectInterval = (dynamicEntry)dgc.addInt("Reconnect interval", nameof(this.reconnectTime_s), "s", 1, "Seconds between each attempt at reconnecting");
            reconnectInterval.onPreChanged += new dynamicEntry.onPreChangedDel(this.ReconnectTimePreChanged);

            ((dynamicEntry)dgc.addInt("Minimum reconnect time", nameof(this.MinReconnectTimeSeconds), "s", 1, "The minimum amount of seconds the reconnect time can be set to")).setReadOnly(true);

            this.RestoreClientObject(dgc);
        }

        /// <summary>
        /// Serialize relevant properties within this object through the serializer object.
        /// </summary>
        /// <param name="ser">Serializer object to do the serializing.</param>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);

            // Saved values are loaded without checking them against the minimum.
            ser.SerializeInt(ref this.reconnectTime_s, "ReconnectTimeSeconds", MIN_RECONNECT_TIME_SECONDS);
        }
    }
}
