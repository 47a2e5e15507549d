/*
 * Receives sentences from the AIS receiver over the TCP link and turns each complete,
 * checksum-valid line into an event. DataReceived collects bytes in bufferString and cuts off each
 * CRLF-terminated line. It drops own-vessel !AIVDO and !ANVDO lines and lines whose checksum
 * fails, parses VDM lines into AISReportOld reports raised through AIVDMParsed, and raises
 * self-diagnostic lines through StatusParsed. The connection dialog and deserialization fill in
 * the abstract parts of RadioCommunication.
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
    public class ReceiverCommunication : RadioCommunication
    {
        #region Events

        public delegate void OnParseAIVDM(AISReportOld aisReport);

        public event OnParseAIVDM AIVDMParsed;

        public delegate void OnParseStatus(NavSimSentenceStatus status);

        public event OnParseStatus StatusParsed;

        #endregion Events

        #region Show Dialog
        /// <summary>
        /// Shows dialog for TCP connection.
        /// </summary>
        public override void ShowDialogue()
        {
            // The form is kept in connectionForm so the base class's Connect and Close buttons can
            // close and dispose it.
            this.connectionForm = new AutoForm(this, "Open TCP connection to receiver");
            this.connectionForm.ShowDialogNoOkCancel(GlobalSingleton.MF);
        }

        #endregion

        #region Data received

        /// <summary>
        /// Receive data from Receiver with TCP.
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

            // New text is appended first, so a line split across reads is completed by a later
            // call.
            bufferString += Encoding.ASCII.GetString(data);

            // An exception ends this call's loop; the line being handled has already been removed
            // from bufferString, and any later complete lines wait there until the next chunk
            // arrives.
            try
            {
                // For example a buffer "A\r\nB" yields the line "A" and keeps "B" until a later
                // chunk ends it; the +2 skips the CRLF itself.
                while (bufferString.Contains("\r\n"))
                {
                    string dataString = bufferString.Split(new[] { "\r\n" }, StringSplitOptions.None)[0];
                    bufferString = bufferString.Substring(dataString.Length + 2);
                    string[] sentenceParts = dataString.Split(new char[] { ',', '*' });
                    string sentenceType = sentenceParts[0];

                    // Own-vessel reports are dropped before the checksum is checked, and every
                    // other line must carry a matching checksum.
                    if (sentenceType == "!AIVDO" || sentenceType == "!ANVDO" || !this.ChecksumMatch(sentenceParts))
                    {
                        continue;
                    }
                    else
                    {
                        switch (sentenceType)
                        {
                            case "!ANVDM":
                            case "!AIVDM":
                                // The receipt time comes from the local clock, not from the
                                // timestamp argument.
                                DateTime timestampSentenceReceived = DateTime.Now;

                                AISReportOld report = AISParserOld.ParseMessage(dataString);

                                // A null from the parser drops the sentence without notice.
                                if (report == null)
                                {
                                    break;
                                }

                                report.TimeOfReportReceived = timestampSentenceReceived;

                                // Copying the event to a local before the null check keeps a
                                // handler removed between the check and the call from causing a
                                // null invocation.
                                OnParseAIVDM aivdmparsed = this.AIVDMParsed;
                                if (aivdmparsed == null)
                                {
                                    break;
                                }

                                aivdmparsed(report);
                                break;
                            case "$VATONSELFDIAG":
                                OnParseStatus statusparesed = this.StatusParsed;
                                if (statusparesed == null)
                                {
                                    break;
                                }

                                // The status object is built from the parts already split, with
                                // the checksum as the last part.
                                statusparesed(new NavSimSentenceStatus(sentenceParts));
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
        /// throws. The open flag is copied, but no connection is made.
        /// </summary>
        public override RadioCommunication FromSerializeString(string serializeString)
        {
            string[] parts = serializeString.Split(',');

            string ip = parts[0];
            int port = Utility.String2Int(parts[1]);
            bool communicationsOpen = Utility.String2Bool(parts[2]);

            ReceiverCommunication receiver = new ReceiverCommunication();
            receiver.IpAddress = ip;
            receiver.Port = port;
            receiver.CommunicationIsOpen = communicationsOpen;

            return receiver;
        }
        #endregion Save/Get State
    }
}
