using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;
using NaviModel.MissionPlan;
using NaviModel.NaviPac;
using NaviModel.Runline;
using static NaviScanCommunication.NaviScanPackages;

namespace NaviModel
{
    /// <summary>
    /// A navigated object on the online link (a NaviPac object, a NaviScan vehicle or a simulated one):
    /// its object number, last position report, the runline or waypoint it follows and its surveying
    /// state. Autopilot commands are sent by the subclasses that have an autopilot; here they do nothing.
    /// </summary>
    public partial class Vessel : E3DLink
    {
        public enum ParallelDirection
        {
            Increasing,
            Decreasing
        }

        /// <summary>Set when a navigation project is opened: the view follows the first position received.</summary>
        public static bool hack_follow_vessel_on_first_message = false;

        public short ObjectNo { get; set; }

        /// <summary>Time of the last position message; MinValue until one arrives.</summary>
        internal DateTime _lastSeen = DateTime.MinValue;

        public NaviPacConnectionObject.NP_Status PositionQualityStatus { get; set; } = NaviPacConnectionObject.NP_Status.NP_UNKNOWN;

        public ViewablePositionalData viewablePositionalData = new ViewablePositionalData();
        public Action OnCurrentPositionalViewDataChanged;

        public double Cmg { get; set; }
        public double Smg { get; set; }
        public double MeridianConvergence { get; set; }
        public double? Heading { get; set; }

        public SurveyingMode SurveyingMode { get; set; } = SurveyingMode.Sequential;
        public SurveyingState CurrentSurveyingState { get; protected set; } = SurveyingState.Passive;

        protected NMReference<NMRunline> _runline = new NMReference<NMRunline>();
        protected NMReference<Waypoint> _waypoint = new NMReference<Waypoint>();
        public NMRunline Runline => _runline.Target;
        public Waypoint Waypoint => _waypoint.Target;
        public bool InverseRunline { get; protected set; }
        public ParallelDirection ParallelStepDirection { get; protected set; } = ParallelDirection.Increasing;

        /// <summary>Raised with the new runline or waypoint (or null) whenever the navigation object changes.</summary>
        public Action<ENMSelectable> OnNewNavigationSelected;
        public Action<ENMSelectable> OnNewStaticObjectSelected;

        private readonly VehicleMissionSettings _missionSettings = new VehicleMissionSettings();

        public Vessel()
        {
            OnNewStaticObjectSelected = SetNavigationObject;
        }

        public Vessel(int objectNo) : this()
        {
            ObjectNo = (short)objectNo;
        }

        /// <summary>
        /// A GUID that depends only on key and number (MD5 of both), so a vehicle gets the same GUID
        /// every time it is created from the same object number.
        /// </summary>
        public static Guid CreateGuidFromKey(string key, string no)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
                return new Guid(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(key + no)));
        }

        /// <summary>Check used by RunlineSegmentQuickTest: is the runline segment nearest to position the expected one.</summary>
        public static bool Test_GetNearestSegment(NMRunline runline, EVector3D position, int expectedSegmentId)
        {
            return runline?.GetNearestSegment(position)?.ID == expectedSegmentId;
        }

        public VehicleMissionSettings GetMissionSettings() => _missionSettings;

        /// <summary>
        /// The mission action the vessel works on next: its id becomes the current one (none gives
        /// "-1").
        /// </summary>
        public void SetAction(MissionControlItem action)
        {
            _missionSettings.SetCurrent(action?.Id);
        }

        public bool HasStaticObject() => Runline != null || Waypoint != null;

        public virtual bool isAISVehicle() => false;

        /// <summary>Seconds to cover the distance at the current speed made good; -1 when (nearly) stationary.</summary>
        public double SecondsToWaypoint(double distance_m)
        {
            if (Smg <= 0.0001)
                return -1;
            return distance_m / Smg;
        }

        /// <summary>Completed when the vehicle's reported mission settings say it is ready for the next task.</summary>
        public bool IsCompleted() => _missionSettings.DPCReady();

        public void SetSurveyingMode(SurveyingMode mode)
        {
            SurveyingMode = mode;
        }

        private void SetNavigationObject(ENMSelectable obj)
        {
            _runline.Target = obj as NMRunline;
            _waypoint.Target = obj as Waypoint;
            if (obj == null)
                CurrentSurveyingState = SurveyingState.Passive;
            OnNewNavigationSelected?.Invoke(obj);
        }

        public void OnNewRunline(NMRunline rl, SurveyingState state, bool inverse)
        {
            InverseRunline = inverse;
            SetNavigationObject(rl);
            CurrentSurveyingState = rl == null ? SurveyingState.Passive : state;
            ResetCurrentRunlineSegment();
            TransmitUpdateRunline(rl);
        }

        /// <summary>
        /// Lets the user pick the runline this vessel follows; cancelling keeps the current one.
        /// </summary>
        public void onUserSelectRunlineClick()
        {
            var runline = GlobalSingleton.DataModel.getSelectableFromUser<NMRunline>($"Runline for {EModel.Name}", GlobalSingleton.MF, GlobalSingleton.DataModel.getSelectables<NMRunline>());
            if (runline != null)
                OnNewRunline(runline, SurveyingState.Navigating, false);
        }

        public void OnNewWaypoint(Waypoint wp)
        {
            SetNavigationObject(wp);
            if (wp != null && CurrentSurveyingState == SurveyingState.Passive)
                CurrentSurveyingState = SurveyingState.Navigating;
        }

        public void OnNewWaypointCommand(Waypoint wp)
        {
            OnNewWaypoint(wp);
            TransmitUpdateWaypoint(wp);
        }

        public void OnStartLogging()
        {
            if (HasStaticObject())
                CurrentSurveyingState = SurveyingState.Surveying;
            StartNaviScanLogging();
        }

        public void OnStartLoggingCommand()
        {
            OnStartLogging();
            Transmit_DP_Waypoint_Data();
        }

        public void OnStopLoggingCommand()
        {
            CurrentSurveyingState = HasStaticObject() ? SurveyingState.Navigating : SurveyingState.Passive;
            OnStopNaviScanLogging();
            Transmit_DP_Waypoint_Data();
        }

        public void OnInvertLineCommand()
        {
            InverseRunline = !InverseRunline;
            Transmit_DP_Waypoint_Data();
        }

        public void OnReverseStepCommand()
        {
            ParallelStepDirection = ParallelStepDirection == ParallelDirection.Increasing ? ParallelDirection.Decreasing : ParallelDirection.Increasing;
        }

        public void OnNewMissionBehaviorTaskBehaviorTask(string missionId, string behaviorId, string taskName, double taskProgress, object task)
        {
            _missionSettings.SetCurrent(string.IsNullOrEmpty(behaviorId) ? null : behaviorId);
        }

        public void ShowLiveData()
        {
            GlobalSingleton.DataModel.Select(this);
        }

        public void Transmit_DP_Waypoint_Data()
        {
            Transmit_DP_Waypoint_Data(Runline, InverseRunline, CurrentSurveyingState);
        }

        public virtual void Transmit_DP_Waypoint_Data(NMRunline runline, bool inverse, SurveyingState state)
        {
            GlobalSingleton.LogMessage($"{EModel.Name} ({ObjectNo}): {(runline?.EModel.Name ?? "no runline")}{(inverse ? " (inverse)" : "")} {state}");
        }

        public virtual void TransmitUpdateRunline(NMRunline runline)
        {
            Transmit_DP_Waypoint_Data(runline, InverseRunline, CurrentSurveyingState);
        }

        public virtual void TransmitUpdateWaypoint(Waypoint waypoint)
        {
            GlobalSingleton.LogMessage($"{EModel.Name} ({ObjectNo}): waypoint {(waypoint?.EModel.Name ?? "none")}");
        }

        /// <summary>
        /// Takes a position report from the vehicle's own link (NaviScan): pos_m is easting,
        /// northing and z as E3DLink keeps them; heave goes to live data beside the position.
        /// </summary>
        public void UpdatePosition(EVector3D pos_m, double gyro, double roll, double pitch, double heave, DateTime timestamp)
        {
            _lastSeen = timestamp;
            Position = pos_m;
            Gyro = gyro;
            m_dR_deg.val = roll;
            m_dP_deg.val = pitch;
            GlobalSingleton.LiveDataHandler.AddDoubleWithZUnit(this, heave, "Heave", "Position Data", timestamp);
            CalculateAndTransmitLiveData(gyro, timestamp);
        }

        /// <summary>Publishes the distance, bearing and ETA to the waypoint followed.</summary>
        protected void CalculateAndTransmitLiveData(double heading, DateTime timestamp)
        {
            Heading = heading;
            if (Waypoint != null)
                new WaypointLiveDataProducer(GlobalSingleton.LiveDataHandler).ProduceWaypointLiveData(this, this, Waypoint);
        }

        /// <summary>Publishes the common position values of a vehicle to live data under "Position Data".</summary>
        protected static void SendToLiveData(ENMSelectable sender, EVector3D pos_m, double gyro, double roll, double pitch, double heave,
            EVector2D lonLat_deg, DateTime timestamp, NaviPacUnits nps)
        {
            const string group = "Position Data";
            var ld = GlobalSingleton.LiveDataHandler;
            ld.AddDoubleWithXYUnit(sender, pos_m.x, "Easting", group, timestamp);
            ld.AddDoubleWithXYUnit(sender, pos_m.y, "Northing", group, timestamp);
            ld.AddData(sender, gyro, "Gyro", group, "°", timestamp);
            ld.AddData(sender, roll, "Roll", group, "°", timestamp);
            ld.AddData(sender, pitch, "Pitch", group, "°", timestamp);
            ld.AddDoubleWithZUnit(sender, heave * nps.m_per_u_z, "Heave", group, timestamp);
            ld.AddData(sender, lonLat_deg.y, "Latitude", group, "°", timestamp);
            ld.AddData(sender, lonLat_deg.x, "Longitude", group, "°", timestamp);
        }

        protected void onMoveTo()
        {
            GlobalSingleton.DataModel.setAutoZoomObjects(new List<E3DLink>() { this });
        }

        protected void AutoZoom(object sender, EventArgs e)
        {
            var objects = GetDataModel().getSelectablesFromUser<E3DLink>("Auto Zoom", o => true, o => o == this);
            if (objects != null)
                GlobalSingleton.DataModel.setAutoZoomObjects(objects);
        }

        protected virtual System.Windows.Forms.ToolStripMenuItem AddAutoZoomContextMenuItems()
        {
            var miAutoZoom = new System.Windows.Forms.ToolStripMenuItem("Auto Zoom");
            miAutoZoom.DropDownItems.Add(new System.Windows.Forms.ToolStripMenuItem("Auto Zoom - Custom", null, AutoZoom));
            return miAutoZoom;
        }

        // Autopilot commands: only vehicles with an autopilot link (NaviScan vehicles) send them.
        public virtual void StartNormalOperation() { }
        public virtual void SendNormalOperationToAutoPilot() { }
        public virtual void SendAutoEmergencyStop() { }
        public virtual void DoAutoEmergencyStop() { }
        public virtual void SendIdleToAutoPilot() { }
        public virtual void SendManualModeToAutoPilot() { }
        public virtual void SendManualWithLockedHeadingToAutoPilot() { }
        public virtual void SendAutoToAutoPilot() { }
        public virtual void SendTakeControlToAutoPilot() { }
        public virtual void SendSetSpeed(Speed_Packet speedPacket) { }
        public virtual void SendStartThruster() { }
        public virtual void SendEmergencyStopTime(int esEm) { }
        public virtual void OnStopNaviScanLogging() { }
        public virtual void StartNaviScanLogging() { }
        public virtual void StartManualMode() { }
    }
}
