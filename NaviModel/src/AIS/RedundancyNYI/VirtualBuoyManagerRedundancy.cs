/*
 * A selectable manager for two redundant links. The constructor creates both
 * RedundancyCommunication objects and subscribes to their parsed-sentence events. AIVDM reports
 * from either link are merged into one dictionary keyed by MMSI, under a lock on that dictionary.
 * Each link's status sentence sets that same link's GNSSFixReceived. OnAdded opens the first
 * link's dialog and then, depending on its result, the second. OnRemoved unsubscribes the handlers
 * and closes both links. The AIVDO and response handlers do nothing.
 */
using SelroNor;
using NaviModel.AIS.NavSimCommunicationProtocol.NavSimSentences.ResponseSentences;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Alvetro.Utils.AIS;
namespace NaviModel.AIS.RedundancyNYI
{
    internal class VirtualBuoyManagerRedundancy : ENMSelectable
    {
        /// <summary>
        /// The links are static, so constructing another manager replaces both references. Handlers
        /// of an earlier instance stay attached to the objects it created.
        /// </summary>
        public static RedundancyCommunication communication1;
        public static RedundancyCommunication communication2;
        /// <summary>
        /// Returns the type name without needing an instance; GetTypeName returns the same string.
        /// </summary>
        public static string s_GetTypeName()
        {
            return "VirtualBuoyManagerRedundancy";
        }
        /// <summary>
        /// What type of object is this
        /// </summary>
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }
        /// <summary>
        /// Both links' AIVDM handlers write here, each holding a lock on this dictionary, so any
        /// other reader should take the same lock.
        /// </summary>
        private Dictionary<int, AISReportOld> activeReports = new Dictionary<int, AISReportOld>();
        public VirtualBuoyManagerRedundancy()
        {
            this.EModel.Name = "Virtual Buoy Manager Redundancy";
            communication1 = new RedundancyCommunication();
            communication1.AIVDOParsed += new RedundancyCommunication.OnParseAIVDO(this.Communication1_AIVDOParsed);
            communication1.AIVDMParsed += new RedundancyCommunication.OnParseAIVDM(this.Communication1_AIVDMParsed);
            communication1.StatusParsed += new RedundancyCommunication.OnParseStatus(this.Communication1_StatusParsed);

            communication2 = new RedundancyCommunication();
            communication2.AIVDOParsed += new RedundancyCommunication.OnParseAIVDO(this.Communication2_AIVDOParsed);
            communication2.AIVDMParsed += new RedundancyCommunication.OnParseAIVDM(this.Communication2_AIVDMParsed);
            communication2.StatusParsed += new RedundancyCommunication.OnParseStatus(this.Communication2_StatusParsed);
        }
        private void Communication1_AIVDOParsed(Alvetro.Utils.AIS.AISReportOld aisReport)
        {
        }
        private void Communication1_AIVDMParsed(Alvetro.Utils.AIS.AISReportOld aisReport)
        {
            lock (this.activeReports)
            {
                // For an MMSI already stored, only MessageID, RepeatIndicator and
                // TimeOfReportReceived are updated; the other fields keep the first report's
                // values. For example, a report first seen on link 1 and later on link 2 keeps
                // link 1's position data but takes link 2's time.
                if (this.activeReports.ContainsKey(aisReport.MMSI))
                {
                    this.activeReports[aisReport.MMSI].MessageID = aisReport.MessageID;
                    this.activeReports[aisReport.MMSI].RepeatIndicator = aisReport.RepeatIndicator;
                    this.activeReports[aisReport.MMSI].TimeOfReportReceived = aisReport.TimeOfReportReceived;
                }
                else
                {
                    // A new MMSI stores the received report object itself, not a copy made here.
                    this.activeReports[aisReport.MMSI] = aisReport;
                }
            }
        }
        /// <summary>
        /// Copies every key of newTable into existingTable, overwriting keys both tables hold and
        /// keeping keys that only existingTable has. The foreach casts each key to int, so a
        /// non-int key throws InvalidCastException.
        /// </summary>
        private void MergeMessageParameters(System.Collections.Hashtable existingTable, System.Collections.Hashtable newTable)
        {
            foreach (int key in newTable.Keys)
            {
                existingTable[key] = newTable[key];
            }
        }
        private void Communication1_StatusParsed(NavSimSentenceStatus status)
        {
            // Only "1" marks a fix, compared ignoring case. "0", an empty string or any other text
            // clears the flag, and a null status value throws NullReferenceException.
            if (status.GNSSPositionFixStatus.Equals("1", StringComparison.OrdinalIgnoreCase))
            {
                communication1.GNSSFixReceived = true;
            }
            else
            {
                communication1.GNSSFixReceived = false;
            }
        }
        private void Communication1_ResponseParsed(NavSimSentenceResponse response)
        {
        }
        private void Communication2_AIVDOParsed(Alvetro.Utils.AIS.AISReportOld aisReport)
        {
        }
        /// <summary>
        /// Same merge as link 1. Because both links share the dictionary, whichever link reports an
        /// MMSI first supplies the stored object.
        /// </summary>
        private void Communication2_AIVDMParsed(Alvetro.Utils.AIS.AISReportOld aisReport)
        {
            lock (this.activeReports)
            {
                if (this.activeReports.ContainsKey(aisReport.MMSI))
                {
                    this.activeReports[aisReport.MMSI].MessageID = aisReport.MessageID;
                    this.activeReports[aisReport.MMSI].RepeatIndicator = aisReport.RepeatIndicator;
                    this.activeReports[aisReport.MMSI].TimeOfReportReceived = aisReport.TimeOfReportReceived;
                }
                else
                {
                    this.activeReports[aisReport.MMSI] = aisReport;
                }
            }
        }
        private void Communication2_StatusParsed(NavSimSentenceStatus status)
        {
            // Same fix rule as link 1, applied to the second link.
            if (status.GNSSPositionFixStatus.Equals("1", StringComparison.OrdinalIgnoreCase))
            {
                communication2.GNSSFixReceived = true;
            }
            else
            {
                communication2.GNSSFixReceived = false;
            }
        }
        private void Communication2_ResponseParsed(NavSimSentenceResponse response)
        {
        }
        /// <summary>
        /// The second link's dialog is shown only after the first link's, and only when the first
        /// is connected and its type is not BOTH.
        /// </summary>
        public override void OnAdded()
        {
            base.OnAdded();
            communication1.ShowDialog();
            if (communication1.IsConnected() && communication1.CommunicationType != RedundancyCommunication.COMMUNICATION_TYPES.BOTH)
            {
                communication2.ShowDialog();
            }
        }
        public override void OnRemoved(ESelectable.RemoveEvents mode)
        {
            // Each link's handlers are removed before that link is closed.
            base.OnRemoved(mode);
            communication1.AIVDOParsed -= new RedundancyCommunication.OnParseAIVDO(this.Communication1_AIVDOParsed);
            communication1.AIVDMParsed -= new RedundancyCommunication.OnParseAIVDM(this.Communication1_AIVDMParsed);
            communication1.StatusParsed -= new RedundancyCommunication.OnParseStatus(this.Communication1_StatusParsed);
            communication1.ResponseParsed -= new RedundancyCommunication.OnParseResponse(this.Communication1_ResponseParsed);
            communication1.CloseOnManagerRemoved();
            communication2.AIVDOParsed -= new RedundancyCommunication.OnParseAIVDO(this.Communication2_AIVDOParsed);
            communication2.AIVDMParsed -= new RedundancyCommunication.OnParseAIVDM(this.Communication2_AIVDMParsed);
            communication2.StatusParsed -= new RedundancyCommunication.OnParseStatus(this.Communication2_StatusParsed);
            communication2.ResponseParsed -= new RedundancyCommunication.OnParseResponse(this.Communication2_ResponseParsed);
            communication2.CloseOnManagerRemoved();
        }
        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            // Adds no items of its own: after the base items it selects this manager.
            base.Select(this);
            return;
        }
        public override int OnContextMenuCommand(int nIndex)
        {
            // The index returned by the base is passed back unchanged.
            nIndex = base.OnContextMenuCommand(nIndex);
            return nIndex;
        }
    }
}
