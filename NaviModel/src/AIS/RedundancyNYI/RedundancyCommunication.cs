/*
 * Connects over TCP to an AIS/NavSim endpoint and turns the incoming byte stream into typed
 * events. The connection is opened through a dialog (ShowDialog then Open) or silently from saved
 * settings (OpenOnManagerLoad), and it is closed with Close or CloseOnManagerRemoved. Each opening
 * path subscribes the two port handlers, and each closing path removes them.
 * TcpPort_PortDataReceived adds ASCII text to a shared buffer, cuts it into CRLF-terminated
 * sentences, checks each sentence's checksum, and raises the event for its tag, but only when
 * CommunicationType allows that tag. CommunicationIsOpen is set by the open and close calls and by
 * the port-state callback, and IsConnected falls back to it when no port exists.
 */
using System;
using System.Windows.Forms;

using SelroNor;
using static SelroNor.AutoControl;
using Alvetro.Utils;
using Alvetro.Utils.AlvetroIO;
using Alvetro.Utils.AIS;

using NaviModel.AIS.NavSimCommunicationProtocol.NavSimSentences.ResponseSentences;
using System.Text;

namespace NaviModel.AIS.RedundancyNYI
{
    internal class RedundancyCommunication : AutoForm.Host
    {
        /// <summary>
        /// Default endpoint. Open overwrites both IpAddress and Port with the values that actually
        /// connected, so ToSerializeString saves the last working endpoint.
        /// </summary>
        public string IpAddress = "10.10.180.149";
        public int Port = 12345;
        public COMMUNICATION_TYPES CommunicationType = COMMUNICATION_TYPES.NONE;
        ETcpPort tcpPort;
        public bool CommunicationIsOpen;
        public bool GNSSFixReceived;
        /// <summary>
        /// Index chosen in the dialog's combo box. ShowDialog casts it straight to
        /// COMMUNICATION_TYPES, so the choices must be listed in the same order as the enum.
        /// </summary>
        int communicationTypeIndex;
        /// <summary>
        /// Holds received text that has no closing CRLF yet. A sentence split across several TCP
        /// reads is put back together here before it is parsed.
        /// </summary>
        private string buffer = "";

        public void ExposeGui(Handler handler)
        {
            handler.String("IP Address", ref IpAddress);
            handler.Int("Port", ref Port);
            handler.Combo("Communication type", ref communicationTypeIndex, Constants.CommunicationTypeChoices);
        }

        public void ShowDialog()
        {
            AutoForm af = new AutoForm(this, "Open TCP connection", 300);
            if (!af.ShowDialog(GlobalSingleton.MF))
            {
                return;
            }

            // The type is only applied after the dialog is confirmed. Cancelling leaves the
            // previous CommunicationType unchanged and opens nothing.
            CommunicationType = (COMMUNICATION_TYPES)communicationTypeIndex;

            Open(IpAddress, Port);
        }

        /// <summary>
        /// Open
        /// </summary>
        /// <returns>True if port was successfully opened, false otherwise.</returns>
        public bool Open(string ip, int port, bool autoReconnect = true)
        {
            // Refuses a second connection, so the existing port and its handlers are not orphaned
            // by replacing tcpPort.
            if (CommunicationIsOpen)
            {
                GlobalSingleton.LogMessage("A connection is already open. If you wish to open another connection, close your current connection first.");
                return false;
            }

            tcpPort = new ETcpPort(ip, port, autoReconnect);
            CommunicationIsOpen = tcpPort.Open();
            if (!CommunicationIsOpen)
            {
                EMessageBox.Show("Unable to connect to\nIP: " + ip + "\nPort: " + port, "Failed to connect");
                return false;
            }

            // Handlers are attached only after a successful Open, which matches Close, where they
            // are detached only on a successful close.
            tcpPort.PortStateChanged += new TCPPortConnectionStateEventHandler(TcpPort_PortStateChanged);
            tcpPort.PortDataReceived += new TCPPortDataReceivedEventHandler(TcpPort_PortDataReceived);
            IpAddress = ip;
            Port = port;
            return true;
        }

        /// <summary>
        /// Opens the TCP port from serialization, without showing dialog
        /// </summary>
        public bool OpenOnManagerLoad()
        {
            // Unlike Open, this path has no already-open guard, reports failure to the log instead
            // of a message box, and uses the two-argument ETcpPort constructor.
            tcpPort = new ETcpPort(IpAddress, Port);
            CommunicationIsOpen = tcpPort.Open();
            if (!CommunicationIsOpen)
            {
                GlobalSingleton.LogMessage("Unable to connect to\nIP: " + IpAddress + "\nPort: " + Port);
                return false;
            }

            tcpPort.PortStateChanged += new TCPPortConnectionStateEventHandler(TcpPort_PortStateChanged);
            tcpPort.PortDataReceived += new TCPPortDataReceivedEventHandler(TcpPort_PortDataReceived);
            return true;
        }

        /// <summary>
        /// Keeps CommunicationIsOpen in step with the port's own reconnect cycle. Connected sets
        /// it, Disconnected logs the loss and clears it, and any other state also clears it without
        /// logging.
        /// </summary>
        private void TcpPort_PortStateChanged(TCPConState state)
        {
            if (state == TCPConState.Connected)
            {
                CommunicationIsOpen = true;
            }
            else if (state == TCPConState.Disconnected)
            {
                GlobalSingleton.LogMessage("Connection lost to\nIP: " + IpAddress + "\nPort: " + Port);
                CommunicationIsOpen = false;
            }
            else
            {
                CommunicationIsOpen = false;
            }
        }

        /// <summary>
        /// Close
        /// </summary>
        public bool Close()
        {
            // No port has ever been created, so only the flag is reset and there is nothing to
            // close.
            if (tcpPort == null)
            {
                CommunicationIsOpen = false;
                return false;
            }

            if (!CommunicationIsOpen)
            {
                GlobalSingleton.LogMessage("TCP Port is already closed.");
                return false;
            }

            if (!tcpPort.Close())
            {
                // A failed close leaves the flag true and keeps both handlers attached, so the
                // user can retry Close.
                CommunicationIsOpen = true;
                EMessageBox.Show("Failed to close TCP port. Please try again.", "Failed to close port");
                return false;
            }

            CommunicationIsOpen = false;

            // A fresh delegate still unsubscribes the original handler, because C# compares
            // delegates by target object and method.
            tcpPort.PortStateChanged -= new TCPPortConnectionStateEventHandler(TcpPort_PortStateChanged);
            tcpPort.PortDataReceived -= new TCPPortDataReceivedEventHandler(TcpPort_PortDataReceived);
            return true;
        }

        /// <summary>
        /// Closes the TCP port when AISManager is removed
        /// </summary>
        public bool CloseOnManagerRemoved()
        {
            if (tcpPort == null)
            {
                return false;
            }

            // Returns false here, but the port is still closed and the handlers are still
            // detached. The return value only reports whether the link was up.
            if (!CommunicationIsOpen)
            {
                // The link may have dropped while the port keeps reconnecting; stop it anyway.
                tcpPort.Close();
                tcpPort.PortStateChanged -= new TCPPortConnectionStateEventHandler(TcpPort_PortStateChanged);
                tcpPort.PortDataReceived -= new TCPPortDataReceivedEventHandler(TcpPort_PortDataReceived);
                return false;
            }

            tcpPort.Close();

            tcpPort.PortStateChanged -= new TCPPortConnectionStateEventHandler(TcpPort_PortStateChanged);
            tcpPort.PortDataReceived -= new TCPPortDataReceivedEventHandler(TcpPort_PortDataReceived);
            
            return true;
        }

        public bool IsConnected()
        {
            if (tcpPort == null)
            {
                return CommunicationIsOpen;
            }

            // When a port exists, the port's live Connected state wins over the cached flag.
            return tcpPort.Connected;
        }

        public delegate void OnParseAIVDO(AISReportOld aisReport);
        public event OnParseAIVDO AIVDOParsed;

        public delegate void OnParseAIVDM(AISReportOld aisReport);
        public event OnParseAIVDM AIVDMParsed;

        public delegate void OnParseStatus(NavSimSentenceStatus status);
        public event OnParseStatus StatusParsed;

        public delegate void OnParseResponse(NavSimSentenceResponse response);
        public event OnParseResponse ResponseParsed;

        public delegate void OnParseFail(string message);
        public event OnParseFail FailedParsing;

        private void TcpPort_PortDataReceived(long timestamp, Byte[] data, System.Net.IPEndPoint remoteEndPoint)
        {
            // Empty reads are ignored so they cannot add anything to the buffer.
            if (data.Length == 0)
            {
                return;
            }

            buffer += Encoding.ASCII.GetString(data);
            try
            {
                while (buffer.Contains("\r\n"))
                {
                    // Takes the text before the first CRLF. The Substring then drops that text
                    // plus the two CRLF characters. For example, the buffer "A\r\nB" yields the
                    // sentence "A" and leaves "B" waiting for its terminator.
                    string sentence = buffer.Split(new string[] { "\r\n" }, StringSplitOptions.None)[0];
                    buffer = buffer.Substring(sentence.Length + 2);
                    // Splitting on both ',' and '*' makes the checksum the last element. For
                    // example, "$VATONRETVAL,0*46" gives ["$VATONRETVAL", "0", "46"].
                    string[] parts = sentence.Split(new char[] { ',', '*' });
                    // The sentence has already been cut from the buffer, so a sentence with a bad
                    // checksum is dropped.
                    if (!ChecksumMatch(parts))
                    {
                        return;
                    }

                    switch (parts[0])
                    {
                        case "!AIVDO":
                            {
                                // AIS position reports are only forwarded when this side is
                                // configured as a receiver (RECEIVER or BOTH).
                                if (CommunicationType != COMMUNICATION_TYPES.RECEIVER &&
                                    CommunicationType != COMMUNICATION_TYPES.BOTH)
                                {
                                    break;
                                }

                                // The receive time is captured before parsing, so it reflects
                                // arrival rather than the time parsing finished.
                                DateTime reportTimeStamp = DateTime.Now;
                                AISReportOld report = AISParserOld.ParseMessage(sentence);
                                // An unparsable AIS payload is dropped silently. Unlike an unknown
                                // tag, it does not raise FailedParsing.
                                if (report == null)
                                {
                                    break;
                                }

                                report.TimeOfReportReceived = reportTimeStamp;
                                AIVDOParsed?.Invoke(report);
                                break;
                            }
                        case "!AIVDM":
                            {
                                if (CommunicationType != COMMUNICATION_TYPES.RECEIVER &&
                                    CommunicationType != COMMUNICATION_TYPES.BOTH)
                                {
                                    break;
                                }

                                DateTime reportTimestamp = DateTime.Now;
                                AISReportOld report = AISParserOld.ParseMessage(sentence);
                                if (report == null)
                                {
                                    break;
                                }

                                report.TimeOfReportReceived = reportTimestamp;
                                AIVDMParsed?.Invoke(report);
                                break;
                            }
                        case "$VATONSELFDIAG":
                            {
                                // Self-diagnostic status is accepted for TRANSMITTER, RECEIVER and
                                // BOTH, and is rejected only for NONE and ERROR.
                                if (CommunicationType == COMMUNICATION_TYPES.NONE ||
                                    CommunicationType == COMMUNICATION_TYPES.ERROR)
                                {
                                    break;
                                }

                                StatusParsed?.Invoke(new NavSimSentenceStatus(parts));
                                break;
                            }
                        case "$VATONRETVAL":
                            {
                                // Command return values matter only to a transmitting side
                                // (TRANSMITTER or BOTH).
                                if (CommunicationType != COMMUNICATION_TYPES.TRANSMITTER &&
                                    CommunicationType != COMMUNICATION_TYPES.BOTH)
                                {
                                    break;
                                }

                                ResponseParsed?.Invoke(new NavSimSentenceResponse(parts));
                                break;
                            }
                        default:
                            {
                                // Any tag not listed above raises FailedParsing with the whole
                                // sentence, whatever the CommunicationType.
                                FailedParsing?.Invoke(sentence);
                                break;
                            }
                    }
                }
            }

            catch (Exception)
            {
                // Any exception raised while splitting, checking or dispatching ends processing of
                // this read. Sentences already handled stay handled.
                GlobalSingleton.LogMessage(" RedundancyCommunication:TcpPort_PortDataReceived: Error: Something unexpected went wrong.");
                return;
            }
        }

        private bool ChecksumMatch(string[] messageParts)
        {
            try
            {
                // The last split element is the received checksum. The elements before it are
                // joined back with commas and checksummed. For "$VATONRETVAL,0*46", the text
                // "$VATONRETVAL,0" is checksummed and compared with "46", ignoring case.
                int l = messageParts.Length - 1;
                string csc = messageParts[l];
                string calculatedCs = Utility.NMEA0183StandardChecksum(string.Join(",", Utility.SubArray(messageParts, 0, messageParts.Length - 1)));

                return csc.Equals(calculatedCs, StringComparison.OrdinalIgnoreCase);
            }
            catch(Exception)
            {
                // An exception here, such as one caused by an empty parts array, counts as a
                // mismatch.
                GlobalSingleton.LogMessage("RedundancyCommunication:ChecksumMatch: Error: Something unexpected went wrong.");
                return false;
            }
        }

        public string ToSerializeString()
        {
            // Produces four comma-separated fields: endpoint, port, open flag and type name. For
            // example, port 12345 open as BOTH gives "…,12345,True,BOTH".
            return this.IpAddress + "," + this.Port + "," + this.CommunicationIsOpen + "," + this.CommunicationType;
        }

        /// <summary>
        /// Builds a new instance from the four fields written by ToSerializeString. It does not
        /// change this instance and does not open a port. The restored CommunicationIsOpen only
        /// records the saved state until OpenOnManagerLoad is called.
        /// </summary>
        public RedundancyCommunication FromSerializeString(string serializeString)
        {
            string[] parts = serializeString.Split(',');
            string ip = parts[0];
            int port = Utility.String2Int(parts[1]);
            bool isOpen = Utility.String2Bool(parts[2]);
            COMMUNICATION_TYPES type = Utility.String2COMMUNICATION_STATE(parts[3]);

            return new RedundancyCommunication() { IpAddress = ip, Port = port, CommunicationIsOpen = isOpen, CommunicationType = type };
        }

        /// <summary>
        /// The order of these values must match the combo choices, because ShowDialog converts the
        /// selected index with a cast.
        /// </summary>
        public enum COMMUNICATION_TYPES { TRANSMITTER, RECEIVER, BOTH, NONE, ERROR }
    }
}
