/*
 * Hosts a graph window that plots child distance curves against position along a reference line.
 * On each timer tick it rereads the reference polyline. When that line or the chosen axis method
 * changes, it rebuilds the point list, a nearest-point touch tree and the per-point axis values,
 * and bumps refline_revision, which DccGraph children read to decide when to recompute their
 * curves. The painter is then refreshed from the NMGraphLine descendants. Mouse and camera
 * callbacks map between graph x and 3D points through refline_points and refline_s, so the graph,
 * the 3D cursor and views sharing a sync key follow each other.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using CaltaTec;
using static Alvetro.Utils.GraphPainter;
using System.Drawing;
using System.Windows.Forms;

namespace NaviModel
{
    class AlongLineGraphNode : ENMSelectable, SyncedView, HostedGraphsForm.IOwner
    {
        public static string s_GetTypeName() { return "AlongLineGraph"; }
        public override string GetTypeName() { return s_GetTypeName(); }

        NMReference<ENMSelectable> refline = new NMReference<ENMSelectable>();
        /// <summary>
        /// The following fields are rebuilt together in OnTimer and must stay consistent: refline_s
        /// holds one axis value per entry of refline_points, and refline_tt indexes the same
        /// points.
        /// </summary>
        public List<EVector3D> refline_points = new List<EVector3D>();
        /// <summary>
        /// Incremented on every rebuild, so children compare this number instead of the point list
        /// to detect a changed reference.
        /// </summary>
        public int refline_revision = 0;
        public List<double> refline_s = new List<double>();
        ETouchTree refline_tt = new ETouchTree(new List<EVector3D>(), 1.0);
        HostedGraphsForm form;

        bool positiveup;
        string syncedViewsKey;

        /// <summary>
        /// The three selectable axis methods; currentAxisMethod points at one of these instances,
        /// and serialization picks among them, so each instance keeps its own settings.
        /// </summary>
        AxisMethod[] axisMethods = { new DAL(), new CurrentRunline(), new SpecificRunline() };
        AxisMethod currentAxisMethod;

        public AlongLineGraphNode()
        {
            currentAxisMethod = axisMethods[0];
        }

        public AlongLineGraphNode(ENMSelectable refline)
        {
            this.refline.Target = refline;
            EModel.Name = "Line Distance";
            currentAxisMethod = axisMethods[0];
        }

        /// <summary>
        /// The window is created on first request and then reused; OnTimer calls this before using
        /// form, and the camera methods use form afterwards.
        /// </summary>
        public override EDockForm getForm()
        {
            if (form == null)
            {
                form = new HostedGraphsForm(this, "");
            }
            return form;
        }

        protected override void getPropertyFlags(PropertyFlags pf)
        {
            base.getPropertyFlags(pf);
        }

        /// <summary>
        /// The string arguments name the fields being edited ("positiveup", "syncedViewsKey",
        /// "currentAxisMethod"), so renaming a field means updating its string; addClass then shows
        /// the selected method's own settings.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            dgc.addCategory("Graph");
            dgc.addReference("Reference line", refline, "");
            dgc.addBool("Positive up", "positiveup");

            dgc.addCategory("Sync");
            dgc.addString("Key", "syncedViewsKey", "Views with the same name are synced");

            dgc.addCategory("X Axis");
            dgc.addList("Linear reference", "currentAxisMethod", axisMethods);
            dgc.addClass(currentAxisMethod);
        }

        /// <summary>
        /// The key strings are the stored names, so they must stay stable for saved data.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeReference(refline, "refline");
            ser.SerializeBool(ref positiveup, "PositiveUp");

            ser.SerializeString(ref syncedViewsKey, "SyncedViewKey");

            ser.SerializeOptions<AxisMethod>("XAxis", ref currentAxisMethod, axisMethods);
        }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);

            items.Add("Add distance graph...");
            items.Add("Import graph...");
        }

        /// <summary>
        /// The base class handles its own items first and returns the index relative to the items
        /// added here, and each test consumes one slot. For example, if the base returns 1, the
        /// first test fails (leaving 0), import runs (leaving -1), and -1 is returned for any
        /// further handler.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex = base.OnContextMenuCommand(nIndex);

            if (nIndex-- == 0) { onAddDistanceGraph(); }
            if (nIndex-- == 0) { onImportGraph(); }
            return nIndex;
        }

        void onImportGraph()
        {
            ENMSelectable graph = ImportedGraph.getImportedGraphFromUser();
            if (graph != null)
            {
                AddChild(graph, true);
            }
        }

        void onAddDistanceGraph()
        {
            ENMSelectable line = getLineFromUser(refline.Target);
            if (line == null)
            {
                return;
            }

            DccGraph newGraph = new DccGraph(line);
            AddChild(newGraph, true);
        }

        /// <summary>
        /// Offers only single-line polyline objects other than the reference; a pick that still
        /// equals the reference is rejected with an error and null.
        /// </summary>
        public static ENMSelectable getLineFromUser(ENMSelectable refline)
        {
            List<ENMSelectable> possibleLines = GlobalSingleton.DataModel.GetPolyLineObjects<ENMSelectable>((PolylineCollectionParameters x) => x.isSingleLine).Where(k => k != refline).ToList();
            ENMSelectable line = GlobalSingleton.DataModel.getSelectableFromUser("Select line", GlobalSingleton.MF, possibleLines);
            if (refline == line)
            {
                EMessageBox.ShowError("Measuring distance to reference line is not possible", "Live distance window");
                return null;
            }
            return line;
        }

        /// <summary>
        /// Reference data is rebuilt only when the polyline or the axis hash changes, so a runline
        /// edit that changes its dirty code re-derives the axis values even if the line itself is
        /// unchanged.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            EGraphWindow f = getForm() as EGraphWindow;
            List<EVector3D> line = refline.Target?.getPolylineCollectionLine();

            if (Alvetro.Common.Utils.DirtyCheck.begin(this, "jn65")
                .add(line)
                .add(currentAxisMethod.getHash())
                .isDirty())
            {
                // With no reference line the list is empty, so children see empty reference data
                // and clear their curves.
                refline_points = line?.scale(1.0) ?? new List<EVector3D>();
                refline_tt = new ETouchTree(refline_points, 1.0);
                refline_revision++;
                // Axis values come from the same point list the touch tree uses, so a segment
                // index found by the tree is valid in refline_s.
                refline_s = currentAxisMethod.getAxisValues(refline_points);

                f.painter.XLabel = currentAxisMethod.getLabelX();
                f.painter.xNumberFormat = currentAxisMethod.getNumberFormater();
            }

            // The painter settings below are reassigned every tick, so the caption, the Y
            // orientation and the curve list follow the current children without a dirty check.
            bool dirty = base.OnTimer(ticks);
            f.painter.Caption = "Distance from " + refline?.Target?.GetLabel();
            f.painter.lines = getSelectables<NMGraphLine>(true).Select(x => x.getGraphLine()).ToList();
            f.painter.YLabel = "Distance";
            f.painter.invertedY = !positiveup;
            f.painter.yNumberFormat = new XYUnitFormatter();

            // Mouse and target positions are included so the cursor overlay is redrawn whenever
            // either moves; dirtiness from here or from the base invalidates the control once.
            dirty = dirty | Alvetro.Common.Utils.DirtyCheck.begin(this, "ty5f6")
                .add(positiveup)
                .add(form.painter.lines.Count)
                .add(GlobalSingleton.getTargetENZ_cm(null))
                .add(MouseTouchInfo.Position_cm)
                .isDirty();
            if (dirty)
            {
                form.control.Invalidate();
            }
            return dirty;
        }

        /// <summary>
        /// Draws vertical cursor lines for the mouse and the camera target; any exception while
        /// drawing is swallowed, so it does not escape the paint callback.
        /// </summary>
        public void onDrawGraphOverlay(GraphicsWrapper g, Transform t)
        {
            try
            {
                drawCursorLine(g, t, MouseTouchInfo.Position_cm, GlobalSingleton.getMouseCursorColor());
                drawCursorLine(g, t, GlobalSingleton.getTargetENZ_cm(null), GlobalSingleton.getTargetCursorColor());
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Projects a 3D point onto the reference line: the nearest segment and the fraction along
        /// it are turned into an axis value through refline_s, and a line from y -10000 to 10000 is
        /// drawn at that x.
        /// </summary>
        void drawCursorLine(GraphicsWrapper g, Transform t, EVector3D p_cm, Color color)
        {
            if (p_cm == null) { return; }

            refline_tt.FindNearestAlong(p_cm, null, out int seg, out double segf, true);
            double ss = Geometry.pointAlongLine(refline_s, seg, segf);

            EVector2D cpoint = t.transform(ss, -10000);
            EVector2D apoint = t.transform(ss, 10000);
            g.DrawLine(g.CreatePen(color), cpoint.x, cpoint.y, apoint.x, apoint.y);
        }

        /// <summary>
        /// Turns a graph x value back into a point on the reference line and moves the camera
        /// there; when a KP provider exists, the height is taken from the current target so only
        /// the horizontal position changes.
        /// </summary>
        public void onGraphDoubleClick(EVector2D p)
        {
            EVector3D p3 = Geometry.PointAlongLine(refline_points, refline_s, p.x);
            if (p3 == null)
            {
                return;
            }

            if (GetDataModel().GetKpProvider() != null)
            {
                p3.z = GlobalSingleton.getTargetENZ_m(new EVector3D(0, 0, 0)).z;
            }
            GlobalSingleton.setCameraTarget(p3 * 100);
        }

        /// <summary>
        /// Hovering publishes the matching 3D point, scaled by 100, as the touch position, which
        /// OnTimer then sees through MouseTouchInfo.Position_cm; a null point clears the touch.
        /// </summary>
        public void onGraphMouseHover(EVector2D pos)
        {
            EVector3D p = Geometry.PointAlongLine(refline_points, refline_s, pos.x);
            if (p == null)
            {
                MouseTouchInfo.SetTouchNothing();
                return;
            }
            MouseTouchInfo.SetTouch(this, this, p * 100.0);
        }

        public void onGraphMouseLeave()
        {
            MouseTouchInfo.SetTouchNothing();
        }

        public override void DrawGL(GLParameters Glp)
        {
            base.DrawGL(Glp);
        }

        public string getSyncedViewKey()
        {
            return syncedViewsKey;
        }

        /// <summary>
        /// Reports the graph view centre as a 3D point, plus its width, for synced views. When a KP
        /// provider exists, the graph width is multiplied by 1000, so 2.5 becomes 2500;
        /// setCameraDetails divides by the same factor.
        /// </summary>
        public void getCameraDetails(CameraDetails cd)
        {
            graphCorners gc = form.control.painter.GetView();
            if (gc == null)
            {
                return;
            }

            cd.pos_m = Geometry.PointAlongLine(refline_points, refline_s, gc.centerx);
            if (GetDataModel().GetKpProvider() != null)
            {
                cd.width_m = gc.width * 1000;
                if (cd.pos_m != null)
                {
                    cd.pos_m.z = GlobalSingleton.getTargetENZ_m(new EVector3D(0, 0, 0)).z;
                }
            }
            else
            {
                cd.width_m = gc.width;
            }
        }

        /// <summary>
        /// Inverse of getCameraDetails: the position is scaled by 100 before the nearest-point
        /// search and converted to an axis value for the view centre; each part is applied only
        /// when present.
        /// </summary>
        public void setCameraDetails(CameraDetails cd)
        {
            if (cd.pos_m != null)
            {
                refline_tt.FindNearestAlong(cd.pos_m*100, null, out int seg, out double segf, true);
                double ss = Geometry.pointAlongLine(refline_s, seg, segf);
                form.control.setViewCenterX(ss);
            }

            if (cd.width_m != null)
            {
                double wd = cd.width_m.Value;
                if (GetDataModel().GetKpProvider() != null)
                {
                    wd = wd * 0.001;
                }

                form.control.setViewWidth(wd);
            }
        }
    }
}
