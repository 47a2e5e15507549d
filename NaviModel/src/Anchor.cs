/*
 * Models one rig-move anchor from NaviPac as a scene object. Incoming HK2_RIGMOVE_DATA messages
 * reach UpdateAnchor, which scales device units to metres, stores state, tug number and position,
 * and links the anchor to its fairlead or tug object depending on state. A timer callback
 * republishes range, bearings and bound properties when its dirty check reports a change, while
 * DrawGL draws lines between fairlead, tug, mid-line buoys, anchor and the child
 * ProposedAnchorLocation. User actions go the other way: CreateRigMovePacket snapshots the current
 * state in device units, one part is overwritten and SendAnchorMessage sends it. The fairlead
 * object number and the GUIDs of anchor and proposed child are all derived from Id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Windows.Media;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using Alvetro.Utils;
using Alvetro.Utils.LiveData;
using CaltaTec;
using SelroNor;
using NaviModel.NaviPac;
using NaviModel.Runline;
using NaviSuiteCommunication;
using Geometry = Alvetro.Common.MGeometry.Geometry;

namespace NaviModel
{
    public class Anchor : E3DLink, INotifyPropertyChanged
    {
        /// <summary>
        /// Anchor number from the rig-move message. It starts at -1 until InitAnchor, UpdateAnchor,
        /// TestAnchor or deserialization sets it, and it drives the fairlead number and the GUID.
        /// </summary>
        public int Id
        {
            get;
            set;
        } = -1;

        private double _distMLM;
        private double _heading;
        /// <summary>
        /// Object number of the assigned tug; -1 means unassigned (see Assigned), and it is
        /// narrowed to short wherever it is compared with or sent as an ObjectNo.
        /// </summary>
        private int _vehicleNo = -1;
        /// <summary>
        /// Set to the local time by UpdateAnchor each time a message for this anchor is handled.
        /// </summary>
        public DateTime _lastSeen = DateTime.MinValue;
        /// <summary>
        /// Mouse position in centimetres, recorded by DrawEditLines on each frame while a move is
        /// in progress; PlaceAnchor and ProposedPositionMovedAction read it, scaled to metres, when
        /// the move is confirmed.
        /// </summary>
        private EVector3D _lastMovePosition_cm;

        /// <summary>
        /// Two-step move state for this anchor: a first double-click enters MoveAnchor and a second
        /// one sends the new position; Escape returns it to Nothing.
        /// </summary>
        private mousemode _mouseMode = mousemode.Nothing;

        private HK_WAYPOINT_STATE _anchorState;
        /// <summary>
        /// Last rig-move message passed to UpdateAnchor; null until the first one arrives.
        /// </summary>
        public HK2_RIGMOVE_DATA? _LastData;

        public bool AutoZoom = false;

        /// <summary>
        /// Looked up from the global data model on every access rather than from this object's
        /// parents, so it can differ from the getParent&lt;NaviPacConnectionNode&gt;() used for
        /// unit conversion.
        /// </summary>
        private NaviPacConnectionNode naviPacConnectionNode => GlobalSingleton.DataModel.getSelectable<NaviPacConnectionNode>();

        private WaypointLiveDataProducer _waypointLiveDataProducer;

        private bool _visibleOnRigMove = true;

        /// <summary>
        /// Does not call InitAnchor, so no proposed child, GUID or message state is set up; it only
        /// creates the live-data producer and registers OnTick with the global timer (interval
        /// argument 500).
        /// </summary>
        public Anchor()
        {
            _waypointLiveDataProducer = new WaypointLiveDataProducer(GlobalSingleton.LiveDataHandler);
            GlobalTimer.addTimerTarget(OnTick, 500);
        }

        public Anchor(HK2_RIGMOVE_DATA message)
            : base(message.anchorName)
        {
            InitAnchor(message);
        }

        public Anchor(HK2_RIGMOVE_DATA message, EVector3D pos_m)
            : base("Anchor", pos_m)
        {
            InitAnchor(message);
        }

        /// <summary>
        /// Order matters here: Id must be set before SetAnchorGuid, and the proposed child must be
        /// added with AddChild before SetProposedAnchorLocationGuid, because its GUID is read from
        /// its parent's Id and falls back to Guid.Empty without a parent.
        /// </summary>
        private void InitAnchor(HK2_RIGMOVE_DATA message)
        {
            Name = message.anchorName;
            _anchorState = (HK_WAYPOINT_STATE)message.state;
            var proposedAnchorLocation = getSelectable<ProposedAnchorLocation>();
            // Reuses a proposed child if one already exists, otherwise creates an unpositioned one
            // named after the anchor with a "(p)" suffix.
            if (proposedAnchorLocation == null)
                proposedAnchorLocation = new ProposedAnchorLocation($"{Name}(p)");
            // Both proposed coordinates must be non-zero here (&&), so a proposed point with only
            // one zero coordinate is ignored; when both are set, a fresh positioned child replaces
            // any existing one found above.
            if (message.proposed.easting != 0 && message.proposed.northing != 0)
                proposedAnchorLocation = new ProposedAnchorLocation($"{Name}(p)", new EVector3D(message.proposed.easting, message.proposed.northing, 0));

            Id = message.anchorId;
            _distMLM = message.distMLM;
            _heading = message.heading;
            SetAnchorGuid();
            SetVehicle(message.objectNo);
            AddChild(proposedAnchorLocation);
            proposedAnchorLocation.SetProposedAnchorLocationGuid();
            // Binds the child's move callback so that confirming a drag of the proposed marker
            // sends CMD_RM_PROPOSED through this anchor.
            proposedAnchorLocation.PositionMovedAction = ProposedPositionMovedAction;
            _waypointLiveDataProducer = new WaypointLiveDataProducer(GlobalSingleton.LiveDataHandler);
            GlobalTimer.addTimerTarget(OnTick, 500);
        }

        /// <summary>
        /// Builds a 32-character hex string for Guid.ParseExact "N": the prefix 2 followed by Id
        /// padded to 31 digits. For example Id 7 gives 20000000-0000-0000-0000-000000000007. A
        /// negative Id formats with a minus sign, which ParseExact rejects with a FormatException.
        /// </summary>
        private void SetAnchorGuid()
        {
            var id = Id.ToString("D31");
            var GuidPrefix = 2.ToString();
            id = GuidPrefix + id;
            Guid guid = Guid.ParseExact(id, "N");
            SetGUID(guid);
        }

        public void SetVehicle(int vehicleID)
        {
            _vehicleNo = vehicleID;
        }

        /// <summary>
        /// On project load, when two or more ProposedAnchorLocation children are present, only the
        /// first one found is removed.
        /// </summary>
        public override void Notify(NotificationType nEvent, object o)
        {
            base.Notify(nEvent, o);
            if (nEvent == NotificationType.OnNewProjectLoaded)
            {
                var proposedId = getSelectables<ProposedAnchorLocation>();
                if (proposedId.Count > 1)
                    RemoveChild(proposedId.First());
            }
        }

        public short ObjectNo => (short)_vehicleNo;

        /// <summary>
        /// Called by the global timer. It feeds waypoint live data while tracking and then
        /// republishes display values only when the dirty checks report a change.
        /// </summary>
        private void OnTick()
        {
            Vessel vessel;
            // While tracking toward a proposed position, produces waypoint live data for the tug
            // measured against the proposed point; skipped when the tug object cannot be found.
            if (AnchorState == HK_WAYPOINT_STATE.WPS_TRACKING && ProposedAnchorPosition != null)//We only want this when the proposed position is being plotted
            {
                vessel = GetNaviPacConnectionObject(_vehicleNo);
                if (vessel != null)
                    _waypointLiveDataProducer.ProduceWaypointLiveData(this, vessel, ProposedAnchorPosition);
            }


            // Visibility and position among the parent's children are watched separately; a change
            // only raises the shared SetRigMoveDataContext flag in Temp.
            if (DirtyCheck.begin(this, "t").add(visible).isDirty())
                Temp.setBool("SetRigMoveDataContext", true);
            if (m_Parent != null)
            {
                int currentIndex = m_Parent.m_Children.IndexOf(this);
                if (DirtyCheck.begin(this, "currentIndex").add(currentIndex).isDirty())
                    Temp.setBool("SetRigMoveDataContext", true);
            }

            // Watches fairlead, tug and anchor positions, the proposed toggle, colour, tug number,
            // names, 2D/3D mode and visibility; null positions become NaN triples so a missing
            // object still gives a comparable value.
            if (DirtyCheck.begin(this, "anchorProperties").add(GetDoubleArrayFromEVector3D(GetFairleadPosition_cm()))
                    .add(GetDoubleArrayFromEVector3D(GetTugPosition_cm()))
                    .add(GetDoubleArrayFromEVector3D(GetAnchorPos_cm()))
                    .add(RigMoveViewModel.Current?.ViewToggle)
                    .add(GetLineStyleSettingsFromState()?.Color.ToString())
                    .add(_vehicleNo)
                    .add(Name)
                    .add(AssignedVehicle)
                    .add(GlobalSingleton.glp?.Camera.Display2D)
                    .add(nameof(State_FriendlyName))
                    .add(m_bVisible).isDirty())
            {
                vessel = GetNaviPacConnectionObject(_vehicleNo);
                // Publishes range and both bearings as live data under the tug object, in metres
                // and degrees, before raising the property notifications that bound views read.
                GlobalSingleton.LiveDataHandler.AddDoubleWithXYUnit(vessel, RangeFairleadToAnchor_m(), "Anchor Range", "Anchor");
                GlobalSingleton.LiveDataHandler.AddDataWithDegreeUnit(vessel, GridBearingFairleadToAnchorValue(), "Anchor Grid Bearing", "Anchor");
                GlobalSingleton.LiveDataHandler.AddDataWithDegreeUnit(vessel, TrueBearingFairleadToAnchorValue(), "Anchor True Bearing", "Anchor");

                OnPropertyChanged(nameof(RangeInXYUnit));
                OnPropertyChanged(nameof(GridBearing_degrees));
                OnPropertyChanged(nameof(TrueBearing_degrees));
                OnPropertyChanged(nameof(AnchorColor));
                OnPropertyChanged(nameof(VehicleNo));
                OnPropertyChanged(nameof(Name));
                OnPropertyChanged(nameof(AssignedVehicle));
                OnPropertyChanged(nameof(State_FriendlyName));
                OnPropertyChanged(nameof(AnchorColor));
                OnPropertyChanged(nameof(Visible));
            }
        }

        /// <summary>
        /// Turns a vector into an x, y, z array for the dirty check; a null vector becomes three
        /// NaNs, so missing objects are never reported as a zero position.
        /// </summary>
        public static double[] GetDoubleArrayFromEVector3D(EVector3D vec)
        {
            if (vec == null) return new[] { double.NaN, double.NaN, double.NaN };
            return new[] { vec.x, vec.y, vec.z };
        }

        /// <summary>
        /// Range in metres from the fairlead to either the proposed child (when the view toggle is
        /// on) or the anchor itself. Positions are in centimetres, so 15000 cm gives 150 m. A
        /// missing fairlead gives NaN, as does a missing anchor or proposed position outside 2D
        /// mode.
        /// </summary>
        public double RangeFairleadToAnchor_m()
        {
            var proposedToggle = RigMoveViewModel.Current?.ViewToggle ?? false;
            var anchorpos = proposedToggle ? getChild<ProposedAnchorLocation>()?.GetCenterPositionENZ_cm() : GetCenterPositionENZ_cm();
            var fairLead = GetFairleadPosition_cm();
            if (fairLead == null)
                return double.NaN;
            // In 2D display only the horizontal distance counts; otherwise the full 3D distance is
            // used.
            if (GlobalSingleton.glp?.Camera?.Display2D == true && anchorpos != null)
                return (anchorpos.horizontalDistance(fairLead) * 0.01);
            if (anchorpos == null)
                return double.NaN;
            return (anchorpos.Distance(fairLead) * 0.01);
        }

        /// <summary>
        /// Grid bearing in degrees from the fairlead to the anchor or, with the toggle on, to the
        /// proposed point. A racked anchor with the toggle off gives NaN.
        /// </summary>
        private double GridBearingFairleadToAnchorValue()
        {
            var proposedToggle = RigMoveViewModel.Current?.ViewToggle ?? false;
            if (_anchorState == HK_WAYPOINT_STATE.WPS_RACKED && !proposedToggle)
                return double.NaN;
            var centerPos = proposedToggle ? getChild<ProposedAnchorLocation>().GetCenterPositionENZ_cm() : GetCenterPositionENZ_cm();
            var fairLead = GetFairleadPosition_cm();
            if (fairLead == null)
                return double.NaN;
            // bearingTo goes from the anchor to the fairlead, so 180 is added to reverse it; a
            // bearing of 30 becomes 210, and 270 becomes 450 % 360 = 90.
            var bearing = ((centerPos.bearingTo(fairLead) + 180.0) % 360);
            // An exact result of 0.0 is returned as NaN, so a bearing of due grid north is shown
            // blank.
            if (bearing != 0.0)
                return (bearing);
            return double.NaN;
        }

        /// <summary>
        /// Display text with two decimals, for example 210.456 shows as "210.46"; blank when
        /// fairlead and target are within 0.001 m of each other or the bearing is NaN.
        /// </summary>
        private string GridBearingFairleadToAnchor()
        {
            if (Math.Abs(RangeFairleadToAnchor_m()) < 0.001)
                return "";
            var bearing = GridBearingFairleadToAnchorValue();
            if (!double.IsNaN(bearing))
                return (bearing.ToString("F2"));
            return "";
        }

        /// <summary>
        /// Same as the grid text but blank only when the range is under 0.0001 m.
        /// </summary>
        private string TrueBearingFairleadToAnchor()
        {
            if (Math.Abs(RangeFairleadToAnchor_m()) < 0.0001)
                return "";
            var bearing = TrueBearingFairleadToAnchorValue();
            if (!double.IsNaN(bearing))
                return (bearing.ToString("F2"));
            return "";
        }

        /// <summary>
        /// Adds the meridian convergence of the first vessel under the NaviSuite connection node,
        /// or 0 when none exists. For example 359 + 2 = 361 % 360 = 1. C# keeps the sign of the
        /// dividend, so 1 + (-2) gives -1, and a NaN grid bearing stays NaN through the addition
        /// and the remainder.
        /// </summary>
        private double TrueBearingFairleadToAnchorValue()
        {
            var gridHeading = GridBearingFairleadToAnchorValue();
            var meridianConvergence = GlobalSingleton.DataModel.MyNaviSuitConnectionNode?.getSelectables<Vessel>().FirstOrDefault()?.MeridianConvergence ?? 0;
            if (gridHeading == double.NaN)
                return double.NaN;
            return ((gridHeading + meridianConvergence) % 360);
        }

        /// <summary>
        /// Invoked by the proposed child when a drag is confirmed; sends the last recorded mouse
        /// position, converted from centimetres to metres.
        /// </summary>
        private void ProposedPositionMovedAction()
        {
            SendNewProposedPosition(_lastMovePosition_cm * 0.01);
        }

        /// <summary>
        /// Starts from a snapshot of the current state and only replaces the proposed point,
        /// converted from metres to device units by dividing by m_per_u_xy. It expects this anchor
        /// to have a NaviPacConnectionNode parent.
        /// </summary>
        public void SendNewProposedPosition(EVector3D proposedPosition_m)
        {
            var message = CreateRigMovePacket();
            var units = getParent<NaviPacConnectionNode>().npUnits;
            message.proposed = new HK2_POSITION { easting = proposedPosition_m.x / units.m_per_u_xy, northing = proposedPosition_m.y / units.m_per_u_xy };
            SendAnchorMessage(message, HK_CMD.CMD_RM_PROPOSED);
        }

        /// <summary>
        /// Only CMD_RM_UPDATE_ANCHOR is acted on; other commands and a null anchor are ignored.
        /// </summary>
        public static void ActOnAnchorRigMoveMessageCmd(TypedMessageEventArgs<HK2_RIGMOVE_DATA> e, Anchor anchor)
        {
            switch (e.header.cmd)
            {
                case HK_CMD.CMD_RM_UPDATE_ANCHOR://stupidly calling them anchor updates, they are not.
                    anchor?.UpdateAnchor(e.value);
                    break;
            }
        }

        /// <summary>
        /// Converts message coordinates from device units to metres by multiplying with m_per_u_xy;
        /// null units are treated as a scale of 1. For example easting 1000 with a scale of 2 gives
        /// 2000 m. The proposed point stays null unless both of its coordinates are non-zero.
        /// </summary>
        public static (EVector3D anchor, EVector3D proposed) ScaleRigMovePositions(HK2_RIGMOVE_DATA value, NaviPacUnits units)
        {
            if (units == null) units = new NaviPacUnits { m_per_u_xy = 1, m_per_u_z = 1 };
            var anchorEasting = value.anchor.easting * units.m_per_u_xy;
            var anchorNorthing = value.anchor.northing * units.m_per_u_xy;
            EVector3D anchor = new EVector3D(anchorEasting, anchorNorthing);
            EVector3D proposed = null;
            if ((value.proposed.easting != 0 && value.proposed.northing != 0))
            {
                var proposedEasting = value.proposed.easting * units.m_per_u_xy;
                var proposedNorthing = value.proposed.northing * units.m_per_u_xy;
                proposed = new EVector3D(proposedEasting, proposedNorthing);
            }

            return (anchor, proposed);
        }
        /// <summary>
        /// Applies one rig-move message: it stores the message fields, moves the proposed child
        /// when the message carries one, then chooses a position link according to the new state.
        /// </summary>
        public void UpdateAnchor(HK2_RIGMOVE_DATA value)
        {
            _LastData = value;
            _lastSeen = DateTime.Now;
            Name = value.anchorName;
            _anchorState = (HK_WAYPOINT_STATE)value.state;
            SetVehicle(value.objectNo);

            // Units come from this anchor's parent connection node; with no such parent, positions
            // are taken as already in metres.
            var units = getParent<NaviPacConnectionNode>()?.npUnits;
            if (units == null) units = new NaviPacUnits { m_per_u_xy = 1, m_per_u_z = 1 };
            var positions = ScaleRigMovePositions(value, units);
            if (positions.proposed != null)
                getChild<ProposedAnchorLocation>()?.SetPosition(positions.proposed);

            Id = value.anchorId;
            _distMLM = value.distMLM;
            _heading = value.heading;

            // The anchor position counts as valid when either coordinate is non-zero, which
            // differs from the both-non-zero rule used for the proposed point.
            bool validPosition = (value.anchor.easting != 0 || value.anchor.northing != 0);

            //Anchor location can be relatively static we'll update anyway if need be.
            if ((_anchorState == HK_WAYPOINT_STATE.ANCHOR_LOST & validPosition))
            {
                // The stored position is in centimetres, so the incoming metres are scaled by 100
                // for the comparison; SetPosition is skipped when they are equal.
                var currentPos = GetAnchorPos_cm();
                if (currentPos == null || !currentPos.Equals(new EVector3D(positions.anchor.x * 100, positions.anchor.y * 100, 0)))
                    SetPosition(positions.anchor);
            }

            var datamodel = GlobalSingleton.DataModel.MyNaviSuitConnectionNode;
            switch (_anchorState)
            {
                // A racked anchor is linked to its fairlead object (number 850 + Id - 1); if that
                // object is not found, the link is left unchanged.
                case HK_WAYPOINT_STATE.WPS_RACKED:
                    var fairleadNo = GetFairleadNumber(Id);
                    var fairlead = datamodel?.getSelectables<NaviPacConnectionObject>().FirstOrDefault(o => o.ObjectNo == (short)fairleadNo);
                    if (fairlead == null)
                        break;
                    SetPositionLink(fairlead);
                    break;
                // A tracking anchor is linked to its tug object and may start auto zoom; nothing
                // changes when the tug object is not found.
                case HK_WAYPOINT_STATE.WPS_TRACKING:
                    var objectNo = _vehicleNo;
                    var npco = datamodel?.getSelectables<NaviPacConnectionObject>().FirstOrDefault(o => o.ObjectNo == (short)objectNo);
                    if (npco == null)
                        break;
                    SetPositionLink(npco);
                    StartAutoScaleAutoFollow();
                    break;
                // Needs both anchor and proposed positions non-zero here. With a valid anchor but
                // a zero proposed point, the block above has already set the position, yet this
                // line still logs the message as illegal.
                case HK_WAYPOINT_STATE.ANCHOR_LOST:
                    //Only update if there is a valid anchor position given. ( in the qps the position is 0,0 sometimes)
                    if ((value.anchor.easting != 0 || value.anchor.northing != 0) && (value.proposed.easting != 0 || value.proposed.northing != 0))
                        SetPosition(positions.anchor);
                    else
                        ECrashLog.writeLogLine("Illegal CMD_RM_UPDATE_ANCHOR message from navipac\n" + RigMoveDataAsString(value, units));
                    break;
                case HK_WAYPOINT_STATE.ANCHOR_NOT_READY:
                case HK_WAYPOINT_STATE.WPS_LAID:
                case HK_WAYPOINT_STATE.ANCHOR_RECALLED:
                case HK_WAYPOINT_STATE.WPS_UNUSED:
                case HK_WAYPOINT_STATE.ANCHOR_BOUY_LOST:
                case HK_WAYPOINT_STATE.ANCHOR_DEPRECIATED:
                case HK_WAYPOINT_STATE.WPS_PROPOSED:
                case HK_WAYPOINT_STATE.ANCHOR_NEW:
                    break;
                // Any state value outside the listed cases, for example an unknown number from a
                // message, throws here after the fields above have already been updated.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        /// <summary>
        /// Copies the three components into position_m without any unit conversion, so callers pass
        /// metres.
        /// </summary>
        public override void SetPosition(EVector3D newPosition_m)
        {
            position_m.X = newPosition_m.X;
            position_m.Y = newPosition_m.Y;
            position_m.Z = newPosition_m.Z;
        }
        /// <summary>
        /// Log text that shows each coordinate converted to metres and formatted by
        /// GlobalUnitScheme, with the raw device value in parentheses; nps must not be null.
        /// </summary>
        public static string RigMoveDataAsString(HK2_RIGMOVE_DATA value, NaviPacUnits nps)
        {
            var proposedeasting = (double)value.proposed.easting;
            var proposednorthing = (double)value.proposed.northing;
            var proposedeastingInMetres = proposedeasting * nps.m_per_u_xy;
            var proposednorthingInMetres = proposednorthing * nps.m_per_u_xy;
            var anchoreasting = (double)value.anchor.easting;
            var anchornorthing = (double)value.anchor.northing;
            var anchoreastingInMetres = anchoreasting * nps.m_per_u_xy;
            var anchornorthingInMetres = anchornorthing * nps.m_per_u_xy;
            return
                $"...easting: {GlobalUnitScheme.GetXYValue(anchoreastingInMetres)}  ({anchoreasting})" +
                $"...northing: {GlobalUnitScheme.GetXYValue(anchornorthingInMetres)} ({anchornorthing})" +
                $"...(p)easting: {GlobalUnitScheme.GetXYValue(proposedeastingInMetres)} ({proposedeasting}) " +
                $"...(p)northing: {GlobalUnitScheme.GetXYValue(proposednorthingInMetres)} ({proposednorthing})" +
                "...name: " + value.anchorName + " " +
                $"...ObjectNo: {value.objectNo} " +
                $"...state: {value.state} ";
        }

        /// <summary>
        /// Only when AutoZoom is enabled: sets the data model's auto-zoom targets to the tug and
        /// the proposed child.
        /// </summary>
        private void StartAutoScaleAutoFollow()
        {
            if (!AutoZoom)
                return;
            var datamodel = GlobalSingleton.DataModel.MyNaviSuitConnectionNode;
            var objectNo = _vehicleNo;
            var npco = datamodel?.getSelectables<NaviPacConnectionObject>().FirstOrDefault(o => o.ObjectNo == (short)objectNo);
            if (npco != null)
                GlobalSingleton.DataModel.setAutoZoomObjects(new List<E3DLink> { npco, ProposedAnchorPosition });
        }

        /// <summary>
        /// Unregisters this object from the global timer so OnTick stops after removal.
        /// </summary>
        public override void OnRemoved(RemoveEvents mode)
        {
            base.OnRemoved(mode);
            GlobalTimer.removeTimerTarget(this);
        }

        /// <summary>
        /// In View mode a double-click does nothing beyond the base behaviour. Otherwise the first
        /// double-click on the anchor enters MoveAnchor mode, and the next one asks for
        /// confirmation and sends the position recorded during drawing.
        /// </summary>
        public override bool OnDoubleClick(GLParameters Glp, EventArgs e)
        {
            if (GlobalSingleton.DataModel.MyNaviSuitConnectionNode?.CurrentNaviPacNaviPacMode == HK_NAVIPAC_MODE.View)
                return base.OnDoubleClick(Glp, e);
            if (_mouseMode == mousemode.MoveAnchor)
            {
                GetDataModel().SetInputListenerToNothing();
                _mouseMode = mousemode.Nothing;
                PlaceAnchor();
            }

            // Runs after the placement block in the same call, so if the pointer is still over the
            // anchor the same double-click starts a new move.
            if (_mouseMode == mousemode.Nothing)
            {
                if (isMouseTouched(this))
                {
                    GlobalSingleton.DataModel.SetInputListener(this, null, "SquareCross.cur");
                    _mouseMode = mousemode.MoveAnchor;
                }
            }

            return base.OnDoubleClick(Glp, e);
        }

        /// <summary>
        /// Clears the recorded mouse position after sending, so the next move starts from a fresh
        /// position written by DrawEditLines.
        /// </summary>
        private void PlaceAnchor()
        {
            SendNewAnchorPositionMessage(_lastMovePosition_cm * 0.01);
            _lastMovePosition_cm = null;
        }

        /// <summary>
        /// Asks for confirmation with the position shown in the current XY unit. A dialog result of
        /// 1 returns without sending; any other result sends HK_CMD_RM_MOVE_ANCHOR with the anchor
        /// converted to device units and the other fields taken from the current state.
        /// </summary>
        private void SendNewAnchorPositionMessage(EVector3D newAnchorPosition_m)
        {
            var units = getParent<NaviPacConnectionNode>().npUnits;
            var x = newAnchorPosition_m.x;
            var y = newAnchorPosition_m.y;
            var easting = x / units.m_per_u_xy;
            var northing = y / units.m_per_u_xy;
            var result = EMessageBox.Show($"Are you sure you want to move anchor : {EModel.Name}?\n" +
                                          $"To: {$"Easting: {GlobalUnitScheme.GetXYValue(newAnchorPosition_m.x)}\n"}" +
                                          $"Northing: {GlobalUnitScheme.GetXYValue(newAnchorPosition_m.y)}", "Move Anchor", "Yes|Cancel");
            if (result == 1) return;

            var message = CreateRigMovePacket();
            message.anchor = new HK2_POSITION { easting = easting, northing = northing };
            SendAnchorMessage(message, HK_CMD.HK_CMD_RM_MOVE_ANCHOR);
        }

        /// <summary>
        /// Logs the NaviPac mode, command and packet contents, then wraps the rig-move data in the
        /// rm part of the packet union and sends it through the data model.
        /// </summary>
        private void SendAnchorMessage(HK2_RIGMOVE_DATA message, HK_CMD cmd)
        {
            var units = getParent<NaviPacConnectionNode>().npUnits;
            GlobalSingleton.LogMessage(
                $"{GlobalSingleton.DataModel.MyNaviSuitConnectionNode?.CurrentNaviPacNaviPacMode}: Sending {cmd.FriendlyName()} For Anchor {Name} {RigMoveDataAsString(message, units)}");
            var packet = new HK2_PACKET { data = new HK2_PACKET.UNION_data { rm = message } };
            GlobalSingleton.DataModel.SendMessage(ref packet, cmd, typeof(HK2_RIGMOVE_DATA));
        }

        /// <summary>
        /// Snapshot of the current anchor in NaviPac device units: easting and northing in metres
        /// are divided by m_per_u_xy, for example 2000 m with a scale of 2 gives 1000. It expects
        /// both a NaviPacConnectionNode parent and a ProposedAnchorLocation child.
        /// </summary>
        private HK2_RIGMOVE_DATA CreateRigMovePacket()
        {
            var anchorName = Name;
            var units = getParent<NaviPacConnectionNode>().npUnits;
            var easting = Easting / units.m_per_u_xy;
            var northing = Northing / units.m_per_u_xy;
            var proposedEasting = getChild<ProposedAnchorLocation>().Easting / units.m_per_u_xy;
            var proposedNorthing = getChild<ProposedAnchorLocation>().Northing / units.m_per_u_xy;
            return new HK2_RIGMOVE_DATA
            {
                anchor = new HK2_POSITION { easting = easting, northing = northing },
                anchorId = Id,
                anchorName = anchorName,
                distMLM = _distMLM,
                dummyshort = 0,
                heading = _heading,
                objectNo = (short)_vehicleNo,
                proposed = new HK2_POSITION { easting = proposedEasting, northing = proposedNorthing },
                sid = "$RMV",
                state = (int)_anchorState
            };
        }

        /// <summary>
        /// Escape cancels an anchor move without sending anything.
        /// </summary>
        public override bool OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                GetDataModel().SetInputListenerToNothing();
                _mouseMode = mousemode.Nothing;
            }

            return base.OnKeyDown(e);
        }

        /// <summary>
        /// Adds the "Anchor control" entry, which opens the state-change form through
        /// ShowControlForm.
        /// </summary>
        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);

            var contextWrap = new ContextWrap(this, items);
            contextWrap.addSeparator();
            contextWrap.add("Anchor control", ShowControlForm);
        }
        /// <summary>
        /// Grid rows are bound by member name, so renaming _anchorState, _heading, _distMLM,
        /// AutoZoom or VisibleOnRigMove requires updating these nameof targets.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addCategory("Anchor");
            dgc.addInt("ID", "Id", "", 1.0).setReadOnly(true);
            dgc.addStringReadOnly("Fairlead", Fairlead()).setReadOnly(true);
            dgc.addStringReadOnly("Assigned Vehicle", AssignedVehicle).setReadOnly(true);
            dgc.addEnum("State", nameof(_anchorState), "").setReadOnly(true);
            dgc.addClass(getChild<ProposedAnchorLocation>());
            dgc.addDouble("Heading", nameof(_heading), "", 1.0).setReadOnly(true);
            dgc.addDouble("DistMLM", nameof(_distMLM), "", 1.0).setReadOnly(true);

            dgc.addCategory("Auto Zoom");
            dgc.addBool("Auto Zoom to Proposed Anchor Position", nameof(AutoZoom), "");

            dgc.addCategory("RigMove Window");
            dgc.addBool("Visible On Rigmove", nameof(VisibleOnRigMove), "");
        }

        /// <summary>
        /// Id is a property and cannot be passed by ref, so it goes through a local copy and is
        /// only written back when loading. Missing values load as -1, false and true.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            var id = Id;
            ser.SerializeInt(ref id, nameof(Id), -1);
            if (ser.IsLoading())
                Id = id;
            ser.SerializeBool(ref AutoZoom, nameof(AutoZoom), false);
            // The field is stored under the property's name, VisibleOnRigMove.
            ser.SerializeBool(ref _visibleOnRigMove, nameof(VisibleOnRigMove), true);
        }

        public override bool canBeDeleted()
        {
            return false;
        }

        /// <summary>
        /// Move-edit lines and text appear only during an anchor move; tug-related lines only when
        /// a tug is assigned. The direct route and the proposed associations are drawn in every
        /// visible case.
        /// </summary>
        public override void DrawGL(GLParameters Glp)
        {
            base.DrawGL(Glp);
            if (!Visible)
                return;
            var cameraTarget = Glp.Camera.TargetENZ_cm;

            if (_mouseMode == mousemode.MoveAnchor)
            {
                DrawEditLines(Glp.Camera);
                DrawMoveAnchorText(Glp.Camera, EModel.Name);
            }

            if (Assigned)
            {
                DrawAssignedRelationship(cameraTarget);
                DrawFairleadToTug(cameraTarget);
                DrawTugApproachingProposedPosition(cameraTarget);
                DrawDCC(cameraTarget);
            }

            DrawDirectRouteFairleadToAnchor(cameraTarget);
            DrawProposedAssociations(Glp, cameraTarget);
        }

        /// <summary>
        /// Text is placed at the touched point or, when nothing is touched, where the mouse ray
        /// meets the horizontal plane through the camera target. The drawing is translated relative
        /// to the camera target and rotated by the camera angles to face the viewer.
        /// </summary>
        private static void DrawMoveAnchorText(ECamera cam, string name)
        {
            EVector3D pos = MouseTouchInfo.Position_cm;
            if (pos == null)
                new EPlane(cam.TargetENZ_cm, new EVector3D(0, 0, 1)).RayIntersection3D(cam.MouseRaySource, cam.MouseRayDirection, ref pos);
            eGl.PushMatrix();
            var t = cam.TargetENZ_cm;
            eGl.PushAttributes(eGl.AttributeMask.EnableBit | eGl.AttributeMask.CurrentBit);
            eGl.glTranslate(pos - t);
            eGl.Rotate(-cam.ZAngle_deg, 0, 0, 1);
            eGl.Rotate(90 - cam.XAngle_deg, 1, 0, 0);
            eGl.DrawString(0, 0, 1, name, 0, 0, 100 * 1.0, 0.0, eGl.xAlign.Middle, eGl.yAlign.Bottom, System.Drawing.Color.White);
            eGl.PopAttributes();
            eGl.PopMatrix();
        }

        /// <summary>
        /// Besides drawing a line from the mouse point to the fairlead, this records the mouse
        /// point in _lastMovePosition_cm; placing either the anchor or the proposed marker sends
        /// that recorded value.
        /// </summary>
        private void DrawEditLines(ECamera cam)
        {
            var pos = MouseTouchInfo.Position_cm;
            if (pos == null)
                new EPlane(cam.TargetENZ_cm, new EVector3D(0, 0, 1)).RayIntersection3D(cam.MouseRaySource,
                    cam.MouseRayDirection, ref pos);
            _lastMovePosition_cm = pos;
            var fairleadPos = GetFairleadPosition_cm();
            PushGL(nameof(DrawDCC));
            ushort pattern = 0xAAAA;
            var color = System.Drawing.Color.LightPink;
            var width = 1;
            eGl.glColor(color.R, color.G, color.B);

            eGl.LineWidth(width);
            eGl.LineStripple(4, pattern);
            eGl.BeginLines();
            eGl.glVertex(pos - cam.TargetENZ_cm);
            eGl.glVertex(fairleadPos - cam.TargetENZ_cm);
            eGl.End();
            PopGL(nameof(DrawDCC));
        }

        /// <summary>
        /// Skipped when the RigMove parent hides proposed positions, unless the anchor is tracking;
        /// a parent that is not a RigMove counts as showing them.
        /// </summary>
        private void DrawProposedAssociations(GLParameters Glp, EVector3D c)
        {
            var p = ((m_Parent as RigMove)?.ShowProposed ?? true);
            if (!p && _anchorState != HK_WAYPOINT_STATE.WPS_TRACKING)
                return;
            DrawDirectRouteFairleadToProposedPosition(c);
            DrawProposedPosition(c, Glp);
            if (getChild<ProposedAnchorLocation>()?.GetMouseMode == mousemode.MoveProposedPosition)
            {
                DrawEditLines(Glp.Camera);
                DrawMoveAnchorText(Glp.Camera, EModel.Name);
            }
        }

        /// <summary>
        /// Saves the matrix and the enable, current and line attributes; each call is paired with
        /// PopGL in the same draw method. The string argument is not used.
        /// </summary>
        private static void PushGL(string s)
        {
            eGl.PushMatrix();
            eGl.PushAttributes(eGl.AttributeMask.EnableBit | eGl.AttributeMask.CurrentBit | eGl.AttributeMask.LineBit);
        }

        private static void PopGL(string s)
        {
            eGl.PopAttributes();
            eGl.PopMatrix();
        }

        /// <summary>
        /// Draws the fairlead-to-proposed line in the proposed-state style; skipped when there is
        /// no fairlead object or no proposed child.
        /// </summary>
        private void DrawDirectRouteFairleadToProposedPosition(EVector3D c)
        {
            var fairlead = GetFairleadObject();
            if (fairlead == null)
                return;
            var fairleadPos_cm = new EVector3D(fairlead.GetCenterPositionENZ_cm());
            if (getChild<ProposedAnchorLocation>() == null)
                return;
            var truePosition = getChild<ProposedAnchorLocation>().GetCenterPositionENZ_cm();
            PushGL(nameof(DrawDirectRouteFairleadToProposedPosition));
            ApplyLineStyle(proposed: true);
            eGl.BeginLines();
            eGl.glVertex(fairleadPos_cm - c);
            eGl.glVertex(truePosition - c);
            eGl.End();
            PopGL(nameof(DrawDirectRouteFairleadToProposedPosition));

        }

        /// <summary>
        /// Racked anchors have no route. Vertices are emitted as fairlead, then the mid-line buoys,
        /// then the anchor; a lost anchor gets an explicit pattern instead of its style default.
        /// </summary>
        private void DrawDirectRouteFairleadToAnchor(EVector3D c)
        {
            if (_anchorState == HK_WAYPOINT_STATE.WPS_RACKED)
                return;
            var fairlead = GetFairleadPosition_cm();
            if (fairlead == null)
                return;

            var anchorPos_cm = GetAnchorPos_cm();
            var mlbs = GetMidLineBouys();
            ushort? pattern = null;
            if (_anchorState == HK_WAYPOINT_STATE.ANCHOR_LOST)
                pattern = 0xFFFF;
            PushGL(nameof(DrawDirectRouteFairleadToAnchor));
            ApplyLineStyle(pattern);
            
            eGl.BeginLines();
            eGl.glVertex(fairlead - c);
            DrawMidLineBoyAssociations(c, mlbs);
            eGl.glVertex(anchorPos_cm - c);
            eGl.End();
            PopGL(nameof(DrawDirectRouteFairleadToAnchor));

        }

        /// <summary>
        /// Buoys are emitted in descending ObjectNo order.
        /// </summary>
        private static void DrawMidLineBoyAssociations(EVector3D c, List<NaviPacConnectionObject> mlbs)
        {
            if (mlbs.Any())
            {
                foreach (var o in mlbs.OrderBy(o => o.ObjectNo).Reverse())
                    eGl.glVertex(GetNavipacConnectionObjectPosition_cm(o) - c);
            }
        }

        /// <summary>
        /// Only while tracking, with a proposed child, tug and fairlead all present. It draws a
        /// dashed line from the tug to its nearest point on the fairlead-to-proposed line, extended
        /// to the nearer end when that point lies off the segment.
        /// </summary>
        private void DrawDCC(EVector3D c)
        {
            if (_anchorState != HK_WAYPOINT_STATE.WPS_TRACKING)
                return;
            if (getChild<ProposedAnchorLocation>() == null)
                return;

            var proposedPositionPos_cm = GetProposedPositionCenterPositionEnzCm();
            var tugPos_cm = GetTugPosition_cm();
            if (tugPos_cm == null)
                return;
            var fairleadPos_cm = GetFairleadPosition_cm();
            if (fairleadPos_cm == null)
                return;
            if (!TryGetNearestPointOnOrBeyondLine(fairleadPos_cm, proposedPositionPos_cm, 
                    tugPos_cm, out var nearestPoint_cm, out var onLine)) return;

            PushGL(nameof(DrawDCC));
            ushort pattern = 0xAAAA;
            ApplyLineStyle(pattern); //make line dashed and become the color of the anchor
            eGl.BeginLineStrip();
            eGl.glVertex(tugPos_cm - c);
            eGl.glVertex(nearestPoint_cm - c);
            // Picks the end nearer to the nearest point: with fairlead at 0 m, proposed at 100 m
            // and nearest point at 130 m, 130 > 30, so the line continues to the proposed point.
            if (!onLine)
            {
                var distCosSource = (fairleadPos_cm.Distance(nearestPoint_cm) * 0.01);
                var distSourceDest = (proposedPositionPos_cm.Distance(nearestPoint_cm) * 0.01);
                var drawX = fairleadPos_cm;
                if (distCosSource > distSourceDest)
                    drawX = proposedPositionPos_cm;
                eGl.glVertex(drawX - c);
            }

            eGl.End();
            PopGL(nameof(DrawDCC));
        }
        
        /// <summary>
        /// Variant that asks TryGetNearestPoint to replace an off-segment result with the fallback
        /// point.
        /// </summary>
        private static bool TryGetNearestPointOnLine(EVector3D fairleadPos_cm, EVector3D proposedPosition_cm, EVector3D tugPos_cm, out EVector3D nearestPoint_cm, out bool onLine)
        {
            return TryGetNearestPoint(true, fairleadPos_cm, proposedPosition_cm, tugPos_cm, out nearestPoint_cm, out onLine);
        }
        /// <summary>
        /// Variant that keeps the nearest point as computed even when it lies off the segment; DOL,
        /// DAL and DrawDCC use it.
        /// </summary>
        private static bool TryGetNearestPointOnOrBeyondLine(EVector3D fairleadPos_cm, EVector3D proposedPosition_cm, EVector3D tugPos_cm, out EVector3D nearestPoint_cm, out bool onLine)
        {
            return TryGetNearestPoint(false, fairleadPos_cm, proposedPosition_cm, tugPos_cm, out nearestPoint_cm, out onLine);
        }
        
        /// <summary>
        /// Finds the nearest point to the tug on the two-point polyline fairlead-to-proposed. When
        /// ensureOnLine is set and the point is off the segment, the first entry of the returned
        /// point list is used instead. Returns true on every path.
        /// </summary>
        private static bool TryGetNearestPoint(bool ensureOnLine, EVector3D fairleadPos_cm, EVector3D proposedPosition_cm, EVector3D tugPos_cm, out EVector3D nearestPoint_cm, out bool onLine)
        {
            var nearestPoint = Geometry.Closest3DPointOn3DPolyline(tugPos_cm, 
                new List<EVector3D>{fairleadPos_cm, proposedPosition_cm}, out onLine, out var pts);
            nearestPoint_cm = nearestPoint;
            if (!onLine & ensureOnLine)
                nearestPoint_cm = pts[0];

            return true;
        }

        /// <summary>
        /// Expects the proposed child to exist; callers check for it first.
        /// </summary>
        private EVector3D GetProposedPositionCenterPositionEnzCm()
        {
            return getChild<ProposedAnchorLocation>().GetCenterPositionENZ_cm();
        }

        /// <summary>
        /// Not drawn for a lost anchor or when fairlead or tug is missing; while tracking an
        /// explicit pattern is used, otherwise the style default.
        /// </summary>
        private void DrawFairleadToTug(EVector3D c)
        {
            if (_anchorState == HK_WAYPOINT_STATE.ANCHOR_LOST)
                return;
            var fairleadPos_cm = GetFairleadPosition_cm();
            if (fairleadPos_cm == null)
                return;
            var tugPos_cm = GetTugPosition_cm();
            if (tugPos_cm == null)
                return;
            ushort? pattern = null;
            if (_anchorState == HK_WAYPOINT_STATE.WPS_TRACKING)
                pattern = 0xFFFF;
            PushGL(nameof(DrawFairleadToTug));
            ApplyLineStyle(pattern);
            eGl.BeginLines();
            eGl.glVertex(fairleadPos_cm - c);
            eGl.glVertex(tugPos_cm - c);
            eGl.End();
            PopGL(nameof(DrawFairleadToTug));
        }

        /// <summary>
        /// Only while tracking: draws tug-to-proposed and fairlead-to-proposed lines in the
        /// anchor's state style.
        /// </summary>
        private void DrawTugApproachingProposedPosition(EVector3D c)
        {
            if (_anchorState != HK_WAYPOINT_STATE.WPS_TRACKING)
                return;
            if (getChild<ProposedAnchorLocation>() == null)
                return;
            var tugPos_cm = GetTugPosition_cm();
            if (tugPos_cm == null)
                return;
            var proposedPosition = getChild<ProposedAnchorLocation>().GetCenterPositionENZ_cm();
            PushGL(nameof(DrawTugApproachingProposedPosition));
            ApplyLineStyle();
            eGl.BeginLines();
            eGl.glVertex(tugPos_cm - c);
            eGl.glVertex(proposedPosition - c);
            eGl.End();

            ApplyLineStyle();
            eGl.BeginLines();
            eGl.glVertex(GetFairleadPosition_cm() - c);
            eGl.glVertex(proposedPosition - c);
            eGl.End();

            PopGL(nameof(DrawTugApproachingProposedPosition));
        }

        /// <summary>
        /// First tries a circle draped on the surface; when that call returns true the flat circle
        /// is skipped. Otherwise a flat circle is drawn around the proposed point, relative to the
        /// camera target.
        /// </summary>
        private void DrawProposedPosition(EVector3D c, GLParameters glp)
        {
            if (getChild<ProposedAnchorLocation>() == null)
                return;
            var proposedPositionPos_cm = getChild<ProposedAnchorLocation>().GetCenterPositionENZ_cm();
            // Without a RigMove parent the radius value 2000 is used, and draping is off.
            if (Ellipse.DrawCircleOnSurface(glp, new EVector3D(proposedPositionPos_cm), Parent()?.ProposedPositionRadius_m ?? 2000, 0, GetColorFromState(), Parent()?.DrapePropesedRadius ?? false))
                return;
            PushGL(nameof(DrawProposedPosition));
            var pattern = (ushort?)0xFFFF;
            ApplyLineStyle(pattern, true);
            eGl.glTranslate(proposedPositionPos_cm.x - c.x, proposedPositionPos_cm.y - c.y, proposedPositionPos_cm.z - c.z); //relative to target position
            var rigMove = Parent();
            glp.DrawCircle(rigMove == null ? 2000 : rigMove.ProposedPositionRadius_m * 100); //* 100 to turn into cm for scene graph
            PopGL(nameof(DrawProposedPosition));
        }

        /// <summary>
        /// Draws the anchor-to-tug link; skipped when the tug object is not found.
        /// </summary>
        private void DrawAssignedRelationship(EVector3D c)
        {
            var anchorPosition_cm = GetAnchorPos_cm();
            var tugPosition_cm = GetTugPosition_cm();
            if (tugPosition_cm == null)
                return;
            PushGL(nameof(DrawAssignedRelationship));
            ApplyLineStyle(0xF0F0);
            eGl.BeginLines();
            eGl.glVertex(anchorPosition_cm - c);
            eGl.glVertex(tugPosition_cm - c);
            eGl.End();
            PopGL(nameof(DrawAssignedRelationship));

        }

        /// <summary>
        /// Maps anchor number to fairlead object number: anchor 1 gives 850 and anchor 4 gives 853;
        /// the default Id -1 gives 848.
        /// </summary>
        public int GetFairleadNumber(int anchorNo)
        {
            var firstFairlead = 850;
            return (firstFairlead + anchorNo - 1);
        }

        /// <summary>
        /// Grid text: the number followed by the object name, or the number with a trailing space
        /// when no object with that number exists.
        /// </summary>
        public string Fairlead()
        {
            var fairleadNo = GetFairleadNumber(Id);
            var o = GetNaviPacConnectionObject(fairleadNo);
            if (o == null)
                return $"{fairleadNo} ";
            return $"{fairleadNo} {o.Name}";
        }

        /// <summary>
        /// First object with that ObjectNo among the selectables of the global connection node;
        /// null when the node or object is missing.
        /// </summary>
        public NaviPacConnectionObject GetNaviPacConnectionObject(int objectNo)
        {
            var npcn = naviPacConnectionNode;
            return npcn?.getSelectables<NaviPacConnectionObject>()?.FirstOrDefault(o => o.ObjectNo == objectNo);
        }

        private EVector3D GetAnchorPos_cm()
        {
            return GetNavipacConnectionObjectPosition_cm(this);
        }

        /// <summary>
        /// Wraps the object's centre position (east, north, z in centimetres) in a new EVector3D.
        /// </summary>
        private static EVector3D GetNavipacConnectionObjectPosition_cm(E3DLink obj)
        {
            return new EVector3D(obj.GetCenterPositionENZ_cm());
        }

        /// <summary>
        /// Null when no tug is assigned or the tug object is missing, which most drawing and
        /// measuring methods check for.
        /// </summary>
        private EVector3D GetTugPosition_cm()
        {
            var vessel = GetNaviPacConnectionObject(_vehicleNo);
            if (vessel == null)
                return null;
            return new EVector3D(vessel.GetCenterPositionENZ_cm());
        }

        public EVector3D GetFairleadPosition_cm()
        {
            var fairLeadObject = GetFairleadObject();
            return fairLeadObject == null ? null : new EVector3D(fairLeadObject.GetCenterPositionENZ_cm());
        }

        /// <summary>
        /// Resolves the fairlead through GetFairleadNumber on each call, so a change of Id moves
        /// the lookup to another object.
        /// </summary>
        public Vessel GetFairleadObject()
        {
            var fairleadNo = GetFairleadNumber(Id);
            return GetNaviPacConnectionObject(fairleadNo);
        }

        /// <summary>
        /// Picks the proposed-state style or the current-state style, applies an optional stipple
        /// override, then sets the line width from the same settings.
        /// </summary>
        public void ApplyLineStyle(ushort? style = null, bool proposed = false)
        {
            var settings = proposed ? GetProposedLineStyleSettingsFromState() : GetLineStyleSettingsFromState();
            settings.ApplyAssociationLineStyle(style);
            settings.ApplyAssociationLineStyle(style);
            eGl.LineWidth(settings.Width);
        }

        /// <summary>
        /// Style for the current state from the RigMove parent; without one, a dark gray default
        /// with width 1.
        /// </summary>
        private eGLLineStyle GetLineStyleSettingsFromState() => Parent()?.GetSettingsFromState(_anchorState)
                                                           ?? new eGLLineStyle("", System.Drawing.Color.DarkGray, (ushort)0xF0F0, 1);

        /// <summary>
        /// Always the WPS_PROPOSED style, whatever the current state.
        /// </summary>
        private eGLLineStyle GetProposedLineStyleSettingsFromState() => Parent()?.GetSettingsFromState(HK_WAYPOINT_STATE.WPS_PROPOSED)
                                                                       ?? new eGLLineStyle("", System.Drawing.Color.DarkGray, (ushort)0xF0F0, 1);

        private System.Drawing.Color GetColorFromState() => Parent()?.GetSettingsFromState(_anchorState).Color ?? System.Drawing.Color.DarkGray;
        private RigMove Parent()
        {
            return m_Parent as RigMove;
        }

        /// <summary>
        /// WPF Color for bound views, converted from the state style's System.Drawing colour with
        /// alpha kept.
        /// </summary>
        public System.Windows.Media.Color AnchorColor => GetMediaColorFromDrawingColor(GetLineStyleSettingsFromState().Color);
        public static Color GetMediaColorFromDrawingColor(System.Drawing.Color c)
        {
            return Color.FromArgb((byte)c.A, (byte)c.R, (byte) c.G, (byte) c.B);
        }

        /// <summary>
        /// Any tug number of 0 or above counts as assigned; -1 is the unassigned value.
        /// </summary>
        public bool Assigned => _vehicleNo >= 0;

        /// <summary>
        /// Mid-line buoys are the NaviPacConnectionObject children of a child connection type named
        /// "MLB"; an empty list is returned when there is none.
        /// </summary>
        private List<NaviPacConnectionObject> GetMidLineBouys()
        {
            var MLBs = m_Children.OfType<NaviPacConnectionType>().FirstOrDefault(o => o.EModel.Name == "MLB");
            if (MLBs == null || MLBs.m_Children.Count == 0)
                return new List<NaviPacConnectionObject>();

            var list = MLBs.m_Children.OfType<NaviPacConnectionObject>().ToList();
            return list;
        }

        [DisplayName("Anchor Id")]
        public string AnchorId => Id.ToString();

        /// <summary>
        /// Blank when no tug is assigned.
        /// </summary>
        [DisplayName("Tug")]
        public string VehicleNo => _vehicleNo >= 0 ? _vehicleNo.ToString() : "";

        [DisplayName("Tug Name")]
        public string AssignedVehicle => GetNaviPacConnectionObject(_vehicleNo)?.Name ?? "";

        /// <summary>
        /// Range converted into the current XY unit with two decimals; exactly zero shows blank,
        /// while NaN is not zero and is formatted as text.
        /// </summary>
        [DisplayName("Range")]
        public string RangeInXYUnit
        {
            get
            {
                var val = RangeFairleadToAnchor_m() * GlobalUnitScheme.GetXYUnitScale();
                return val != 0 ? $"{val:F2}" : string.Empty;
            }
        }

        [DisplayName("Grid Bearing")]
        public string GridBearing_degrees
        {
            get => GridBearingFairleadToAnchor();
        }

        [DisplayName("True Bearing")]
        public string TrueBearing_degrees
        {
            get => TrueBearingFairleadToAnchor();
        }

        public HK_WAYPOINT_STATE AnchorState => _anchorState;

        /// <summary>
        /// First ProposedAnchorLocation child, or null when none exists.
        /// </summary>
        public ProposedAnchorLocation ProposedAnchorPosition => getChild<ProposedAnchorLocation>();

        #region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        [DisplayName("State")]
        public string State_FriendlyName =>  _anchorState.FriendlyName();
        public double DOL => GetDOL_m();
        public double DAL => GetDAL_m();

        public bool VisibleOnRigMove => _visibleOnRigMove;

        /// <summary>
        /// Signed offset of the tug in metres from the fairlead-to-target line. If the tug has a
        /// runline, the last "DOL" live value is returned in any state; otherwise the target is the
        /// anchor itself when lost and the proposed point when tracking, and every other state
        /// gives NaN.
        /// </summary>
        public double GetDOL_m()
        {
            var tug = GetNaviPacConnectionObject(_vehicleNo);
            if(tug==null)
                return double.NaN;
            if (tug?.Runline != null)
            {
                var dol = GlobalSingleton.LiveDataHandler.Last<double>(tug, "DOL");
                if (dol?.Data == null) return double.NaN;
                return dol.Data;
            }
            var fairleadPos_cm = GetFairleadPosition_cm();
            if (fairleadPos_cm == null) return double.NaN;
            var tugPos_cm = GetTugPosition_cm();
            if(tugPos_cm == null) return double.NaN;
            if (_anchorState == HK_WAYPOINT_STATE.ANCHOR_LOST)
            {
                var anchorEnzCentreM = GetCenterPositionENZ_cm();
                return CalculateDol_m(GlobalSingleton.glp.Camera.Display2D, fairleadPos_cm, anchorEnzCentreM, tugPos_cm);

            }

            if (_anchorState != HK_WAYPOINT_STATE.WPS_TRACKING) return double.NaN;
            if(getChild<ProposedAnchorLocation>()==null) return double.NaN;
            var proposedPosition = GetProposedPositionCenterPositionEnzCm();
            return CalculateDol_m(GlobalSingleton.glp.Camera.Display2D, fairleadPos_cm, proposedPosition, tugPos_cm);
        }
        /// <summary>
        /// Distance from the tug to its nearest point on the fairlead-to-proposed line, horizontal
        /// in 2D and full 3D otherwise, converted from centimetres to metres. It is negated when
        /// NMRunline.isLeft reports the tug on the left of fairlead-to-nearest; a tug 20 m off the
        /// line gives 20 or -20.
        /// </summary>
        public static double CalculateDol_m(bool display2D, EVector3D fairleadPos_cm,
            EVector3D proposedPosition_cm, EVector3D tugPos_cm)
        {


            if (!TryGetNearestPointOnOrBeyondLine(fairleadPos_cm, proposedPosition_cm, tugPos_cm, out var nearestPoint_cm, out var onLine)) return double.NaN;
            double distanceToPoint;

            if (display2D)
                distanceToPoint = (tugPos_cm.horizontalDistance(nearestPoint_cm) * 0.01);
            else
            {
                distanceToPoint = (tugPos_cm.Distance(nearestPoint_cm) * 0.01);
            }

            if (NMRunline.isLeft(fairleadPos_cm, nearestPoint_cm, tugPos_cm))
                distanceToPoint *= -1;

            return (distanceToPoint);
        }

        /// <summary>
        /// Projects the vector from tug to nearest point onto the unit vector built from tug.Gyro;
        /// d is that projection and the result is true when it is positive.
        /// </summary>
        private static bool IsOnTugStarboardSide(Vessel tug, EVector3D nearestPoint_cm, EVector3D tugPos_cm, out double d)
        {

            var dirToNearest = new EVector3D(tug.Gyro);
            d = (nearestPoint_cm - tugPos_cm).dot(dirToNearest.hat());
            return d > 0;
        }
        /// <summary>
        /// Distance along the line from fairlead toward the proposed point, in metres, only while
        /// tracking and with fairlead, proposed child and tug all present; 2D or 3D follows the
        /// camera mode.
        /// </summary>
        public double GetDAL_m()
        {
            if (_anchorState != HK_WAYPOINT_STATE.WPS_TRACKING)
                return double.NaN;
            var fairleadPos_cm = GetFairleadPosition_cm();
            if (fairleadPos_cm == null) return double.NaN;
            if(getChild<ProposedAnchorLocation>()==null) return double.NaN;
            var proposedPosition_cm = GetProposedPositionCenterPositionEnzCm();
            var tugPos_cm = GetTugPosition_cm();
            if (tugPos_cm == null)
                return double.NaN;
            return GlobalSingleton.glp.Camera.Display2D
                ? Get2dDAL(proposedPosition_cm, fairleadPos_cm, tugPos_cm)
                : Get3dDAL(proposedPosition_cm, fairleadPos_cm, tugPos_cm);
        }

        /// <summary>
        /// With the fairlead at 0 and the proposed point 100 m away, a nearest point 40 m along
        /// gives 40. A point 10 m behind the fairlead gives -10 (10 &lt; 110). A point 30 m past
        /// the proposed point gives 130 - 100 = 30 and returns -30, so both overshoots come out
        /// negative.
        /// </summary>
        public static double Get2dDAL(EVector3D proposedPosition_cm,
            EVector3D fairleadPos_cm, EVector3D tugPos_cm)
        {
            if (!TryGetNearestPointOnOrBeyondLine(fairleadPos_cm, proposedPosition_cm, tugPos_cm, out var nearestPoint_cm, out var onLine)) return double.NaN;
            double distanceToPoint = (fairleadPos_cm.horizontalDistance(nearestPoint_cm) * 0.01);
            if (!onLine)
            {
                var distanceToProposed = (proposedPosition_cm.horizontalDistance(nearestPoint_cm) * 0.01);
                if (distanceToPoint < distanceToProposed)
                    distanceToPoint *= -1;
                else //Anchor is beyond the proposed point
                {
                    var distanceThroughEnd =  (fairleadPos_cm.horizontalDistance(proposedPosition_cm) * 0.01);
                    var delta = distanceToPoint - distanceThroughEnd;
                    if (delta > 0)
                        distanceToPoint = delta * -1;
                }
            }

           
            return (distanceToPoint);
        }
        /// <summary>
        /// Same rules as Get2dDAL, but with full 3D distances instead of horizontal ones.
        /// </summary>
        public static double Get3dDAL(EVector3D proposedPosition_cm,
            EVector3D fairleadPos_cm, EVector3D tugPos_cm)
        {
            if (!TryGetNearestPointOnOrBeyondLine(fairleadPos_cm, proposedPosition_cm, tugPos_cm, out var nearestPoint_cm, out var onLine)) return double.NaN;

            double distanceToPoint = (fairleadPos_cm.Distance(nearestPoint_cm) * 0.01);
            if (!onLine)
            {
                var distanceToProposed = (proposedPosition_cm.Distance(nearestPoint_cm) * 0.01);
                if (distanceToPoint < distanceToProposed)
                    distanceToPoint *= -1;
                else //Anchor is beyond the proposed point
                {
                    var distanceThroughEnd =  (fairleadPos_cm.Distance(proposedPosition_cm) * 0.01);
                    var delta = distanceToPoint - distanceThroughEnd;
                    if (delta > 0)
                        distanceToPoint = delta * -1;
                }
            }

           
            return (distanceToPoint);
        }

        #endregion PropertyChanged
        #region Anchor State Change
        /// <summary>
        /// CallerMemberName fills in the calling property's name when none is passed.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// In View mode, an unassigned anchor or an anchor assigned to a tug other than number 0
        /// does not open the form; TestAnchor skips these checks. It reuses the settings view node
        /// already bound to this anchor, or creates and adds one, then makes it visible.
        /// </summary>
        public void ShowControlForm()
        {
            if (!(this is TestAnchor))
            {
                if (!Assigned && naviPacConnectionNode?.CurrentNaviPacNaviPacMode == HK_NAVIPAC_MODE.View)
                    return;

                if (Assigned && naviPacConnectionNode?.CurrentNaviPacNaviPacMode == HK_NAVIPAC_MODE.View && _vehicleNo != 0)
                    return;// cannot control a tugs anchor in planning.
            }

            StateChangeControlSettingsViewNode existing = null;
            var stateChangeFormSettingsNodes = GlobalSingleton.DataModel.GetViews()?.getSelectables<StateChangeControlSettingsViewNode>();
            if (stateChangeFormSettingsNodes != null && stateChangeFormSettingsNodes.Any())
                existing = stateChangeFormSettingsNodes.FirstOrDefault(o => o != null && o.Anchor != null && o.Anchor.Equals(this));

            if (existing == null)
            {
                existing = new StateChangeControlSettingsViewNode(this);
                GlobalSingleton.DataModel.GetViews().AddChild(existing, true);
            }

            if (!existing.m_bVisible)
                existing.m_bVisible = true;
        }

        /// <summary>
        /// Builds a packet from the current state, sets the new state and sends the command chosen
        /// for that state. For example WPS_RACKED with DeAssignAfterAction first sends
        /// HK_CMD_RM_RESET_ANCHOR with the tug still set, then CMD_RM_ASSIGN with objectNo -1.
        /// </summary>
        public virtual void OnStateChangeFormApplyClicked(StateChangeControlSettingsViewNode settingsViewNode, HK_WAYPOINT_STATE newState)
        {
            var rmd = CreateRigMovePacket();
            // De-assignment after the action happens when the form asks for it or NaviPac is in
            // View mode.
            bool oneWayDeassign = settingsViewNode.DeAssignAfterAction || naviPacConnectionNode?.CurrentNaviPacNaviPacMode == HK_NAVIPAC_MODE.View;
            rmd.state = (int)newState;
            // Only ANCHOR_LOST and WPS_RACKED can trigger the extra de-assign message; for
            // ANCHOR_LOST the first message already carries objectNo -1.
            bool DepStateChangingFromTugToShip = (newState == HK_WAYPOINT_STATE.ANCHOR_LOST || newState == HK_WAYPOINT_STATE.WPS_RACKED) & oneWayDeassign;

            if (DepStateChangingFromTugToShip)
            {
                if (newState != HK_WAYPOINT_STATE.WPS_RACKED)
                    rmd.objectNo = -1; //Going from anchor awaiting deploy to anchor to go you still need to be associated to send the message
            }
            
                       
            // States that jump straight to the shared send block keep this default,
            // CMD_RM_UPDATE_ANCHOR.
            HK_CMD command = HK_CMD.CMD_RM_UPDATE_ANCHOR;
            switch (newState)
            {
                case HK_WAYPOINT_STATE.ANCHOR_NOT_READY:
                    command = HK_CMD.HK_CMD_RM_ANCHOR_RECALLED;
                    goto case HK_WAYPOINT_STATE.WPS_LAID;
                case HK_WAYPOINT_STATE.WPS_RACKED:
                    command = HK_CMD.HK_CMD_RM_RESET_ANCHOR;
                    goto case HK_WAYPOINT_STATE.WPS_LAID;
                case HK_WAYPOINT_STATE.WPS_TRACKING:
                    command = HK_CMD.HK_CMD_RM_UNDERWAY;
                    goto case HK_WAYPOINT_STATE.WPS_LAID;
                case HK_WAYPOINT_STATE.ANCHOR_LOST:
                    command = HK_CMD.HK_CMD_RM_ANCHOR_ONBOARD;
                    goto case HK_WAYPOINT_STATE.WPS_LAID;
                case HK_WAYPOINT_STATE.ANCHOR_RECALLED:
                    command = HK_CMD.HK_CMD_RM_ANCHOR_RECALLED;
                    goto case HK_WAYPOINT_STATE.WPS_LAID;
                case HK_WAYPOINT_STATE.WPS_PROPOSED:
                    command = HK_CMD.CMD_RM_PROPOSED;
                    goto case HK_WAYPOINT_STATE.WPS_LAID;
                // ANCHOR_NEW toggles assignment. An assigned anchor sends CMD_RM_ASSIGN with
                // objectNo -1 through the shared block and does not reach ShowControlForm. An
                // unassigned one asks the user for an object (cancelling returns), sends the
                // assignment and reopens the form.
                case HK_WAYPOINT_STATE.ANCHOR_NEW:
                    command = HK_CMD.CMD_RM_ASSIGN;
                    if (Assigned)
                    {
                        rmd.objectNo = -1;
                        goto case HK_WAYPOINT_STATE.WPS_LAID;
                    }
                    else if (!Assigned)
                    {

                        var npco = GlobalSingleton.DataModel.getSelectableFromUser<NaviPacConnectionObject>($"Anchor Control: ({Name} : {Id})", GlobalSingleton.MF, GlobalSingleton.DataModel.MyNaviSuitConnectionNode.getSelectables<NaviPacConnectionObject>());
                        if (npco == null) return;
                        SendAnchorAssignmentMessage(npco.ObjectNo);
                    }
                    ShowControlForm();
                    break;
                // Shared send block that every state except ANCHOR_NEW's unassigned branch
                // reaches; the second message, with objectNo -1, goes out only for the de-assign
                // case.
                case HK_WAYPOINT_STATE.WPS_LAID:
                case HK_WAYPOINT_STATE.WPS_UNUSED:
                case HK_WAYPOINT_STATE.ANCHOR_BOUY_LOST:
                case HK_WAYPOINT_STATE.ANCHOR_DEPRECIATED:
                    {
                        SendAnchorMessage(rmd, command);
                        if (DepStateChangingFromTugToShip)
                        {
                            rmd.objectNo = -1;
                            SendAnchorMessage(rmd, HK_CMD.CMD_RM_ASSIGN);
                        }

                        break;
                    }
                // Any state outside the listed ones throws before anything is sent.
                default:
                    throw new ArgumentOutOfRangeException(nameof(newState), newState, null);
            }

        }

        /// <summary>
        /// Sends the current state with only the tug number replaced.
        /// </summary>
        public void SendAnchorAssignmentMessage(short vehicleID)
        {
            var rmd = CreateRigMovePacket();
            rmd.objectNo = vehicleID;
            SendAnchorMessage(rmd, HK_CMD.CMD_RM_ASSIGN);
        }
        #endregion
        #region Base callbacks (Not Sure what these contribute atm)

        /// <summary>
        /// A null Tag clears the flat shape on this anchor only; otherwise the chosen shape is
        /// applied to every Anchor under the RigMove parent.
        /// </summary>
        protected override void itemFlatShape_Click(object sender, EventArgs e)
        {
            var item = (ToolStripDropDownItem)sender;

            if (item.Tag == null)
            {
                setShapeFlat(null);
                return;
            }

            var freshCandidate = (string)item.Tag;
            foreach (var anchor in Parent().getSelectables<Anchor>()) anchor.setShapeFlat(freshCandidate);
        }
        /// <summary>
        /// Attaches the chosen 3D object to every Anchor under the RigMove parent, not just this
        /// one.
        /// </summary>
        protected override void item_Click(object sender, EventArgs e)
        {
            foreach (var anchor in Parent().getSelectables<Anchor>())
                anchor.TryAttach3DObject(sender);
        }
        #endregion
        #region Position Context MEnu Options
        public override void onEdit()
        {
            return;//No properties edit for this object
        }
        protected override void onEnterPosition()
        {
            GetLocationFromUser();
        }

        /// <summary>
        /// Shows the current position in metres. If the dialog is cancelled nothing is sent;
        /// otherwise the "Edit Proposed Position" check decides whether the entered location goes
        /// out as CMD_RM_PROPOSED or as a confirmed anchor move.
        /// </summary>
        public void GetLocationFromUser()
        {
            var settings = new PositionSettings(GetPositionEND_cm() * 0.01, $"{AnchorId} : {Name}");
            settings.position.SetSource(1, 1);
            var f = new AutoForm(settings, $"{AnchorId} : {Name}", 300, false, null, null);
            if (!f.ShowDialog(GlobalSingleton.MF))
                return;
            if (settings.proposed)
                SendNewProposedPosition(settings.GetLocation());
            else
                SendNewAnchorPositionMessage(settings.GetLocation());
        }
        #endregion
        #region Test Anchor For RigmoveConnectionNode
        /// <summary>
        /// Uses the parameterless base constructor, so it registers OnTick and has no proposed
        /// child; applying a state change only sets the state locally and sends nothing.
        /// </summary>
        public class TestAnchor : Anchor
        {
            public TestAnchor(string name, int id, HK_WAYPOINT_STATE state, int vehicleNo)
            {
                Name = name;
                Id = id;
                _anchorState = state;
                _vehicleNo = vehicleNo;
            }

            public override void OnStateChangeFormApplyClicked(StateChangeControlSettingsViewNode settingsViewNode, HK_WAYPOINT_STATE newState)
            {
                _anchorState = newState;
            }
        }
        #endregion
        #region Proposed Anchor Position Class

        /// <summary>
        /// Movable marker for the planned anchor drop point, kept as a child of its Anchor.
        /// Dragging it or entering a position sends CMD_RM_PROPOSED through the parent, and its
        /// visibility and GUID follow the parent.
        /// </summary>
        public class ProposedAnchorLocation : E3DLink
        {
            /// <summary>
            /// Called when a drag is confirmed; InitAnchor binds it, and OnDoubleClick binds it
            /// lazily to the parent when it is still null.
            /// </summary>
            public Action PositionMovedAction;

            protected NaviPacConnectionNode naviPacConnectionNode => GlobalSingleton.DataModel.getSelectable<NaviPacConnectionNode>();

            public ProposedAnchorLocation()
            {
                
            }
            public ProposedAnchorLocation(string name) : base("Proposed Anchor")
            {
                EModel.Name = name;
            }

            public ProposedAnchorLocation(string name, EVector3D position) : base("Proposed Anchor", position)
            {
                EModel.Name = name;
            }

            public mousemode GetMouseMode { get; private set; } = mousemode.Nothing;

            public void SetProposedAnchorLocationGuid()
            {
                Guid guid = GetProposedAnchorGuid();
                SetGUID(guid);
            }

            /// <summary>
            /// Copies the three components without any unit conversion, so callers pass metres.
            /// </summary>
            public override void SetPosition(EVector3D newPosition_m)
            {
                position_m.X = newPosition_m.X;
                position_m.Y = newPosition_m.Y;
                position_m.Z = newPosition_m.Z;
            }

            /// <summary>
            /// GUIDs are reassigned on project load from the parent's Id.
            /// </summary>
            public override void Notify(NotificationType nEvent, object o)
            {
                base.Notify(nEvent, o);
                if (nEvent == NotificationType.OnNewProjectLoaded)
                {
                    var guid = GetProposedAnchorGuid();
                    SetGUID(guid);

                }
            }
            /// <summary>
            /// Same layout as the anchor GUID but with prefix 5, so Id 7 gives
            /// 50000000-0000-0000-0000-000000000007 and never matches the anchor's own GUID;
            /// without a parent Guid.Empty is returned.
            /// </summary>
            private Guid GetProposedAnchorGuid()
            {
                var parent = (Anchor)m_Parent;
                if (parent == null)
                    return Guid.Empty;

                var id = parent.Id.ToString("D31");
                var GuidPrefix = ProposedAnchorGuidPrefix().ToString();
                id = GuidPrefix + id;
                Guid guid = Guid.ParseExact(id, "N");
                return guid;
            }

            private static int ProposedAnchorGuidPrefix()
            {
                return 5;
            }

            /// <summary>
            /// Visible only when both this marker and its parent Anchor are visible; without an
            /// Anchor parent only the base visibility counts.
            /// </summary>
            public override bool IsVisible()
            {
                var base_visible = getParent<Anchor>()?.Visible ?? base.IsVisible();
                return base_visible && base.IsVisible();
            }

            public override void GetDynamicGrid(dynamicGridContent dgc)
            {
                dgc.addDoubleWithXYUnit("Proposed Easting", "Easting", 1.0).setReadOnly(true);
                dgc.addDoubleWithXYUnit("Proposed Northing", "Northing", 1.0).setReadOnly(true);
                dgc.addDoubleWithZUnit("Proposed Depth", "Depth", 1.0).setReadOnly(true);
            }

            public override bool canBeDeleted()
            {
                return false;
            }

            /// <summary>
            /// Same two-step move as the anchor: the first double-click on the marker enters
            /// MoveProposedPosition, the next one invokes PositionMovedAction, and View mode does
            /// nothing beyond the base behaviour.
            /// </summary>
            public override bool OnDoubleClick(GLParameters Glp, EventArgs e)
            {
                if (naviPacConnectionNode?.CurrentNaviPacNaviPacMode == HK_NAVIPAC_MODE.View)
                    return base.OnDoubleClick(Glp, e);
                if (GetMouseMode == mousemode.MoveProposedPosition)
                {
                    GetDataModel().SetInputListenerToNothing();
                    GetMouseMode = mousemode.Nothing;
                    if (PositionMovedAction == null)
                        SetProposedPositionAction();
                    PositionMovedAction?.Invoke();
                }

                if (GetMouseMode == mousemode.Nothing)
                {
                    if (isMouseTouched(this))
                    {
                        GlobalSingleton.DataModel.SetInputListener(this, null, "SquareCross.cur");
                        GetMouseMode = mousemode.MoveProposedPosition;
                    }
                }
                return base.OnDoubleClick(Glp, e);
            }

            private void SetProposedPositionAction()
            {
                var parent = getParent<Anchor>();
                PositionMovedAction = parent.ProposedPositionMovedAction;
            }

            public override bool OnKeyDown(KeyEventArgs e)
            {
                if (e.KeyCode == Keys.Escape)
                {
                    GetDataModel().SetInputListenerToNothing();
                    GetMouseMode = mousemode.Nothing;
                }

                return base.OnKeyDown(e);
            }

            public override void DrawGL(GLParameters Glp)
            {
                base.DrawGL(Glp);
                if (!IsVisible())
                    return;
                var cameraTarget = Glp.Camera.TargetENZ_cm;
            }

            /// <summary>
            /// Hidden markers return null, so they cannot be picked with the mouse.
            /// </summary>
            public override TouchedObject GetMouseTouchPoint(GLParameters glp)
            {
                if (!IsVisible()) return null;
                return base.GetMouseTouchPoint(glp);
            }

            #region Position Context MEnu Options
            public override void onEdit()
            {
                return;//No properties edit for this object
            }

            /// <summary>
            /// Takes the entered position in metres and sends it through the parent Anchor; with no
            /// Anchor parent nothing is sent.
            /// </summary>
            protected override void onEnterPosition()
            {


                var f = new GetPositionLatLonEN(GetPositionEND_cm() * 0.01);

                if (!new AutoForm(f, Name, 300, false, null, null).ShowDialog(GlobalSingleton.MF))
                    return;
                var anchor = getParent<Anchor>();
                anchor?.SendNewProposedPosition(f.p);
            }
            #endregion
        }

        #endregion
        /// <summary>
        /// Move-edit states shared by Anchor (MoveAnchor) and ProposedAnchorLocation
        /// (MoveProposedPosition).
        /// </summary>
        public enum mousemode
        {
            Nothing,
            MoveAnchor,
            MoveProposedPosition
        };

        /// <summary>
        /// Position dialog settings with an extra check box; GetLocationFromUser reads proposed to
        /// decide which message to send.
        /// </summary>
        public class PositionSettings : WaypointFile.NewWaypointSettings
        {
            public bool proposed = false;
            public PositionSettings(EVector3D a, string name) : base(name, a)
            {
            }

            public override void ExposeGui(AutoControl.Handler v)
            {
                // The check box is exposed before the inherited position fields.
                v.Check("Edit Proposed Position", ref proposed, true, true, true);
                base.ExposeGui(v);
            }
        }
    }

    
}
