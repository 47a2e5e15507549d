/*
 * Keeps the latest AIS report per MMSI from the receiver connection, drops reports past a keep
 * duration, and draws the rest in the OpenGL view. It owns static transmitter and receiver
 * communication objects. Their status events update GNSS fix flags and active buoy counts, and the
 * receiver's parsed AIVDM reports go into the shared ActiveReports dictionary, which the adding,
 * timer and drawing code all lock. Each timer tick removes stale reports and, once more than 30
 * seconds have passed since the last one, queues a CheckConsistency event. Context menu commands
 * open or close the connections and pass activate or deactivate requests to the child managers,
 * and serialization stores slot state and connection settings, rewiring events on load.
 */
using Alvetro.Common.ESerializer;
using System.Collections.Generic;
using NaviModel.AIS.NavSimCommunicationProtocol;
using NaviModel.AIS.NavSimCommunicationProtocol.NavSimSentences.ResponseSentences;
using NaviModel.AIS.TCP_Communication;
using NaviModel.AIS.VirtualBuoyInformation;
using System;
using System.Windows.Forms;
using SelroNor;
using Alvetro.Utils;
using Alvetro.Utils.AIS;
using System.Drawing;
using OpenTK.Graphics.OpenGL;
using Alvetro.Common.MGeometry;
using Alvetro.MGeodesy;
using CaltaTec;

namespace NaviModel.AIS
{
    public class BuoyManager : GenericBuoyManager
    {
        public static bool CAN_CREATE_FAKE_BUOY = false;
        public static bool INCLUDE_ATON_FLAG = false;
        public static bool TEST_FLAG = false;

        /// <summary>
        /// Holds only the latest report per MMSI, since AddReport assigns by key. It is static, so
        /// every BuoyManager shares one dictionary, and each read or write in this class locks the
        /// dictionary itself. Keep that lock on any new access so the enumerations in
        /// RemoveOldActiveReports and DrawGL never overlap a write.
        /// </summary>
        public static Dictionary<int, AISReportOld> ActiveReports = new Dictionary<int, AISReportOld>();

        /// <summary>
        /// Static, and replaced by each constructor and by Serialize on load, so it refers to the
        /// most recently created or loaded connection; the status handler is attached again at each
        /// replacement.
        /// </summary>
        public static TransmitterCommunication Transmitter;
        public static bool TransmitterGNNSFixReceived = false;

        public static ReceiverCommunication Receiver;
        public static bool ReceiverGNNSFixReceived = false;

        public static int BroadcastingInterval_s;

        /// <summary>
        /// Minimum gap in seconds between CheckConsistency events; OnTimer raises one only once
        /// more than this has elapsed.
        /// </summary>
        private const int secondsBetweenConsistencyChecks = 30;
        /// <summary>
        /// AIS message ID 21 is the Aid-to-Navigation report; reports with this ID are drawn and
        /// labelled as AtoN, and all others are drawn as plain buoys.
        /// </summary>
        private const int AISMessage21AtoN = 21;

        public delegate void OnCheckConsistency();
        /// <summary>
        /// Raised from OnTimer through GlobalSingleton.MF_BeginInvoke rather than directly inside
        /// the timer call, with a null check so it is skipped when nothing subscribes.
        /// </summary>
        public static event OnCheckConsistency CheckConsistency;

        public static string s_GetTypeName()
        {
            return "BuoyManager";
        }
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        private List<AISReportOld> inconsistentReports = new List<AISReportOld>();
        private BuoySlotHandler slotHandler = new BuoySlotHandler();

        private int numberOfActiveBuoysOnTransmitter;
        private int numberOfActiveBuoysOnReceiver;
        /// <summary>
        /// Starts at construction time, so the first CheckConsistency is raised only after more
        /// than 30 seconds of timer ticks.
        /// </summary>
        private DateTime lastConsistencyCheck = DateTime.Now;
        /// <summary>
        /// Shown in the property grid as the keep duration. ReportTooOld uses it as its limit.
        /// </summary>
        private int secondsWithNoUpdate = 500; // Aribtrarily chosen number. 

        /// <summary>
        /// Creates fresh transmitter and receiver objects, replacing any held in the static fields,
        /// and then adds the virtual and synthetic child managers.
        /// </summary>
        public BuoyManager()
        {
            EModel.Name = "Buoy Manager";
            InitializeComponents();
            InitializeChildren();
        }
        private void InitializeComponents()
        {
            InitializeTransmitter();
            InitializeReceiver();
        }
        private void InitializeTransmitter()
        {
            Transmitter = new TransmitterCommunication();
            Transmitter.StatusParsed += Transmitter_StatusParsed;
        }

        private void InitializeReceiver()
        {
            Receiver = new ReceiverCommunication();
            Receiver.StatusParsed += Receiver_StatusParsed;
            Receiver.AIVDMParsed += Receiver_AIVDMParsed;

        }
        private void InitializeChildren()
        {
            AddChild(new VirtualBuoyManager(), true);
            AddChild(new SyntheticBuoyInformation.SyntheticBuoyManager(), true);
        }
        /// <summary>
        /// Only the exact string "1" counts as a fix, and any other status value clears the flag.
        /// The active buoy count is overwritten by every sentence.
        /// </summary>
        private void Transmitter_StatusParsed(NavSimSentenceStatus status)
        {
            if (status.GNSSPositionFixStatus.Equals("1"))
            {
                TransmitterGNNSFixReceived = true;
            }
            else
            {
                TransmitterGNNSFixReceived = false;
            }
            numberOfActiveBuoysOnTransmitter = status.NumberOfActiveVirtualBuoys;
        }
        private void Receiver_StatusParsed(NavSimSentenceStatus status)
        {
            if (status.GNSSPositionFixStatus.Equals("1"))
            {
                ReceiverGNNSFixReceived = true;
            }
            else
            {
                ReceiverGNNSFixReceived = false;
            }
            numberOfActiveBuoysOnReceiver = status.NumberOfActiveVirtualBuoys;

        }

        private void Receiver_AIVDMParsed(AISReportOld aisReport)
        {
            AddReport(aisReport);
        }
        /// <summary>
        /// Assigning by MMSI replaces an earlier report from the same station. This also restarts
        /// its age, because ReportTooOld reads the stored report's own receive time.
        /// </summary>
        private void AddReport(AISReportOld aisReport)
        {
            lock (ActiveReports)
            {
                ActiveReports[aisReport.MMSI] = aisReport;
            }
        }

        public override bool OnTimer(int ticks)
        {
            // The non-short-circuit | makes RemoveOldActiveReports run on every tick; with || it
            // would be skipped whenever the base timer already reported an update.
            bool updated = base.OnTimer(ticks) |
            RemoveOldActiveReports();
            if (TimeToCheckConsistency())
            {
                // The timestamp is reset before the event is queued, so the next check is timed
                // from this tick and not from when the subscribers finish.
                lastConsistencyCheck = DateTime.Now;
                GlobalSingleton.MF_BeginInvoke(() => CheckConsistency?.Invoke());
            }
            return updated;

        }

        private bool RemoveOldActiveReports()
        {
            lock (ActiveReports)
            {
                // MMSIs are gathered first and removed in a second loop because removing from a
                // Dictionary while enumerating its Values throws InvalidOperationException. The
                // result is true when at least one report was dropped, and OnTimer passes that on
                // as an update.
                List<int> mmsisToRemove = new List<int>();
                foreach (AISReportOld report in ActiveReports.Values)
                {
                    if (ReportTooOld(report))
                    {
                        mmsisToRemove.Add(report.MMSI);
                    }
                }
                foreach (int mmsiToRemove in mmsisToRemove)
                {
                    ActiveReports.Remove(mmsiToRemove);
                }
                return mmsisToRemove.Count > 0;
            }
        }

        /// <summary>
        /// The comparison is strict: with the default of 500 seconds, a report received 500 s ago
        /// is kept and one received 501 s ago is dropped.
        /// </summary>
        private bool ReportTooOld(AISReportOld aisReport)
        {
            // A report is dropped once it is older than the configured keep duration.
            return (DateTime.Now - aisReport.TimeOfReportReceived).TotalSeconds > secondsWithNoUpdate;
        }

        /// <summary>
        /// Also strict, so 30.5 s after the last check returns true and exactly 30 s does not. It
        /// is asked only from OnTimer, so the real gap is 30 s plus up to one tick.
        /// </summary>
        private bool TimeToCheckConsistency()
        {
            return (DateTime.Now - lastConsistencyCheck).TotalSeconds > secondsBetweenConsistencyChecks;
        }

        /// <summary>
        /// Reports without a latitude, or whose position cannot be converted, are skipped before
        /// any GL state is pushed, so every PushAttrib and PushMatrix below is matched by its pop.
        /// </summary>
        public override void DrawGL(CaltaTec.GLParameters Glp)
        {
            if (Glp == null)
            {
                return;
            }

            base.DrawGL(Glp);

            lock (ActiveReports)
            {
                foreach (AISReportOld aisReport in ActiveReports.Values)
                {
                    if (!aisReport.MessageParameters.ContainsKey(AISReportOld.MessageParameter.Latitude))
                    {
                        continue;
                    }

                    EVector3D drawingPosition = GetDrawingPosition(aisReport);

                    if (drawingPosition == null)
                    {
                        continue;
                    }

                    // CurrentBit saves the current colour, which GetStringToDraw changes on the
                    // next line; PopAttrib restores it so one report's label colour does not carry
                    // over to the next report.
                    GL.PushAttrib(AttribMask.CurrentBit | AttribMask.TextureBit);
                    string aisMessage = GetStringToDraw(aisReport);

                    GL.PushMatrix();
                    // AtoN reports are drawn as a texture chosen by their TypeOfAtoN value, unless
                    // drawAsSphere is set or the report has no type; in those cases they fall back
                    // to the sphere used for other reports.
                    if (aisReport.MessageID == AISMessage21AtoN)
                    {
                        if (drawAsSphere)
                        {
                            Glp.DrawSphereManip(drawingPosition, sphereScale);
                        }
                        else if (!aisReport.MessageParameters.ContainsKey(AISReportOld.MessageParameter.TypeOfAtoN))
                        {
                            Glp.DrawSphereManip(drawingPosition, sphereScale);
                        }
                        else
                        {
                            // The stored type is unboxed with an int cast, so it must be held as a
                            // boxed int; any other boxed type throws InvalidCastException here.
                            int aisTypeIndex = (int)aisReport.MessageParameters[AISReportOld.MessageParameter.TypeOfAtoN];
                            DrawTexture(Glp, aisTypeIndex, drawingPosition);
                        }
                    }
                    else
                    {
                        Glp.DrawSphereManip(drawingPosition, sphereScale); // Is buoy
                    }

                    // The label is drawn after translating by the report's position relative to
                    // the camera target, so the x and y alignments place it around the buoy.
                    // PopMatrix undoes the translation before the next report.
                    eGl.glTranslate(drawingPosition - Glp.Camera.TargetENZ_cm);
                    if (drawLabel)
                    {
                        Glp.DrawStringPost(aisMessage, xAlignment, yAlignment, false);

                    }

                    GL.PopMatrix();
                    GL.PopAttrib();
                }
            }
        }

        /// <summary>
        /// Returns a position in centimetres (metres times 100) on the zero-height plane, matching
        /// the centimetre camera target that DrawGL subtracts. WGS84LonLat2EN_m is tried first, and
        /// WGS84LonLat_deg2EN_mOld only when that returns null; if both return null, DrawGL skips
        /// the report. For example, a point 12.5 m east and 40 m north gives (1250, 4000, 0). Both
        /// coordinates are unboxed as doubles.
        /// </summary>
        private EVector3D GetDrawingPosition(AISReportOld aisReport)
        {
            double receivedLongitude_deg = (Double)aisReport.MessageParameters[AISReportOld.MessageParameter.Longitude];
            double receivedLatitude_deg = (Double)aisReport.MessageParameters[AISReportOld.MessageParameter.Latitude];

            SimpleGeodesy geodesy = GlobalSingleton.DataModel.GetGeodesy();
            var coordinates = geodesy.WGS84LonLat2EN_m(new EVector3D(receivedLongitude_deg, receivedLatitude_deg, 0));
            if (coordinates == null)
            {
                coordinates = geodesy.WGS84LonLat_deg2EN_mOld(new EVector3D(receivedLongitude_deg, receivedLatitude_deg, 0));
                if (coordinates == null)
                {
                    return null;
                }
            }
            double h = coordinates.Y;
            var drawingPosition = new EVector3D(coordinates.X, h, 0) * 100;
            return drawingPosition;
        }

        /// <summary>
        /// The label is the AtoN name when the report has a non-empty one, otherwise the MMSI. As a
        /// side effect it sets the GL colour, green for AtoN and blue for everything else, and
        /// DrawGL scopes that change with PushAttrib.
        /// </summary>
        private string GetStringToDraw(AISReportOld aisReport)
        {
            string aisMessage = "";
            if (aisReport.MessageID == AISMessage21AtoN)
            {
                aisMessage = (aisReport.MessageParameters.ContainsKey(AISReportOld.MessageParameter.NameOfAtoN) &&
                                        (string)aisReport.MessageParameters[AISReportOld.MessageParameter.NameOfAtoN] != "") ?
                                        (string)aisReport.MessageParameters[AISReportOld.MessageParameter.NameOfAtoN] :
                                        aisReport.MMSI.ToString();
                GL.Color3(0.0, 1.0, 0.0);
            }
            else // Is any AIS that's not an ATON. 
            {
                aisMessage = aisReport.MMSI.ToString();
                GL.Color3(0.0, 0.0, 1.0);
            }
            return aisMessage;
        }



        /// <summary>
        /// Rebuilds the shared slot stack from scratch each time a manager is added, replacing
        /// whatever slots it held.
        /// </summary>
        public override void OnAdded()
        {
            BuoySlotHandler.PopulatePreConfiguratedSlots();

        }
        /// <summary>
        /// Detaches the event handlers and then closes both connections; the static Transmitter and
        /// Receiver objects stay assigned.
        /// </summary>
        public override void OnRemoved(RemoveEvents mode)
        {
            base.OnRemoved(mode);

            UnsubscribeEvents();
            Transmitter.CloseConnection();
            Receiver.CloseConnection();
        }
        /// <summary>
        /// Lime when fake buoys are allowed or the transmitter has a GNSS fix, and yellow only when
        /// neither holds.
        /// </summary>
        public override System.Drawing.Color GetTextColor()
        {
            if (CAN_CREATE_FAKE_BUOY)
            {
                return System.Drawing.Color.Lime;
            }
            else
            {
                if (TransmitterGNNSFixReceived == false)
                {
                    return System.Drawing.Color.Yellow;
                }
                else
                {
                    return System.Drawing.Color.Lime;
                }
            }
        }

        private void UnsubscribeEvents()
        {
            if (Transmitter != null)
            {
                Transmitter.StatusParsed -= Transmitter_StatusParsed;
            }
            if (Receiver != null)
            {
                Receiver.StatusParsed -= Receiver_StatusParsed;
                Receiver.AIVDMParsed -= Receiver_AIVDMParsed;
            }
        }

        /// <summary>
        /// The six text entries are matched by position in OnContextMenuCommand, so adding or
        /// reordering items here needs the same change there.
        /// </summary>
        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            Select(this);
            items.Add("Open Transmitter Connection");
            items.Add("Close Transmitter Connection");
            items.Add("Open Receiver Connection");
            items.Add("Close Receiver Connection");
            items.Add(new ToolStripSeparator());
            items.Add("Activate All Buoys");
            items.Add("Deactivate All Buoys");
        }

        /// <summary>
        /// The base consumes its own entries and returns the index relative to these. Each check
        /// post-decrements, so at most one branch runs, and the returned value is the input minus
        /// six for a derived class to continue from. Trace: 2 fails the first two checks, matches
        /// the third and opens the receiver, and -4 is returned.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex = base.OnContextMenuCommand(nIndex);
            if (nIndex-- == 0)
            {
                OpenTransmitterConnection();
            }
            if (nIndex-- == 0)
            {
                CloseTransmitterConnection();
            }
            if (nIndex-- == 0)
            {
                OpenReceiverConnection();
            }
            if (nIndex-- == 0)
            {
                CloseReceiverConnection();
            }
            if (nIndex-- == 0)
            {
                ActivateAllBuoys();
            }
            if (nIndex-- == 0)
            {
                DeactivateAllBuoys();
            }
            return nIndex;
        }


        private void OpenTransmitterConnection()
        {
            if (!Transmitter.IsConnected())
            {
                Transmitter.ShowDialogue();

            }
            else
            {
                EMessageBox.Show("A connection to the transmitter is already open. If you wish to open a new connection, close the current connection first.",
                                "Connection already open");
            }
        }

        private void CloseTransmitterConnection()
        {
            Transmitter.CloseConnection();
        }

        private void OpenReceiverConnection()
        {
            if (!Receiver.IsConnected())
            {
                Receiver.ShowDialogue();
            }
            else
            {
                EMessageBox.Show("A connection to the receiver is already open. If you wish to open a new connection, close the current connection first.",
                                "Connection already open");
            }
        }

        private void CloseReceiverConnection()
        {
            Receiver.CloseConnection();
        }


        /// <summary>
        /// Children are iterated as SpecificBuoyManager. The first child that returns false ends
        /// the loop, so the children after it are never asked.
        /// </summary>
        private void ActivateAllBuoys()
        {
            foreach (SpecificBuoyManager child in this.m_Children)
            {
                if (!child.OnActivateAllBuoys()) // If an error occurred, let's just stop. 
                {
                    break;
                }
            }
        }

        private void DeactivateAllBuoys()
        {
            foreach (SpecificBuoyManager child in this.m_Children)
            {
                if (!child.OnDeactivateAllBuoys()) // If an error occurred, let's just stop. 
                {
                    break;
                }
            }
        }


        /// <summary>
        /// These property names are referenced as strings in GetDynamicGrid, so renaming one
        /// requires changing the matching string there.
        /// </summary>
        public string TransmitterIpAddress { get { return Transmitter.IpAddress; } }
        public int TransmitterPort { get { return Transmitter.Port; } }
        public bool TransmitterConnected { get { return Transmitter.IsConnected(); } }
        public string ReceiverIpAddress { get { return Receiver.IpAddress; } }
        public int ReceiverPort { get { return Receiver.Port; } }
        public bool ReceiverConnected { get { return Receiver.IsConnected(); } }
        public int BroadcastingInterval { get { return BroadcastingInterval_s; } }

        /// <summary>
        /// The connection and fix rows are passed as fixed strings when the grid is built, so they
        /// show the state at that moment.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addInt("AIS label x alignment", "xAlignment", "", 1, "The x position of the AIS message label in reference to its position.");
            dgc.addInt("AIS label y alignment", "yAlignment", "", 1, "The y position of the AIS message label in reference to its positoon.");
            dgc.addInt("AIS keep duration", "secondsWithNoUpdate", "", 1, "Amount of seconds AIS signals will be kept for without having received any additional signal. AIS that surpass this duration will be discarded and thusly will not be drawn.");

            dgc.addCategory("Transmitter Information");

            dgc.addString("IP Address", "TransmitterIpAddress", "IP address of the transmitter.").setReadOnly(true);
            dgc.addInt("Port", "TransmitterPort", "", 1, "Port of the transmitter").setReadOnly(true);
            dgc.addStringReadOnly("Connected", TransmitterConnected ? "Yes" : "No").setDescription("Shows the connection state of the transmitter.").setReadOnly(true);
            dgc.addStringReadOnly("GNNS Fix Received", TransmitterGNNSFixReceived ? "Yes" : "No").setDescription("Shows whether the transmitter has received its GNNS fix.").setReadOnly(true);

            dgc.addCategory("Receiver Information");
            dgc.addString("IP Address", "ReceiverIpAddress", "IP address of the receiver.").setReadOnly(true);
            dgc.addInt("Port", "ReceiverPort", "", 1, "Port of the receiver").setReadOnly(true);
            dgc.addStringReadOnly("Connected", ReceiverConnected ? "Yes" : "No").setDescription("Shows the connection state of the receiver.").setReadOnly(true);
            dgc.addStringReadOnly("GNNS Fix Received", ReceiverGNNSFixReceived ? "Yes" : "No").setDescription("Shows whether the receiver has received its GNNS sfix.").setReadOnly(true);

        }

        /// <summary>
        /// The same routine saves and loads. Slot handler state comes first, then the two
        /// connection settings as strings, which are filled from the live objects only when saving.
        /// </summary>
        public override void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
        {
            base.Serialize(ser);

            slotHandler.Serialize(ser);

            string sTransmitterCommunication = "";
            string sReceiverCommunication = "";
            if (ser.IsSaving())
            {
                sTransmitterCommunication = Transmitter.ToSerializeString();
                sReceiverCommunication = Receiver.ToSerializeString();
            }
            ser.SerializeString(ref sTransmitterCommunication, "TransmitterCommunication");
            ser.SerializeString(ref sReceiverCommunication, "ReceiverCommunication");

            if (ser.IsLoading())
            {
                // On load, the deserialized object replaces the static field, so its handlers are
                // attached here just as InitializeTransmitter does, and a connection saved as open
                // is reopened.
                Transmitter = (TransmitterCommunication)Transmitter.FromSerializeString(sTransmitterCommunication);
                Transmitter.StatusParsed += Transmitter_StatusParsed;
                if (Transmitter.CommunicationIsOpen)
                {
                    Transmitter.OpenConnectionOnManagerLoaded();

                }
                Receiver = (ReceiverCommunication)Receiver.FromSerializeString(sReceiverCommunication);
                Receiver.StatusParsed += Receiver_StatusParsed;
                Receiver.AIVDMParsed += Receiver_AIVDMParsed;
                if (Receiver.CommunicationIsOpen)
                {
                    Receiver.OpenConnectionOnManagerLoaded();
                }
            }
        }
    }
}
