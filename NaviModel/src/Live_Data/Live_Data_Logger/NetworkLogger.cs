/*
 * Holds what the TCP and UDP loggers share: the destination endpoint, the socket, a checksum flag
 * and a connection state. The constructor fixes the endpoint, and subclasses replace it in
 * SetLogLocation. Close tears the socket down and resets the state, and CleanUp routes the base
 * logger's cleanup into it. InsertChecksum adds an XOR checksum of the packet text for subclasses
 * to apply before sending. The grid and serializer overrides extend the base settings with the
 * checksum option.
 */
namespace NaviModel.Live_Data.Live_Data_Logger
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using Alvetro.Common.AlertCenter;
    using Alvetro.Common.ESerializer;
    using SelroNor;

    internal abstract class NetworkLogger : Logger
    {
        protected IPEndPoint endpoint;
        protected Socket socket;
        protected bool includeChecksum;
        /// <summary>
        /// Only Close resets this to DISCONNECTED; the connect and reconnect states are set by
        /// subclasses.
        /// </summary>
        protected CONNECTION_STATE connectionState = CONNECTION_STATE.DISCONNECTED;

        protected enum CONNECTION_STATE
        {
            CONNECTED,
            DO_RECONNECT,
            RECONNECTING,
            DISCONNECTED
        }

        public NetworkLogger(IPAddress ip, int port)
        {
            this.endpoint = new IPEndPoint(ip, port);
            this.protocolName = "Network";
        }

        /// <summary>
        /// Shutdown runs only on a bound socket before Close. Any exception is only logged, and the
        /// finally block still nulls the socket and marks it DISCONNECTED, so callers can count on
        /// that state afterwards.
        /// </summary>
        protected bool Close()
        {
            try
            {
                if (this.socket != null)
                {
                    if (this.socket.IsBound)
                    {
                        this.PrintLogMessage("Shutting down");
                        this.socket.Shutdown(SocketShutdown.Both);
                    }

                    this.PrintLogMessage("Closing");
                    this.socket.Close();
                }
            }
            catch (SocketException)
            {
                this.PrintLogMessage("Socket not connected", true);
            }
            catch (ObjectDisposedException)
            {
                this.PrintLogMessage("Socket has already been closed", true);
            }
            catch (Exception)
            {
                this.PrintLogMessage("Unknown error occurred while closing connection", true);
            }
            finally
            {
                this.socket = null;
                this.connectionState = CONNECTION_STATE.DISCONNECTED;
            }

            this.PrintLogMessage("Successfully closed connection");
            return true;
        }

        /// <summary>
        /// Try to close existing connection if any exist.
        /// </summary>
        protected void TryCloseExistingConnection()
        {
            // A null socket or one that is not connected counts as no connection, so nothing is
            // closed then.
            if (this.socket?.Connected ?? false)
            {
                this.PrintLogMessage("Existing connection found");
                this.Close();
            }
        }

        /// <summary>
        /// XORs every ASCII byte of the text; for example "AB" gives 0x41 ^ 0x42 = 3, and an empty
        /// string gives 0.
        /// </summary>
        private byte Compute8BitXorCRC(string text)
        {
            byte crc = 0;

            foreach (var c in Encoding.ASCII.GetBytes(text))
            {
                crc ^= c;
            }

            return crc;
        }

        protected string InsertChecksum(string text)
        {
            var checksum = this.Compute8BitXorCRC(text);
            // The byte is appended in decimal form, so "AB" becomes "AB*3".
            return text + "*" + checksum;
        }

        protected string InsertPackageIndicators(string text)
        {
            // The indicators are used as stored, without unescaping.
            return this.packageStartIndicator + text + this.packageEndIndicator;
        }

        /// <summary>
        /// Close the network connection.
        /// </summary>
        protected override void CleanUp() => this.Close();

        /// <summary>
        /// Get dynamic grid to be used when configuring the logger.
        /// </summary>
        /// <param name="dgc">Dynamic grid context object.</param>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            // The base call restores the previous client object, so this logger must be set again
            // for the checksum entry to bind to its field.
            this.SetClientObject(dgc, this);

            dgc.addCategory(this.protocolName + " logger");
            dgc.addBool("Include checksum", nameof(this.includeChecksum), "Indicates whether an 8-bit checksum should be computed and include in the package as the last byte (before end package indicator) separated by asterisk (*). This checksum is an 8-bit xor with no masking over the entire dataset (excluding possible package indicators)");

            this.RestoreClientObject(dgc);
        }

        /// <summary>
        /// Serialize relevant properties within this object through the serializer object.
        /// </summary>
        /// <param name="ser">Serializer object to do the serializing.</param>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);

            ser.SerializeString(ref this.packageStartIndicator, "PackageStartIndicator", "$");
            ser.SerializeString(ref this.packageEndIndicator, "PackageEndIndicator", "");
            // The checksum flag defaults to false when the saved data lacks it.
            ser.SerializeBool(ref this.includeChecksum, "IncludeChecksum", false);
        }
    }
}
