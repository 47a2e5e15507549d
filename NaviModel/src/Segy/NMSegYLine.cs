/*
 * Represents one line of seismic traces, built from a list of trace headers, as an object that can
 * be drawn, touched, selected and inspected in the model. The second constructor works out whether
 * the traces share one in-line or one cross-line number, sorts them along the number that varies,
 * and keeps a thinned polyline whose attribute values are those line numbers. Touch handling,
 * lookup and export all read that polyline. Selecting the line loads it into a SegyView and
 * requests filter results with the trace count and LineSumPoint, which is the XY sum of all trace
 * positions. Context menu commands list the trace headers in dialogs, and getEventsInLine maps
 * filter hits back to trace positions and depths.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using CaltaTec;
using Alvetro.Common.MGeometry;
using SelroNor;
using static NaviModel.SegY;
using Alvetro.Utils;

namespace NaviModel.Segy
{
    public class NMSegYLine : NMSegYFile
    {
        /// <summary>
        /// Kept in line order by the second constructor, sorted on cross-line number for InLine and
        /// on in-line number for CrossLine; the binary search in getTraceHeaderAtAttribute depends
        /// on that order.
        /// </summary>
        public List<TraceHeader> traceHeaders = new List<TraceHeader>();
        public LineMode mode;
        /// <summary>
        /// Set to the trace count by the constructors, then overwritten in OnSelected with the
        /// width reported by the manager's point source finder; getEventsInLine passes it to
        /// LoadResult.
        /// </summary>
        public int width;
        /// <summary>
        /// Only assigned in OnSelected, from the same finder.
        /// </summary>
        public int height;
        /// <summary>
        /// Sum of X and Y over every trace position, with z left at zero; it is passed together
        /// with width to LoadResult.
        /// </summary>
        public EVector3D LineSumPoint = new EVector3D();

        /// <summary>
        /// Holds every trace position after the first constructor, but only a thinned set of points
        /// after the second; drawing, touch and export all use it.
        /// </summary>
        private EPolyline3D polyline = new EPolyline3D();
        /// <summary>
        /// Built from the trace positions whose X and Y are both non-zero, then scaled by 100 to
        /// match the centimetre field it is stored in.
        /// </summary>
        private EBoundingBox bb;

        /// <summary>
        /// Number of the segy line
        /// </summary>
        public int lineNumber = -1;
        /// <summary>
        /// File index numbers of the traces, in the same order as traceHeaders.
        /// </summary>
        public int[] fileIndexNumber;

        /// <summary>
        /// Standard Constructor
        /// </summary>
        public NMSegYLine()
        {
        }
        /// <summary>
        /// constructor with predefined list of traceHeaders
        /// </summary>
        /// <param name="linename"></param>
        /// <param name="tt"></param>
        public NMSegYLine(string linename, List<TraceHeader> tt, string fpath)
        {
            // No sorting or mode detection happens here, so mode keeps its current value and the
            // attribute array is filled only if that value is InLine or CrossLine.
            traceHeaders = tt;
            EModel.Name = linename;
            selFileInfo.filepath = fpath;
            var v = tt.Select(x => x.pos_m).ToList();

            fileIndexNumber = traceHeaders.Select(x => x.file_Index_number).ToArray();

            EPolyline3D line = new EPolyline3D(v);

            if (mode == LineMode.InLine)
            {
                line.m_aAttributeArray = traceHeaders.Select(x => (double)x.cross_line_number).ToList();
            }
            else if (mode == LineMode.CrossLine)
            {
                line.m_aAttributeArray = traceHeaders.Select(x => (double)x.in_line_number).ToList();
            }
            polyline = line;
            bb = new EBoundingBox();
            LineSumPoint = new EVector3D();

            // Adds up X and Y of every point, including the zero ones that the bounding box leaves
            // out.
            for (int j = 0; j < line.m_vPoints.Count;j++)
            {
                LineSumPoint = new EVector3D(LineSumPoint.x + line.m_vPoints[j].X, LineSumPoint.y + line.m_vPoints[j].Y, 0 );
            }
            this.width = tt.Count;
            // Points with X or Y within 1e-10 of zero are skipped, so points sitting at zero on
            // either axis do not pull the box toward the origin.
            bb.Add(line.m_vPoints.Where(x => Math.Abs(x.X) > 1e-10 && Math.Abs(x.Y) > 1e-10));
            // Positions are in metres; scaling by 100 gives the centimetre box stored in
            // m_BoundingBox_cm.
            bb.Scale(100);
            m_BoundingBox_cm = bb;

            polyline.lineColor = Color.Yellow;
        }

        /// <summary>
        /// Returns the same values as fileIndexNumber, recomputed from the current trace list.
        /// </summary>
        public int [] getTraceIndexs()
        {
            return traceHeaders.Select(x => x.file_Index_number).ToArray();
        }

        /// <summary>
        /// Constructor with low and high resolution polyline points
        /// </summary>
        /// <param name="linename"></param>
        public NMSegYLine(string linename, int linenumber, List<TraceHeader> tt, string fpath)
        {
            // With no traces the object keeps its defaults: an empty trace list, lineNumber -1,
            // and no name, path or polyline points.
            if (tt.Count == 0)
            {
                return;
            }
            traceHeaders = tt;

            int numberOfInlines = tt.Select(x => x.cross_line_number).Distinct().Count();
            int numberOfCrosslines = tt.Select(x => x.in_line_number).Distinct().Count();

            if (numberOfCrosslines == 1 && numberOfInlines > 1)
            {
                mode = LineMode.InLine;
                traceHeaders = tt.OrderBy(x => x.cross_line_number).ToList();
            }
            else if (numberOfInlines == 1 && numberOfCrosslines > 1)
            {
                mode = LineMode.CrossLine;
                traceHeaders = tt.OrderBy(x => x.in_line_number).ToList();
            }
            else if (numberOfInlines > 1 && numberOfCrosslines > 1)
            {
                // Traces spread over several in-lines and cross-lines keep their given order; with
                // a single trace no branch matches and mode is unchanged.
                mode = LineMode.Horizontal;
            }

            lineNumber = linenumber;
            EModel.Name = linename;
            selFileInfo.filepath = fpath;
            var v = traceHeaders.Select(x => x.pos_m).ToList();

            fileIndexNumber = traceHeaders.Select(x => x.file_Index_number).ToArray();

            EPolyline3D polyline_in = new EPolyline3D(v);
            if (mode == LineMode.InLine)
            {
                polyline_in.m_aAttributeArray = traceHeaders.Select(x => (double)x.cross_line_number).ToList();
            }
            else if (mode == LineMode.CrossLine)
            {
                polyline_in.m_aAttributeArray = traceHeaders.Select(x => (double)x.in_line_number).ToList();
            }
            else if (mode == LineMode.Horizontal)
            {
                // Horizontal lines use the in-line number as their attribute, like cross lines do.
                polyline_in.m_aAttributeArray = traceHeaders.Select(x => (double)x.in_line_number).ToList();
            }

            polyline = polyline_in;
            // tt and traceHeaders hold the same count, since only the order may differ.
            this.width = tt.Count;
            LineSumPoint = new EVector3D();
            for (int j = 0; j < polyline_in.m_vPoints.Count; j++)
            {
                LineSumPoint = new EVector3D(LineSumPoint.x + polyline_in.m_vPoints[j].X, LineSumPoint.y + polyline_in.m_vPoints[j].Y, 0);
            }

            bb = new EBoundingBox();
            bb.Add(polyline_in.m_vPoints.Where(x => Math.Abs(x.X) > 1e-10 && Math.Abs(x.Y) > 1e-10));
            bb.Scale(100);
            m_BoundingBox_cm = bb;

            // The display polyline is thinned to the first valid point, every 50th point that is
            // valid, and the last valid point, each with its attribute. Example: 120 traces that
            // all have non-zero X and Y give indices 0, 0, 50, 100 and 119, so index 0 appears
            // twice.
            List<EVector3D> points = new List<EVector3D>();
            List<double> attributes = new List<double>();
            for(int j =0;j<polyline_in.m_vPoints.Count; j++)
            {
                if(Math.Abs(polyline_in.m_vPoints[j].X) > 1e-10 && Math.Abs(polyline_in.m_vPoints[j].Y) > 1e-10)
                {
                    points.Add(polyline_in.m_vPoints[j]);
                    attributes.Add(polyline_in.m_aAttributeArray[j]);
                    break;
                }
            }
            for (int j = 0; j < polyline_in.m_vPoints.Count; j++)
            {
                if (j % 50 == 0 && Math.Abs(polyline_in.m_vPoints[j].X) > 1e-10 && Math.Abs(polyline_in.m_vPoints[j].Y) > 1e-10)
                {
                    points.Add(polyline_in.m_vPoints[j]);
                    attributes.Add(polyline_in.m_aAttributeArray[j]);
                }
            }
            // Scans back from the end but stops before index 0, so a line whose only valid point
            // is the first gets no end point from this loop.
            for (int j = polyline_in.m_vPoints.Count-1; j > 0; j--)
            {
                if (Math.Abs(polyline_in.m_vPoints[j].X) > 1e-10 && Math.Abs(polyline_in.m_vPoints[j].Y) > 1e-10)
                {
                    points.Add(polyline_in.m_vPoints[j]);
                    attributes.Add(polyline_in.m_aAttributeArray[j]);
                    break;
                }
            }
            polyline = new EPolyline3D(points);
            polyline.m_aAttributeArray = attributes;
            // A name that contains both words ends up blue, because the cross check runs second;
            // any other name leaves the polyline's default colour.
            if (linename.Contains("InLine"))
            {
                polyline.lineColor = Color.Green;
            }
            if (linename.Contains("Cross"))
            {
                polyline.lineColor = Color.Blue;
            }
        }

        public override int traceCount
        {
            get
            {
                if (traceHeaders == null) return 0;
                return traceHeaders.Count();
            }
        }

        public override void DrawGL(GLParameters Glp)
        {
            // Saving the line attributes lets PopAttributes undo the line width set below, so
            // later drawing is unaffected.
            eGl.PushAttributes(eGl.AttributeMask.LineBit);
            base.DrawGL(Glp);

            CaltaTec.eGl.LineWidth(getCurrentLineWidth(this));
            polyline.m_bDrawAttributeWhenClose = false;
            polyline.m_bDrawAttributeDirection = false;
            polyline.m_bDrawPoints = true;
            // Attribute labels appear only while the line is selected.
            polyline.m_bDrawAttributes = IsSelected(this);
            polyline.m_bDrawLine = true;
            polyline.DrawGL(Glp);

            // Start and end markers show when the mouse touches the line or the line is selected;
            // the touch cursor shows only when selected.
            if (NaviModel.MouseTouchInfo.isMouseTouched(this) | IsSelected(this)) Glp.drawStartAndEndPoints(polyline);
            if(IsSelected(this))
            {
                drawTouchCursor(Glp);
            }
            eGl.PopAttributes();
        }

        private void drawTouchCursor(GLParameters glp)
        {
            // Nothing is drawn when there is no current touch position.
            TouchPosition touchPosition = getMouseTouchInfo();
            if (touchPosition == null) return;

            glp.CameraLightBeg();
            // Touch positions are in metres and the scene is in centimetres, hence the factor 100.
            glp.DrawSphereManip(touchPosition.pos_m * 100, 1);
            glp.CameraLightEnd();
        }

        public override void GetTreeNodeInfo(TreeNodeInfo tni)
        {
            base.GetTreeNodeInfo(tni);

            // The tree node shows how many traces the line holds.
            tni.sequenceMessage = EUtil.Format(traceHeaders.Count);
        }

        public override bool getPolylineCollection(PolylineCollectionParameters pcp)
        {
            // The capabilities query only reports that this object yields one line.
            if (pcp.t == PolylineCollectionParameters.polylineTask.collectCapabilities)
            {
                pcp.isSingleLine = true;
                return true;
            }
            else if (pcp.t == PolylineCollectionParameters.polylineTask.getPolylines)
            {
                // Exports the polyline as drawn, which after the second constructor means the
                // thinned points, with its attribute values (the in-line or cross-line numbers)
                // under the label "Trace Index".
                pcp.addLine(this, polyline.m_vPoints.scale(1), EModel.Name).
                    addAttributeDouble("Trace Index",polyline.m_aAttributeArray);
                return true;
            }
            return false;
        }

        public EVector3D getPositionAtAttribute(double LineIndex)
        {
            // The attribute is the value stored on the polyline: the cross-line number for
            // in-lines, and the in-line number for cross-lines and horizontal lines.
            return polyline.getPositionAtAttribute(LineIndex);
        }

        public TraceHeader getTraceHeaderAtAttribute(double LineIndex)
        {
            TraceHeader th = null;
            // Finds the header whose line number is nearest to the value by binary search, so
            // traceHeaders must be sorted on that number, as the second constructor does;
            // Horizontal and other modes return null.
            switch (mode)
            {
                case LineMode.InLine:
                    {
                        th = traceHeaders.BinarySearchForNearestObject(LineIndex, t => t.cross_line_number, false);
                        break;
                    }
                case LineMode.CrossLine:
                    {
                        th = traceHeaders.BinarySearchForNearestObject(LineIndex, t => t.in_line_number, false);
                        break;
                    }
            }
            return th;
        }
        public override string getTouchInfoText(TouchedObject to)
        {
            return GetLabel();
        }
        public class MouseTouchInfo
        {
            public EVector3D pos_m = null;
            public int index;
        }

        public override TouchedObject GetMouseTouchPoint(GLParameters glp)
        {
            try
            {
                // TouchAlong returns null when the mouse is not on the polyline, and touchFrac is
                // then set to NaN to mark that nothing is touched.
                var pt = polyline?.TouchAlong(glp);
                if (pt == null)
                {
                    touchFrac = double.NaN;
                    return null;
                }

                // The touched spot lies on segment index at fraction frac. Its attribute is
                // interpolated between the segment's two end values, then expressed as a fraction
                // of the span from the first to the last attribute. Example: attributes 100, 150
                // and 200 with a touch at fraction 0.4 of segment 1 give 170, so touchFrac is (170
                // - 100) / (200 - 100) = 0.7.
                var index = polyline.m_nTouchAlongIndex;
                var frac = polyline.m_dTouchAlongFraction;
                var dist1 = polyline.m_aAttributeArray[index];
                var dist2 = polyline.m_aAttributeArray[index + 1];
                var dist = (dist2 - dist1) * frac + dist1;

                var firstdist = polyline.m_aAttributeArray.FirstOrDefault();
                var lastdist = polyline.m_aAttributeArray.LastOrDefault();
                // If the first and last attributes are equal, this double division yields NaN or
                // infinity rather than throwing.
                var fracAlong = (dist - firstdist) / (lastdist - firstdist);

                touchFrac = fracAlong;
                return new TouchedObject(pt, this);
            }
            catch (Exception)
            {
            }
            // Any exception while reading the touch, such as an attribute index past the end, ends
            // in a null result.
            return null;
        }

        public void selectLine()
        {
            // Select is called only when the line is not already selected, so repeat calls do not
            // run selection again.
            if(!IsSelected(this))
            {
                Select(this);
            }
        }

        public List<NMSegYFilters.SegyFilterTopPoint> getEventsInLine()
        {
            // A new manager is created here instead of using the one in the data model, so results
            // come from its own point source finder.
            SegYManager manager = new SegYManager();

            var loadResult = manager.SinglePointsourceFinder.LoadResult(width, LineSumPoint);
            // When no result loads, empty top and bottom lists are set so the filter still
            // receives non-null lists.
            if(loadResult == false)
            {
                manager.SinglePointsourceFinder.topRes = new List<NMSegYFilters.SegyFilterTopPoint>();
                manager.SinglePointsourceFinder.bottomRes = new List<NMSegYFilters.SegyFilterTopPoint>();
            }

            var results = manager.TargerFilter.Filter(manager.SinglePointsourceFinder, sampleDepth_m);
            for (int j = 0; j < results.Count; j++)
            {
                // A segment index of zero is replaced by the seabed index plus the number of trace
                // elements under the seabed.
                if (results[j].SegmentIndex == 0)
                {
                    results[j].SegmentIndex = results[j].SeabedIndex + results[j].TraceElementsUnderSeabed;
                }
                // CenterPoint.X is the trace's position within traceHeaders and CenterPoint.Y is
                // the sample number, so depth is the sample times sampleDepth_m. For example,
                // sample 40 at 0.5 m per sample gives z 20. An X value outside the trace list
                // throws.
                results[j].position_m = new EVector3D(traceHeaders[results[j].CenterPoint.X].pos_m);
                results[j].position_m.z = sampleDepth_m * results[j].CenterPoint.Y;
                results[j].inlineNumber = traceHeaders[results[j].CenterPoint.X].in_line_number;
                results[j].crosslineNumber = traceHeaders[results[j].CenterPoint.X].cross_line_number;
                results[j].lineName = EModel.Name;
            }
            return results;
        }

        public void calculateResult()
        {
            SegyForm calculationFOrm = null;
            // The form is constructed through MF_Invoke so that it is created on the main form's
            // thread; if it stays null, no calculation runs.
            GlobalSingleton.MF_Invoke(() =>
            {
                calculationFOrm = new SegyForm(null);
            });
            calculationFOrm?.runCalculation(this, traceHeaders.Select(x => x.file_Index_number).ToArray());
        }

        public override void OnSelected()
        {
            base.OnSelected();

            SegyView segyView = GetDataModel().GetViews().getSelectable<SegyView>();

            // Without a SegyView nothing happens beyond the base selection.
            if (segyView == null) return;

            // When the view already shows a model with this name and the name is longer than three
            // characters, the line is not loaded again.
            if (segyView.EModel.Name == EModel.Name) //If file already open.
            {
                if (EModel.Name.Length > 3)
                    return;
            }

            // Only InLine and CrossLine lines are loaded into the view; Horizontal lines go
            // straight to the result loading below.
            if (mode == LineMode.InLine)
            {
                segyView?.setSegy(this, traceHeaders.Select(x => x.file_Index_number).ToArray(), SegyView.AxisMode.GridLines3D);

                GetStartAndEndPoints(false);
            }
            else if (mode == LineMode.CrossLine)
            {
                segyView?.setSegy(this, traceHeaders.Select(x => x.file_Index_number).ToArray(), SegyView.AxisMode.GridLines3D);

                GetStartAndEndPoints(true);
            }
            // Unlike getEventsInLine, this uses the manager already in the data model, and the
            // step is skipped if there is none.
            SegYManager manager = GlobalSingleton.DataModel.getSelectables<SegYManager>().FirstOrDefault();
            if(manager != null)
            {

                manager.SinglePointsourceFinder.LoadResult(traceHeaders.Count(), LineSumPoint);
                // width and height now come from the finder, replacing the trace count set in the
                // constructor.
                width = manager.SinglePointsourceFinder.width;
                height = manager.SinglePointsourceFinder.height;

                EDockForm f = segyView?.getForm();
                // Filter results are handed over only when the view's form is a SegyForm.
                if (f is SegyForm)
                {
                    (f as SegyForm).setupFilterResults(manager.SinglePointsourceFinder, width, height);
                }
            }
        }

        private void GetStartAndEndPoints(bool inLine)
        {
            double crossmax = double.MinValue;
            double crossmin = double.MaxValue;
            // LineSumPoint is rebuilt by this loop as the sum of every trace's X and Y with z at
            // zero, just before OnSelected passes it to LoadResult.
            LineSumPoint = new EVector3D();
            for (int j = 0; j < (traceHeaders.Count());j++)
            {
                if(traceHeaders[j].cross_line_number > crossmax)
                {
                    if (inLine)
                    {
                        crossmax = traceHeaders[j].in_line_number;
                    }
                    else
                    {
                        crossmax = traceHeaders[j].cross_line_number;
                    }
                }
                if (traceHeaders[j].cross_line_number < crossmin)
                {
                    if (inLine)
                    {
                        crossmin = traceHeaders[j].in_line_number;
                    }
                    else
                    {
                        crossmin = traceHeaders[j].cross_line_number;
                    }
                }
                LineSumPoint = new EVector3D(LineSumPoint.x + traceHeaders[j].pos_m.x, LineSumPoint.y + traceHeaders[j].pos_m.y, 0);
            }
        } 

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);

            // This item sits right after the base items, and OnContextMenuCommand relies on that
            // position.
            items.Add("Show Trace Headers");
        }

        public void GetTraceAndSampleFromPosition(EVector3D position_m, out double index, out double sample)
        {
            index = -1;
            sample = -1;
            // Matches the first trace within 0.5 of the position in the XY plane; index and sample
            // stay -1 when no trace is that close.
            if (traceHeaders.Any(x => (position_m - x.pos_m).lenXY() < 0.5))
            {
                var b = traceHeaders.First(x => (position_m - x.pos_m).lenXY() < 0.5);
                if (b != null)
                {
                    index = b.file_Index_number;
                    // Multiplying the interval in microseconds by 1000 and by 1e-6 gives
                    // milliseconds. With 2000 microseconds, dT is 2, so z 100 maps to sample 50.
                    var dT = 1000 * b.sampleInterval_mysec * .000001;
                    sample = position_m.z / dT;
                }
            }
        }

        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex = base.OnContextMenuCommand(nIndex);

            // The base handles its own items and returns the index that remains. Zero means the
            // item added in GetContextMenuItems, and the decremented index is returned for any
            // further handling.
            if (nIndex-- == 0)
            {
                onShowTraceHeaders();
                return nIndex;
            }
            return nIndex;
        }

        private void onShowTraceHeaders()
        {
            // With no traces, no dialog is shown.
            if (traceHeaders.Count == 0) return;
            List<List<string>> rows = new List<List<string>>();

            List<string> files = new List<string>();
            List<bool> check = new List<bool>();

            for (int j = 0; j < traceHeaders.Count; j++)
            {
                files.Add("Trace index " + traceHeaders[j].file_Index_number.ToString());
                check.Add(true);
            }

            // Every trace is offered checked. Cancelling shows nothing; after OK, the table lists
            // only entries whose flag in check is still true.
            CheckBoxWindow cbw = new CheckBoxWindow(files, check, "Traces in line " + EModel.Name);

            if(cbw.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            for (int j = 0; j < traceHeaders.Count; j++)
            {
                if (check[j] == false)
                {
                    continue;
                }
                TraceHeader trace = traceHeaders[j];
                List<string> row = new List<string>();
                row.Add(trace.file_Index_number.ToString());
                row.Add(trace.in_line_number.ToString());
                row.Add(trace.cross_line_number.ToString());
                row.Add(trace.pos_m.X.ToString());
                row.Add(trace.pos_m.Y.ToString());
                // Time is formatted with the invariant culture, so the text does not depend on the
                // user's locale.
                row.Add(trace.time.ToString(System.Globalization.CultureInfo.InvariantCulture));

                rows.Add(row);
            }
            ListSelectWindow id = new ListSelectWindow(new List<string>() { "File index", "InLine", "CrossLine", "Easting", "Northing", "Date" }, rows, false, EModel.Name);

            // The table is shown as a modal dialog owned by the main form.
            id.ShowDialog(GlobalSingleton.MF);
        }

        private void onTraceImage()
        {
        }

    }
}
