/*
 * Models a surveyed vessel that turns live navigation values into autopilot output and passes
 * operator commands on to the autopilot. On the master, a background thread calls
 * SendAutopilotCommand about every 100 ms. That method gathers runline or waypoint values from
 * live data into an AutoPilotDataContainer, and SendToAutoPilot sends them either as checksummed
 * NMEA sentences to a direct output stream or through an OnBoardHubHandler as NMEA or one ALVETRO
 * sentence. OnTimer refreshes position, speed and course made good, and at the UpdateTick rate
 * feeds manual-form or joystick values. Mode, control, speed and heading commands are written
 * straight to the output stream on the master and go out as BroadCast2Packet messages over the
 * NaviScan connection on other nodes. A reader task polls the input stream once a second and
 * publishes the autopilot's status fields to live data, and the master forwards them to remotes.
 */
using Alvetro.Common.AlertCenter;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.GeneralObject;
using Alvetro.Utils;
using static Alvetro.Utils.Extensions;
using Alvetro.Utils.LiveData;
using Newtonsoft.Json;
using NaviModel.Dashboard;
using NaviModel.KudaCore;
using NaviModel.NaviScan.Instruments;
using Alvetro.Utils.AlvetroIO;
using NaviModel.Joystick;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WeifenLuo.WinFormsUI.Docking;
using static NaviScanCommunication.NaviScanPackages;
using NaviModel.OnlineConnection;
using NaviModel.LanviraCore;
using NaviModel.AutoEDockForm;
using NaviSuiteCommunication;
using NaviModel.NaviPac;
using Alvetro.SVProfiles;
using static SelroNor.AutoControl;
using System.Collections.Concurrent;

namespace NaviModel.Vehicles
{
    public class NaviScanVehicle : Vessel
    {
        /// <summary>
        /// Source whose cancellation ends the GetFeedbackFromAutoPilot loop. OnRemoved cancels and
        /// disposes it. The loop also cancels it after any exception, so reading then stops for the
        /// life of this object.
        /// </summary>
        private CancellationTokenSource cancelToken = new CancellationTokenSource();
        /// <summary>
        /// Reader task started by setInputUri. OnRemoved waits on it after cancelling, so removal
        /// can block for about a second while the loop sleeps.
        /// </summary>
        private Task syncTask;
        /// <summary>
        /// Stays CancellationToken.None in this class, so ThrowIfCancellationRequested on it never
        /// throws and the reader loop stops through cancelToken.
        /// </summary>
        private CancellationToken token = CancellationToken.None;
        /// <summary>
        /// Endpoint of the OnBoardHubHandler. Both values are read only when a handler is created
        /// while obhHandler is null, so editing them later does not move an existing handler.
        /// IPAddress.Parse throws on a malformed address.
        /// </summary>
        private string OBHIP = "127.0.0.1";
        private int OBHPort = 4242;
        /// <summary>
        /// Rounding applied to cross-track error, closing velocity and the RMB distances. The
        /// sentences still print with "F5", so a setting of 3 turns 0.0012345 into 0.001, printed
        /// as 0.00100.
        /// </summary>
        private int NMEAdecimals = 5;

        /// <summary>
        /// Bit flags that combine. Each NMEA bit turns on one sentence in ConstructNmeaOutput or
        /// SendHdt. NaviSuiteKudaAutopilot gates the mode, control, manual, arm and stop commands
        /// and the forwarding of status to remotes. For example, 0x10 | 0x20 = 0x30 sends only HDT
        /// and VTG.
        /// </summary>
        [Flags]
        public enum NmeaPatternTypes
        {
            none = 0x00,
            APA = 0x01,
            APB = 0x02,
            XTE = 0x04,
            RMB = 0x08,
            HDT = 0x10,
            VTG = 0x20,
            NaviSuiteKudaAutopilot = 0x40,
        }
        /// <summary>
        /// Taken from the connection when OnNaviScanVehicle creates the vehicle. The value none
        /// makes NmeaVerifiedAndLogged refuse every NMEA sentence.
        /// </summary>
        public NmeaPatternTypes NmeaPatters;

        /// <summary>
        /// Grid switch. When true, outgoing NMEA, manual speed and heading commands, joystick
        /// values and raw input from the autopilot are also written to the message log.
        /// </summary>
        bool _sendAutoPilotToLog = false;

        /// <summary>
        /// Holds the "Manual USV Control" form while it is open. OnTimer feeds _manualControl to
        /// the autopilot only while Target is set, and the form's close handler clears it.
        /// </summary>
        private readonly NMReference<AutoFormViewNode> _autoFormManualControlViewNode = new NMReference<AutoFormViewNode>();
        /// <summary>
        /// Slider values bound to the manual-control form. OpenInstrumentControl replaces this
        /// object on every call, and it is set to null when that form closes.
        /// </summary>
        private ManualControl _manualControl = new ManualControl();
        /// <summary>
        /// Seconds without a valid autopilot status after which an empty read publishes placeholder
        /// values.
        /// </summary>
        private int InfoTimeout = 5;//in seconds
        /// <summary>
        /// Time-stamped positions in metres used by calculateSpeedAndCourseMadeGood. After each
        /// call it holds at most 11 entries.
        /// </summary>
        private Queue<KeyValuePair<DateTime, EVector3D>> _positionHistory = new Queue<KeyValuePair<DateTime, EVector3D>>();
        /// <summary>
        /// Countdown of OnTimer passes before manual values go out. It starts at 2, so the first
        /// pass after the form opens only counts down and every later pass sends.
        /// </summary>
        private int nextManualT = 2;
        
        /// <summary>
        /// Created lazily by HandleObhAutopilot, or when the grid switches to OBH, and then kept.
        /// While it is null the thruster button reports no connection.
        /// </summary>
        private OnBoardHubHandler obhHandler;

        /// <summary>
        /// When set, every rate-limited OnTimer pass sends its speed and heading and writes the
        /// gyro back into its ActualHeading.
        /// </summary>
        public NaviscanVesselJoystickViewNode JoystickViewNode;

        /// <summary>
        /// Guards _autoPilotOutputReceivedForLiveData. SetFromString writes that field from the
        /// reader task, and the OnTimer forwarding path reads it.
        /// </summary>
        public object ReceivedAutopilotDataLock = new object();
        /// <summary>
        /// Started by each constructor. It runs Thread_autopilotOutput as a background thread.
        /// </summary>
        protected Thread autoPilotOutputThread;
        /// <summary>
        /// Chooses the route in SendToAutoPilot. Its grid enum's pre-change handler also rebuilds
        /// autopilotProtocolList and the selected protocol.
        /// </summary>
        private AutopilotType _autopilotType = AutopilotType.Legacy_Direct;
        /// <summary>
        /// Choices offered for "AutoPilot protocol". The initial None and NMEA match what
        /// Autopilot_ChangeToLegacy builds for the default Legacy_Direct.
        /// </summary>
        private List<AutopilotProtocol> autopilotProtocolList = new List<AutopilotProtocol>() { AutopilotProtocol.None, AutopilotProtocol.NMEA };
        /// <summary>
        /// Milliseconds between the rate-limited passes of OnTimer. With 100 ms and 11 stored
        /// positions, speed made good spans about one second.
        /// </summary>
        private int UpdateTick = 100;
        /// <summary>
        /// Survey speed in m/s. It is pushed to the hub handler when edited in the grid, and it is
        /// editable only while the connection type is OBH.
        /// </summary>
        private float _autopilotSurveySpeed = 1f;
        private int smgCalculation = 25;
        /// <summary>
        /// Last autopilot status as a text buffer. Access it through ReceivedAutopilotData so the
        /// lock is taken.
        /// </summary>
        private AutoPilotOutput _autoPilotOutputReceivedForLiveData;
        /// <summary>
        /// Time of the last status that had a real field. It starts at DateTime.MinValue, so the
        /// first empty read already exceeds InfoTimeout and publishes placeholders.
        /// </summary>
        private DateTime _receivedValidAutoPilotData;
        /// <summary>
        /// Starts the output thread only. Unlike the numbered constructor, it sets no GUID or gyro
        /// link.
        /// </summary>
        public NaviScanVehicle()
        {
            autoPilotOutputThread = new Thread(() => Thread_autopilotOutput())
            {
                Name = "AutoPilot output thread"
            };
            autoPilotOutputThread.Start();
        }
        /// <summary>
        /// Connection kept on the parent VehicleManager. It is null when getParent finds none, and
        /// each caller in this class uses ?. on it.
        /// </summary>
        public NMOnlineConnection NaviScanConnection
        {
            get
            {
                return getParent<VehicleManager>()?.NaviScanConnection;
            }
        }
        /// <summary>
        /// Lock-wrapped access, so a status being written by the reader task and one being read for
        /// forwarding never interleave.
        /// </summary>
        public AutoPilotOutput ReceivedAutopilotData
        {
            get
            {
                lock (ReceivedAutopilotDataLock)
                {
                    return _autoPilotOutputReceivedForLiveData;
                }
            }
            set
            {
                lock (ReceivedAutopilotDataLock)
                {
                    _autoPilotOutputReceivedForLiveData = value;
                }
            }
        }
        /// <summary>
        /// Adds an error bulb while setInputUri or setOutputUri has left an error message.
        /// </summary>
        public override void GetTreeNodeInfo(SelroNor.TreeNodeInfo tni)
        {
            base.GetTreeNodeInfo(tni);
            if (!string.IsNullOrEmpty(ErrorMessage))
            {
                tni.status_bulps.Add(StatusBulbs.Type.Error, ErrorMessage);
            }
        }
        public static string s_GetTypeName()
        {
            return "NaviScanVehicle";
        }
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }
        /// <summary>
        /// Always true here, so this check in NmeaVerifiedAndLogged never blocks a sentence.
        /// </summary>
        public override bool IsValidData()
        {
            return true;
        }
        /// <summary>
        /// The number is cast to short and padded to 31 digits for the GUID key, so 7 becomes
        /// thirty zeros followed by 7. OnNaviScanVehicle builds the same key, which is how it finds
        /// this vehicle again. Numbers above 32767 wrap in the cast.
        /// </summary>
        public NaviScanVehicle(int objectno)
        {
            ObjectNo = (short)objectno;
            var noStr = ObjectNo.ToString("D31");
            var naviscanVessel = Vessel.CreateGuidFromKey("NaviscanVessel", noStr);
            SetGUID(naviscanVessel);

            SetGyroLink(this, "Gyro");
            autoPilotOutputThread = new Thread(() => Thread_autopilotOutput())
            {
                Name = "AutoPilot output thread"
            };
            autoPilotOutputThread.Start();
        }
        /// <summary>
        /// Runs endlessly with a 100 ms period by subtracting the time spent sending from the
        /// sleep: 30 ms of work sleeps 70 ms, and 150 ms sleeps 0. Only the master sends. An
        /// exception raises an alert and the loop carries on.
        /// </summary>
        private void Thread_autopilotOutput()
        {
            // Background, so this endless loop does not keep the process alive at shutdown.
            Thread.CurrentThread.IsBackground = true;
            while (true)
            {
                DateTime startTime = DateTime.Now;
                try
                {
                    if (SyncRoot.IsMaster())
                    {
                        SendAutopilotCommand();
                    }
                }
                catch (Exception ex)
                {
                    AlertAbout.Error("NSV_APC", "Error in sending AutoPilot Command: " + ex.Message);
                }
                int spentTime = (int)(DateTime.Now - startTime).TotalMilliseconds;
                int sleepTime = 100 - spentTime;
                if (sleepTime < 0) { sleepTime = 0; }
                Thread.Sleep(sleepTime);
            }
        }
        /// <summary>
        /// Copies the connection's reference point into this vessel, mirrors the resulting values
        /// into viewablePositionalData and raises the change event. It returns early, changing
        /// nothing, when there is no connection or no reference point.
        /// </summary>
        private void UpdatePosition()
        {
            var center = this.NaviScanConnection?.getCRP(false);
            if (center == null) { return; }
            Motion motion = NaviScanConnection?.GetChildren<Motion>()?.FirstOrDefault();
            // Latest heave published for the connection's first Motion child, or NaN when no value
            // is found.
            double heave = GlobalSingleton.DataModel.LiveDataHandler.Last<double>(motion, "Heave")?.Data ?? Double.NaN;
            // The centre position arrives in centimetres and is scaled to metres. Gyro, roll and
            // pitch come from the same reference point.
            this.UpdatePosition(center.GetCenterPositionENZ_cm() * 0.01, center.Gyro, center.Roll, center.Pitch, heave, DateTime.Now);

            this.viewablePositionalData.ObNo = this.ObjectNo;
            this.viewablePositionalData.Easting = this.Easting;
            this.viewablePositionalData.Northing = this.Northing;
            // Height is the negative of Depth, so a depth of 12.5 m shows as -12.5.
            this.viewablePositionalData.Height = -this.Depth;
            this.viewablePositionalData.Smg = this.Smg;
            this.viewablePositionalData.Heave = heave;
            this.viewablePositionalData.Depth = this.Depth;
            this.viewablePositionalData.Gyro = this.Gyro;
            this.viewablePositionalData.Cmg = this.Cmg;
            this.viewablePositionalData.Roll = this.Roll;
            this.viewablePositionalData.Pitch = this.Pitch;
            this.viewablePositionalData.MeridianConvergence = this.MeridianConvergence;
            // A null heading is shown as 0.
            this.viewablePositionalData.Heading = this.Heading ?? 0;

            OnCurrentPositionalViewDataChanged?.Invoke();
        }

        /// <summary>
        /// Output stream to the autopilot, opened by setOutputUri on the master. HasAutoPilot
        /// reports whether it exists, and each direct writer returns early without it.
        /// </summary>
        private AlvetroIO.IOStream _autoPilotOutputToAutoPilot;
        /// <summary>
        /// Input stream that GetFeedbackFromAutoPilot reads once a second.
        /// </summary>
        private AlvetroIO.IOStream _autoPilotInputFromAutoPilot;
        public string NmeaOutput
        {
            get
            {
                return "NMEA Output";
            }
        }

        public bool HasAutoPilot
        {
            get
            {
                return _autoPilotOutputToAutoPilot != null;
            }
        }


        /// <summary>
        /// Protocol used on the OBH route. ALVETRO also moves HDT into ConstructNmeaOutput. The
        /// connection-type handlers reset it, and Serialize restores it with NMEA as the load
        /// default.
        /// </summary>
        private AutopilotProtocol _selectedAutoPilotProtocol = AutopilotProtocol.None;
        /// <summary>
        /// Builds one autopilot update from the latest live data values. For every protocol except
        /// ALVETRO, HDT is sent first on its own, and the rest is skipped when the survey is
        /// passive or there is neither a runline nor a waypoint to steer to.
        /// </summary>
        private void SendAutopilotCommand()
        {
            if (_selectedAutoPilotProtocol != AutopilotProtocol.ALVETRO)
            {
                // This early HDT always goes through SendLegacyAutoPilotNMEA, the direct stream,
                // whatever the connection type. It comes before the passive and no-target checks,
                // so heading still goes out while nothing is being steered.
                SendHdt(new AutoPilotDataContainer() { gyro = Math.Round(this.Gyro, 3) }, SendLegacyAutoPilotNMEA);
                if (CurrentSurveyingState == SurveyingState.Passive)
                {
                    return;
                }
                else if (Runline == null && Waypoint == null)
                {
                    return;
                }
            }


            // Header for APA and APB. It is the runline name, replaced by the waypoint name
            // whenever a waypoint is set, and empty when neither exists.
            string ptRunline = Runline != null ? (GlobalSingleton.LiveDataHandler.Last<string>(this, "Runline Name")?.Data ?? "") : "";
            if (Waypoint != null) { ptRunline = GlobalSingleton.LiveDataHandler.Last<string>(this, "Waypoint Name")?.Data ?? ""; }
            double invalid = Double.NaN;
            string runlineName = GlobalSingleton.LiveDataHandler.Last<string>(this, "Runline Name")?.Data;
            string runLineNavigation = GlobalSingleton.LiveDataHandler.Last<string>(this, "Runline Navigation")?.Data;
            // Each value is the latest live data entry this vehicle has under that name. A missing
            // number becomes NaN, which the "F5" fields print as NaN, and a missing string stays
            // null or empty.
            double kp = GlobalSingleton.LiveDataHandler.Last<double>(this, "KP")?.Data ?? invalid;
            string dal = GlobalSingleton.LiveDataHandler.Last<string>(this, "DAL")?.Data;
            double dol = GlobalSingleton.LiveDataHandler.Last<double>(this, "DOL")?.Data ?? invalid;
            double dcc = GlobalSingleton.LiveDataHandler.Last<double>(this, "DCC")?.Data ?? invalid;
            double deos = GlobalSingleton.LiveDataHandler.Last<double>(this, "DEOS")?.Data ?? invalid;
            string etaEos = GlobalSingleton.LiveDataHandler.Last<string>(this, "ETA EOS")?.Data;
            string ettEos = GlobalSingleton.LiveDataHandler.Last<string>(this, "ETT EOS")?.Data ?? "";
            double deol = GlobalSingleton.LiveDataHandler.Last<double>(this, "DEOL")?.Data ?? invalid;
            string etaEol = GlobalSingleton.LiveDataHandler.Last<string>(this, "ETA EOL")?.Data;
            string ettEol = GlobalSingleton.LiveDataHandler.Last<string>(this, "ETT EOL")?.Data;
            double nextHeading = GlobalSingleton.LiveDataHandler.Last<double>(this, "Next Segment Heading")?.Data ?? invalid;
            double SegHeading = GlobalSingleton.LiveDataHandler.Last<double>(this, "Segment Heading")?.Data ?? invalid;
            string steerDirection = GlobalSingleton.LiveDataHandler.Last<string>(this, "Direction To Steer")?.Data ?? "";
            double DTD = GlobalSingleton.LiveDataHandler.Last<double>(this, "Bearing To Destination")?.Data ?? invalid;
            double headingOffTarget = GlobalSingleton.LiveDataHandler.Last<double>(this, "Heading off Target")?.Data ?? invalid;
            double destLat = GlobalSingleton.LiveDataHandler.Last<double>(this, "Destination Latitude")?.Data ?? invalid;
            double destLon = GlobalSingleton.LiveDataHandler.Last<double>(this, "Destination Longitude")?.Data ?? invalid;
            // Cross-track distance is the absolute value of DCC, so -3.2 m gives 3.2 m. The
            // steering side is sent separately as directionToSteer.
            double drol = double.IsNaN(dcc)? invalid : Math.Abs(dcc); 
            
            string status1 = "V"; // V = Invalid, A = Valid
            string status2 = "V"; // V = Invalid, A = Valid
            string unit = "N"; // N = Nautical mile
            // The hemisphere letter is taken from the sign before Abs drops it: -33.5 gives "S"
            // and 33.5. Zero gives "S" or "W". NaN fails both comparisons and is overwritten with
            // "V" just below.
            string destLatDirection = destLat > 0 ? "N" : "S";
            string destLonDirection = destLon > 0 ? "E" : "W";

            if (double.IsNaN(destLon)) { destLonDirection = "V"; }
            if (double.IsNaN(destLat)) { destLatDirection = "V"; }
            destLat = Math.Abs(destLat);
            destLon = Math.Abs(destLon);

            double velocityClosing = invalid;

            string fromID = "";
            string toID = "";

            // Waypoint IDs come from the current runline segment. With InverseRunline they swap,
            // so a segment from 4 to 5 is reported as from 5 to 4.
            if (Runline != null)
            {
                var segment = this._currentRunlineSegment;
                fromID = segment?.Start.ID.ToString() ?? "";  // From waypoint
                toID = segment?.End.ID.ToString() ?? "";       // To waypoint

                if (InverseRunline)
                {
                    fromID = toID;          // From waypoint
                    toID = segment?.Start.ID.ToString() ?? ""; // To waypoint
                }
            }

            // Steering to a single waypoint overrides the runline values. Cross-track and offset
            // become 0, ETT replaces ETT EOS, and the range comes from "Range 2D".
            if (Waypoint != null)
            {
                drol = 0;// because we dont have a line to track on our way
                dcc = 0; // because we dont have a line to track on our way
                ettEos = GlobalSingleton.LiveDataHandler.Last<string>(this, "ETT")?.Data ?? "";
                steerDirection = GlobalSingleton.LiveDataHandler.Last<string>(this, "Direction To Steer")?.Data ?? "";
                DTD = GlobalSingleton.LiveDataHandler.Last<double>(this, "Bearing To Destination")?.Data ?? invalid;
                headingOffTarget = GlobalSingleton.LiveDataHandler.Last<double>(this, "Heading off Target")?.Data ?? invalid;
                deos = GlobalSingleton.LiveDataHandler.Last<double>(this, "Range 2D")?.Data ?? invalid;


                toID = Waypoint.ID.ToString(); // To waypoint
                // Arrival flag. With ellipses, status1 becomes "A" inside the waypoint radius, for
                // example a range of 4 m against a 5 m radius. Without ellipses, only a range of
                // exactly 0 counts.
                if (Waypoint.Ellipses.Any())
                {
                    if (deos < Waypoint.Radius_m)
                    {
                        status1 = "A";
                    }
                }
                else if (deos == 0)
                {
                    status1 = "A";
                }
            }


            // Closing speed is range over time left: 926 m with 00:05:00 left gives 3.087 m/s
            // before the conversion to knots. An empty or unparsable time leaves it NaN.
            if (TimeSpan.TryParse(ettEos, out TimeSpan timeToEndOfSegment))
            {
                velocityClosing = Alvetro.Utils.EUtil.mps2knots(deos / timeToEndOfSegment.TotalSeconds);
                velocityClosing = Math.Round(velocityClosing, NMEAdecimals);
            }

            // Converted to nautical miles and rounded. At five decimals one step is 0.00001 NM,
            // about 1.9 cm.
            double crossTrackErrorNM = Alvetro.Utils.EUtil.m2nauticalmile(drol); // How far off course the vessel is
            crossTrackErrorNM = Math.Round(crossTrackErrorNM, NMEAdecimals);
            double gyro = Math.Round(this.Gyro, 3);
            // Course and speed made good come from calculateSpeedAndCourseMadeGood, which OnTimer
            // runs, not from live data.
            double COG = this.Cmg;
            double speedMadeGoodInKnots = Alvetro.Utils.EUtil.mps2knots(this.Smg);
            // Snapshot handed to every formatter. It carries metres and m/s alongside the
            // nautical-mile and knot values, so each sentence picks the unit it prints.
            AutoPilotDataContainer autoPilotData = new AutoPilotDataContainer()
            {
                crossTrackErrorNM = crossTrackErrorNM
                ,directionToSteer = steerDirection
                ,unit = unit
                ,status1 = status1
                ,status2 = status2
                ,segHeading = SegHeading
                ,header = ptRunline
                , bearingToDestination = DTD
                , headingOffTarget = headingOffTarget
                , dolM = dcc
                , toID = toID
                , fromID = fromID
                , destLat = destLat
                , destLatDirection = destLatDirection
                , destLon = destLon
                , destLonDirection = destLonDirection
                , rangeM = deos
                , closingVelocityKnots = velocityClosing
                , gyro = gyro
                , smg = this.Smg
                , next_length = lengthOfNextSegment
                , next_segExitHeading = exitHeadingOfNextSegment
                , next_arcRadius = arcRadiusOfNextSegment
                , NMEAdecimals = NMEAdecimals
                , smg_knots = speedMadeGoodInKnots
                , cmg = COG
            };
            //$ALVETRO, ORP, AUT, Gyro(xxx.x deg)[00035.00], SMG(x.x m/s)[2.5], DOL(x.x m)[123.1], CoursMG(x.x)[345.5], AARadius(x.x)[250.5], Status, HDragExit
            SendToAutoPilot(autoPilotData);
        }
        /// <summary>
        /// Legacy_Direct writes NMEA to the direct stream whatever protocol is selected. OBH also
        /// honours the selected protocol. None sends nothing.
        /// </summary>
        private void SendToAutoPilot(AutoPilotDataContainer data)
        {
            switch (_autopilotType) 
            {
                case AutopilotType.OBH:
                    HandleObhAutopilot(data); break;
                case AutopilotType.Legacy_Direct:
                    ConstructNmeaOutput(data, SendLegacyAutoPilotNMEA); break;
                case AutopilotType.None:
                default:
                    return; 
            }
        }

        /// <summary>
        /// Runs on every output-thread cycle. It creates the handler on first use from OBHIP and
        /// OBHPort, sends a heartbeat, then sends the chosen protocol. A malformed address throws
        /// here and ends up in the thread's alert.
        /// </summary>
        private void HandleObhAutopilot(AutoPilotDataContainer data)
        {
            if (obhHandler == null)
            {
                obhHandler = new OnBoardHubHandler(new System.Net.IPEndPoint(System.Net.IPAddress.Parse(OBHIP), OBHPort), this);
            }
            obhHandler.Heartbeat();

            switch (_selectedAutoPilotProtocol) {
            case AutopilotProtocol.NMEA:
                ConstructNmeaOutput(data, SendObhAutoPilotNMEA); break;
            case AutopilotProtocol.ALVETRO:
                ConstructAlvetroFormatOutput(data, SendObhAutoPilotNMEA); break;
            case AutopilotProtocol.None:
            default:
                return; 
            }
        }

        /// <summary>
        /// Builds one comma-separated sentence with fixed decimals and invariant formatting, so a
        /// gyro of 35 prints as 35.00. The checksum digits follow the trailing comma directly. The
        /// sentence bypasses NmeaVerifiedAndLogged, so it is not written to the log.
        /// </summary>
        private void ConstructAlvetroFormatOutput(AutoPilotDataContainer data, Action<string> sendToAutoPilot)
        {
            string alvetroNmeaFormat = FormattableString.Invariant($"$ALVETRO,ORP,AUT,{data.gyro:0.00},{data.smg:0.00},{data.dolM:0.000},{data.segHeading:0.00},{data.rangeM:0.00},{data.status1},{data.next_segExitHeading:0.00},{data.next_length:0.00},{data.next_arcRadius:0.00},");
            AddNmeaChecksumAndTerminator(ref alvetroNmeaFormat);
            sendToAutoPilot(alvetroNmeaFormat);
        }
        /// <summary>
        /// Each sentence is sent only if its flag is set, in the fixed order APA, APB, XTE, RMB,
        /// then HDT for ALVETRO, then VTG.
        /// </summary>
        private void ConstructNmeaOutput(AutoPilotDataContainer data, Action<string> sendToAutoPilot)
        {
            // Values were already rounded to NMEAdecimals, and "F5" then pads them: 0.0012345 NM
            // with 3 decimals becomes 0.001 and prints as 0.00100.
            if (NmeaPatters.HasFlag(NmeaPatternTypes.APA))
            {
                string format = "F5";
                // Each sentence ends in "*" so that AddNmeaChecksumAndTerminator can append the
                // two hex digits and CR LF.
                string apa = FormattableString.Invariant($"$EIAPA,A,A,{data.crossTrackErrorNM.ToString(format, CultureInfo.InvariantCulture)},{data.directionToSteer},{data.unit},{data.status1},{data.status2},{data.segHeading.ToString(format, CultureInfo.InvariantCulture)},T,{data.header},A*");
                AddNmeaChecksumAndTerminator(ref apa);
                if (NmeaVerifiedAndLogged(apa))
                    sendToAutoPilot(apa);
            }
            if (NmeaPatters.HasFlag(NmeaPatternTypes.APB))
            {
                string format = "F5";

                string apb = FormattableString.Invariant($"$EIAPB,A,A,{data.crossTrackErrorNM.ToString(format, CultureInfo.InvariantCulture)},{data.directionToSteer},{data.unit},{data.status1},{data.status2},{data.segHeading.ToString(format, CultureInfo.InvariantCulture)},T,{data.header},{data.bearingToDestination.ToString(format, CultureInfo.InvariantCulture)},T,{data.headingOffTarget.ToString(format, CultureInfo.InvariantCulture)},T,A*");
                AddNmeaChecksumAndTerminator(ref apb);
                if (NmeaVerifiedAndLogged(apb))
                    sendToAutoPilot(apb);
            }
            if (NmeaPatters.HasFlag(NmeaPatternTypes.XTE))
            {
                string format = "F5";
                string xte = FormattableString.Invariant($"$EIXTE,A,A,{data.crossTrackErrorNM.ToString(format, CultureInfo.InvariantCulture)},{data.directionToSteer},{data.unit},A*");
                AddNmeaChecksumAndTerminator(ref xte);
                if (NmeaVerifiedAndLogged(xte))
                    sendToAutoPilot(xte);
            }
            if (NmeaPatters.HasFlag(NmeaPatternTypes.RMB))
            {
                string format = "F5";
                // Offset and range are converted from metres to nautical miles. dolInNm is printed
                // with no fixed format, so 0.0015 prints as 0.0015, not 0.00150.
                double dolInNm = Alvetro.Utils.EUtil.m2nauticalmile(data.dolM);
                dolInNm = Math.Round(dolInNm, NMEAdecimals);
                double wayPointRangeInNm = Alvetro.Utils.EUtil.m2nauticalmile(data.rangeM);
                wayPointRangeInNm = Math.Round(wayPointRangeInNm, NMEAdecimals);
                // This string is not built through FormattableString.Invariant, but each value is
                // formatted with the invariant culture.
                string rmb = $"$EIRMB,A,{dolInNm.ToString(CultureInfo.InvariantCulture)},{data.directionToSteer},{data.toID},{data.fromID},{data.destLat.ToString(format, CultureInfo.InvariantCulture)},{data.destLatDirection},{data.destLon.ToString(format, CultureInfo.InvariantCulture)},{data.destLonDirection},{wayPointRangeInNm.ToString(format, CultureInfo.InvariantCulture)},{data.bearingToDestination.ToString(format, CultureInfo.InvariantCulture)},{data.closingVelocityKnots.ToString(format, CultureInfo.InvariantCulture)},{data.status1},A*";
                AddNmeaChecksumAndTerminator(ref rmb);
                if (NmeaVerifiedAndLogged(rmb))
                    sendToAutoPilot(rmb);
            }
            // In the ALVETRO protocol this path carries HDT; the other protocols have already
            // sent it at the start of SendAutopilotCommand.
            if(_selectedAutoPilotProtocol == AutopilotProtocol.ALVETRO)
            {
                this.SendHdt(data, sendToAutoPilot);
            }
            // Built by concatenation from five-decimal invariant values: course made good,
            // data.smg_knots and data.smg.
            if (NmeaPatters.HasFlag(NmeaPatternTypes.VTG))
            {
                string format = "F5";
                var vtg = "$EIVTG," +data.cmg.ToString(format, CultureInfo.InvariantCulture) +",T,,," +data.smg_knots.ToString(format, CultureInfo.InvariantCulture) +",N," +data.smg.ToString(format, CultureInfo.InvariantCulture) +",K*";
                AddNmeaChecksumAndTerminator(ref vtg);
                if (NmeaVerifiedAndLogged(vtg))
                    sendToAutoPilot(vtg);
            }
        }

        /// <summary>
        /// Sends only when the HDT flag is set. The action decides the route: the direct stream
        /// from the start of SendAutopilotCommand, or the OBH action when the protocol is ALVETRO.
        /// </summary>
        private void SendHdt(AutoPilotDataContainer data, Action<string> sendToAutoPilot)
        {
            if (NmeaPatters.HasFlag(NmeaPatternTypes.HDT))
            {
                // The gyro value comes in rounded to 3 decimals and is formatted with the invariant
                // culture, so the decimal separator is always '.'.
                string hdt = $"$EIHDT,{data.gyro.ToString(CultureInfo.InvariantCulture)},T*";
                AddNmeaChecksumAndTerminator(ref hdt);
                if (NmeaVerifiedAndLogged(hdt))
                    sendToAutoPilot(hdt);
            }
        }

        /// <summary>
        /// Gate for each NMEA sentence: no flags, invalid data or an empty string refuse it.
        /// Logging comes before the remote check, so a remote still logs what it would have sent
        /// but gets false.
        /// </summary>
        private bool NmeaVerifiedAndLogged(string s)
        {
            if (NmeaPatters == NmeaPatternTypes.none) return false;
            if (!IsValidData()) { return false; }
            if (string.IsNullOrEmpty(s)) { return false; }
            if (_sendAutoPilotToLog) { GlobalSingleton.LogMessage(s); }

            if (SyncRoot.IsRemote()) { return false; }

            return true;
        }

        /// <summary>
        /// Writes one sentence to the direct stream. Failures go to EMessageBox.ShowErrorOnce under
        /// the key "AutoPilotError", which every autopilot writer here shares.
        /// </summary>
        private void SendLegacyAutoPilotNMEA(string s)
        {
            if (_autoPilotOutputToAutoPilot == null) { return; }
            try
            {
                _autoPilotOutputToAutoPilot?.WriteLine(s);
            }
            catch (Exception ex)
            {
                EMessageBox.ShowErrorOnce("AutoPilot Error\n" + ex.Message, "AutoPilot", "AutoPilotError");
            }
        }
        /// <summary>
        /// Hands the sentence to the hub handler, which HandleObhAutopilot creates before calling
        /// here.
        /// </summary>
        private void SendObhAutoPilotNMEA(string s)
        {
            try
            {
                obhHandler.SendAutoControl(s);
            }
            catch (Exception ex)
            {
                EMessageBox.ShowErrorOnce("AutoPilot Error\n" + ex.Message, "AutoPilot", "AutoPilotError");
            }
        }

        /// <summary>
        /// Appends the checksum and CR LF in place: "$AB*" has its delimiters removed to give "AB",
        /// 0x41 ^ 0x42 = 0x03, and the result is "$AB*03\r\n".
        /// </summary>
        private void AddNmeaChecksumAndTerminator(ref string strIn)
        {
            string checksum = GetChecksumForNMEA(strIn);
            string nmeaStr = strIn + checksum + "\r\n";
            strIn = nmeaStr;
        }

        /// <summary>
        /// XOR of every character left after '$', '!' and '*' are removed, given as two uppercase
        /// hex digits, high nibble first. Any exception, such as an empty string or a character
        /// code above 255, yields an empty checksum instead of throwing.
        /// </summary>
        public static string GetChecksumForNMEA(string apa)
        {
            string checksum = "";
            try
            {
                byte intValue = XorAscii(ReplaceChecksumDeliters(apa));
                string lsb = GetLSB(intValue);
                string msb = GetMSB(intValue);
                checksum = msb + lsb;
            }
            catch (Exception ex)
            {
            }
            return checksum;
        }
        /// <summary>
        /// High nibble as one hex digit: 0x5A &amp; 0xF0 is 0x50, printed "50", whose first
        /// character is "5". A zero high nibble prints "0".
        /// </summary>
        public static string GetMSB(byte intValue)
        {
            return Convert.ToByte(intValue & 0xF0).ToString("X")?.First().ToString();
        }
        /// <summary>
        /// Low nibble as one hex digit: 0x5A &amp; 0x0F is 0x0A, printed "A".
        /// </summary>
        public static string GetLSB(byte intValue)
        {
            return Convert.ToByte((intValue & 0xF)).ToString("X")?.Last().ToString();
        }
        /// <summary>
        /// Removes the delimiters wherever they occur, not only at the ends.
        /// </summary>
        private static string ReplaceChecksumDeliters(string apa)
        {
            return apa.Replace("$", "").Replace("!", "").Replace("*", "");
        }
        /// <summary>
        /// XORs the character codes left to right, so "AB" gives 0x03. It throws on an empty
        /// string, because str[0] is read first, and on a character code above 255.
        /// </summary>
        public static byte XorAscii(string str)
        {
            byte result = Convert.ToByte(str[0]);
            for (int i = 1; i < str.Length; ++i)
            {
                result ^= Convert.ToByte(str[i]);
            }
            return result;
        }
        /// <summary>
        /// Finds or creates the vehicle for a NaviScan object number. The connection is stored on
        /// the VehicleManager on every call. A new vehicle takes its NMEA flags, name and autopilot
        /// URIs from the connection and is added to the manager. An existing vehicle is returned
        /// unchanged.
        /// </summary>
        public static NaviScanVehicle OnNaviScanVehicle(NMOnlineConnection naviscanConnection, int id)
        {
            short realno = (short)id;

            var noStr = realno.ToString("D31");
            var naviscanVessel = Vessel.CreateGuidFromKey("NaviscanVessel", noStr);
            var es = GlobalSingleton.DataModel.GetManager<VehicleManager>();
            ///Sets the Handler for all NaviScan Vehicles - should be a once off linkage for the current module.
            es.NaviScanConnection = naviscanConnection;
            var vessel = es.GetSelectableByGUID<NaviScanVehicle>(naviscanVessel);
            if (vessel == null)
            {
                vessel = new NaviScanVehicle((int)realno)
                {
                    NmeaPatters = (NmeaPatternTypes)((int?)naviscanConnection?.NmeaPatters ?? 0),
                };
                vessel.EModel.Name = naviscanConnection?.GetNaviScanVesselName() ?? "Vehicle";
                // Output is opened before input. Both setters return at once on a non-master, and
                // each clears ErrorMessage first, so after both calls ErrorMessage holds only an
                // input-port error, if any.
                vessel.setOutputUri(naviscanConnection?.outputToAutopilot);
                vessel.setInputUri(naviscanConnection?.inputFromAutopilot);
                es.AddChild(vessel);
            }
            return vessel;
        }
        /// <summary>
        /// Builds the property grid. NMEA flags appear as read-only On or Off text. Connection
        /// type, protocol, hub endpoint, survey speed, the thruster button and timing fields are
        /// editable and bound by field name.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            dgc.addCategory("AutoPilot output");
            dgc.addStringReadOnly("HDT", NmeaPatters.HasFlag(NmeaPatternTypes.HDT) ? "On" : "Off").setReadOnly(true);
            dgc.addStringReadOnly("APA", NmeaPatters.HasFlag(NmeaPatternTypes.APA) ? "On" : "Off").setReadOnly(true);
            dgc.addStringReadOnly("APB", NmeaPatters.HasFlag(NmeaPatternTypes.APB) ? "On" : "Off").setReadOnly(true);
            dgc.addStringReadOnly("XTE", NmeaPatters.HasFlag(NmeaPatternTypes.XTE) ? "On" : "Off").setReadOnly(true);
            dgc.addStringReadOnly("RMB", NmeaPatters.HasFlag(NmeaPatternTypes.RMB) ? "On" : "Off").setReadOnly(true);
            dgc.addStringReadOnly("HDT", NmeaPatters.HasFlag(NmeaPatternTypes.HDT) ? "On" : "Off").setReadOnly(true);
            dgc.addStringReadOnly("VTG", NmeaPatters.HasFlag(NmeaPatternTypes.VTG) ? "On" : "Off").setReadOnly(true);
            dgc.addStringReadOnly("NaviSuite Kuda Autopilot", NmeaPatters.HasFlag(NmeaPatternTypes.NaviSuiteKudaAutopilot) ? "On" : "Off").setReadOnly(true);
            dgc.addBool("Send Autopilot output to Log", nameof(_sendAutoPilotToLog), "");

            var _autopilotConnection = dgc.addEnum("AutoPilot connection", nameof(_autopilotType), "Select how to connect to the autopilot. 'Legacy' is dectly as in prior versions - but with limited protocols available, 'OBH' supports the advanced protocols also");
            // Hooked so that changing the connection type also rebuilds the protocol choices and
            // selection.
            _autopilotConnection.onPreChanged += AutoPilotConnectionOnPreChanged;

            dgc.addList("AutoPilot protocol", nameof(_selectedAutoPilotProtocol), autopilotProtocolList, "Select which communication protocol should be used for the autopilot");
            dgc.addString("OnBoardHandler IP Address", nameof(OBHIP), "Ip in format xxx.xxx.xxx.xxx");
            dgc.addInt("OnBoardHandler Port", nameof(OBHPort), "", 1, "Port number");
            // Editable only when the connection type is OBH. The read-only state is fixed when the
            // grid is built.
            var survSpeed = dgc.addFloat("AutoPilot Survey speed", nameof(_autopilotSurveySpeed), "m/s", 1, "Set Survey speed of AutoPilot.").setReadOnly(!(_autopilotType == AutopilotType.OBH));
            // Edits go straight to an existing hub handler. With no handler, the edit only changes
            // the field.
            survSpeed.onChanged += () => { obhHandler?.SetSurveySpeed(_autopilotSurveySpeed); };

            dgc.addTextButton("AutoPilot Thruster Enable", GetAutopilotThrusterEnableString, thrusterEnable, "Enable or Disable Autopilot thrusters.");

            dgc.addCategory("Parameters");
            dgc.addInt("NMEA Decimals", nameof(NMEAdecimals), "", 1, "Most NMEA instruments wont take decimal places larger than 5, sub 20cm accuracy ");
            dgc.addStringReadOnly("NMEA Unit", "N = Nautical Mile").setReadOnly(true);
            dgc.addInt("Smg calculation", nameof(smgCalculation), "", 1, "");

            dgc.addCategory("AutoPilot");
            dgc.addInt("Update Rate", nameof(UpdateTick), "", 1, "");

            dgc.addCategory("AutoPilot Information");
            // Info Timeout is shown only on the master, where the reader task uses it.
            if (SyncRoot.IsMaster())
                dgc.addInt("Info Timeout", nameof(InfoTimeout), "s", 1, "");
            
        }
        /// <summary>
        /// The caption follows the handler's current thruster state. Without a handler it reports
        /// no connection.
        /// </summary>
        string GetAutopilotThrusterEnableString()
        {
            if (obhHandler != null)
            {
                if (obhHandler.thrustersEnabled) {return "Disable thrusters";}else { return "Enable thrusters"; }
            }
            else
            {
                return "No connection to autopilot";
            }
        }

        /// <summary>
        /// Toggles the thrusters: enabled ones are disabled and the other way round. It does
        /// nothing without a handler.
        /// </summary>
        void thrusterEnable()
        {
            if (obhHandler != null)
            {
                if (obhHandler.thrustersEnabled)
                {
                    obhHandler.DisableThrusters();
                }
                else
                {
                    obhHandler.EnableThrusters();
                }
            }
        }

        /// <summary>
        /// Always allows the change. A new value first runs the leave step for the old type, then
        /// rebuilds the protocol choices for the new type. Choosing the same value changes nothing.
        /// </summary>
        private bool AutoPilotConnectionOnPreChanged(object old, object next)
        {
            if((AutopilotType)old == (AutopilotType)next) { return true; }
            Autopilot_ChangeFrom((AutopilotType)old);
            switch ((AutopilotType)next)
            {
                case AutopilotType.None: Autopilot_ChangeToNone(); break;
                case AutopilotType.Legacy_Direct: Autopilot_ChangeToLegacy(); break;
                case AutopilotType.OBH: Autopilot_ChangeToAlvetro(); break;
            }
            return true;
        }

        private void Autopilot_ChangeFrom(AutopilotType old)
        {
            switch (old)
            {
                case AutopilotType.None:
                    break;
                case AutopilotType.Legacy_Direct:
                    break;
                case AutopilotType.OBH:
                    break;
            }
        }

        /// <summary>
        /// Only None remains to choose.
        /// </summary>
        private void Autopilot_ChangeToNone()
        {

            autopilotProtocolList.Clear();
            autopilotProtocolList.Add(AutopilotProtocol.None);
            _selectedAutoPilotProtocol = AutopilotProtocol.None;
        }

        /// <summary>
        /// The direct connection offers NMEA only and selects it.
        /// </summary>
        private void Autopilot_ChangeToLegacy()
        {
            autopilotProtocolList.Clear();
            autopilotProtocolList.Add(AutopilotProtocol.None);
            autopilotProtocolList.Add(AutopilotProtocol.NMEA);
            _selectedAutoPilotProtocol = AutopilotProtocol.NMEA;
        }

        /// <summary>
        /// The hub connection offers all three protocols and starts on NMEA. It creates the handler
        /// now from the current OBHIP and OBHPort if none exists.
        /// </summary>
        private void Autopilot_ChangeToAlvetro()
        {
            autopilotProtocolList.Clear();
            autopilotProtocolList.Add(AutopilotProtocol.None);
            autopilotProtocolList.Add(AutopilotProtocol.NMEA);
            autopilotProtocolList.Add(AutopilotProtocol.ALVETRO);
            _selectedAutoPilotProtocol = AutopilotProtocol.NMEA;

            if (obhHandler == null) // In case of change while survey running
            {
                obhHandler = new OnBoardHubHandler(new System.Net.IPEndPoint(System.Net.IPAddress.Parse(OBHIP), OBHPort), this);
            }
        }

        /// <summary>
        /// Persists four settings on top of the base. The key strings must stay exactly as written
        /// or saved values will not load. The protocol loads with NMEA as its default, while a new
        /// object starts at None.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);

            ser.SerializeInt(ref NMEAdecimals, "NmeaDecimnals", 5);
            ser.SerializeEnum(ref _autopilotType, "AutoPilotType", AutopilotType.Legacy_Direct);
            ser.SerializeEnum(ref _selectedAutoPilotProtocol, "SelectedAutoPilotProtocol", AutopilotProtocol.NMEA);

            ser.SerializeInt(ref InfoTimeout, "InfoTimeout", 5);
        }

        /// <summary>
        /// Environment.TickCount value, in milliseconds, at which the next rate-limited pass of
        /// OnTimer is due.
        /// </summary>
        private int nextt;

        /// <summary>
        /// Each call refreshes the position, and the rest runs at most once per UpdateTick. On the
        /// master with the Kuda flag, calls whose tick count is a multiple of 100 also forward the
        /// latest autopilot status to remotes.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            if (ticks % 100 == 0 && SyncRoot.IsMaster() && NmeaPatters.HasFlag(NmeaPatternTypes.NaviSuiteKudaAutopilot))
            {
                SendAutopilotOutputToRemotes();
            }
            DateTime startTime = DateTime.Now;

            UpdatePosition();

            int tickCount = Environment.TickCount;
            if (tickCount >= nextt)
            {
                #region Prenvent racetime for to much to process
                // Example with UpdateTick 100: with nextt at 1000, tick 1050 runs and sets nextt
                // to 1100. Tick 1500 is more than 300 ms late, so nextt restarts at 1500 and
                // becomes 1600 rather than catching up with several passes in a row.
                if (tickCount > nextt + 300)
                {
                    nextt = tickCount; //Reset to current time if we are over 300ms past currently processed time
                }
                #endregion
                nextt += UpdateTick;

                calculateSpeedAndCourseMadeGood();

                if (_autoFormManualControlViewNode.Target != null)
                {
                    // After reaching 0 the countdown is set to 1, so from then on every pass
                    // sends.
                    nextManualT--;
                    if (nextManualT == 0)
                    {
                        nextManualT = 1;
                        DoManualControl();
                    }
                }
                else
                {
                    // No form is tracked: a leftover "Manual USV Control" view is removed silently
                    // and the countdown is rearmed to 2.
                    var node = GlobalSingleton.DataModel.GetViews()?.getSelectables<AutoFormViewNode>()?
                        .FirstOrDefault(o => o.EModel.Name == "Manual USV Control");
                    if (node != null)
                    {
                        GlobalSingleton.DataModel.GetViews().RemoveChild(node, RemoveEvents.Silent);
                        nextManualT = 2;
                    }
                }
                if (JoystickViewNode != null)
                {
                    if (_sendAutoPilotToLog) { GlobalSingleton.LogMessage($"Speed {JoystickViewNode.Speed}        Heading {JoystickViewNode.Heading}"); }

                    // The gyro is truncated to whole degrees for the joystick display, and the
                    // joystick speed is scaled by ten, so 5 is sent as 50.
                    JoystickViewNode.ActualHeading = (int)Gyro;
                    SendManualSpeed(JoystickViewNode.Speed * 10);
                    SendManualHeading(JoystickViewNode.Heading);
                }
                else
                {
                    // With no joystick node, any joystick view still in the view list is removed
                    // with RemoveEvents.Undo.
                    var n = GlobalSingleton.DataModel.GetViews().getSelectable<NaviModel.Joystick.NaviscanVesselJoystickViewNode>();
                    if (n != null) GlobalSingleton.DataModel.GetViews().RemoveChild(n, RemoveEvents.Undo);
                }
            }

            return base.OnTimer(ticks);
        }

        /// <summary>
        /// Slider speed in percent is scaled by ten and truncated, so 45.67 becomes 456. The
        /// heading goes out unchanged.
        /// </summary>
        private void DoManualControl()
        {
            SendManualSpeed((int)(_manualControl.speed * 10));
            SendManualHeading(_manualControl.heading);
        }

        /// <summary>
        /// The master writes the heading to its own autopilot stream through SetManualHeading. Any
        /// other node sends it as a ManualHeading packet over the NaviScan connection.
        /// </summary>
        private void SendManualHeading(double manualControlHeading)
        {
            if (SyncRoot.IsMaster())
            {
                SetManualHeading(manualControlHeading);
                return;
            }
            ManualHeadingControl_Packet mhcp = new ManualHeadingControl_Packet()
            {
                Heading = manualControlHeading
            };
            BroadCast2Packet PacketData = new BroadCast2Packet()
            {
                type = (int)BroadCast2PayloadType.ManualHeading,
                data = new BroadCast2PacketData()
                {
                    ManualHeadingControlPacket = mhcp
                }
            };
            this.NaviScanConnection?.SendNaviScanMessage(PacketData);
        }

        /// <summary>
        /// The master writes the speed through SetManualSpeed. Any other node sends a ManualSpeed
        /// packet over the NaviScan connection and, if logging is on, logs it.
        /// </summary>
        private void SendManualSpeed(int manualControlSpeed)
        {
            if (SyncRoot.IsMaster())
            {
                SetManualSpeed(manualControlSpeed);
                return;
            }
            ManualSpeedControl_Packet msc = new ManualSpeedControl_Packet()
            {
                speed = manualControlSpeed
            };
            BroadCast2Packet PacketData = new BroadCast2Packet()
            {
                type = (int)BroadCast2PayloadType.ManualSpeed,
                data = new BroadCast2PacketData()
                {
                    ManualSpeedControlPacket = msc
                }
            };
            this.NaviScanConnection?.SendNaviScanMessage(PacketData);
            if (_sendAutoPilotToLog) { GlobalSingleton.LogMessage($"AutoPilot Message: Manual Speed {manualControlSpeed} sent via naviscan"); }
        }
        /// <summary>
        /// Returns false until 12 positions have been queued. From then on, each call drops the
        /// oldest entry, leaving 11, and takes speed and course from the first and last of those.
        /// For example, 3 m east over 1.0 s gives Smg 3 m/s and Cmg the heading of that vector.
        /// Equal timestamps skip the update and keep the previous values.
        /// </summary>
        private bool calculateSpeedAndCourseMadeGood()
        {
            // Centimetres are scaled to metres. This runs after UpdatePosition has refreshed the
            // position in the same OnTimer call.
            _positionHistory.Enqueue(new KeyValuePair<DateTime, EVector3D>(DateTime.Now, this.GetCenterPositionENZ_cm() * 0.01));
            if (_positionHistory.Count<12) { return false; }
            _positionHistory.Dequeue();
            var first = _positionHistory.First();
            var last = _positionHistory.Last();
            var lastPosition = first.Value;
            var position = last.Value;
            var beforeTime = first.Key;
            
          

            double spentTime = (last.Key - beforeTime).TotalSeconds;
            if(spentTime != 0.0)
            {
                // Only the horizontal part of the displacement counts, so a change in height adds
                // no speed.
                EVector2D dt = (position - lastPosition).to2D();
                double d = dt.len(); //delta distance traveled
                this.Smg = d / spentTime;
                this.Cmg = dt.heading_deg();
            }

            return true;
        }
        
        /// <summary>
        /// Writes the disarm command, without a checksum, straight to the direct stream when that
        /// stream exists and the Kuda flag is set. The OBH route is not used here.
        /// </summary>
        public void SendEmergencyStopToAutoPilot()
        {
            if (_autoPilotOutputToAutoPilot == null || !NmeaPatters.HasFlag(NmeaPatternTypes.NaviSuiteKudaAutopilot)) { return; }
            try
            {
                string thrusterEnable = "$ALVETRO,ORP,ARM,SET,0,";
                _autoPilotOutputToAutoPilot?.WriteLine(thrusterEnable);
                GlobalSingleton.LogMessage("AutoPilot Message: Thruster Disable sent");
            }
            catch (Exception ex)
            {
                EMessageBox.ShowErrorOnce("AutoPilot Error\n" + ex.Message, "AutoPilot", "AutoPilotError");
            }
        }

        /// <summary>
        /// Empty while the last port setup worked. GetTreeNodeInfo shows it as an error bulb.
        /// </summary>
        private string ErrorMessage = "";
        protected override void getPropertyFlags(PropertyFlags pf)
        {
            pf.hasVisible = true;
            pf.hasName = false;
            pf.saveChildren = true;
        }
        public override bool canBeDeleted()
        {
            return true;
        }
        /// <summary>
        /// Master only. Opens the input port and starts the reader task. A failure is logged with
        /// ERR4905, written to the crash log and shown as the tree error, and then no reader is
        /// started.
        /// </summary>
        public void setInputUri(EUri uri)
        {
            if (!SyncRoot.IsMaster()) { return; }

            try
            {

                ErrorMessage = "";
                _autoPilotInputFromAutoPilot = AlvetroIO.CreatePort(uri, FileAccess.ReadWrite, FileMode.OpenOrCreate);
                // The reader runs on a thread-pool thread until cancelToken is cancelled.
                syncTask = new Task(GetFeedbackFromAutoPilot, token);
                syncTask.Start();
            }
            catch (Exception ex)
            {
                GlobalSingleton.LogError("ERR4905" + ex.Message);
                ECrashLog.writeLogLine(ex.ToString());
                ErrorMessage = "Autopilot Input Com Port Error ";
            }
        }

        /// <summary>
        /// Master only. Opens the stream the direct writers use. A failure is logged with ERR4903
        /// and leaves the field unchanged.
        /// </summary>
        public void setOutputUri(EUri uri)
        {
            if (!SyncRoot.IsMaster()) { return; }
            try
            {
                ErrorMessage = "";
                _autoPilotOutputToAutoPilot = AlvetroIO.CreatePort(uri, FileAccess.ReadWrite, FileMode.OpenOrCreate);
            }
            catch (Exception ex)
            {
                GlobalSingleton.LogError("ERR4903:" + ex.Message);
                ErrorMessage = "Autopilot Com Port Error";
            }
        }

        /// <summary>
        /// Stops the reader before closing the streams it reads. Errors from cancel, wait and
        /// dispose are swallowed so that the streams are still closed afterwards.
        /// </summary>
        public override void OnRemoved(RemoveEvents mode)
        {
            base.OnRemoved(mode);
            try
            {
                cancelToken?.Cancel();
                syncTask?.Wait();
                cancelToken?.Dispose();
            }
            catch (Exception ex)
            {

            }
            _autoPilotInputFromAutoPilot?.Close();
            _autoPilotInputFromAutoPilot?.Dispose();
            _autoPilotOutputToAutoPilot?.Close();
            _autoPilotOutputToAutoPilot?.Dispose();
        }

        /// <summary>
        /// Only the master arms the thrusters. Other nodes reach the master through
        /// SendStartThruster's packet.
        /// </summary>
        public override void StartNormalOperation()
        {
            if (SyncRoot.IsMaster())
            {
                SendNormalOperationToAutoPilot();
            }
        }

        /// <summary>
        /// Writes the arm command with value 1, without a checksum, to the direct stream. It needs
        /// that stream and the Kuda flag.
        /// </summary>
        public override void SendNormalOperationToAutoPilot()
        {
            if (_autoPilotOutputToAutoPilot == null || !NmeaPatters.HasFlag(NmeaPatternTypes.NaviSuiteKudaAutopilot)) { return; }
            try
            {
                string thrusterEnable = "$ALVETRO,ORP,ARM,SET,1,";
                _autoPilotOutputToAutoPilot?.WriteLine(thrusterEnable);
                GlobalSingleton.LogMessage("AutoPilot Message: Thruster Enable sent");
            }
            catch (Exception ex)
            {
                EMessageBox.ShowErrorOnce("AutoPilot Error\n" + ex.Message, "AutoPilot", "AutoPilotError");
            }
        }

        /// <summary>
        /// The master disarms directly. Any other node sends a NaviPac supervisor vehicle-control
        /// message carrying this object number instead.
        /// </summary>
        public override void SendAutoEmergencyStop()
        {
            if (SyncRoot.IsMaster())
                DoAutoEmergencyStop();
            else
            {
                // Fields other than the three set below keep the struct's default values.
                NaviSuiteCommunication.HK2_SupervisorVehicleControlMessage hk = default(NaviSuiteCommunication.HK2_SupervisorVehicleControlMessage);
                hk.obNum = this?.ObjectNo ?? -1;
                hk.vcMessage = 7;
                hk.staticNPobjGuid = Guid.Empty;
                GlobalSingleton.DataModel.SendNaviPacMessage(ref hk, HK_CMD.CMD_HK_SUPERVISOR_VEHICLE_CONTROL_MESSAGE);
            }
        }

        public override void DoAutoEmergencyStop()
        {
            SendEmergencyStopToAutoPilot();
        }

        /// <summary>
        /// Logs the current call stack with every idle request, then sends mode 0.
        /// </summary>
        public override void SendIdleToAutoPilot()
        {
            var val = Environment.StackTrace;
            GlobalSingleton.LogMessage("Send Idle\n\t" + val);
            SendModeToAutoPilot(0);
        }
        /// <summary>
        /// Mode numbers: idle 0, manual 1, manual with locked heading 2, auto 3. The manual form's
        /// close handler also sends 3.
        /// </summary>
        public override void SendManualModeToAutoPilot()
        {
            SendModeToAutoPilot(1);
        }
        public override void SendManualWithLockedHeadingToAutoPilot()
        {
            SendModeToAutoPilot(2);
        }
        public override void SendAutoToAutoPilot()
        {
            SendModeToAutoPilot(3);
        }
        /// <summary>
        /// The master writes the mode through SetMode. Any other node sends a Mode packet over the
        /// NaviScan connection.
        /// </summary>
        private void SendModeToAutoPilot(int mode)
        {
            if (SyncRoot.IsMaster())
            {
                SetMode(mode);
                return;
            }
            Mode_Packet mp = new Mode_Packet()
            {
                Mode = mode
            };
            BroadCast2Packet PacketData = new BroadCast2Packet()
            {
                type = (int)BroadCast2PayloadType.Mode,
                data = new BroadCast2PacketData()
                {
                    ModePacket = mp
                }
            };
            this.NaviScanConnection?.SendNaviScanMessage(PacketData);
        }
        /// <summary>
        /// SetControl logs control value 0 as PC control and 1 as joystick control.
        /// SendGiveBackControlToJoystickToAutoPilot sends the 1.
        /// </summary>
        public override void SendTakeControlToAutoPilot()
        {
            //Control over thrusters
            if (SyncRoot.IsMaster())
            {
                SetControl(0);
                return;
            }
            TakeControl_Packet tcp = new TakeControl_Packet()
            {
                TakeControl = 0
            };
            BroadCast2Packet PacketData = new BroadCast2Packet()
            {
                type = (int)BroadCast2PayloadType.TakeControl,
                data = new BroadCast2PacketData()
                {
                    TakeControlPacket = tcp
                }
            };
            this.NaviScanConnection?.SendNaviScanMessage(PacketData);
        }
        public void SendGiveBackControlToJoystickToAutoPilot()
        {
            if (SyncRoot.IsMaster())
            {
                SetControl(1);
                return;
            }
            TakeControl_Packet tcp = new TakeControl_Packet()
            {
                TakeControl = 1
            };
            BroadCast2Packet PacketData = new BroadCast2Packet()
            {
                type = (int)BroadCast2PayloadType.TakeControl,
                data = new BroadCast2PacketData()
                {
                    TakeControlPacket = tcp
                }
            };
            this.NaviScanConnection?.SendNaviScanMessage(PacketData);
        }
        /// <summary>
        /// The master applies the packet's speed through SetDefaultSpeed. Other nodes forward the
        /// whole packet.
        /// </summary>
        public override void SendSetSpeed(Speed_Packet speedPacket)
        {
            if (SyncRoot.IsMaster())
            {
                SetDefaultSpeed(speedPacket.speed);
                return;
            }
            BroadCast2Packet PacketData = new BroadCast2Packet()
            {
                type = (int)BroadCast2PayloadType.Speed,
                data = new BroadCast2PacketData()
                {
                    speedPacket = speedPacket
                }
            };
            this.NaviScanConnection?.SendNaviScanMessage(PacketData);
        }
        /// <summary>
        /// A speed above 100 is capped, so 150 gives 100, while -150 turns into 150. The uint cast
        /// truncates, so 72.9 gives 72. Unlike the other ALVETRO writers, it does not require the
        /// Kuda flag, and it logs every string it sends.
        /// </summary>
        public void SetDefaultSpeed(double speed) //is called on master only
        {
            if (!SyncRoot.IsMaster()) { return; }//just to make sure
            if (speed > 100) { speed = 100; }
            if (speed < -100) { speed = -speed; }
            string speedString = $"$ALVETRO,USV,VST,PCT,SET,{(uint)speed},";

            if (_autoPilotOutputToAutoPilot == null) { return; }
            try
            {
                _autoPilotOutputToAutoPilot?.WriteLine(speedString);
                GlobalSingleton.LogMessage(speedString);
            }
            catch (Exception ex)
            {
                EMessageBox.ShowErrorOnce("AutoPilot Error\n" + ex.Message, "AutoPilot", "AutoPilotError");
            }
        }

        /// <summary>
        /// The master arms through StartNormalOperation. Other nodes send a Thruster packet with
        /// ThrustersOn set.
        /// </summary>
        public override void SendStartThruster()
        {
            if (SyncRoot.IsMaster())
            {
                StartNormalOperation();
                return;
            }
            BroadCast2Packet PacketData = new BroadCast2Packet()
            {
                type = (int)BroadCast2PayloadType.Thruster,
                data = new BroadCast2PacketData()
                {
                    thrusterPacket = new Thruster_Packet()
                    {
                        ThrustersOn = true
                    }
                }
            };
            this.NaviScanConnection?.SendNaviScanMessage(PacketData);
        }

        /// <summary>
        /// Always goes out as a packet, on the master too. Nothing here writes the time to the
        /// autopilot stream.
        /// </summary>
        public override void SendEmergencyStopTime(int esEm)
        {
            BroadCast2Packet PacketData = new BroadCast2Packet()
            {
                type = (int)BroadCast2PayloadType.AutoEmergencyStopTime,
                data = new BroadCast2PacketData()
                {
                    AutoEmergencyStopTimePacket = new AutoEmergencyStopTimePacket()
                    {
                        time = esEm
                    }
                }
            };
            this.NaviScanConnection?.SendNaviScanMessage(PacketData);
        }
        /// <summary>
        /// Tells the NaviScan side that property collection is done. The runline name appears only
        /// in the log.
        /// </summary>
        public override void OnStopNaviScanLogging()
        {
            GlobalSingleton.LogMessage("Stop NaviScan Logging " + Runline?.EModel.Name);
            NaviScanConnection?.sendMessage(PayloadType.PropertyCollectionDoneTisu, "");
        }

        /// <summary>
        /// Starts property collection named after the current runline. Without a runline nothing is
        /// sent.
        /// </summary>
        public override void StartNaviScanLogging()
        {
            if (Runline != null)
            {
                GlobalSingleton.LogMessage("Start NaviScan Logging " + Runline.EModel.Name);
                NaviScanConnection?.sendMessage(PayloadType.PropertyCollectionStartTisu, Runline?.EModel.Name);
            }
        }

        /// <summary>
        /// Sends take control, then manual with locked heading, with 25 ms pauses that block the
        /// calling thread, before opening the manual form.
        /// </summary>
        public override void StartManualMode()
        {
            base.StartManualMode();
            // Send something to request to take control over thrusters
            SendTakeControlToAutoPilot();
            //action on delay for thruster change on USV
            Thread.Sleep(25);
            // Send something to thrusters to indicate we are doing manual actions 
            SendManualWithLockedHeadingToAutoPilot();
            //action on delay for thruster change on USV
            Thread.Sleep(25);
            OpenInstrumentControl();
        }

        #region Naviscan javaScript code joystick
        /// <summary>
        /// Closes any manual form view, then sends take control, manual with locked heading and
        /// thruster start with 25 ms pauses. It then creates the joystick node aimed at the current
        /// gyro heading, shows it in the vehicle control pane when that pane is found, and adds it
        /// to the views.
        /// </summary>
        public void StartJoystickViewManualMode()
        {
            if (_autoFormManualControlViewNode.Target != null)
            {
                var node = GlobalSingleton.DataModel.GetViews()?.
                   getSelectables<AutoFormViewNode>()?
                    .FirstOrDefault(o => o.EModel.Name == "Manual USV Control");
                if (node != null)
                {
                    GlobalSingleton.DataModel.GetViews().RemoveChild(node, RemoveEvents.Silent);

                }
            }

            SendTakeControlToAutoPilot();
            //action on delay for thruster change on USV
            Thread.Sleep(25);
            // Send something to thrusters to indicate we are doing manual actions 
            SendManualWithLockedHeadingToAutoPilot();
            //action on delay for thruster change on USV
            Thread.Sleep(25);
            SendStartThruster();

            JoystickViewNode = new NaviscanVesselJoystickViewNode()
            {
                Vessel = this,
                Heading = (int)Gyro,
                ActualHeading = (int)Gyro,

            };
            // The pane is matched by a caption containing the vehicle control window's title. With
            // no match, the form is not shown here but the node is still added to the views.
            var mfVehicleControlWindow = GlobalSingleton.MF._VehicleControlWindow;
            var dockform
             = mfVehicleControlWindow.DockPanel.Panes.FirstOrDefault(o => o.CaptionText.Contains(mfVehicleControlWindow.Text));
            if (dockform != null)
            {
                JoystickViewNode.getForm().Show(dockform);
            }


            GlobalSingleton.DataModel.GetViews().AddChild(JoystickViewNode);
        }
        #endregion
        /// <summary>
        /// Writes the mode command, without a checksum, to the direct stream, but only when that
        /// stream exists and the Kuda flag is set. Errors go to the shared error box.
        /// </summary>
        public void SetMode(int mode)
        {
            string modeString = $"$ALVETRO,ORP,MOD,SET,{mode},";

            if (_autoPilotOutputToAutoPilot == null || !NmeaPatters.HasFlag(NmeaPatternTypes.NaviSuiteKudaAutopilot)) { return; }
            try
            {
                _autoPilotOutputToAutoPilot?.WriteLine(modeString);
                GlobalSingleton.LogMessage($"AutoPilot Message: Mode {mode} sent");
            }
            catch (Exception ex)
            {
                EMessageBox.ShowErrorOnce("AutoPilot Error\n" + ex.Message, "AutoPilot", "AutoPilotError");
            }
        }
        /// <summary>
        /// Same gate as SetMode. 0 is logged as PC control and any other value as joystick control.
        /// </summary>
        public void SetControl(int control)
        {
            string controlString = $"$ALVETRO,ORP,MAN,TAKE,SET,{control},";

            if (_autoPilotOutputToAutoPilot == null || !NmeaPatters.HasFlag(NmeaPatternTypes.NaviSuiteKudaAutopilot)) { return; }
            try
            {
                _autoPilotOutputToAutoPilot?.WriteLine(controlString);
                var controlName = control == 0 ? "PC Control" : "Joystick Control";
                GlobalSingleton.LogMessage($"AutoPilot Message: Control {control} sent:  {controlName}");
            }
            catch (Exception ex)
            {
                EMessageBox.ShowErrorOnce("AutoPilot Error\n" + ex.Message, "AutoPilot", "AutoPilotError");
            }
        }
        /// <summary>
        /// The speed goes out as given, already scaled by ten by its callers, followed by two zero
        /// fields.
        /// </summary>
        public void SetManualSpeed(int speed)
        {
            string manualSpeedString = $"$ALVETRO,ORP,MAN,{speed},0,0,";
            if (_sendAutoPilotToLog) { GlobalSingleton.LogMessage($"AutoPilot Message: Manual Speed {speed} to be changed"); }


            if (_autoPilotOutputToAutoPilot == null || !NmeaPatters.HasFlag(NmeaPatternTypes.NaviSuiteKudaAutopilot)) { return; }
            try
            {
                _autoPilotOutputToAutoPilot?.WriteLine(manualSpeedString);
                if (_sendAutoPilotToLog) { GlobalSingleton.LogMessage($"AutoPilot Message: Manual Speed {speed} sent"); }
            }
            catch (Exception ex)
            {
                EMessageBox.ShowErrorOnce("AutoPilot Error\n" + ex.Message, "AutoPilot", "AutoPilotError");
            }
        }

        /// <summary>
        /// The heading is printed with two decimals and a '.' separator, so 123.456 gives 123.46.
        /// </summary>
        public void SetManualHeading(double h)
        {

            var headingString = h.ToString("F2", CultureInfo.InvariantCulture);
            string manualHeading = "$ALVETRO,ORP,THD,SET," + headingString + ",";

            if (_autoPilotOutputToAutoPilot == null || !NmeaPatters.HasFlag(NmeaPatternTypes.NaviSuiteKudaAutopilot)) { return; }
            try
            {
                _autoPilotOutputToAutoPilot?.WriteLine(manualHeading);
                if (_sendAutoPilotToLog) { GlobalSingleton.LogMessage("AutoPilot Message: Manual Heading " + headingString + " sent"); }

            }
            catch (Exception ex)
            {
                EMessageBox.ShowErrorOnce("AutoPilot Error\n" + ex.Message, "AutoPilot", "AutoPilotError");
            }
        }

        /// <summary>
        /// Polls about once a second. Non-masters and a missing or unreadable stream just wait.
        /// Otherwise whatever has arrived is read and parsed. Any exception cancels cancelToken
        /// after a one-second pause, which ends the loop for good.
        /// </summary>
        public void GetFeedbackFromAutoPilot()
        {
            while (!cancelToken.Token.IsCancellationRequested)
            {
                try
                {
                    token.ThrowIfCancellationRequested();
                    if (!SyncRoot.IsMaster()) { Thread.Sleep(1000); continue; }
                    if (_autoPilotInputFromAutoPilot == null || !_autoPilotInputFromAutoPilot.CanRead) { Thread.Sleep(1000); continue; }
                    string data = _autoPilotInputFromAutoPilot.ReadExisting();

                    if (_sendAutoPilotToLog) { GlobalSingleton.LogMessage("AutoPilot Message Received: " + data); }

                    GetAutopilotOutputFromReceivedInput(data);
                    Thread.Sleep(1000);

                }
                catch (Exception e)
                {
                    Thread.Sleep(1000);
                    try
                    {
                        cancelToken.Cancel();
                    }
                    catch (Exception)
                    {

                    }
                }
            }
        }
        /// <summary>
        /// Turns one read from the autopilot into published status fields, or into placeholders
        /// once the status has gone stale.
        /// </summary>
        private void GetAutopilotOutputFromReceivedInput(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                // Empty input within InfoTimeout of the last valid status changes nothing. After
                // that, a placeholder status is published; SetFromString turns its int.MinValue
                // and NaN fields into NaN and does not count it as valid.
                if ((DateTime.Now - _receivedValidAutoPilotData).TotalSeconds > InfoTimeout)
                {
                    var autopilotOutput = string.Format("{0};", int.MinValue) +
                    string.Format("{0};", int.MinValue) +
                    string.Format("{0};", int.MinValue) +
                    string.Format("{0};", int.MinValue) +
                    string.Format("{0};", int.MinValue) +
                    string.Format("{0};", double.NaN) +
                    string.Format("{0};", int.MinValue) +
                    string.Format("{0};", double.NaN) +
                    string.Format("{0};", double.NaN) +
                    string.Format("{0};", double.NaN) +
                    string.Format("{0};", double.NaN) +
                    string.Format("{0};", double.NaN) +
                    string.Format("{0};", double.NaN) +
                    string.Format("{0};", double.NaN) +
                    string.Format("{0};", double.NaN) +
                    string.Format("{0};", double.NaN) +
                    string.Format("{0};", int.MinValue) +
                    string.Format("{0};", int.MinValue) +
                    string.Format("{0};", int.MinValue) +
                    string.Format("{0};", int.MinValue) +
                    string.Format("{0};", int.MinValue) +
                    string.Format("{0};", int.MinValue) +
                    string.Format("{0};", int.MinValue) +
                    string.Format("{0};", int.MinValue) +
                    string.Format("{0}", double.NaN);
                    // Splitting gives the same shape of field array as a real status, so a single
                    // publishing path handles both.
                    var dataValues = autopilotOutput.Split(';');


                    SetFromString(this, dataValues);
                    return;
                }

            }

            // Only text containing "$EIVAAP,STA" is used. Everything before the first occurrence
            // is dropped, then the tag itself, so "x$EIVAAP,STA,1,2.5,A" yields the fields 1, 2.5
            // and A. Fields starting with four spaces are discarded.
            if (!s.Contains("$EIVAAP,STA")) { return; }
            int index = s.IndexOf("$EIVAAP,STA"); //shorten messages
            s = s.Remove(0, index);
            s = s.Replace("$EIVAAP,STA,", "");

            var splittedString = s.Split(new[] { ',' })
                   .Where(o => !o.StartsWith("    "))
                   .ToArray();



            SetFromString(this, splittedString);
        }

        /// <summary>
        /// Forwards the last stored status, read under its lock, as an AutoPilotOutput packet.
        /// OnTimer calls this on the master.
        /// </summary>
        private void SendAutopilotOutputToRemotes()
        {
            var val = ReceivedAutopilotData;
            BroadCast2Packet PacketData = new BroadCast2Packet()
            {
                type = (int)BroadCast2PayloadType.AutoPilotOutput,
                data = new BroadCast2PacketData()
                {
                    AutoPilotOutputPacket = new AutoPilotOutput_Packet()
                    { 
                    values = val
                    }
                }
            };
            NaviScanConnection?.SendNaviScanMessage(PacketData);
        }

        /// <summary>
        /// Removes the joystick view and creates the "Manual USV Control" form once, docked in the
        /// bottom half of the vehicle control pane. It then binds a fresh ManualControl that starts
        /// at the current gyro heading.
        /// </summary>
        private void OpenInstrumentControl()
        {
            if (JoystickViewNode != null)
            {
                GlobalSingleton.DataModel.GetViews().RemoveChild(JoystickViewNode, RemoveEvents.Undo);
            }
            if (_autoFormManualControlViewNode == null) { return; }
            if (_autoFormManualControlViewNode.Target == null)
            {
                AutoFormViewNode node = new AutoFormViewNode();
                node.EModel.Name = "Manual USV Control";
                GlobalSingleton.DataModel?.GetViews()?.AddChild(node);
                node.SetHost(this);
                //Find the dock pane with the Vehicle control windows name (ie Vehicle Control Window) and add the form to it
                var mfVehicleControlWindow = GlobalSingleton.MF._VehicleControlWindow;
                var dockform
                 = mfVehicleControlWindow.DockPanel.Panes.FirstOrDefault(o => o.CaptionText.Contains(mfVehicleControlWindow.Text));
                if (dockform != null)
                {
                    node.getForm().Show(dockform, DockAlignment.Bottom, 0.5);
                }

                _autoFormManualControlViewNode.Target = node;
                // Closing the form warns the user and clears Target first, so OnTimer stops using
                // _manualControl. It then sends auto mode and, 50 ms later, the emergency stop.
                node.OnClosed += (sender, args) =>
                {
                    EMessageBox.Show(
                        "Exiting Manual Control, and Stopping Thrusters",
                        "Stopping Manual Control",
                        System.Windows.Forms.MessageBoxButtons.OK);
                    _autoFormManualControlViewNode.Target = null;

                    _manualControl = null;
                    SendModeToAutoPilot(3);
                    Thread.Sleep(50);
                    SendAutoEmergencyStop();

                };
            }

            _manualControl = new ManualControl()
            {
                heading = this.Gyro
            };
            _autoFormManualControlViewNode.Target?.SetDialog(_manualControl);
        }

        /// <summary>
        /// Values edited on the manual form: speed in percent from -100 to 100, and heading in
        /// degrees.
        /// </summary>
        public class ManualControl : SelroNor.AutoForm.Host
        {
            public double speed;
            public double heading;
            int max = 100;
            int min = -100;
            /// <summary>
            /// Clamps values before the sliders are drawn. Speed 120 becomes 100 and NaN becomes
            /// -100. Heading wraps, so 359.5 becomes 0 and -0.3 becomes 359. The heading slider
            /// runs from -0.5 to 360, past both ends, so going over an end is wrapped on the next
            /// call.
            /// </summary>
            public void ExposeGui(Handler v)
            {
                if (speed >= max) { speed = max; }
                if (speed < min || Double.IsNaN(speed)) { speed = min; }

                if (heading > 359 || Double.IsNaN(heading)) { heading = 0; }
                if (heading < 0) { heading = 359; }

                v.Slider("Speed", ref speed, min, max, false, true, "%");
                v.Slider("Heading", ref heading, -0.5, 360, false, true, "°");
            }
        }

        /// <summary>
        /// Builds a dashboard of three battery widgets ranging from 0 to 100 and four text widgets,
        /// each given this vehicle and a live data name. It docks the dashboard on the right half
        /// of the vehicle control pane when that pane is found.
        /// </summary>
        public void OpenBattyIndicator()
        {
            var dashboardView = new NMDashboardView();
            var wigdetBattery2 = new BatteryWidget(this, "Battery Stbd Charge", 0, 100);
            var wigdetBattery1 = new BatteryWidget(this, "Battery Port Charge", 0, 100);
            var wigdetBattery3 = new BatteryWidget(this, "Battery General Charge", 0, 100);
            var vesselArmed = new TextTypeWidget(this, "Vessel Armed");
            var opMode = new TextTypeWidget(this, "Operation Mode");
            var manualSteering = new TextTypeWidget(this, "Manual Steering");
            var failMode = new TextTypeWidget(this, "System Failure Mode Active");

            dashboardView.AddChild(wigdetBattery1);
            dashboardView.AddChild(wigdetBattery3);
            dashboardView.AddChild(wigdetBattery2);

            dashboardView.AddChild(vesselArmed);
            dashboardView.AddChild(opMode);
            dashboardView.AddChild(manualSteering);
            dashboardView.AddChild(failMode);

            GlobalSingleton.DataModel.GetViews().AddChild(dashboardView, true);
            //Find the dock pane with the Vehicle control windows name (ie Vehicle Control Window) and add the form to it
            var mfVehicleControlWindow = GlobalSingleton.MF._VehicleControlWindow;
            var dockform
             = mfVehicleControlWindow.DockPanel.Panes.FirstOrDefault(o => o.CaptionText.Contains(mfVehicleControlWindow.Text));
            if (dockform != null)
            {
                dashboardView.getForm().Show(dockform, DockAlignment.Right, 0.5);

            }
        }

        /// <summary>
        /// Publishes a status received as an AutoPilotOutput by turning it back into ';'-separated
        /// fields for SetFromString, which also stores it again as ReceivedAutopilotData.
        /// </summary>
        public void SendAutopilotOutputToLiveData(AutoPilotOutput dataValues)
        {
            var val = dataValues.AsString();
            if (_sendAutoPilotToLog) { GlobalSingleton.LogMessage("AutoPilot Master Message Received: " + val); }

            var  dataValues2 = val.Split(';');

            SetFromString(this, dataValues2);
        }

        /// <summary>
        /// Takes the autopilot's status fields (from its "$EIVAAP,STA" sentence on the master, or
        /// as the master forwards them): keeps them, ';'-joined, as ReceivedAutopilotData for the
        /// remotes, and publishes each to live data under "AutoPilot Information". No file shows
        /// what each field means, so they are published by position ("STA 1", "STA 2", ...): that
        /// naming is the program's own. Fields are numbers where they read as one; the placeholder
        /// fields (int.MinValue, NaN) go out as NaN, and only a status with a real field counts as
        /// received for the Info Timeout.
        /// </summary>
        private static unsafe void SetFromString(NaviScanVehicle vehicle, string[] fields)
        {
            // Fields are joined back with ';' and copied as ASCII, at most AutoPilotOutput.Size -
            // 1 bytes, so longer text is cut off and the last byte is never written.
            string text = string.Join(";", fields);
            AutoPilotOutput output = new AutoPilotOutput();
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(text);
            for (int i = 0; i < bytes.Length && i < AutoPilotOutput.Size - 1; i++)
                output.text[i] = bytes[i];
            vehicle.ReceivedAutopilotData = output;

            DateTime now = DateTime.Now;
            bool valid = false;
            // Example: the fields 1, -2147483648 and A publish STA 1 = 1, STA 2 = NaN and STA 3 =
            // "A", and the status counts as valid because of STA 1.
            for (int i = 0; i < fields.Length; i++)
            {
                string name = "STA " + (i + 1);
                double d;
                if (double.TryParse(fields[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                {
                    if (d == int.MinValue || double.IsNaN(d))
                        d = double.NaN;
                    else
                        valid = true;
                    GlobalSingleton.LiveDataHandler.AddData(vehicle, d, name, "AutoPilot Information", "", now);
                }
                else
                {
                    // Text that is not a number counts as real unless it equals NaN's text in the
                    // current culture.
                    valid |= fields[i] != double.NaN.ToString();
                    GlobalSingleton.LiveDataHandler.AddData(vehicle, fields[i].Trim(), name, "AutoPilot Information", now);
                }
            }
            if (valid)
                vehicle._receivedValidAutoPilotData = now;
        }

        /// <summary>
        /// A supervised master passes the request to its supervisor and then stops at the start of
        /// BuildOnlineDTM. Any other node opens the build dialog itself.
        /// </summary>
        public void BuildOnlineDTMCommand()
        {
            if (SyncRoot.IsSupervisedMaster())
            {
                SyncRoot.OnSupervisorBuildDTM(null);
            }

            BuildOnlineDTM();
        }

        /// <summary>
        /// Builds an online DTM from the vehicle's NaviScan point cloud instruments the user picks,
        /// with the cell size and logging-only choice from the same dialog. A supervised master
        /// has already built it on the supervisor's request, so it builds nothing more here.
        /// </summary>
        private void BuildOnlineDTM()
        {
            if (SyncRoot.IsSupervisedMaster())
                return;

            var instruments = NaviScanConnection?.getSelectables<PointCloudInstrument>() ?? new List<PointCloudInstrument>();
            var buildDTM = new BuildDTMSettings(instruments);
            if (!new AutoForm(buildDTM, "Create Online").ShowDialog())
                return;

            foreach (var item in buildDTM.checkItems)
            {
                if ((item?.Checked ?? false) && item.Data is PointCloudInstrument pc)
                {
                    pc._onlineDTMOnlyLogging = buildDTM.onlyWhileLogging;
                    // Each checked instrument gets a name made from NS_DTM_ and the current time,
                    // and the cell size times 100, truncated, so 0.25 gives 25.
                    pc.BuildOnlineDTM("NS_DTM_" + DateTime.Now.ToStringCC(), (int)(buildDTM.CellSize * 100.0));
                }
            }
        }

        #region AutoPilot protocoll enumneration
        /// <summary>
        /// Sentence family on the OBH route: NMEA sentences or one ALVETRO sentence. None sends
        /// nothing there.
        /// </summary>
        enum AutopilotProtocol
        {
            None,
            NMEA,
            ALVETRO
        }

        /// <summary>
        /// Route for autopilot output: none, the direct output stream, or the on-board hub handler.
        /// </summary>
        enum AutopilotType
        {
            None,
            Legacy_Direct,
            OBH
        }
        /// <summary>
        /// Values from one output cycle, built by SendAutopilotCommand. Names ending in M are
        /// metres, NM nautical miles and Knots knots. smg is m/s, and gyro is rounded to three
        /// decimals.
        /// </summary>
        private class AutoPilotDataContainer
        {
            public double crossTrackErrorNM;
            public string directionToSteer;
            public string unit;
            public string status1;
            public string status2;
            public double segHeading;
            public string header;
            public double bearingToDestination;
            public double headingOffTarget;
            public string toID;
            public string fromID;
            public double destLat;
            public string destLatDirection;
            public double destLon;
            public string destLonDirection;
            public double rangeM;
            public double closingVelocityKnots;
            public double gyro;
            public double smg;
            public double dolM;
            public double next_length;
            public double next_segExitHeading;
            public double next_arcRadius;
            public double cmg;
            public double smg_knots;
            public int NMEAdecimals;
        }
        #endregion 
    }
}
