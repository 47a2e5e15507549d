/*
 * Receives replies from the AIS transmitter over TCP and raises them as events. DataReceived
 * buffers incoming ASCII, splits it into CRLF-terminated lines, and drops own-vessel lines and
 * lines with a bad checksum. It turns $VATONSELFDIAG lines into NavSimSentenceStatus for
 * StatusParsed and $VATONRETVAL lines into NavSimSentenceResponse for ResponseParsed. Buoy
 * creaters and deleters attach their Transmitter_ResponseParsed handlers to ResponseParsed, and
 * their callers remove them afterwards.
 */
using SelroNor;
using Alvetro.Utils;
using Alvetro.Utils.AIS;
using Alvetro.Utils.AlvetroIO;
using System;
using System.Net;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using NaviModel.AIS.NavSimCommunicationProtocol.NavSimSentences.ResponseSentences;

namespace NaviModel.AIS.TCP_Communication
{
    public class TransmitterCommunication : RadioCommunication
    {
        #region Events

        public delegate void OnParseResponse(NavSimSentenceResponse response);

        public event OnParseResponse ResponseParsed;

        public delegate void OnParseStatus(NavSimSentenceStatus status);

        public event OnParseStatus StatusParsed;

        #endregion Events

        #region Show Dialog

        /// <summary>
        /// Shows dialog for TCP connection.
        /// </summary>
        public override void ShowDialogue()
        {
            // The form is kept in connectionForm so the base class's buttons can close and dispose
            // it.
            this.connectionForm = new AutoForm( this, "Open TCP connection to transmitter");
            this.connectionForm.ShowDialogNoOkCancel(GlobalSingleton.MF);
        }

        #endregion

        #region Data received

        /// <summary>
        /// Receive data from Transmitter with TCP.
        /// </summary>
        /// <param name="timestamp">Time when data are received.</param>
        /// <param name="data">Received data.</param>
        /// <param name="remoteEndpoint">The TCP/IP endpoint from which the data came.</param>
        protected override void DataReceived(long timestamp, byte[] data, IPEndPoint remoteEndpoint)
        {
            if (data.Length == 0)
            {
                return;
            }

            // Partial lines wait in the buffer until a later chunk ends them.
            bufferString += Encoding.ASCII.GetString(data);

            // An exception ends this call's loop, and lines still in bufferString are handled on
            // the next chunk.
            try
            {
                while (bufferString.Contains("\r\n"))
                {
                    // Each pass takes the text before the first CRLF and removes it and the two
                    // CRLF characters from the buffer.
                    string dataString = bufferString.Split(new[] { "\r\n" }, StringSplitOptions.None)[0];
                    bufferString = bufferString.Substring(dataString.Length + 2);
                    string[] sentenceParts = dataString.Split(new char[] { ',', '*' });
                    string sentenceType = sentenceParts[0];


                    // Lines starting !AIVDO or !ANVDO never reach the switch, and any other line
                    // needs a matching checksum.
                    if (sentenceType == "!AIVDO" || sentenceType == "!ANVDO" || !this.ChecksumMatch(sentenceParts))
                    {
                        continue;
                    }
                    else
                    {
                        switch (sentenceType)
                        {
                            case "!AIVDO":
                                break;

                            case "$VATONSELFDIAG":
                                OnParseStatus statusparesed = this.StatusParsed;
                                if (statusparesed == null)
                                {
                                    break;
                                }

                                statusparesed(new NavSimSentenceStatus(sentenceParts));
                                break;
                            // Replies to commands sent with Write; the response object is built
                            // from the split parts.
                            case "$VATONRETVAL":
                                OnParseResponse responseparsed = this.ResponseParsed;
                                if (responseparsed == null)
                                {
                                    break;
                                }

                                responseparsed(new NavSimSentenceResponse(sentenceParts));
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion Data received

        #region Save/Get State

        /// <summary>
        /// Expects "ip,port,open" as written by ToSerializeString, and fewer than three parts
        /// throws; no connection is opened.
        /// </summary>
        public override RadioCommunication FromSerializeString(string serializeString)
        {
            string[] parts = serializeString.Split(',');

            string ip = parts[0];
            int port = Utility.String2Int(parts[1]);
            bool communicationsOpen = Utility.String2Bool(parts[2]);

            TransmitterCommunication transmitter = new TransmitterCommunication();
            transmitter.IpAddress = ip;
            transmitter.Port = port;
            transmitter.CommunicationIsOpen = communicationsOpen;

            return transmitter;
        }
        #endregion Save/Get State
    }
}
