/*
 * Represents a mission route as an ordered set of MissionWaypoint children, built from the points
 * of a digitized line, and tracks which part has been completed, which is current and which is
 * still planned. Waypoint centres in cm feed three shared structures: controlPoints for the
 * planned part, _completedLine and _currentLine for progress drawing, and a cached path scaled by
 * 0.01 for display, hit-testing, bounds and timing. OnStateChangeEditControlPoints rebuilds the
 * progress lines and control points from waypoint states. It runs when a project is loaded and
 * after an edit. Edits start in onEdit and return through the editor polled in OnTimer.
 * GetUSVActions turns consecutive editable waypoints into paired actions.
 */
#region

using ArmadaProtocol;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using static SelroNor.StatusBulbs;
using Alvetro.GeneralObject;
using Alvetro.Utils;
using CaltaTec;
using NaviModel.ActionItems;
using static NaviModel.DataModel;
using NaviModel.MissionPlan.Behaviors;
using NaviModel.MissionPlan.ExportBehaviors;
using NaviModel.RovMission;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using String = System.String;
using Type = System.Type;

#endregion

namespace NaviModel.MissionPlan.MissionItems
{
    public class MissionLine : MissionBehavior, IArmadaOiBehavior
    {
        /// <summary>
        /// Only read in DrawGL, where it sets the direction of the arrow drawn at the end of the
        /// path while the route is selected.
        /// </summary>
        public double finalHeading_deg;
        /// <summary>
        /// Cached result of calculatePath, refreshed only by getPath. GetMouseTouchPoint and
        /// GetPoints_m read this field directly, so they see null until something has called
        /// getPath.
        /// </summary>
        private EPolyline3D path;

        public static String GetMenuName() { return "Route"; }
        public double Completion => GetCompletionProgress();

        private EPolyline3D _completedLine = new EPolyline3D { lineColor = Color.FromArgb(91, 170, 136) };
        private EPolyline3D _currentLine = new EPolyline3D(){lineColor = CoreColors.Blue};
        private readonly EPolyline3D _nextSegment = new EPolyline3D(){ lineColor = Color.Red };
        /// <summary>
        /// Centre positions in cm of the planned waypoints. Serialized under "ControlPoints", and
        /// replaced wholesale by ResetCompletionStatus, UpdateControlPointsOnAccepted and
        /// OnStateChangeEditControlPoints.
        /// </summary>
        protected List<EVector3D> controlPoints = new List<EVector3D>();
        private readonly LineEditor editor = new LineEditor();

        public MissionLine()
        {
        }

        public override ActionState CurrentActionState
        {
            get
            {
                // All() is true on an empty sequence, so a route with no MissionControlItem
                // children reports Completed. A null child list makes both comparisons false and
                // yields None.
                if (GetChildren<MissionControlItem>()?.All(o => o.IsCompleted()) == true)
                    return ActionState.Completed;
                return GetChildren<MissionControlItem>()?.All(o => o.IsAccepted() || o.IsCurrent()) == true ? ActionState.Accepted : ActionState.None;
            }
            // The state is always derived from the children, so assignments are ignored.
            set { }
        }

        /// <summary>
        /// Clears all drawn progress and rebuilds controlPoints from every waypoint in child order,
        /// so the whole route becomes planned again.
        /// </summary>
        public override void ResetCompletionStatus()
        {
            controlPoints.Clear();
            _completedLine.Clear();
            _currentLine.Clear();
            _nextSegment.Clear();
            foreach (MissionWaypoint waypoint in GetChildren<MissionWaypoint>())
            {
                waypoint.ResetCompletionStatus();
                controlPoints.Add(waypoint.GetCenterPositionENZ_cm());
            }
        }


        public override Boolean CanBeEdited()
        {
            return getSelectables<MissionWaypoint>().Any(o => o.CanBeEdited());
        }


        public override void SetCurrent()
        {
        }

        public override void SetNone()
        {
            foreach (var wp in getSelectables<MissionWaypoint>())
            {
                wp.SetNone();
            }
        }


        /// <summary>
        /// Plain mean of waypoint completions. For example, three waypoints at 100, 50 and 0 give
        /// 50. An empty route counts as fully complete (100).
        /// </summary>
        public override double GetCompletionProgress()
        {
            List<MissionWaypoint> missionWaypoints = GetChildren<MissionWaypoint>();
            
            if (!missionWaypoints.Any()) { 
                return 100;
            }
            return missionWaypoints.Average(o => o.Completion);
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            dgc.addCategory("Route");
            dgc.addEnum("Mission State", "CurrentActionState", "").setReadOnly(true);
        }


        public override void GetHeaderActions(ActionCollection ac)
        {
            ac.Add(new ActionItem("Edit Route", programFeatures.General, onEdit));
            ac.Add(new ActionItem("Settings", programFeatures.General, OnSettings, "Armada_settings_icon"));
            Mission.GetUploadAction(this, ac);
        }

        public static string s_GetTypeName()
        {
            return "MissionLine";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }


        public override void GetTreeNodeInfo(TreeNodeInfo tni)
        {
            base.GetTreeNodeInfo(tni);

            if (IsCompleted())
                tni.status_bulps.Add(StatusBulbs.Type.Green, "Completed");
            // As with All() above, a route without waypoints also gets the Accepted bulb.
            if (GetChildren<MissionWaypoint>()?.All(o => o.IsAccepted()) == true)
                tni.status_bulps.Add(StatusBulbs.Type.Orange, "Accepted");
            if (IsCurrent())
            {
                tni.status_bulps.Add(StatusBulbs.Type.Orange, "Started");
                tni.sequenceMessage = "Current " + tni.sequenceMessage;
            }

        }

        /// <summary>
        /// Appends rather than replaces: each line point becomes both a control point and a new
        /// waypoint, in line order. SetSettings clears first when a full replacement is wanted.
        /// </summary>
        public void AddActions(EDigitizedLine line)
        {
            foreach (var p_cm in line.m_vPointList_cm)
            {
                var enviVector = new EVector3D(p_cm);
                controlPoints.Add(enviVector);
                AddMissionWaypoint(enviVector);
            }
        }

        private void AddMissionWaypoint(EVector3D p_cm)
        {
            // The id comes from the parent Mission. The name is the 1-based position among current
            // waypoint selectables, so with two waypoints present the new one is named "3".
            MissionWaypoint mw = new MissionWaypoint(p_cm, getParent<Mission>().getNextid());
            mw.EModel.Name = $"{getSelectables<MissionWaypoint>().Count + 1}";
            AddChild(mw);
        }

        /// <summary>
        /// Bridges the gap between the end of the current line and the first planned control point.
        /// It draws nothing when either side is empty.
        /// </summary>
        private void DrawCurrentLineToEditableLine(GLParameters Glp)
        {
            var lastCurrent = _currentLine.m_vPoints.LastOrDefault();
            var firstPlanned = controlPoints.FirstOrDefault();
            if (lastCurrent == null || firstPlanned == null)
                return;
            _nextSegment.Clear();
            _nextSegment.Add(lastCurrent);
            _nextSegment.Add(firstPlanned);
            _nextSegment.Update();
            _nextSegment.lineColor = Color.DarkCyan;
            _nextSegment.DrawGL(Glp);
        }


        private void DrawCurrentLine(GLParameters Glp)
        {
            // The progress lines are recreated without a colour in OnStateChangeEditControlPoints,
            // which is why the colour is reapplied on every draw.
            if (_currentLine.m_vPoints.Count < 2) return;
            _currentLine.lineColor = CoreColors.Blue;
            _currentLine.DrawGL(Glp);
        }

        private void DrawCompletedLine(GLParameters Glp)
        {
            if (_completedLine.m_vPoints.Count < 2) return;
            _completedLine.lineColor = Color.FromArgb(91, 170, 136);
            _completedLine.DrawGL(Glp);
        }

        /// <summary>
        /// Replaces the editable part of the route with the edited points. The first editable child
        /// is kept and v[0] is skipped, because that child stands for the start. For example, with
        /// 4 editable children and a 6-point edit, 3 children are removed and 5 waypoints are
        /// added, leaving 6 editable.
        /// </summary>
        protected List<EVector3D> UpdateControlPoints(List<EVector3D> v)
        {
            var children = GetChildren<MissionBehavior>().Where(o => o.CanBeEdited()).ToList();
            for (var i = 0; i < children.Count; i++)
            {
                if (i == 0) continue;
                var mw = children[i];
                // keepItHidden is the removal mode passed for these waypoints.
                RemoveChild(mw,ESelectable.RemoveEvents.keepItHidden);
            }

            for (var i = 0; i < v.Count; i++)
            {
                if (i == 0) continue;
                EVector3D p_m = v[i];
                AddMissionWaypoint(p_m);
            }

            List<MissionBehavior> mws = GetChildren<MissionBehavior>().Where(o => o.CanBeEdited()).ToList();
            // Control points are then recomputed from the editable children that now exist, not
            // copied from v.
            UpdateControlPointsOnAccepted(mws);
            return controlPoints;
        }


        public void UpdateControlPointsOnAccepted(List<MissionBehavior> mws)
        {
            List<EVector3D> points = mws.Select(mw => mw.GetCenterPositionENZ_cm()).ToList();
            controlPoints = points;
            // This call overwrites controlPoints again from the editable waypoints, after
            // rebuilding both progress lines.
            OnStateChangeEditControlPoints();
        }

        /// <summary>
        /// Splits waypoints by state. The completed line runs through all completed waypoints. The
        /// current line starts at the last completed point so that it joins onto it. Only editable
        /// waypoints remain as control points.
        /// </summary>
        public void OnStateChangeEditControlPoints()
        {
            List<MissionWaypoint> missionWaypoints = GetChildren<MissionWaypoint>().ToList();
            List<MissionWaypoint> completedMissionWaypoints = missionWaypoints.Where(o => o.IsCompleted()).ToList();
            List<MissionWaypoint> plannedMissionWaypoints = missionWaypoints.Where(o => o.CanBeEdited()).ToList();
            List<MissionWaypoint> currentMissionWaypoints = missionWaypoints.Where(o => o.IsCurrent()).ToList();

            var lastCompletedPoint = completedMissionWaypoints.Any()? completedMissionWaypoints?.Last()?.GetCenterPositionENZ_cm() : null;
            var currentpoints = currentMissionWaypoints.Select(o => o?.GetCenterPositionENZ_cm()).ToList();
            if(lastCompletedPoint!=null) currentpoints.Insert(0, lastCompletedPoint);

            _currentLine = new EPolyline3D(currentpoints,0.01);
            _completedLine = new EPolyline3D(completedMissionWaypoints.Select(o => o.GetCenterPositionENZ_cm()).ToList(),0.01); 
            _completedLine.Update();
            _currentLine.Update();
            controlPoints = plannedMissionWaypoints.Select(o=>o.GetCenterPositionENZ_cm()).ToList();
        }

        public bool CanReintroduceWaypointToUncompletedMission(MissionWaypoint missionWaypoint)
        {
            return IsLastCompletedWaypoint(missionWaypoint);
        }

        /// <summary>
        /// Position is taken among completed waypoints only. A waypoint that is not completed gives
        /// IndexOf -1, which matches Count - 1 only when no waypoint is completed, and in that case
        /// the answer is true.
        /// </summary>
        private bool IsLastCompletedWaypoint(MissionWaypoint missionWaypoint)
        {
            List<MissionWaypoint> completedMissionWaypoints = GetChildren<MissionWaypoint>().Where(o => o.IsCompleted()).ToList();
            return completedMissionWaypoints.IndexOf(missionWaypoint) == completedMissionWaypoints.Count - 1;
        }

        /// <summary>
        /// Moves the last completed waypoint back into the planned part. Its position goes to the
        /// front of controlPoints and is taken out of both progress lines. The current line is then
        /// re-anchored on the waypoint before it in child order.
        /// </summary>
        public void ReintroduceWaypointToUncompletedMission(MissionWaypoint missionWaypoint)
        {
            if (!IsLastCompletedWaypoint(missionWaypoint)) return;

            controlPoints.Insert(0,missionWaypoint.GetCenterPositionENZ_cm());
            _currentLine.m_vPoints.Remove(missionWaypoint.GetCenterPositionENZ_cm());
            var allMissionWaypoints = GetChildren<MissionWaypoint>();

            var indexOfreintroducedWp = allMissionWaypoints.IndexOf(missionWaypoint);
            // The first test ensures a predecessor exists. The first waypoint has none, and the
            // current line is then left without a new start point.
            if (indexOfreintroducedWp - 1 >= 0 && allMissionWaypoints.Count > indexOfreintroducedWp - 1)
                _currentLine.m_vPoints.Insert (0, allMissionWaypoints[indexOfreintroducedWp - 1].GetCenterPositionENZ_cm());

            _currentLine.Update();

            _completedLine.m_vPoints.Remove(missionWaypoint.GetCenterPositionENZ_cm());
            _completedLine.Update();
        }


        /// <summary>
        /// Joins both ids with "_". A null end gives an empty part, for example "7_".
        /// </summary>
        public static string GetActionId(MissionWaypoint start, MissionWaypoint end)
        {
            return $"{start?.Id}_{end?.Id}";
        }

        public override bool OnTimer(int ticks)
        {
            // OnPropertyChanged fires only when the completion value differs from the one recorded
            // under the "Completion" key.
            if (DirtyCheck.begin(this, "Completion").add(Completion).isDirty())
            {
                OnPropertyChanged("Completion");
            }

            var ret = base.OnTimer(ticks);


            // The editor hands back the edited points through this callback, and
            // UpdateControlPoints rebuilds the waypoints from them.
            editor.onTimer(v =>
            {
                UpdateControlPoints(v);
            });

            return ret;
        }

        public override void Notify(NotificationType nEvent, object o)
        {
            // controlPoints is the only route data serialized here, so the progress lines are
            // rebuilt from waypoint states after loading.
            if (nEvent == NotificationType.OnNewProjectLoaded)
                OnStateChangeEditControlPoints();
            base.Notify(nEvent, o);
        }

        protected virtual void onEdit()
        {
            editor.onEdit(controlPoints);
        }

        public override Boolean isvalid()
        {
            return true;
        }

        public override void GetActions(ActionCollection ac)
        {
            GetHeaderActions(ac);
            ac.Add(new ActionSeparator());
            base.GetActions(ac);
        }


        public override void DrawGL(GLParameters Glp)
        {
            base.DrawGL(Glp);
            DrawMissionRunline(Glp);
            
            if (IsSelected() && path != null && path.m_vPoints.Count > 0)
            {
                // Path points are stored at 0.01 scale, so multiplying by 100 returns to cm for
                // drawing. The arrow length comes from the camera so that it keeps the same
                // on-screen size.
                EVector3D p1 = path.m_vPoints.Last()*100;
                var arrowInWaterFlow = new EVector3D(finalHeading_deg);
                double len = Glp.Camera.LogicSize_cm(50, p1);
                EVector3D a = p1;
                EVector3D b = p1 + arrowInWaterFlow * len;
                Glp.DrawArrow(a, b);
            }

            var pa = getPath();
            if (pa != null)
            {
                // The pushed colour-buffer attributes are popped after the path is drawn.
                eGl.PushAttributes(eGl.AttributeMask.ColorBufferBit);
                eGl.LineWidth(getCurrentLineWidth(this, 1));
                pa.m_bDrawAttributeDirection = true;
                pa.SetColor(Color.LightBlue);
                pa.DrawGL(Glp);
                eGl.PopAttributes();
                Glp.drawStartAndEndPoints(pa);
            }
        }

        private EPolyline3D getPath()
        {
            // The path is recalculated only when the control points (or the live edit line) or the
            // waypoint count change since the last check under key "k".
            if (DirtyCheck.begin(this, "k").add(getControlPoints()).add(getSelectables<MissionWaypoint>().Count()).isDirty())
            {
                path = calculatePath();
            }

            return path;
        }

        private EPolyline3D calculatePath()
        {
            List<EVector3D> pt = null;
            // Converts cm control points to the 0.01 scale. The attribute array from
            // Geometry.calculateDal is what DrawGL shows with direction drawing enabled.
            pt = Geometry.scale(getControlPoints(), 0.01);
            return new EPolyline3D(pt, 1)
            {
                m_aAttributeArray = Geometry.calculateDal(pt)
            };
        }

        /// <summary>
        /// While an edit is in progress the editor's line takes precedence, so the path, bounds and
        /// drawing follow the live edit.
        /// </summary>
        public List<EVector3D> getControlPoints()
        {
            var editLine = editor.getEditLine();
            if (editLine != null) return editLine;
            return controlPoints;
        }

        private void DrawMissionRunline(GLParameters Glp)
        {
            DrawCompletedLine(Glp);
            DrawCurrentLine(Glp);
            DrawCurrentLineToEditableLine(Glp);
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeList(ref controlPoints, "ControlPoints");
        }

        public override EBoundingBox GetBoundingBox()
        {
            // Path points are at 0.01 scale, so the box is scaled by 100 to match the cm drawing
            // space.
            var pt = getPath()?.m_vPoints;
            if (pt == null)
                return null;

            EBoundingBox bb = new EBoundingBox();
            bb.Add(pt);
            bb.Scale(100);
            return bb;
        }

        public override Boolean getPolylineCollection(PolylineCollectionParameters pcp)
        {
            // Tells the caller the route is a single, non-boundary line whose points cannot be
            // changed through this interface.
            if (pcp.t == PolylineCollectionParameters.polylineTask.collectCapabilities)
            {
                pcp.canApplyChanges = false;
                pcp.isBoundary = false;
                pcp.isSingleLine = isvalid();
                pcp.canChangeNumberOfPoints = false;
                return true;
            }

            if (pcp.t == PolylineCollectionParameters.polylineTask.getPolylines)
            {
                var pt = getPath()?.m_vPoints;
                if (pt != null) { pcp.addLine(this, pt, GetLabel()); }

                return true;
            }

            return false;
        }

        public override TouchedObject GetMouseTouchPoint(GLParameters glp)
        {
            // Touch picking is off while editing, and before any path has been computed.
            if (editor.getEditLine() != null) return null;
            if (path == null) return null;

            EVector3D xyz_cm = path.TouchAlong(glp);
            if (xyz_cm == null) return null;

            return new TouchedObject(xyz_cm, this, null);
        }

        /// <summary>
        /// Emits one action per pair of consecutive waypoints where both are editable. The action
        /// comes from the first waypoint's own first USV action, with Wapoint2 and an id of the
        /// form "startId_endId". For example, editable waypoints with ids 1 to 4 give actions 1_2,
        /// 2_3 and 3_4, and the last waypoint serves only as an end. fromId is passed on to each
        /// waypoint's GetUSVActions.
        /// </summary>
        public override List<UsvAction> GetUSVActions(ref string fromId)
        {
            List<UsvAction> actions = new List<UsvAction>();

            var missionWaypoints = getSelectables<MissionWaypoint>().ToList();
            for (var i = 0; i < missionWaypoints.Count; i++)
            {
                if (i + 1 >= missionWaypoints.Count)
                    continue;

                var wp = missionWaypoints[i];
                if (!wp.CanBeEdited())
                {
                    // Waypoints that are not editable still move fromId forward. Only the current
                    // one, when second to last, produces an action to the final waypoint.
                    fromId = wp.Id;
                    if (!wp.IsCurrent() || i != missionWaypoints.Count - 2)
                        continue;

                    var currentAction = wp?.GetUSVActions(ref fromId).FirstOrDefault();
                    var nextWp = missionWaypoints[i + 1];
                    if (currentAction != null)
                    {
                        currentAction.Wapoint2 = nextWp?.GetArmadaWaypoint();
                        currentAction.Id = GetActionId(wp, nextWp).ToString();
                        actions.Add(currentAction);
                    }
                    continue;
                }

                var wp1Action = wp?.GetUSVActions(ref fromId).FirstOrDefault();
                var wp2 = missionWaypoints[i + 1];
                // A following waypoint that is not editable ends no action and becomes the new
                // fromId.
                if (!wp2.CanBeEdited())
                {
                    fromId = wp2.Id;
                }
                else
                {
                    if (wp1Action == null)
                        continue;
                    wp1Action.Wapoint2 = wp2?.GetArmadaWaypoint();
                    wp1Action.Id = GetActionId(wp, wp2).ToString();
                    actions.Add(wp1Action);
                }

            }


            return actions;
        }

        public void SetSpeed(double speed)
        {
            foreach (MissionWaypoint missionWaypoint  in GetChildren<MissionWaypoint>())
            {
                missionWaypoint.SetSpeed(speed);
            }
        }

        /// <summary>
        /// After the settings dialog is confirmed, the route's speed is copied to every waypoint.
        /// </summary>
        protected override void OnOkClicked(Host h)
        {
            base.OnOkClicked(h);
            if (h is MissionControlItem.MissionItemSettings)
                SetSpeed(EModel.speed_mps);
        }

        protected override void getLocalSettings(Handler v)
        {
            v.JekDoubleSpeed("Speed",()=>EModel.speed_mps, newValue => EModel.speed_mps = newValue);
            v.Button("Edit", onEdit);
            // Re-selecting the route line is offered only while the route is not current.
            if (!IsCurrent()) v.Button("Route", OnSelectLine);
        }

        private void OnSelectLine()
        {
            // Lets the user pick a digitized line. Cancelling leaves the route unchanged.
            var line = GlobalSingleton.DataModel.getSelectableFromUser<EDigitizedLine>("New Route", GlobalSingleton.MF, null);
            if (line == null) return;
            SetSettings(line);
        }

        /// <summary>
        /// Replaces the whole route. All children and control points are dropped, the line's name
        /// is taken, and waypoints are rebuilt from its points.
        /// </summary>
        public void SetSettings(EDigitizedLine line)
        {
            if (line is null) return;
            m_Children.Clear();
            controlPoints.Clear();
            this.EModel.Name = line.EModel.Name;
            AddActions(line);

        }

        public String GetSpiceExportString()
        {
            return MissionPlanExportSpice.SpiceExportStringLonLatMove(this);
        }

        public string ExportGeoJson(double minSegmentLength_m)
        {
            return GeoJson.GetGeoJsonCoordinates(GetMyStaticObject(), minSegmentLength_m);
        }

        public override List<EVector3D> GetPoints_m()
        {
            return path?.m_vPoints;
        }

        public override double GetTime()
        {
            // Path length at 0.01 of cm divided by speed in m/s. For example, a 500 m path at 2
            // m/s gives 250. Zero speed follows double division and gives infinity, or NaN for a
            // zero-length path.
            return Geometry.calculateLength(GetPoints_m(), false) / (EModel.speed_mps);
        }

    }
}
