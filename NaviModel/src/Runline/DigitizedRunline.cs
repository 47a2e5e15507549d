/*
 * Lets the user digitize or edit a run-line as corner points in centimeters, each paired with an
 * arc radius in the parallel list _curves, and converts them into straight and arc segments. A
 * line can start empty, start from supplied points, or be rebuilt from an existing GRunline, whose
 * arcs and standalone waypoints become corner points again. BuildCurvedLine rounds every interior
 * corner with an arc. It tags each arc's ends with CurveStart and CurveEnd markers and wraps the
 * final point as an EditPoint. DrawCircleCorners draws that rounded line and refreshes the
 * validity flag. GetSegments walks the same markers to produce SegmentWrapper items with KP
 * values. Escape, deselection, the context menu, a double-click or closing the radius window all
 * finish editing: they notify the source runline and EditingDone and hide the window.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SelroNor;
using Alvetro.GeneralObject;
using Alvetro.Utils;
using CaltaTec;
using Alvetro.Common.MGeometry;
using static CaltaTec.eGl;

namespace NaviModel.Runline
{
    /// <summary>
    /// DigitizedRunline handles the Digitizer generation from (and update to) a run-line in general coordinates.
    /// </summary>
    public class DigitizedRunline : EDigitizedLine
    {
        /// <summary>
        /// Only the constructor that takes an existing runline sets this; otherwise it stays null
        /// and the ?. calls on it do nothing.
        /// </summary>
        private NMRunline _runline;

        public DigitizedRunline()
        {
            // SetupGui runs first because Show below and the point-change callback both use
            // _arcRadiusGui.
            SetupGui();

            color = NMRunline.GetRunlineColor();
            StartDigitizing();
            initCurrentPointChange();
            _arcRadiusGui.Show(GlobalSingleton.MF);
        }

        public DigitizedRunline(string name, List<EVector3D> initialPoints, double arcRadius, bool startDigitizing, bool showArcRadius)
        {
            if (initialPoints != null)
            {
                m_vPointList_cm = initialPoints; // assume initial points are in centimeter
            }

            EModel.Name = name;

            // Radius given to each newly added point, until BuildCurvedLine replaces it with the
            // window's value.
            _currentArcRadius = arcRadius;
            SetupGui();

            color = NMRunline.GetRunlineColor();

            if (startDigitizing)
            {
                StartDigitizing();
            }

            initCurrentPointChange();
            if (showArcRadius)
            {
                _arcRadiusGui.Show(GlobalSingleton.MF);
            }
        }

        public DigitizedRunline(NMRunline runline, GRunline _rln)
        {
            SetupGui();

            _runline = runline;
            color = runline.color;

            // Rebuilds the corner points (cm) and their radii (cm) from the runline's arc and
            // waypoint objects.
            getPoints(_rln.Objects, out m_vPointList_cm, out _curves);

            UpdateSortedLists(null);
            initCurrentPointChange();
            _arcRadiusGui.Show(GlobalSingleton.MF);
            Select(this);
        }

        #region From runline

        public Action EditingDone { get; set; }

        public override bool IsValid()
        {
            return _validRunline;
        }

        /// <summary>
        /// Entry i is the arc radius in centimeters at corner i, or 0 for a plain waypoint;
        /// BuildCurvedLine rounds only interior corners, so the first and last entries are never
        /// used as radii.
        /// </summary>
        private List<double> _curves = new List<double>();

        /// <summary>
        /// Default of 1000 cm; BuildCurvedLine overwrites it with the window's radius times 100.
        /// </summary>
        private double _currentArcRadius = 1000d;

        private void initCurrentPointChange()
        {
            // When point i becomes current, the window shows its radius scaled by 0.01; points
            // with no radius entry leave the window unchanged.
            CurrentPointChanged = i =>
            {
                if (0 <= i && i < _curves.Count)
                {
                    _arcRadiusGui.SetValue(_curves[i] * 0.01);
                }
            };
        }

        /// <summary>
        /// Each Arc adds one corner point and each Waypoint not adjacent to an arc adds its own
        /// point with radius 0; other object types add nothing, and order follows the object list.
        /// </summary>
        private static void getPoints(List<BaseObject> objects, out List<EVector3D> vPoints, out List<double> _curves)
        {
            _curves = new List<double>();
            vPoints = new List<EVector3D>();
            foreach (var o in objects)
            {
                if (o is GRunline.Arc)
                {
                    getPointsFor_arc(vPoints, _curves, o);
                }

                if (o is GRunline.Waypoint)
                {
                    getPointsFor_wp(vPoints, _curves, o);
                }
            }
        }

        /// <summary>
        /// Recovers the corner that the arc rounds: it intersects the outgoing line, taken from the
        /// arc end toward the next segment's end, with the vertical plane through the incoming
        /// line. Coordinates and radius are scaled by 100 into centimeters.
        /// </summary>
        private static void getPointsFor_arc(List<EVector3D> vPoints, List<double> _curves, BaseObject o)
        {
            var arc = o as GRunline.Arc;

            var startCoord = arc.Start.Coordinate3D;
            var startPreviousCoord = arc.Start.Previous?.Start.Coordinate3D;
            var endCoord = arc.End.Coordinate3D;
            var vecFromEndPoint = new EVector2D(arc.End.Next.End.Coordinate3D - endCoord);

            var plane = new EPlane(startCoord, startPreviousCoord, new EVector3D(startCoord) + new EVector3D(0, 0, 1));
            var edgePoint = plane.rayIntersection(endCoord, new EVector3D(vecFromEndPoint), true);
            vPoints.Add(edgePoint * 100);
            _curves.Add(Math.Abs(arc.Radius * 100));
        }

        private static void getPointsFor_wp(List<EVector3D> vPoints, List<double> _curves, BaseObject o)
        {
            var wp = o as GRunline.Waypoint;
            var prev = wp.Previous as GRunline.Arc;
            var next = wp.Next as GRunline.Arc;

            // A waypoint that borders an arc is skipped because that arc's corner point already
            // stands for it.
            if (prev == null && next == null)
            {
                vPoints.Add((o as GRunline.Waypoint).Coordinate3D * 100);
                _curves.Add(0);
            }
        }

        #endregion From runline

        #region GUI

        private RunlineArcRadiusWindow _arcRadiusGui;

        private void SetupGui()
        {
            // Closing the window stores its radius under "radius" in Recent and then finishes
            // editing.
            _arcRadiusGui = new RunlineArcRadiusWindow(this);
            _arcRadiusGui.Closed += (sender, args) =>
            {
                Recent.setDouble("radius", _arcRadiusGui.ArcRadius);
                OnFinishEditing();
            };
        }

        /// <summary>
        /// Note that the GUI will be closed when ending the digitizing process.
        /// </summary>
        public override bool OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyData == Keys.Escape)
            {
                // Escape while adding stops adding only for a valid line, so an invalid line stays
                // in add mode; in any other mode Escape finishes editing, and the base class still
                // handles the key afterwards.
                if (m_eMouseMode == mousemode.adding)
                {
                    if (IsValid())
                    {
                        m_eMouseMode = mousemode.nothing;
                    }
                }
                else
                {
                    OnFinishEditing();
                }
            }

            return base.OnKeyDown(e);
        }

        #endregion GUI

        #region Convert

        public NMRunline GetRunline(bool getKpFromRunline)
        {
            UpdateSortedLists(null);
            return NMRunlineContainer.GetRunline(GetSegments(getKpFromRunline));
        }

        /// <summary>
        /// With exactly two points a single straight is added here; BuildCurvedLine returns nothing
        /// for fewer than 3 distinct points, so the loop below adds nothing more in that case.
        /// </summary>
        public List<SegmentWrapper> GetSegments(bool getKpFromRunline)
        {
            var segments = new List<SegmentWrapper>();
            if (m_vPointList_cm.Count == 2)
            {
                var segmentWrapper = new SegmentWrapper
                {
                    Start     = m_vPointList_cm[0],
                    StartKP   = GetKpForPosition(0, m_vPointList_cm, getKpFromRunline),
                    Segment   = new GRunline.Straight(),
                    End       = m_vPointList_cm[1],
                    EndKP     = GetKpForPosition(1, m_vPointList_cm, getKpFromRunline)
                };
                segments.Add(segmentWrapper);
            }

            // The mouse point is excluded so that segments reflect only committed points.
            var vPoints = BuildCurvedLine(false);

            // Handle straight lines with the start of a curved line
            bool inArc = false;
            SegmentWrapper wrapper = null;
            SegmentWrapper straight = null;
            // Plain points outside an arc close the pending straight and open a new one;
            // CurveStart closes the straight at the arc start and opens an arc; CurveEnd closes
            // the arc and opens a straight from its end. For points A, B, C this yields straight A
            // to arc start, the arc, and straight arc end to C.
            for (int i = 0; i < vPoints.Count; i++)
            {
                var point = vPoints[i];
                if (point is EditPoint)
                {
                    // skip this fake point
                }
                else if (point is CurveStart)
                {
                    if (straight != null)
                    {
                        straight.End = point;
                        straight.EndKP = GetKpForPosition(i, vPoints, getKpFromRunline);
                        segments.Add(straight);
                        straight = null;
                    }

                    wrapper = new SegmentWrapper
                    {
                        Segment = new GRunline.Arc(((CurveStart)point).Radius),
                        Start = point,
                        StartKP = GetKpForPosition(i, vPoints, getKpFromRunline),
                    };
                    inArc = true;
                }
                else if (point is CurveEnd)
                {
                    // A CurveEnd always follows a CurveStart in BuildCurvedLine output, so wrapper
                    // is set here.
                    wrapper.End = point;
                    wrapper.EndKP = GetKpForPosition(i, vPoints, getKpFromRunline);
                    segments.Add(wrapper);
                    wrapper = null;
                    inArc = false;
                    straight = new SegmentWrapper
                    {
                        Start = point,
                        StartKP = GetKpForPosition(i, vPoints, getKpFromRunline),
                        Segment = new GRunline.Straight(),
                    };
                }
                else if (!inArc)
                {
                    if (straight != null)
                    {
                        straight.End = point;
                        straight.EndKP = GetKpForPosition(i, vPoints, getKpFromRunline);
                        segments.Add(straight);
                    }

                    straight = new SegmentWrapper
                    {
                        Start = point,
                        StartKP = GetKpForPosition(i, vPoints, getKpFromRunline),
                        Segment = new GRunline.Straight(),
                    };
                }
            }

            if (straight != null)
            {
                // The last point is the EditPoint skipped in the loop, so the trailing straight
                // ends on it.
                straight.End = vPoints.Last();
                straight.EndKP = GetKpForPosition(vPoints.Count - 1, vPoints, getKpFromRunline);
                segments.Add(straight);
            }

            if (wrapper != null)
            {
                wrapper.End = vPoints.Last();
                wrapper.EndKP = GetKpForPosition(vPoints.Count - 1, vPoints, getKpFromRunline);
                segments.Add(wrapper);
            }

            // Drops zero-length segments, for example a straight whose end coincides with the next
            // arc's start.
            return segments.Where(x => !x.Start.equalTo(x.End)).ToList();
        }

        #region Private Classes

        /// <summary>
        /// Either looks the KP up in the data model at the point converted from cm to m, or takes
        /// the cumulative distance along the first index+1 points, converted from cm to km. For
        /// example, 150000 cm along the line gives 1.5.
        /// </summary>
        private double GetKpForPosition(int index, List<EVector3D> list, bool getKpFromRunline)
        {
            if (getKpFromRunline)
            {
                return GlobalSingleton.DataModel.GetKp(list[index] * 0.01);
            }

            if (index == 0)
            {
                return 0;
            }

            return Geometry.calculateDal(list.Take(index + 1).ToList()).Last() * 0.01 * 0.001;
        }

        [System.Diagnostics.DebuggerDisplay("SegmentWrapper {Segment}")]
        public class SegmentWrapper
        {
            public GRunline.Segment Segment;

            /// <summary>
            /// For delayed calculation
            /// </summary>
            public double StartKP;

            /// <summary>
            /// For delayed calculation
            /// </summary>
            public double EndKP;

            public EVector3D Start;
            public EVector3D End;
        }

        private class Curve
        {
            public Curve(double angle, double scaleFacvtor)
            {
                Angle = angle;
                ScaleFacvtor = scaleFacvtor;
            }

            public double Angle { get; set; }

            public double ScaleFacvtor { get; set; }
        }

        /// <summary>
        /// Marks an arc's first point and carries its signed radius, scaled by 0.01 and signed by
        /// the corner's plane normal.
        /// </summary>
        private class CurveStart : EVector3D
        {
            public CurveStart(EVector3D vec, double radius)
            {
                x = vec.x;
                y = vec.y;
                z = vec.z;
                Radius = radius;
            }

            public double Radius { get; private set; }
        }

        private class CurveEnd : EVector3D
        {
            public CurveEnd(EVector3D vec)
            {
                x = vec.x;
                y = vec.y;
                z = vec.z;
            }
        }

        /// <summary>
        /// Marks the polyline's final point; GetSegments skips it inside the loop and uses it only
        /// to close the last segment.
        /// </summary>
        private class EditPoint : EVector3D
        {
            public EditPoint(EVector3D vec)
            {
                x = vec.x;
                y = vec.y;
                z = vec.z;
            }
        }

        #endregion Private Classes

        #endregion Convert

        #region Overrides

        /// <summary>
        /// Pads _curves with the current radius until nIndex is a valid position, then inserts
        /// there to keep it parallel to the points. With 2 entries and nIndex 4 it pads to 4 and
        /// then inserts, giving 5.
        /// </summary>
        protected override void OnPointAdded(int nIndex, EVector3D p)
        {
            while (_curves.Count < nIndex)
            {
                _curves.Add(_currentArcRadius);
            }

            _curves.Insert(nIndex, _currentArcRadius);
            UpdateSortedLists(null);
        }

        protected override void OnPointMoved()
        {
            UpdateSortedLists(null);
        }

        protected override void OnPointRemoved()
        {
            // m_nCurrentPoint still holds the removed point's index here; afterwards the window
            // shows the radius now at that index, or the last radius if the removed point was the
            // last one.
            var removedIndex = m_nCurrentPoint;
            if (removedIndex < _curves.Count)
            {
                _curves.RemoveAt(removedIndex);
                if (_curves.Count > 0)
                {
                    _arcRadiusGui.SetValue(_curves[Math.Min(removedIndex, _curves.Count - 1)] * 0.01);
                }
            }

            UpdateSortedLists(null);
        }

        protected override void UpdateData(int i0, int i1)
        {
        }

        // Finish editing when item is deselected
        public override void SetSelected(bool bSelected)
        {
            base.SetSelected(bSelected);

            if (!bSelected)
            {
                OnFinishEditing();
            }
        }

        /// <summary>
        /// Show context menu to finished with editging runline
        /// </summary>
        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            items.Add("Finish Editing");
            items.Add("Undo Changes");
        }

        /// <summary>
        /// Finish the editing of the runline.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex)
        {
            // Post-decrement maps index 0 to Finish Editing and index 1 to Undo Changes. The
            // return value is the index shifted past these two items, so it is negative when one
            // of them was handled; for example, 5 returns 3.
            if (nIndex-- == 0)
            {
                OnFinishEditing();
            }

            if (nIndex-- == 0)
            {
                _runline?.onUndoEditing();
            }

            return nIndex;
        }


        public void OnFinishEditing()
        {
            // Without a source runline only EditingDone acts, and the view is refreshed only when
            // that handler is set.
            _runline?.onFinishEditRunline();

            if (EditingDone != null)
            {
                EditingDone();
                GlobalSingleton.updateCurrentView();
            }
            _arcRadiusGui.Hide();
        }

        public override bool OnDoubleClick(GLParameters Glp, EventArgs e)
        {
            // An invalid line ignores double-clicks; after base handling, a valid line that has
            // left add mode finishes editing.
            if (!IsValid())
            {
                return false;
            }

            var eMouseMode = base.OnDoubleClick(Glp, e);
            if (m_eMouseMode != mousemode.adding && IsValid())
            {
                OnFinishEditing();
            }

            return eMouseMode;
        }

        #endregion Overrides

        #region Drawing

        public override void DrawGL(GLParameters glp)
        {
            // The base class draws the control polyline stippled, then the rounded line is drawn
            // over it at the current line width.
            PushAttributes(AttributeMask.LineBit, AttributeMask.PolygonBit);
            LineStrippleAAAA();
            base.DrawGL(glp);

            PopAttributes();

            PushAttributes(AttributeMask.LineBit);
            LineWidth(getCurrentLineWidth(this));
            DrawCircleCorners(glp);
            PopAttributes();
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            // nothing
        }

        public override bool AllowNewPoints()
        {
            return _validRunline;
        }

        #endregion Drawing

        #region Helpers

        private bool _validRunline = true;

        /// <summary>
        /// Besides drawing, this sets _validRunline, which gates IsValid, AllowNewPoints, Escape
        /// and double-click, so validity changes only when the line is redrawn.
        /// </summary>
        protected void DrawCircleCorners(GLParameters glp)
        {
            var curvedLine = BuildCurvedLine(true);
            var allowedToSwitch = true;
            double totalLength = Geometry.calculateLength(curvedLine, false);

            // An empty rounded line with exactly one placed point measures the length from that
            // point to the mouse position.
            if (!curvedLine.Any() && m_vPointList_cm.Any() && m_vPointList_cm.Count < 2)
            {
                totalLength = Geometry.calculateLength(new List<EVector3D> { m_vPointList_cm.First(), m_InsertionPoint }, false);
            }

            // are all angles >= 180 deg?
            for (int i = 1; i < curvedLine.Count - 1; i++)
            {
                // A single failing interior point makes the whole line red and invalid.
                if (getPointDotAngle(curvedLine, i) < 0)
                {
                    allowedToSwitch = false;
                }
            }

            // Length is in centimeters, so it is scaled by 0.01 before unit formatting.
            var txt = "Total Length : " + GlobalUnitScheme.GetXYValueText(totalLength * 0.01);
            PushMatrix();
            var pos = m_InsertionPoint;
            if (curvedLine.Any())
            {
                pos = curvedLine?.Last();
            }

            // Positions are drawn relative to the camera target.
            glTranslate(pos - glp.Camera.TargetENZ_cm);
            glp.DrawStringPost(txt, +1, -10);
            PopMatrix();

            PushAttributes(AttributeMask.CurrentBit);
            glColor(allowedToSwitch ? NMRunline.GetRunlineColor() : Color.Red);
            BeginLineStrip();
            foreach (var point in curvedLine)
            {
                glVertex(point - glp.Camera.TargetENZ_cm);
            }

            End();
            PopAttributes();

            _validRunline = allowedToSwitch;
        }

        // builds a polyline from segments of curves.
        private List<EVector3D> BuildCurvedLine(bool includeMousePoint)
        {
            // Works on copies so that the mouse point does not alter the stored lists; only the
            // write at the selected corner below reaches _curves.
            var list = m_vPointList_cm.ToList();
            var curves = _curves.ToList();
            var mouseInserted = false;

            var curvedLine = new List<EVector3D>();
            if (list.Count < 1)
            {
                return curvedLine;
            }

            // The window's radius is scaled by 100 into cm, made positive, and becomes the radius
            // for the next added point.
            _currentArcRadius = Math.Abs(_arcRadiusGui.ArcRadius * 100);

            // if insertoin point not inserted add to points
            if (includeMousePoint && m_InsertionPoint != null)
            {
                if (m_nInsertionIndex >= 0 && m_nInsertionIndex < list.Count)
                {
                    list.Insert(m_nInsertionIndex, m_InsertionPoint);
                    var curvesInsertIndex = m_nInsertionIndex;
                    // The radius goes one slot after the insertion index unless that index equals
                    // the count. For example, insertion index 2 with 4 radii inserts at 3; it
                    // counts as inserted only when the slot lies inside the list.
                    if (curvesInsertIndex != curves.Count)
                    {
                        curvesInsertIndex++;
                    }

                    if (curvesInsertIndex >= 0 && curvesInsertIndex < curves.Count)
                    {
                        curves.Insert(curvesInsertIndex, _currentArcRadius);
                        mouseInserted = true;
                    }
                }
                else
                {
                    // Past the end, the mouse point is appended without a radius and falls back to
                    // the current radius.
                    list.Add(m_InsertionPoint);
                }
            }

            list = Geometry.removeDoublets(list).ToList();
            // After duplicate removal, fewer than 3 points leave no interior corner to round.
            if (list.Count < 3)
            {
                return curvedLine;
            }

            curvedLine.Add(list[0]);

            for (int i = 1; i <= list.Count - 2; i++)
            {
                var arcRadius = _currentArcRadius;
                // Stored radii are used only for i below Count-1. The selected corner, when not
                // inserting, takes the window's radius and writes it back to _curves, which is how
                // the window edits a corner.
                if (curves.Count - 1 > i)
                {
                    if (!mouseInserted && m_nCurrentPoint == i && m_InsertionPoint == null)
                    {
                        curves[i] = _currentArcRadius;
                        _curves[i] = _currentArcRadius;
                    }
                    arcRadius = curves[i];
                }

                // Calc the number of temporal points
                var angleSegment = arcRadius / 10;
                var totalLength = (2 * Math.PI * arcRadius) / angleSegment;
                var perPointLength = (2 * Math.PI) / totalLength;

                var plane = new EPlaneCoordinateSystem(list[i], list[i - 1],
                    list[i + 1]);
                var vec12 = plane.to2D(list[i - 1]);
                var vec13 = plane.to2D(list[i + 1]);
                // angle is the inner angle between the two legs; dist_palne1 = r/tan(angle/2) is
                // the distance from the corner to the tangent point. A 90° corner with r = 1000
                // gives 1000 cm.
                var angle = vec12.angleRAD(vec13);
                var dist_palne1 = arcRadius / Math.Tan(angle * 0.5);
                var direction = plane.m_N.z < 0 ? 1 : -1;

                // vec14 has the corner-to-center length sqrt(d² + r²) and is rotated by half the
                // angle; dist_plane2 is then the vector from the center to the tangent point on
                // the first leg.
                var vec14 = new EVector2D(Math.Sqrt(dist_palne1 * dist_palne1 + arcRadius * arcRadius), 0);
                vec14.rotateRAD(angle * 0.5);
                var dist_plane2 = new EVector2D(dist_palne1, 0);
                dist_plane2.sub(vec14);

                // (π - a/2 - π/2)·2 equals π - a, the turning angle the arc sweeps. A 90° corner
                // sweeps π/2, giving (int)(15.7 + 2) = 17 points, with at least 3.
                angle = (Math.PI - angle * 0.5 - Math.PI * 0.5) * 2d;
                var pointCount = (int)((angle / perPointLength) + 2);
                if (pointCount < 3)
                {
                    pointCount = 3;
                }

                var arcpoints = buildarc(pointCount, dist_plane2, plane, vec14, angle, arcRadius, direction);
                curvedLine.AddRange(arcpoints);
            }

            curvedLine.Add(new EditPoint(list[list.Count - 1]));
            return curvedLine;
        }

        private static List<EVector3D> buildarc(int n, EVector2D R, EPlaneCoordinateSystem plane, EVector2D center,
            double angle, double arcRadius, double direction)
        {
            // Arc points generated from start vector R over angle are shifted by the center and
            // mapped back into 3D through the corner's plane.
            var arcpoints2d = Geometry.calculateArcWithCorrectTotalLength(n, R, angle, 0.01);

            for (int i = 0; i < n; i++)
            {
                arcpoints2d[i].add(center);
            }

            var arcpoints = new List<EVector3D>();
            for (int i = 0; i < n; i++)
            {
                EVector3D pos = plane.to3D(arcpoints2d[i]);
                arcpoints.Add(pos);
            }

            int index0 = 0;
            int index1 = arcpoints.Count - 1;

            // This representation of a curve seems odd as the indexing assumes the arc center is to the left of the arc
            // CurveStart indicates that the arc is going counter-clockwise compared to starting on a straightline!
            arcpoints[index0] = new CurveStart(arcpoints[index0], arcRadius * 0.01 * direction);
            arcpoints[index1] = new CurveEnd(arcpoints[index1]);
            return arcpoints;
        }

        protected override Color getColor(GLParameters glp)
        {
            var baseColor = base.getColor(glp);
            // Alpha 180 draws the base color partly transparent.
            return Color.FromArgb(180, baseColor.R, baseColor.G, baseColor.B);
        }


        protected override float getLineWidth()
        {
            return 1;
        }

        /// <summary>
        /// Hides the radius window without running the finish-editing notifications.
        /// </summary>
        public void Kill()
        {
            _arcRadiusGui.Hide();
        }

        #endregion Helpers
    }
}
