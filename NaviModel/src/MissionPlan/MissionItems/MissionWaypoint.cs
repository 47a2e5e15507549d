/*
 * Models one waypoint of a mission plan. It holds a centimetre ENZ position, speed, approach
 * speed, radius direction, action type and optional ROV attitude, hover and proximity settings,
 * and it tracks its own execution state (None, Local, Accepted, Current, Completed). Each OnTimer
 * tick asks the connected vessel whether the current waypoint is done, hands over the next action,
 * renews the Id when the hash of its properties changes, and keeps the position in step with the
 * linked Waypoint object. Settings dialogs and SaberTooth XML export branch on which ROV container
 * is an ancestor, and the same Use* flags decide both which fields are shown and which elements
 * are written.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using ArmadaProtocol;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using static SelroNor.AutoControl;
using Alvetro.Utils;
using CaltaTec;
using NaviModel.ActionItems;
using NaviModel.MissionPlan.Behaviors;
using NaviModel.MissionPlan.BusinessLogic;
using NaviModel.MissionPlan.MissionTypes;
using NaviModel.RovMission;
using NaviModel.Vehicles;

namespace NaviModel.MissionPlan.MissionItems
{
    /// <summary>
    /// Two positions coexist: _position_cm, which GetCenterPositionENZ_cm returns, and the optional
    /// Waypoint object, which carries the drawn centre and the radius. GetPositionEND_cm prefers
    /// the Waypoint centre, and OnTimer copies one position onto the other when the parent is a
    /// Mission.
    /// </summary>
    public class MissionWaypoint : MovableMissionBehavior, IArmadaOiBehavior, IGeoJSONBehavior, INaviPacBehavior
    {
        /// <summary>
        /// Defaults here match the defaults passed to Serialize, so a waypoint built in code and
        /// one loaded without these keys start with the same values.
        /// </summary>
        private double horProxRadius_m = 1;
        public double OpeningAngle = 60;
        public double MaxTrackOffset = 10;

        /// <summary>
        /// Stays true until the end of the first OnTimer call, so the first hash recorded by the
        /// dirty check cannot trigger an Id renewal while a project is loading.
        /// </summary>
        private bool IsNewProject = true;

        public MissionWaypoint()
        {
        }

        /// <summary>
        /// Sets both position and Id. The string-only overload leaves the position at whatever the
        /// base type initialises.
        /// </summary>
        public MissionWaypoint(EVector3D v_cm, string nextId)
        {
            _position_cm = v_cm;
            Id = nextId;
        }

        public MissionWaypoint(string nextId)
        {
            Id = nextId;
        }

        public static string GetMenuName()
        {
            return "Waypoint";
        }

        /// <summary>
        /// Only ever 0 or 100, because GetCompletedStatus knows no partial progress.
        /// </summary>
        public double Completion => GetCompletedStatus();

        /// <summary>
        /// A waypoint still in None is left as is. Any other state, including Completed or Current,
        /// is set back to None.
        /// </summary>
        public override void ResetCompletionStatus()
        {
            if (IsNone())
                return;

            CurrentActionState = ActionState.None;
        }

        /// <summary>
        /// Under a MissionRunline only the state counts. Otherwise the waypoint is also locked when
        /// the line's current waypoint is within the vehicle's NonEditRangeCm of it. For example,
        /// with a range of 500 cm and the current waypoint 300 cm away, this returns false. If the
        /// parent is not a MissionLine, or no waypoint is current, only the state check applies.
        /// </summary>
        public override bool CanBeEdited()
        {
            var actionState = CurrentActionState;
            if (m_Parent is MissionRunline)
            {
              
                    return actionState != ActionState.Completed && actionState != ActionState.Current;
            }
            var missionLine = m_Parent as MissionLine;

            var nextWaypoint = missionLine?.getSelectables<MissionWaypoint>()?.FirstOrDefault(o => o.IsCurrent());
            var isNotDoneWithCurrentWaypoint = true;
            if (nextWaypoint != null)
            {
                // Assumes a MissionVehicle ancestor exists whenever the line has a current
                // waypoint.
                isNotDoneWithCurrentWaypoint =
                    nextWaypoint._position_cm.Distance(_position_cm) > getParent<MissionVehicle>().NonEditRangeCm;
            }

            return actionState != ActionState.Completed && actionState != ActionState.Current &&
                   isNotDoneWithCurrentWaypoint;
        }

        /// <summary>
        /// The early return makes the start-of-line message go out once per transition into
        /// Current, not on every repeated call.
        /// </summary>
        public override void SetCurrent()
        {
            if (CurrentActionState == ActionState.Current)
                return;
            CurrentActionState = ActionState.Current;
            if (m_Parent is MissionLine || m_Parent is MissionRunline)
            {

                // Only the first waypoint of the parent line triggers the start-of-line message,
                // identified by comparing Ids.
                if (m_Parent?.getSelectables<MissionWaypoint>().First().Id == Id)
                {
                    getParent<Mission>()?.SendStartOfLine(m_Parent.EModel.Name);
                }

                Refresh(this);
            }
        }

        /// <summary>
        /// Mirrors SetCurrent: the last waypoint of the line sends the end-of-line message, and
        /// only on the first transition into Completed.
        /// </summary>
        public override void SetCompleted()
        {
            if (CurrentActionState == ActionState.Completed)
                return;
            CurrentActionState = ActionState.Completed;
            if (m_Parent is MissionLine || m_Parent is MissionRunline)
            {
                if (m_Parent?.getSelectables<MissionWaypoint>().Last().Id == Id)
                {
                    getParent<Mission>()?.SendEndOfLine(m_Parent.EModel.Name);
                }

                Refresh(this);
            }
        }

        public override double GetCompletionProgress()
        {
            return Completion;
        }

        public override bool IsCurrent()
        {
            return CurrentActionState == ActionState.Current;
        }

        public override bool IsCompleted()
        {
            return EModel._currentActionState == ActionState.Completed;
        }

        public override bool IsWarning()
        {
            return IsLocal();
        }

        /// <summary>
        /// Local, Current and Completed waypoints all report not enabled.
        /// </summary>
        public override bool IsEnabled()
        {
            return IsAccepted() || IsNone();
        }

        public override bool IsDisabled()
        {
            return getParent<MissionControlItem>()?.IsDisabled() ?? false;
        }

        /// <summary>
        /// Also true when any child MissionControlItem is itself local or none, so one unsent child
        /// marks the whole waypoint.
        /// </summary>
        public override bool IsLocalOrNone()
        {
            return IsLocal() || IsNone() ||
                   GetChildren<MissionControlItem>()?.Any(o => o.IsLocalOrNone()) == true;
        }

        public override bool IsLocal()
        {
            return EModel._currentActionState == ActionState.Local;
        }

        public override bool IsNone()
        {
            return EModel._currentActionState == ActionState.None;
        }

        public override bool IsAccepted()
        {
            return EModel._currentActionState == ActionState.Accepted;
        }

        public override EVector3D GetPositionEND_cm()
        {
            return Waypoint == null ? _position_cm : Waypoint.GetCenterPositionENZ_cm();
        }

        /// <summary>
        /// Settings is always offered. Edit appears only with a linked Waypoint, and its check mark
        /// mirrors that Waypoint's editing mode. The upload action is added last by Mission.
        /// </summary>
        public override void GetHeaderActions(ActionCollection ac)
        {
            ac.Add(new ActionItem("Settings", NaviModel.DataModel.programFeatures.General, OnSettings, "Armada_settings_icon"));

            if (Waypoint != null)
                ac.Add("Edit", NaviModel.DataModel.programFeatures.General, OnEdit).SetChecked(Waypoint.IsInEditingMode());
            Mission.GetUploadAction(this, ac);
        }

        private void OnEdit()
        {
            Waypoint.onEdit();
        }

        private double GetCompletedStatus()
        {
            if (IsCompleted())
                return 100;
            return 0;
        }

        public static string s_GetTypeName()
        {
            return "MissionWaypoint";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        /// <summary>
        /// Compares action type, speed, approach speed, radius direction and position. The Id, the
        /// ROV options and the radius are not part of equality.
        /// </summary>
        protected bool Equals(MissionWaypoint other)
        {
            return _actionType == other._actionType && EModel.speed_mps.Equals(other.EModel.speed_mps) &&
                   _approach_speed.Equals(other._approach_speed) &&
                   _radius_direction == other._radius_direction && Equals(_position_cm, other._position_cm);
        }

        public override bool Equals(object obj)
        {
            // Requires the exact runtime type, so an instance of a derived type never equals a
            // plain MissionWaypoint.
            return obj != null && (ReferenceEquals(this, obj) || obj.GetType() == GetType() &&
                                   Equals((MissionWaypoint)obj));
        }

        /// <summary>
        /// OnTimer feeds this hash to a dirty check to notice property edits, so any field added
        /// here becomes a trigger for Id renewal. Each step multiplies by 397 and XORs in the next
        /// value. Unchecked lets the multiplication wrap instead of throwing.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = base.GetHashCode();
                hashCode = (hashCode * 397) ^ (int)_actionType;
                hashCode = (hashCode * 397) ^ EModel.speed_mps.GetHashCode();
                hashCode = (hashCode * 397) ^ _approach_speed.GetHashCode();
                hashCode = (hashCode * 397) ^ (int)_radius_direction;
                if (_position_cm != null)
                {
                    // Coordinates are rounded to whole centimetres first. For example, x = 123.4
                    // and x = 122.6 both hash as 123, so sub-centimetre jitter does not look like
                    // an edit.
                    hashCode = (hashCode * 397) ^ ((int)Math.Round(_position_cm.x)).GetHashCode();
                    hashCode = (hashCode * 397) ^ ((int)Math.Round(_position_cm.y)).GetHashCode();
                    hashCode = (hashCode * 397) ^ ((int)Math.Round(_position_cm.z)).GetHashCode();
                }

                hashCode = (hashCode * 397) ^ (Waypoint?.Radius_m.GetHashCode() ?? 0);
                return hashCode;
            }
        }

        /// <summary>
        /// The checks are independent, so several status bulbs can be shown together. The Local
        /// bulb assumes a parent Mission exists and appears only once that mission has been
        /// accepted.
        /// </summary>
        public override void GetTreeNodeInfo(TreeNodeInfo tni)
        {
            base.GetTreeNodeInfo(tni);
            if (IsCompleted())
            {
                tni.status_bulps.Add(StatusBulbs.Type.info, "Completed");
            }

            if (IsAccepted())
            {
                tni.status_bulps.Add(StatusBulbs.Type.ready, "Accepted");
            }

            if (IsLocal() && getParent<Mission>().IsAccepted())
            {
                tni.status_bulps.Add(StatusBulbs.Type.handshaking, "Local. (Changed/Different from vessel) Send or start mission again to push changed files to vessel");
            }

            if (IsCurrent())
            {
                tni.status_bulps.Add(StatusBulbs.Type.ready, "Started");
                tni.sequenceMessage = "Current";
            }
        }

        public void UpdatePosition(EVector3D p_cm)
        {
            _position_cm = p_cm;
        }
        /// <summary>
        /// The string arguments match the field names _radius_direction, _approach_speed,
        /// _actionType and speed_mps, so keep them in step when renaming those fields.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addCategory("Mission Waypoint");
            dgc.addEnum("Mission State", "CurrentActionState", "").setReadOnly(true);
            dgc.addCategory("Position");
            var center = GetCenterPositionENZ_cm();
            if (center != null)
            {
                dgc.addDoubleWithXYUnitReadOnly("Easting", center.X, 0.01, "Easting").setReadOnly(true);
                dgc.addDoubleWithXYUnitReadOnly("Northing", center.Y, 0.01, "Northing").setReadOnly(true);
                dgc.addDoubleWithZUnitReadOnly("Depth", center.Z, 0.01, "Depth").setReadOnly(true);
            }

            dgc.addEnum("Radius Direction", "_radius_direction");
            dgc.addDoubleWithSpeedUnit("Speed", EModel, "speed_mps");
            dgc.addDoubleWithSpeedUnit("Approach Speed", "_approach_speed");
            dgc.addEnum("Action Type", "_actionType");
        }

        /// <summary>
        /// Each Use* flag gates both a settings field and the matching SaberTooth XML element. A
        /// value whose flag is off is still serialized but neither shown nor exported.
        /// </summary>
        public bool UseVerticalValue = false;
        private double verticalValue = 0;
        public bool UseProxRadius = false;
        public bool UseProxDistance = false;
        private double verProxDistance_m = 0f;
        public bool UseSpeed = false;
        public bool UseHeadingRollPitchToWP = false;
        private double rollToWP_deg = 0;
        private double pitchToWP_deg = 0;
        public bool useHoverTime = false;
        public double HeadingToWP_deg = 0;
        public int HoverTime = 0;
        private bool useHeadingRollPitchRelativeObject = false;
        private double headingToRelativeObject_deg = 0;
        private double pitchToRelativeObject_deg = 0;
        private double rollToRelativeObject_deg = 0;
        private bool useHeadingRollPitch = false;
        private double heading_deg = 0;
        private double pitch_deg = 0;
        private double roll_deg = 0;
        private double forward = 0;
        private double port = 0;
        private double up = 0;

        private double _approach_speed = 0;

        private RadiusDirection _radius_direction = RadiusDirection.Clockwise;

        private ActionTypes _actionType = ActionTypes.Go_To_Waypoint;

        protected override bool ShowRadius
        {
            get { return true; }
        }

        private bool isPipeTracker => getParent<RovPipeTracker>() != null;
        /// <summary>
        /// A route nested inside a RovLocal counts as local, not as a route, so it gets the local
        /// settings and the local export.
        /// </summary>
        private bool isRoute => getParent<RovRoute>() != null && getParent<RovLocal>() == null;
        private bool isRovGoToStance => getParent<RovGoToStance>() != null;
        private bool isLocal => getParent<RovLocal>() != null;
        private bool isVector => getParent<RovVector>() != null;

        public override bool isvalid()
        {
            return !IsWarning();
        }

        /// <summary>
        /// Reset Completion Status Manually is visible only under a MissionLine, and only when that
        /// line reports it cannot reintroduce this waypoint by itself.
        /// </summary>
        public override void GetActions(ActionCollection ac)
        {
            GetHeaderActions(ac);
            ac.Add("Reset Completion Status Manually", NaviModel.DataModel.programFeatures.General,
                    ResetCompletionStatusManually)
                .SetVisible(m_Parent is MissionLine line && !line.CanReintroduceWaypointToUncompletedMission(this));
            ac.Add(new ActionSeparator());
            base.GetActions(ac);
        }

        /// <summary>
        /// Resets the state first so the line sees the waypoint as uncompleted when it is
        /// reintroduced.
        /// </summary>
        private void ResetCompletionStatusManually()
        {
            ResetCompletionStatus();
            if (m_Parent is MissionLine missionLine)
            {
                missionLine.ReintroduceWaypointToUncompletedMission(this);
            }
        }

        /// <summary>
        /// Uses the X semi-axis of the Waypoint ellipse as the radius. Returns 0 when there is no
        /// Waypoint or no ellipse.
        /// </summary>
        public double GetRadius_m()
        {
            return Waypoint?.Ellipse_m?.X ?? 0;
        }

        /// <summary>
        /// Completed and Accepted waypoints are protected from deletion before the base rules are
        /// consulted.
        /// </summary>
        public override bool canBeDeleted()
        {
            return !IsCompleted() && !IsAccepted() && base.canBeDeleted();
        }

        /// <summary>
        /// Each call binds a field to a named key, with the last argument as the value used when
        /// the key is absent. The base data is handled first.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeEnum(ref _radius_direction, nameof(RadiusDirection), RadiusDirection.Clockwise);
            ser.SerializeDouble(ref _approach_speed, "ApproachSpeed", 0);
            ser.SerializeEnum(ref _actionType, "ActionType", ActionTypes.Go_To_Waypoint);
            ser.SerializeDouble(ref verticalValue, "verticalLimit_m", 1);
            ser.SerializeDouble(ref horProxRadius_m, "horProxRadius_m", 1);
            ser.SerializeDouble(ref verProxDistance_m, "verProxDistance_m", 0);
            ser.SerializeBool(ref useHoverTime, "UseHover", false);
            ser.SerializeDouble(ref HeadingToWP_deg, "Heading", 0);
            ser.SerializeInt(ref HoverTime, "HoverTime", 0);
            ser.SerializeBool(ref UseHeadingRollPitchToWP, "UseRoll", false);
            ser.SerializeBool(ref UseProxDistance, "UseProxDistance", false);
            ser.SerializeBool(ref UseProxRadius, "UseProxRadius", false);
            ser.SerializeBool(ref UseVerticalValue, "UseVerticalLimit", false);
            ser.SerializeDouble(ref rollToWP_deg, "RollTo", 0);
            ser.SerializeDouble(ref pitchToWP_deg, "PitchTo", 0);
            ser.SerializeDouble(ref OpeningAngle, "OpeningAngle", 60);
            ser.SerializeDouble(ref MaxTrackOffset, "MaxTrackOffset", 10);
            ser.SerializeBool(ref UseVerticalValue, "UseVerticalValue", false);
            ser.SerializeDouble(ref verticalValue, "VerticalValue", 0);
            ser.SerializeBool(ref useHeadingRollPitchRelativeObject, "useHeadingRollPitchRelativeObject", false);
            ser.SerializeDouble(ref headingToRelativeObject_deg, "headingToRelativeObject_deg", 0);
            ser.SerializeDouble(ref pitchToRelativeObject_deg, "pitchToRelativeObject_deg", 0);
            ser.SerializeDouble(ref rollToRelativeObject_deg, "rollToRelativeObject_deg", 0);
            ser.SerializeBool(ref useHeadingRollPitch, "useHeadingRollPitch", false);
            ser.SerializeDouble(ref heading_deg, "heading_deg", 0);
            ser.SerializeDouble(ref pitch_deg, "pitch_deg", 0);
            ser.SerializeDouble(ref roll_deg, "roll_deg", 0);
            ser.SerializeDouble(ref forward, "forward", 0);
            ser.SerializeDouble(ref port, "port", 0);
            ser.SerializeDouble(ref up, "up", 0);
            ser.SerializeBool(ref UseSpeed, "UseSpeed", false);
    
        }

        /// <summary>
        /// The order matters. The next action is fetched while this waypoint is still Current, then
        /// it is marked Completed, and only then is the vehicle given the new action.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            var dirtyCheck = DirtyCheck.getList(this);
            if (IsCompletedWaypoint(out var vehicle))
            {
                var nextAction = GetNextAction(vehicle?.GetMissionSettings());

                SetCompleted();

                vehicle?.SetAction(nextAction);
            }

            // Raises a change notification only when the 0/100 completion value actually flips,
            // not on every tick.
            if (dirtyCheck.begin("Completion").add(Completion).isDirty())
            {
                OnPropertyChanged(nameof(Completion));
            }

            // Any change to the hash of the compared properties gives the waypoint a fresh Id from
            // the parent Mission, which assumes a Mission ancestor exists.
            if (dirtyCheck.begin("WaypointPropertiesChanged").add(GetHashCode()).isDirty() && !IsNewProject)
            {
                Id = getParent<Mission>().getNextid(); //either change our id before sending to vessel.. 
            }

            // When the parent is a Mission, a moved Waypoint object is either snapped back to
            // _position_cm (if editing is not allowed) or its centre is adopted as the new
            // position.
            if (m_Parent is Mission)
            {
                if (dirtyCheck.begin("WaypointChanged").add(Waypoint?.GetCenterPositionENZ_cm()).isDirty())
                {
                    if (!CanBeEdited())
                    {
                        Waypoint?.SetPositionEND_cm(_position_cm);
                    }
                    else
                    {
                        _position_cm = Waypoint?.GetCenterPositionENZ_cm() ?? _position_cm;
                    } //this is needed because currently we do not trigger OnAfterChange function of the waypoints and have the OnTimer to check instead
                }
            }

            IsNewProject = false;
            return base.OnTimer(ticks);
        }

        /// <summary>
        /// Scenario.
        /// 1. I have a vehicle which is currently on another mission and I jump to this waypoint.. This waypoint can be observed as complete before I give him an action.. 
        /// </summary>
        public bool IsCompletedWaypoint(out Vessel vehicle)
        {
            // The vehicle is set only after every guard passes, so callers get null whenever this
            // returns false early.
            vehicle = null;
            var isConnectedToArmadaServer = getParent<Mission>()?.MissionCoordinator;
            if (isConnectedToArmadaServer == null)
                return false;
            // With an online Armada connection this local check is skipped and false is returned.
            if (isConnectedToArmadaServer is ArmadaOnlineConnection)
                return false;
            if (!IsCurrent())
                return false;
            vehicle = GetVehicleThatIsConnectedToMyOwner();

            return vehicle != null && vehicle.IsCompleted();
        }

        /// <summary>
        /// A vessel qualifies only if it is the mission's coordinator and its mission settings
        /// report this mission's Id as current. Returns null when there is no connection node.
        /// </summary>
        private Vessel GetVehicleThatIsConnectedToMyOwner()
        {
            var connection = GlobalSingleton.DataModel.MyNaviSuitConnectionNode;
            if (connection == null)
                return null;
            return connection.getSelectables<Vessel>()?.FirstOrDefault(o =>
            {
                var settings = o.GetMissionSettings();
                return getParent<Mission>().MissionCoordinator == o && settings.GetCurrentMissionID() == getParent<Mission>().Id;
            });
        }

        /// <summary>
        /// The surveying state is read before the waypoint command is sent, so logging restarts
        /// according to the state the vessel had beforehand. The current Id is set last, after the
        /// mission itself has been handled.
        /// </summary>
        public override void AssignVehicle(Vessel v)
        {
            var simEnabled = v.CurrentSurveyingState == SurveyingState.Surveying;
            v.OnNewWaypointCommand(Waypoint);
            if (simEnabled)
            {
                v.OnStartLoggingCommand();
            }

            v.GetMissionSettings()
                .SetCurrent(Id); // This is called from Mission OnCommand, after it have deephandled the mission itself thus the Mission ID are then sent to the vehicle
        }

        public override EVector3D GetCenterPositionENZ_cm()
        {
            return _position_cm;
        }

        /// <summary>
        /// Always returns a single action. The radius comes from the Waypoint ellipse and the two
        /// enums are sent as their names.
        /// </summary>
        public override List<UsvAction> GetUSVActions(ref string fromId)
        {
            UsvAction action = new UsvAction();
            action.Speed = EModel.speed_mps;
            action.ApproachSpeed = _approach_speed;
            action.Heading = getFollowHeading();
            action.Id = Id;
            action.Radius = GetRadius_m();
            action.RadiusDirection = _radius_direction.ToString();
            action.Type = _actionType.ToString();
            action.Wapoint1 = GetArmadaWaypoint();
            return new List<UsvAction>() { action };
        }

        /// <summary>
        /// PositionX takes the second component of the converted vector and PositionY the first.
        /// </summary>
        public ArmadaWaypoint GetArmadaWaypoint()
        {
            var lonlat = GetLonLat(GetCenterPositionENZ_cm());
            return new ArmadaWaypoint { PositionX = lonlat.y, PositionY = lonlat.x, Id = Id };
        }

        public EVector3D GetLonLat()
        {
            return GetLonLat(GetCenterPositionENZ_cm());
        }

        /// <summary>
        /// Divides by 100 to turn centimetres into metres before the geodetic conversion. Without
        /// geodesy, the raw centimetre vector is returned with x and y swapped and no scaling.
        /// </summary>
        public static EVector3D GetLonLat(EVector3D wp_cm)
        {
            return GlobalSingleton.DataModel.GetGeodesy()?.EN2LonLat_deg(wp_cm * 0.01)
                   ?? new EVector3D(wp_cm.y, wp_cm.x, wp_cm.z);
        }

        /// <summary>
        /// If the behaviour string does not parse (case-insensitive), TryParse leaves the enum at
        /// its default value. The positions are the raw centimetre easting and northing, not
        /// converted coordinates.
        /// </summary>
        public ArmadaWaypoint PrepareMissionWaypoint(string behaviour)
        {
            Enum.TryParse(behaviour, true, out eVesselWaypointBehavior behaviourEnum);
            var centerPositionENZ_cm = GetCenterPositionENZ_cm();
            return new ArmadaWaypoint
            {
                Id = Id,
                PositionX = centerPositionENZ_cm.x,
                PositionY = centerPositionENZ_cm.y,
                Name = EModel.Name,
                Radius = GetRadius_m(),
                Behavior = behaviourEnum,
            };
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, this means pipe tracker, or (route, local or
        /// vector and last child). For example, a route waypoint that is not the last child falls
        /// back to the base settings.
        /// </summary>
        public override void OnSettings(Handler v)
        {
            var isLastChildren = m_Parent.m_Children.IndexOf(this) == (m_Parent.m_Children.Count - 1);
            var specialEnvironment = isPipeTracker || (isRoute
                                                               || isLocal
                                                               || isVector) && isLastChildren;
            if (specialEnvironment)
                getLocalSettings(v);
            else
                base.OnSettings(v);
        }

        /// <summary>
        /// Base settings are skipped for local and vector waypoints. Speed, approach speed, radius
        /// direction and action appear only outside a SaberTooth.
        /// </summary>
        protected override void getLocalSettings(Handler v)
        {
            if (!(isLocal || isVector))
                base.getLocalSettings(v);

            var mySaberTooth = getParent<SaberTooth>();
            if (mySaberTooth == null)
            {
                v.JekDoubleSpeed("Speed", () => { return EModel.speed_mps; }, newValue => { EModel.speed_mps = newValue; });

                v.DoubleWithSpeedUnit("Approach Speed", ref _approach_speed);
                v.RadioEnum("Radius Direction", ref _radius_direction);
                v.RadioEnum("Action", ref _actionType);
            }

            GetSaberToothSettings(v, mySaberTooth);
        }

        /// <summary>
        /// Does nothing without a SaberTooth. The context blocks are independent ifs, so a waypoint
        /// with several matching ancestors shows several blocks. Each value is checked by
        /// MissionPlanningUtils against the bounds passed alongside it.
        /// </summary>
        private void GetSaberToothSettings(Handler v, SaberTooth sabertooth)
        {
            if (sabertooth != null)
            {
                if (isRoute || isRovGoToStance)
                {
                    v.Check2("Use Speed", ref UseSpeed);
                    if (UseSpeed)
                        v.JekDoubleSpeed("Speed", () => { return EModel.speed_mps; }, newValue => { EModel.speed_mps = newValue; }, MissionPlanningUtils.GetErrorSpeedAndSpecifyMinMaxInKnot(EModel.speed_mps, 0, 20));
                    v.Check2("Use Vertical value", ref UseVerticalValue);
                    if (UseVerticalValue)
                        v.JekDoubleZ("Vertical value", ref verticalValue, MissionPlanningUtils.GetError(verticalValue, 0, 3000));

                    GetPitchRollHeadingSettings(v);
                    useHoverTimeHorProxRadiusAndVerProxRadius(v);
                }

                if (isLocal)
                {
                    v.JekDoubleXY("Forward", ref forward, MissionPlanningUtils.GetError(forward, -10000, 10000));
                    v.JekDoubleXY("Port", ref port, MissionPlanningUtils.GetError(port, -10000, 10000));
                    v.Check2("Use Vertical value", ref UseVerticalValue);
                    if (UseVerticalValue)
                        v.JekDoubleZ("Vertical value", ref verticalValue, MissionPlanningUtils.GetError(verticalValue, 0, 3000));
                    v.Check2("Use Speed", ref UseSpeed);
                    if (UseSpeed)
                        v.JekDoubleSpeed("Speed", () => { return EModel.speed_mps; }, newValue => { EModel.speed_mps = newValue; }, MissionPlanningUtils.GetErrorSpeedAndSpecifyMinMaxInKnot(EModel.speed_mps, 0, 20));
                    GetPitchRollHeadingSettings(v);
                    useHoverTimeHorProxRadiusAndVerProxRadius(v);
                }

                // Vector waypoints have two separate attitude sets: one relative to the object and
                // one absolute. The absolute heading is bounded 0 to 360, while the relative
                // heading is bounded -180 to 180.
                if (isVector)
                {
                    v.JekDoubleXY("Forward to Object", ref forward, MissionPlanningUtils.GetError(forward, -10000, 10000));
                    v.JekDoubleXY("Port to Object", ref port, MissionPlanningUtils.GetError(port, -10000, 10000));
                    v.JekDoubleXY("Up to Object", ref up, MissionPlanningUtils.GetError(up, -10000, 10000));
                    v.Check2("Use Speed", ref UseSpeed);
                    if (UseSpeed)
                        v.JekDoubleSpeed("Speed", () => { return EModel.speed_mps; }, newValue => { EModel.speed_mps = newValue; }, MissionPlanningUtils.GetErrorSpeedAndSpecifyMinMaxInKnot(EModel.speed_mps, 0, 20));
                    v.Check2("Use Heading Roll Pitch Relative Object", ref useHeadingRollPitchRelativeObject);
                    if (useHeadingRollPitchRelativeObject)
                    {
                        v.Double("Heading Relative Object", ref headingToRelativeObject_deg, "deg", 1, MissionPlanningUtils.GetError(headingToRelativeObject_deg, -180, 180));
                        v.Double("Pitch Relative Object", ref pitchToRelativeObject_deg, "deg", 1, MissionPlanningUtils.GetError(pitchToRelativeObject_deg, -90, 90));
                        v.Double("Roll Relative Object", ref rollToRelativeObject_deg, "deg", 1, MissionPlanningUtils.GetError(rollToRelativeObject_deg, -180, 180));
                    }

                    v.Check("Use Heading Roll Pitch", ref useHeadingRollPitch);
                    if (useHeadingRollPitch)
                    {
                        v.Double("Heading", ref heading_deg, "deg", 1, MissionPlanningUtils.GetError(heading_deg, 0, 360));
                        v.Double("Pitch", ref pitch_deg, "deg", 1, MissionPlanningUtils.GetError(pitch_deg, -90, 90));
                        v.Double("Roll", ref roll_deg, "deg", 1, MissionPlanningUtils.GetError(roll_deg, -180, 180));
                    }

                    useHoverTimeHorProxRadiusAndVerProxRadius(v);
                }

                if (isPipeTracker)
                {
                    v.Check2("Use Vertical value", ref UseVerticalValue);
                    if (UseVerticalValue)
                        v.JekDoubleZ("Vertical value", ref verticalValue, MissionPlanningUtils.GetError(verticalValue, 0, 3000));
                    v.Check2("Use Speed", ref UseSpeed);
                    if (UseSpeed)
                        v.JekDoubleSpeed("Speed", () => { return EModel.speed_mps; }, newValue => { EModel.speed_mps = newValue; }, MissionPlanningUtils.GetErrorSpeedAndSpecifyMinMaxInKnot(EModel.speed_mps, 0, 20));
                    v.Double("Opening Angle (deg)", ref OpeningAngle, "deg", 1, MissionPlanningUtils.GetError(OpeningAngle, 0, 180));
                    v.DoubleWithXYUnit("Max Track Offset", ref MaxTrackOffset, 1, MissionPlanningUtils.GetError(MaxTrackOffset, -100, 100));
                }
            }
        }

        /// <summary>
        /// Hover time is bounded 0 to 36000 s, horizontal proximity radius 0.05 to 99999, and
        /// vertical proximity distance 0 to 50.
        /// </summary>
        private void useHoverTimeHorProxRadiusAndVerProxRadius(Handler v)
        {
            v.Check2("Use Hover Time", ref useHoverTime);
            if (useHoverTime)
                v.Int("Hover Time", ref HoverTime, "s", 1, MissionPlanningUtils.GetError(HoverTime, 0, 36000));
            v.Check2("Use Horizontal Prox. Radius", ref UseProxRadius);
            if (UseProxRadius)
                v.JekDoubleXY("Horizontal Prox. Radius", ref horProxRadius_m, MissionPlanningUtils.GetError(horProxRadius_m, 0.05, 99999));
            v.Check2("Use Vertical Prox. Distance", ref UseProxDistance);
            if (UseProxDistance)
                v.JekDoubleZ("Vertical Prox. Distance", ref verProxDistance_m, MissionPlanningUtils.GetError(verProxDistance_m, 0, 50));
        }

        /// <summary>
        /// The heading bounds depend on context: -180 to 180 for local waypoints, 0 to 360 for
        /// route and go-to-stance waypoints.
        /// </summary>
        private void GetPitchRollHeadingSettings(Handler v)
        {
            var myRoute = getParent<RovRoute>();
            var myLocal = getParent<RovLocal>();
            v.Check2("Use Heading Roll Pitch", ref UseHeadingRollPitchToWP);

            if (UseHeadingRollPitchToWP)
            {
                if (isLocal)
                {
                    v.Double("Heading to WP (deg)", ref HeadingToWP_deg, "deg", 1, MissionPlanningUtils.GetError(HeadingToWP_deg, -180, 180));
                }
                if(isRoute || isRovGoToStance)
                {
                    v.Double("Heading to WP (deg)", ref HeadingToWP_deg, "deg", 1, MissionPlanningUtils.GetError(HeadingToWP_deg, 0, 360));
                }
                v.Double("Roll to WP (deg)", ref rollToWP_deg, "deg", 1, MissionPlanningUtils.GetError(rollToWP_deg, -180, 180));
                v.Double("Pitch to WP (deg)", ref pitchToWP_deg, "deg", 1, MissionPlanningUtils.GetError(pitchToWP_deg, -180, 180));
            }

            // The dirty check reacts only when the checkbox value changes, so the warning and the
            // obstacle-avoidance toggle are not repeated each time the dialog is rebuilt.
            if (DirtyCheck.begin(this, "PitchRollHeading").add(UseHeadingRollPitchToWP).isDirty())
            {
                if (UseHeadingRollPitchToWP)
                {
                    EMessageBox.ShowWarning(
                        "At least one attitude parameter has been set. " +
                        "\nSince the obstacle sonar might not work correctly when using custom attitudes, " +
                        "\nObstacle Avoidance has been disabled", "Obstacle Avoidance Disabled");
                    myRoute?.SetObstacleAvoidance(false);
                    myLocal?.SetObstacleAvoidance(false);
                }
                else
                {
                    myRoute?.SetObstacleAvoidance(true);
                    myLocal?.SetObstacleAvoidance(true);
                }
            }
        }

        public void SetSpeed(double s)
        {
            EModel.speed_mps = s;
        }

        public double GetSpeed()
        {
            return EModel.speed_mps;
        }

        public void SetApproachSpeedSpeed(double s)
        {
            _approach_speed = s;
        }

        public void SetRadiusDirection(RadiusDirection s)
        {
            _radius_direction = s;
        }

        public void SetAction(ActionTypes s)
        {
            _actionType = s;
        }

        public ActionTypes GetAction()
        {
            return _actionType;
        }
        

        /// <summary>
        /// Does nothing when no Waypoint is linked, and the radius is then reported as 0.
        /// </summary>
        public void SetRadius(double r_m)
        {
            Waypoint?.SetEllipse(r_m);
        }
        protected override ENMSelectable GetMyStaticObject()
        {
            return Waypoint;
        }

        public string GetSpiceExportString()
        {
            string output = "LATLNG_MOVE";
            var result = GetSpiceLonLat();
            output += " " + result;
            return output;
        }

        /// <summary>
        /// The invariant culture keeps a dot as the decimal separator whatever the machine locale,
        /// giving text such as "[5.25, 60.1, 0]". Assumes geodesy is available.
        /// </summary>
        public string GetSpiceLonLat()
        {
            EVector3D wp = GetCenterPositionENZ_cm() * 0.01;
            EVector3D lld = GlobalSingleton.DataModel.GetGeodesy().EN2LonLat_deg(wp);
            return "[" + lld.X.ToString(CultureInfo.InvariantCulture) + ", " + lld.Y.ToString(CultureInfo.InvariantCulture) + ", " + lld.Z.ToString(CultureInfo.InvariantCulture) + "]";
        }

        /// <summary>
        /// Falls back to the waypoint itself when there is no linked Waypoint object.
        /// </summary>
        public string ExportGeoJson(double minSegmentLength_m)
        {
            var myWaypoint = GetMyStaticObject();
            if (Waypoint == null)
                return GeoJson.GetGeoJsonCoordinates(this);
            return GeoJson.GetGeoJsonCoordinates(myWaypoint);
        }

        /// <summary>
        /// Absolute values are padded to four integer digits and six decimals, with the sign
        /// carried by the hemisphere letter. For example, -5.25 becomes "0005.250000" and W.
        /// Northing is written before easting, and the checksum is computed over the sentence
        /// without the trailing star.
        /// </summary>
        public string ExportGPRTX(double minSegmentLength)
        {
            EVector3D wp = GetCenterPositionENZ_cm() * 0.01;
            EVector3D lld = GlobalSingleton.DataModel.GetGeodesy().EN2LonLat_deg(wp);
            string eastStr = Math.Abs(lld.x).ToString("0000.000000", CultureInfo.InvariantCulture);
            string ewdir = (lld.x >= 0) ? "E" : "W";
            string nordStr = Math.Abs(lld.y).ToString("0000.000000", CultureInfo.InvariantCulture);
            string nsdir = (lld.y >= 0) ? "N" : "S";
            string check = "0.0*00";
            string str =
                $"$WPX,{nordStr},{nsdir},{eastStr},{ewdir},{Id:D3}";
            check = NaviScanVehicle.GetChecksumForNMEA(str);
            return str + "*" + check + "\n\r";
        }

        /// <summary>
        /// Only under a MissionRunline: a translucent sphere at 70% of the usual size. Warning
        /// orange overrides completed green, which overrides the default light blue.
        /// </summary>
        public override void DrawTransparentGL(GLParameters Glp)
        {
            base.DrawTransparentGL(Glp);
            if (m_Parent is MissionRunline)
            {
                var target = Glp.Camera.TargetENZ_cm;
                var positionCm = GetCenterPositionENZ_cm();

                if(positionCm == null)
                    return;

                var color = Color.LightBlue;

                if (IsCompleted())
                    color = Color.LightGreen;

                if (IsWarning())
                    color = Color.Orange;

                Glp.DrawSphere(positionCm, target, color.WithAlpha(50), Glp.getSphereSize_cm(positionCm) * 0.7);
            }
        }

        /// <summary>
        /// Under a runline the base drawing is suppressed, leaving the translucent sphere as the
        /// waypoint's own marker.
        /// </summary>
        public override void DrawGL(GLParameters Glp)
        {
            if (!(m_Parent is MissionRunline))
                base.DrawGL(Glp);
        }

        /// <summary>
        /// The later checks override the earlier ones, so the element name resolves in the order
        /// vector, local, pipe tracker, then GlobalWaypoint.
        /// </summary>
        public XElement GetSaberToothExportString()
        {
            var myNodeName = "GlobalWaypoint";
            if (isPipeTracker)
                myNodeName = "TrackSegment";
            if (isLocal)
                myNodeName = "LocalWaypoint";
            if (isVector)
                myNodeName = "VectorWaypoint";

            var waypoint = new XElement(myNodeName,
                new XAttribute("id", Id),
                new XAttribute("name", EModel.Name));

            if (isRoute || isRovGoToStance)
            {
                AddLatitudeAndLongitudeExport(waypoint);
                AddVerticalValueAndSpeed(waypoint);
                AddHeadingRollPitchToWPExport(waypoint);
                AddHoverTimeHorProxRadiusAndVerProxRadiusExport(waypoint);
            }

            if (isLocal)
            {
                waypoint.Add(new XElement("Forward", forward));
                waypoint.Add(new XElement("Port", port));
                AddVerticalValueAndSpeed(waypoint);
                AddHoverTimeHorProxRadiusAndVerProxRadiusExport(waypoint);
            }

            if (isVector)
            {
                waypoint.Add(new XElement("Forward", forward));
                waypoint.Add(new XElement("Port", port));
                waypoint.Add(new XElement("Up", up));
                if (UseSpeed)
                {
                    var knots = EModel.speed_mps.mps2knots();
                    waypoint.Add(new XElement("SpeedKnots", knots.ToString("F2", CultureInfo.InvariantCulture)));
                }

                if (useHeadingRollPitchRelativeObject)
                {
                    waypoint.Add(new XElement("DHeadingDeg", headingToRelativeObject_deg.ToString(CultureInfo.InvariantCulture)));
                    waypoint.Add(new XElement("DPitchDeg", pitchToRelativeObject_deg.ToString(CultureInfo.InvariantCulture)));
                    waypoint.Add(new XElement("DRollDeg", rollToRelativeObject_deg.ToString(CultureInfo.InvariantCulture)));
                }

                if (useHeadingRollPitch)
                {
                    waypoint.Add(new XElement("HeadingDeg", heading_deg.ToString(CultureInfo.InvariantCulture)));
                    waypoint.Add(new XElement("PitchDeg", pitch_deg.ToString(CultureInfo.InvariantCulture)));
                    waypoint.Add(new XElement("RollDeg", roll_deg.ToString(CultureInfo.InvariantCulture)));
                }
                
                AddHoverTimeHorProxRadiusAndVerProxRadiusExport(waypoint);
            }

            if (isPipeTracker)
            {
                AddLatitudeAndLongitudeExport(waypoint);
                AddVerticalValueAndSpeed(waypoint);
                waypoint.Add(new XElement("OpeningAngleDeg", OpeningAngle.ToString(CultureInfo.InvariantCulture)));
                waypoint.Add(new XElement("MaxOffset", MaxTrackOffset.ToString(CultureInfo.InvariantCulture)));
            }

            // Events are appended only when the model holds any. For local waypoints they come
            // before the relative attitude elements written below.
            var events = GetSaberToothEvents();
            if (EModel.sabertoothEvents.Any())
            {
                foreach (var ev in events)
                {
                    waypoint.Add(ev);
                }
            }

            // Local waypoints export their attitude under the D-prefixed names, while routes use
            // the absolute names in AddHeadingRollPitchToWPExport.
            if (isLocal && UseHeadingRollPitchToWP)
            {
                waypoint.Add(new XElement("DHeadingDeg", HeadingToWP_deg.ToString(CultureInfo.InvariantCulture)));
                waypoint.Add(new XElement("DRollDeg", rollToWP_deg.ToString(CultureInfo.InvariantCulture)));
                waypoint.Add(new XElement("DPitchDeg", pitchToWP_deg.ToString(CultureInfo.InvariantCulture)));
            }
            
            return waypoint;
        }

        private void AddHeadingRollPitchToWPExport(XElement xml)
        {
            if (UseHeadingRollPitchToWP)
            {
                xml.Add(new XElement("HeadingDeg", HeadingToWP_deg.ToString(CultureInfo.InvariantCulture)));
                xml.Add(new XElement("RollDeg", rollToWP_deg.ToString(CultureInfo.InvariantCulture)));
                xml.Add(new XElement("PitchDeg", pitchToWP_deg.ToString(CultureInfo.InvariantCulture)));
            }
        }

        /// <summary>
        /// Speed goes out in knots with two decimals; for example, a converted value of 1.9438 is
        /// written as 1.94. The conversion runs even when UseSpeed is off.
        /// </summary>
        private void AddVerticalValueAndSpeed(XElement xml)
        {
            double knots = EModel.speed_mps.mps2knots();
            if (UseVerticalValue)
            {
                xml.Add(new XElement("VerticalValue", verticalValue.ToString(CultureInfo.InvariantCulture)));
            }

            if (UseSpeed)
            {
                xml.Add(new XElement("SpeedKnots", knots.ToString("F2", CultureInfo.InvariantCulture)));
            }
        }

        /// <summary>
        /// Converts centimetres to metres before geodesy. Latitude is taken from y and longitude
        /// from x, each written with seven decimals.
        /// </summary>
        private void AddLatitudeAndLongitudeExport(XElement xml)
        {
            EVector3D wp = GetCenterPositionENZ_cm() * 0.01;
            EVector2D LatLong = MissionPlanningUtils.EVector3dToWGS84_deg(GlobalSingleton.DataModel.GetGeodesy().EN2LonLat_deg(wp));
            xml.Add(new XElement("Latitude", LatLong.y.ToString("F7", CultureInfo.InvariantCulture)));
            xml.Add(new XElement("Longitude", LatLong.x.ToString("F7", CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Each element is written only when its Use flag is set, so an unset option leaves no
        /// element at all, not a zero value.
        /// </summary>
        private void AddHoverTimeHorProxRadiusAndVerProxRadiusExport(XElement xml)
        {
            if (useHoverTime)
            {
                xml.Add(new XElement("HoverTime", HoverTime.ToString(CultureInfo.InvariantCulture)));
            }

            if (UseProxRadius)
            {
                xml.Add(new XElement("HorProxRadius", horProxRadius_m.ToString(CultureInfo.InvariantCulture)));
            }

            if (UseProxDistance)
            {
                xml.Add(new XElement("VerProxDistance", verProxDistance_m.ToString(CultureInfo.InvariantCulture)));
            }
        }
    }
}
