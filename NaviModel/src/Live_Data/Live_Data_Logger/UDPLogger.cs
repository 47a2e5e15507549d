namespace NaviModel.Live_Data.Live_Data_Logger
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using Alvetro.Common.AlertCenter;
    using Alvetro.Utils.AlvetroIO;

    /// <summary>
    /// Create a UDP logger for logging to a UDP endpoint.
    /// </summary>
    internal class UDPLogger : NetworkLogger
    {
        /// <summary>
        /// Create logger for logging to UDP interface.
        /// </summary>
        /// <param name="ip">Client IP address.</param>
        /// <param name="port">Port on which to make connection.</param>
        public UDPLogger(IPAddress ip, int port)
            : base(ip, port)
        {
            // The socket exists from construction onward, so Log can send without a connection
            // step.
            this.CreateSocket();
            this.protocolName = "UDP";
        }

        private void CreateSocket(bool startLogging = false)
        {
            this.TryCloseExistingConnection();

            this.socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            this.socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            // Binds to any local address on a port chosen by the system.
            this.socket.Bind(new IPEndPoint(IPAddress.Any, 0));

            if (startLogging)
            {
                this.ResumeLogging();
            }
        }

        /// <summary>
        /// Update the log endpoint location.
        /// </summary>
        /// <param name="uri">URI describing the new endpoint.</param>
        public override void SetLogLocation(EUri uri)
        {
            // Parse errors here reach the caller, because this method has no try block.
            var ip = System.Net.IPAddress.Parse(uri.Host);
            int port = uri.Port;

            this.endpoint = new IPEndPoint(ip, port);
        }

        /// <summary>
        /// Send the text to the logging endpoint.
        /// </summary>
        /// <param name="text">Text to be logged.</param>
        protected override void Log(string text)
        {
            try
            {
                if (this.socket == null)
                {
                    return;
                }

                if (this.includeChecksum)
                {
                    text = this.InsertChecksum(text);
                }

                var msg = Encoding.ASCII.GetBytes(text);
                // UDP sends each record as one datagram to the endpoint and needs no connection.
                this.socket.SendTo(msg, this.endpoint);
            }
            catch (Exception ex)
            {
                this.WriteFailed();
                // Replaces the socket and resumes logging. WriteFailed has already set the error
                // flag, which the worker checks once Log returns.
                this.CreateSocket(startLogging: true);
            }
        }
    }
}
