/*
 * Manages one TCP link to an AIS radio unit. It holds the address and port the user edits, opens
 * and closes an ETcpPort, connects that port's data and state events to handlers, and writes ASCII
 * sentences out. Subclasses supply the connection dialog, the parsing in DataReceived and
 * deserialization, and they share bufferString for partial input and connectionForm for the dialog
 * they open. CommunicationIsOpen is set by the open, close and state-change paths and stops
 * repeated opens and closes. ToSerializeString and FromSerializeString carry the IP, port and open
 * flag as comma-joined text.
 */
using SelroNor;
using Alvetro.Utils;
using Alvetro.Utils.AIS;
using Alvetro.Utils.AlvetroIO;
using NaviModel.AIS.VirtualBuoyInformation;
using System;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace NaviModel.AIS.TCP_Communication
{
    /// <summary>
    /// Connection information for transmitter.
    /// </summary>
    public abstract class RadioCommunication : AutoForm.Host
    {

        /// <summary>
        /// Records whether this object treats the link as up; it can differ from IsConnected, which
        /// asks the port itself, and it can be restored from saved state while no port exists.
        /// </summary>
        public bool CommunicationIsOpen = false;
        /// <summary>
        /// Defaults that the dialog edits in place; OpenConnection overwrites them only after a
        /// successful open, while OpenConnectionOnManagerLoaded connects with whatever values they
        /// hold.
        /// </summary>
        public String IpAddress = "127.0.0.1";
        public int Port = 1234;

        protected AutoForm connectionForm;
        /// <summary>
        /// Holds received text that no CRLF has ended yet; subclasses append each chunk and cut
        /// complete lines off the front, so a sentence split across TCP reads is joined here.
        /// </summary>
        protected String bufferString = "";
        /// <summary>
        /// Null until the first open attempt; each open attempt creates a new port object and
        /// replaces the previous reference.
        /// </summary>
        private ETcpPort tcpPort;

        public RadioCommunication()
        {
            this.CommunicationIsOpen = false;
        }

        #region GUI on Connection Button Click

        public abstract void ShowDialogue();

        /// <summary>
        /// Fields are bound by ref, so edits in the dialog change IpAddress and Port directly
        /// before Connect reads them; button index 0 is Connect and 1 is Close, matching
        /// onButtonClick.
        /// </summary>
        public void ExposeGui(AutoControl.Handler handler)
        {
            handler.String("IP Address", ref IpAddress);
            handler.Int("Port", ref Port);

            handler.Buttons("", new string[] { "Connect", "Close" },this.onButtonClick);
        }

        private void onButtonClick(int buttonIndex)
        {
            switch (buttonIndex)
            {
                case 0:
                    this.OnConnectClick();
                    break;
                case 1:
                    this.OnCloseClick();
                    break;
            }
        }

        /// <summary>
        /// The dialog is closed whether or not the open succeeded, since OpenConnection reports a
        /// failure itself; with no form shown there is nothing to close.
        /// </summary>
        private void OnConnectClick()
        {
            this.OpenConnection(IpAddress, Port, false);

            if (connectionForm == null)
            {
                return;
            }
           
            this.connectionForm.Close();
            this.connectionForm.Dispose();
        }

        private void OnCloseClick()
        {
            if (connectionForm == null)
            {
                return;
            }

            this.connectionForm.Close();
            this.connectionForm.Dispose();
        }


        #endregion GUI on Connection Button Click

        #region Open/Close TCP Connection

        /// <summary>
        /// Opens the TCP connection and subscribes to related events.
        /// </summary>
        public bool OpenConnection(string ipAddress, int port, bool autoReconnect = false)
        {
            // Refuses when the flag already says open, so a second call cannot replace a live
            // port. The given ipAddress and port are copied into the fields only on success, so a
            // failed attempt keeps the old values; autoReconnect is passed on to ETcpPort
            // unchanged.
            try
            {
                if (this.CommunicationIsOpen == true)
                {
                    GlobalSingleton.LogMessage("A connection is already open. If you wish to open another connection, close your current connection first.");
                    return false;
                }

                this.tcpPort = new ETcpPort(ipAddress, port, autoReconnect, false);
                this.CommunicationIsOpen = tcpPort.Open();
                
                if (!this.CommunicationIsOpen)
                {
                    EMessageBox.Show("Unable to connect to \nIP: " + ipAddress + "\nPort: " + port.ToString(), "Failed to connect");
                    return false;
                }
                else
                {
                    // Handlers are attached only after Open succeeds; DataReceived resolves to the
                    // subclass override.
                    this.tcpPort.PortDataReceived += new TCPPortDataReceivedEventHandler(DataReceived);
                    this.tcpPort.PortStateChanged += TcpPort_PortStateChanged;
                    // Update IP and Port and only if successful connect that these values are stored.
                    this.IpAddress = ipAddress;
                    this.Port = port;
                    return true;
                }
            }
            catch (Exception)
            {
               // An exception from building or opening the port is logged and returned as false,
               // and CommunicationIsOpen keeps its previous value because the assignment never
               // ran.
               GlobalSingleton.LogError("Failed to open TCP connection.");
                return false;
            }
        }

        /// <summary>
        /// Opens the TCP connection. Called when the manager is loaded in the startup of the application.
        /// </summary>
        public bool OpenConnectionOnManagerLoaded()
        {
            // Unlike OpenConnection it skips the already-open check, never enables auto-reconnect,
            // logs instead of showing a message box, and uses the stored IpAddress and Port, which
            // may come from FromSerializeString.
            try
            {
                this.tcpPort = new ETcpPort(this.IpAddress, this.Port, false, false);
                this.CommunicationIsOpen = tcpPort.Open();

                if (!this.CommunicationIsOpen)
                {
                    GlobalSingleton.LogError("Unable to connect to\nIp: " + this.IpAddress + "\nPort: " + this.Port.ToString());
                    return false;
                }

                this.tcpPort.PortDataReceived += new TCPPortDataReceivedEventHandler(DataReceived);
                this.tcpPort.PortStateChanged += TcpPort_PortStateChanged;

                return true;
            }
            catch (Exception)
            {
                GlobalSingleton.LogError("Failed to open TCP connection.");
                return false;
            }

        }

        /// <summary>
        /// Closes the TCP connection.
        /// </summary>
        public bool CloseConnection()
        {
            // With no port ever created there is nothing to close; the flag is cleared so an open
            // state restored from saved text does not linger.
            if (this.tcpPort == null)
            {
                this.CommunicationIsOpen = false;
                return false;
            }

            if (!this.CommunicationIsOpen)
            {
                GlobalSingleton.LogError("Port is already closed.");
                return false;
            }
            

            // If Close fails, the flag stays true and the handlers stay attached, so the user can
            // try again.
            if (!this.tcpPort.Close())
            {
                EMessageBox.Show("Failed to close TCP port. Please try again.", "Failed to close port");
                return false;
            }
            else
            {
                this.CommunicationIsOpen = false;
                // Removing with a new delegate instance works because delegate removal matches on
                // target and method, not on reference.
                this.tcpPort.PortDataReceived -= new TCPPortDataReceivedEventHandler(DataReceived);
                this.tcpPort.PortStateChanged -= TcpPort_PortStateChanged;
                return true;
            }
        }

        /// <summary>
        /// Called when the manager is removed from the Helmsman tree, which means we should close all connection and 
        /// unsubsribe to related events.
        /// </summary>
        public bool CloseConnectionOnManagerRemoved()
        {
            // Unlike CloseConnection it ignores the result of Close and shows no message,
            // detaching the handlers whenever a port is open; CommunicationIsOpen is not changed
            // here.
            if (this.tcpPort == null)
            {
                return false;
            }
            if (!this.CommunicationIsOpen)
            {
                return false;
            }

            this.tcpPort.Close();
            this.tcpPort.PortDataReceived -= new TCPPortDataReceivedEventHandler(DataReceived);
            this.tcpPort.PortStateChanged -= TcpPort_PortStateChanged;
            return true;
        }

        #endregion Open/Close TCP Connection

        #region Data Communication

        /// <summary>
        /// The sentence is encoded as ASCII, so characters outside the 7-bit range are replaced;
        /// when no port exists nothing is sent and nothing is reported.
        /// </summary>
        public void Write(String sentence)
        {
            if (this.tcpPort == null)
            {
                return;
            }
            byte[] bytes = Encoding.ASCII.GetBytes(sentence);
            this.tcpPort.Write(bytes);
        }

        /// <summary>
        /// Receive data from Transmitter/Receiver with TCP.
        /// </summary>
        /// <param name="timestamp">Time when data are received.</param>
        /// <param name="data">Received data.</param>
        /// <param name="remoteEndpoint">The TCP/IP endpoint from which the data came.</param>
        protected abstract void DataReceived(long timestamp, byte[] data, IPEndPoint remoteEndpoint);

        /// <summary>
        /// Returns true if port is connected.
        /// </summary>
        public bool IsConnected()
        {
            // Reports the port's own Connected state, independent of CommunicationIsOpen.
            if (this.tcpPort == null)
            {
                return false;
            }

            return this.tcpPort.Connected;
        }

        /// <summary>
        /// Returns true if the checksums of this sentence matches.
        /// </summary>
        protected bool ChecksumMatch(string[] sentenceParts)
        {
            // Expects the sentence split on ',' and '*', so the last part is the hex checksum
            // after '*'. The other parts are joined again with commas, passed to the NMEA 0183
            // checksum helper, and compared ignoring case; for example ["$VATONRETVAL","0","46"]
            // compares "46" with the checksum of "$VATONRETVAL,0". An empty array or any other
            // exception gives false.
            try
            {
                int checksumIndex = sentenceParts.Length - 1;
                string checksumHexFromSentence = sentenceParts[checksumIndex];
                string calculatedChecksum = Utility.NMEA0183StandardChecksum(string.Join(",", Utility.SubArray(sentenceParts, 0, sentenceParts.Length - 1)));

                return checksumHexFromSentence.Equals(calculatedChecksum, StringComparison.OrdinalIgnoreCase);

            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Keeps CommunicationIsOpen in line with the state the port reports.
        /// </summary>
        private void TcpPort_PortStateChanged(TCPConState state)
        {
            switch (state)
            {
                case TCPConState.Connected:
                    // On Connected, it reopens only if the port says it is not connected, and the
                    // flag is then set to true whatever OpenConnection returned.
                    if (!this.IsConnected())
                    {
                        this.OpenConnection(this.IpAddress, this.Port, false);
                    }

                    this.CommunicationIsOpen = true;
                    break;
                
                // On Reconnecting, a port that still reports connected is closed through
                // CloseConnection, the loss is logged, and both TransmitterGNNSFixReceived and
                // ReceiverGNNSFixReceived on BuoyManager are cleared.
                case TCPConState.Reconnecting:
                    if (this.IsConnected())
                    {
                        this.CloseConnection();
                    }
                    GlobalSingleton.LogError("Connection lost to:\nIP: " + this.IpAddress + "\nPort: " + this.Port.ToString());
                    this.CommunicationIsOpen = false;
                    BuoyManager.TransmitterGNNSFixReceived = false;
                    BuoyManager.ReceiverGNNSFixReceived = false;
                    break;

                // Disconnected only clears the flag, after closing a port that still reports
                // connected; the fix flags are left as they are.
                case TCPConState.Disconnected:
                    if (this.IsConnected())
                    {
                        this.CloseConnection();
                    }
                    this.CommunicationIsOpen = false;
                    break;
            }
        }
        #endregion Data Communication

        #region Save/Get state
        public string ToSerializeString()
        {
            return string.Join(",", new object[] { this.IpAddress, this.Port, this.CommunicationIsOpen });
        }

        /// <summary>
        /// Builds a new instance of the subclass from the ToSerializeString format; it does not
        /// open a connection.
        /// </summary>
        public abstract RadioCommunication FromSerializeString(string serializeString);

        #endregion Save/Get state
    }
}
