/*
 * Holds the project's pipetracker records in one PipContainer and derives the other views from it:
 * per-file nodes, PipeTrackerRange children and kp-split containers for drawing. Loading records
 * through LoadFiles, LoadNewPipetrackerData or Serialize, or editing them, is followed by
 * onRecalculate, which recomputes kp, sorts, rebuilds the polyline and regenerates both child
 * folders and drawRanges. OnTimer also triggers that rebuild when the kp provider or pipetracker
 * settings change. Accept and Reject modes register the manager as input listener so clicks flag
 * the records inside a camera cone, and the range rebuild after clicks is deferred until
 * StopManipulatingQuality. The touched record passes from GetMouseTouchPoint to the info window,
 * cross and hover text through the shared Temp entry "pt_touchinfo".
 */
using Alvetro;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using static SelroNor.InfoWindow;
using Alvetro.GeneralObject;
using Alvetro.Utils;
using NaviModel.ActionItems;
using NaviModel.Runline;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CaltaTec;

namespace NaviModel.ProjectTree
{
    public class PipetrackerManager : ProjectTreeManager, GraphHost, PolylineCollectionParameters.IExportPolylineExtras
    {
        /// <summary>
        /// Absolute path of the .pt file that holds the records, set on both save and load in
        /// Serialize and returned as the node's associated file.
        /// </summary>
        private string projectfn;
        /// <summary>
        /// Set by onClicked and cleared by StopManipulatingQuality, so the ranges are recomputed
        /// once after a series of clicks instead of after every click.
        /// </summary>
        private bool m_bUpdateRanges;
        /// <summary>
        /// Current edit mode. onClicked, the cone colour and OnMouseMove read it; only ACCEPT and
        /// REJECT make clicks change records.
        /// </summary>
        private mousemode m_eMouseMode;
        /// <summary>
        /// Point list chosen by the last interactive export. GetExportPointListNoGui returns it as
        /// is, so it is null until GetExportPointList has run once.
        /// </summary>
        private List<EVector3D> exportList;
        /// <summary>
        /// Interpolation flag paired with exportList and handed back by the no-GUI export.
        /// </summary>
        private bool exportInterpolate;

        /// <summary>
        /// Project subfolder name. It is passed to the base constructor and used by GetFolderPath,
        /// so Serialize writes the .pt file there.
        /// </summary>
        public static string savefolder = "Pipetrackers";
        public static string fileExtension = ".pt";
        public const string DefaultName = "Pipetracker";

        private enum mousemode
        {
            NOTHING,
            REJECT,
            ACCEPT
        };

        #region UI things

        /// <summary>
        /// Index 0 of m_aColors. It is read back with colorFromInt_RRGGBB and written with
        /// colorToInt_FFRRGGBB. getColorForQuality uses it for qualities from threshold 0 up to the
        /// next threshold.
        /// </summary>
        public Color colorBad
        {
            get
            {
                return EUtil.colorFromInt_RRGGBB(m_aColors[0]);
            }
            set
            {
                m_aColors[0] = EUtil.colorToInt_FFRRGGBB(value);
            }
        }

        /// <summary>
        /// Index 1 of m_aColors. It is used for qualities at or above m_aThreshold[1] and below
        /// m_aThreshold[2].
        /// </summary>
        public Color colorGood
        {
            get
            {
                return EUtil.colorFromInt_RRGGBB(m_aColors[1]);
            }
            set
            {
                m_aColors[1] = EUtil.colorToInt_FFRRGGBB(value);
            }
        }

        /// <summary>
        /// Private, but reached through the dynamic grid by name. Changing it rebuilds drawRanges
        /// immediately, because calculatePolylinesToDraw leaves rejected records out when it is
        /// false.
        /// </summary>
        private bool DrawRawRejected
        {
            get
            {
                return m_bDrawRawRejected;
            }
            set
            {
                m_bDrawRawRejected = value;
                updateRanges();
            }
        }

        #endregion

        #region data
        /// <summary>
        /// Zero when the container is null, although the field is initialised and only renewed in
        /// place in the shown code.
        /// </summary>
        public int numRecords
        {
            get
            {
                return allRecords == null ? 0 : allRecords.Count;
            }
        }

        /// <summary>
        /// Returns the live container, not a copy, so callers see and affect the records directly.
        /// </summary>
        public PipContainer getAllRecords()
        {
            return allRecords;
        }

        /// <summary>
        /// Master record store, with all per-record lists (points in cm, kp, quality, time, source,
        /// meta) indexed in parallel. Serialize and onRemoveRecordsOutsideDTM use Renew on this
        /// object instead of replacing it, which keeps cached value providers pointing at current
        /// data.
        /// </summary>
        private PipContainer allRecords = new PipContainer();
        /// <summary>
        /// Opening of the edit cone passed to drawCone and getTouchVolume. OnMouseWheel keeps it
        /// between 0.01 and 0.3.
        /// </summary>
        private double m_dEditOpening = 0.05;

        private PipetrackerFilesFolder m_FilesFolder = new PipetrackerFilesFolder();
        private PipetrackerRangesFolder m_RangeFolder = new PipetrackerRangesFolder();

        /// <summary>
        /// Containers rebuilt by updateRanges from allRecords, split wherever kp jumps by more than
        /// the split distance. They are used for drawing, touching, profiles and click edits.
        /// </summary>
        public List<PipContainer> drawRanges = new List<PipContainer>();
        public bool m_bDrawFiltered = true;
        public bool m_bDrawRaw = true;
        private bool m_bDrawRawRejected = true;

        /// <summary>
        /// Point size in centimetres. It is converted to metres for the polylines, and half of it
        /// is the touch tolerance in OnMouseMove.
        /// </summary>
        private double pointSize_cm = 5;
        /// <summary>
        /// Colour per quality band. Entry i is used when quality reaches m_aThreshold[i] but not
        /// the next threshold, so the two arrays must have the same length.
        /// </summary>
        private int[] m_aColors = new int[] { -65536, -16711936, -16777089, -16711681 };

 

        /// <summary>
        /// Ascending lower bounds of the quality bands scanned from the top by getColorForQuality.
        /// </summary>
        private static int[] m_aThreshold = new int[] {0, 5, 17,18};
        public Color FilterColor = Color.Blue;
        #endregion

        /// <summary>
        /// Both folders are added without logging in a fixed order. They start empty and are filled
        /// by updateFilesFolder and updateRanges.
        /// </summary>
        public PipetrackerManager()
            : base(savefolder)
        {
            AddChildNoLog(m_FilesFolder);
            AddChildNoLog(m_RangeFolder);
        }

        /// <summary>
        /// Resolves the Pipetrackers subfolder of the project through the data model and creates it
        /// by default.
        /// </summary>
        public static string GetFolderPath(bool create = true)
        {
            return GlobalSingleton.DataModel.GetProjectFolder(savefolder, create);
        }

        public static string s_GetTypeName()
        {
            return "PipeTrackerManager";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        /// <summary>
        /// Runs the full recalculation only when the records are non-empty and DirtyCheck reports
        /// that the kp provider hash or one of the listed pipetracker settings has changed since
        /// the last check. A setting that affects ranges but is not added to this chain will not
        /// trigger a rebuild.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            bool empty = allRecords.Count == 0;
            if (!empty)
            {
                ProjectSettings.PipeTrackerSettings pts = GetDataModel().projectSettings.pipeTrackerSettings;

                if (DirtyCheck.begin(this, "Pipe fixes quality")
                    .add(GetDataModel().GetKpProviderHash())
                    .add(pts._FilterFunction)
                    .add(pts.m_dPipetrackerSplitDistance_kp)
                    .add(pts._nXYSmoothLevel)
                    .add(pts._nZSmoothLevel)
                    .add(pts.m_dPipeFilterFlexibilityHoritontal)
                    .add(pts.m_dPipeFilterFlexibilityVertical)
                    .add(pts.m_nPipeFixQualityH_cm)
                    .add(pts.m_nPipeFixQualityV_cm)
                    .add(pts.m_nPipeTrackerQualityH_cm)
                    .add(pts.m_nPipeTrackerQualityV_cm).isDirty())
                {
                    onRecalculate();
                }
            }
            return base.OnTimer(ticks);
        }

        /// <summary>
        /// Offers each meta column found in any record as an export column under the Pipetracker
        /// group, ahead of the base class types.
        /// </summary>
        public override void GetDataTypes(AsciiExportForm.ExportTypes et)
        {
            List<string> l = getMetaColumnNames();
            foreach (string s in l)
            {
                et.Add(s, "", DefaultName);
            }
            base.GetDataTypes(et);
        }


        /// <summary>
        /// DataType is split on the column separator and the second part is taken as the meta
        /// column name, so a type without a separator is ignored. Rows are read from
        /// allRecords.m_vMeta by the same index as cd.vPoints, starting at 0 and stepping nStepSize
        /// up to the last point or Antal if smaller. Example: 10 points, step 3, Antal 0 reads
        /// indexes 0, 3, 6 and 9.
        /// </summary>
        public override void GetDataOfType(ENMSelectable.ColumnData cd, int Antal)
        {
            string[] sep = { cd.sSep };
            string[] adtype = cd.DataType.Split(sep, StringSplitOptions.RemoveEmptyEntries);
            if (adtype.Length < 2)
                return;

            int s = cd.nStepSize;
            string colname = adtype[1];
            int i = 0;
            int cnt = cd.vPoints.Count-1;
            if (Antal > 0 && Antal < cnt)
                cnt = Antal;

            cd.InitProgress((cnt - i + 1) / s);

            int index = i;
            while (index <= cnt)
            {
                string val = allRecords.m_vMeta[index].getAttributes().getValue(colname);
                cd.AddData(val);
                index += s;
            }

            base.GetDataOfType(cd, Antal);
        }

        /// <summary>
        /// Used for exports without dialogs. It repeats the choice made by the last
        /// GetExportPointList call instead of asking again.
        /// </summary>
        public override List<EVector3D> GetExportPointListNoGui(out string sName, out bool bInterpolate, double step)
        {
            sName = DefaultName;
            bInterpolate = exportInterpolate;
            return exportList;
        }

        /// <summary>
        /// Choice 0 exports every raw point, 1 the accepted records of each PipeTrackerRange child
        /// and 2 their filtered lines. Any other return value, such as a cancelled dialog, falls
        /// back to all points. The result and the flag are cached for GetExportPointListNoGui.
        /// </summary>
        public override List<EVector3D> GetExportPointList(out string sName, out bool bInterpolate, double step)
        {
            sName = DefaultName;
            bInterpolate = false;

            string options = "Export All Points|Export Good Points|Export Filtered Points";

            int which = EMessageBox.Show("What data should be exported from the PipeTracker?", "Export Data", options, MessageIcon.Question, true);

            exportList = allRecords.m_vPoints;

            if (which == 1)
            {
                IEnumerable<PipeTrackerRange> ranges = wGetChildsOfType(typeof(PipeTrackerRange)).OfType<PipeTrackerRange>();
                exportList = ranges.Select(x => x.acceptedRecords).SelectMany(y => y.m_vPoints).ToList();
            }

            if (which == 2)
            {
                bInterpolate=false;
                IEnumerable<PipeTrackerRange> ranges = wGetChildsOfType(typeof(PipeTrackerRange)).OfType<PipeTrackerRange>();
                exportList = ranges.Select(x => x.filteredLine).SelectMany(y => y.m_vPoints).ToList();
            }
            exportInterpolate = bInterpolate;
            return exportList;
        }
        
        /// <summary>
        /// Refuses removal of any child, so the files and ranges folders are changed only by the
        /// rebuild methods.
        /// </summary>
        public override bool CanRemoveChild(ESelectable sel)
        {
            return false;
        }


        // --------------------------------------------
        //              DRAW 
        // --------------------------------------------

        public override void DrawGL(GLParameters Glp)
        {
            // Each draw range gets its point size in metres and callbacks that colour a vertex by
            // quality band and mark it red when its record is not accepted. The callbacks are
            // reassigned every frame, so later colour or threshold changes show at once.
            base.DrawGL(Glp);

            if (m_bDrawRaw)
            {
                eGl.PushAttributes(eGl.AttributeMask.LineBit);

                eGl.LineWidth(getCurrentLineWidth(this));
                foreach (PipContainer pc in drawRanges)
                {
                    pc.m_PolyLine.m_dPointSize_m = pointSize_cm * 0.01;
                    pc.m_PolyLine.getColorAtIndexFunc = index => getColorAtIndex(pc, index);
                    pc.m_PolyLine.getRedStateAtIndexFunc = index => !pc.getAcceptedAt(index);
                    pc.m_PolyLine.DrawGL(Glp);
                }
                eGl.PopAttributes();
            }
            if (Glp.StaticPar.DrawLegend)
            {
                Glp.AddMessage("Pipetracker Accepted [%LINE " + colorGood.ToArgb() + "%]");
                Glp.AddMessage("Pipetracker Rejected [%LINE " + colorBad.ToArgb() + "%]");
                Glp.AddMessage("Pipetracker Filtered [%LINE " + FilterColor.ToArgb() + "%]");
            }
        }

        /// <summary>
        /// Points are rounded to integer offsets from the bounding box centre to fit an int vertex
        /// array. The matrix then moves them back by that centre minus the camera target. A first
        /// pass counts the rejected records to size the array.
        /// </summary>
        private void drawDeletePointsAsPointCloud(GLParameters Glp)
        {
            EVector3D offset = GetBoundingBox()?.Center;
            if (offset == null) 
                return;

            // count points:
            int count = 0;
            for (int i = 0; i < allRecords.Count; i++)
            {
                if( ! allRecords.m_vMeta[i].isAccepted())
                    count++;
            }
            int[] v = new int[3 * count];

            int index = 0;
            for (int i = 0; i < allRecords.Count; i++)
            {
                if (!allRecords.m_vMeta[i].isAccepted())
                {
                    EVector3D c = allRecords.m_vPoints[i];
                    v[index++] = (int)Math.Round(c.x - offset.x);
                    v[index++] = (int)Math.Round(c.y - offset.y);
                    v[index++] = (int)Math.Round(c.z - offset.z);
                }
            }

            eGl.PushMatrix();
            eGl.glColor(colorBad);
            eGl.glTranslate(offset - Glp.Camera.TargetENZ_cm);
            eGl.DrawVertexArray(v);
            eGl.PopMatrix();
        }

        /// <summary>
        /// Quality is read from the given container, so the index is a position within that draw
        /// range, not in allRecords.
        /// </summary>
        private int getColorAtIndex(PipContainer pc, int index)
        {
            double q = pc.getQualityAt(index);
            return getColorForQuality(q);
        }

        /// <summary>
        /// Returns the colour of the highest threshold that q reaches. Example: q = 10 fails 18 and
        /// 17, meets 5 and gives m_aColors[1]; q = 17 gives m_aColors[2]. A quality below 0 gets
        /// the fixed fallback value.
        /// </summary>
        private int getColorForQuality(double q)
        {
            for (int i = m_aThreshold.Length - 1; i >= 0; i--)
                if (q >= m_aThreshold[i])
                    return m_aColors[i];

            return 0x808080;
        }

        /// <summary>
        /// Touched container and vertex index, stored in Temp so drawing and info calls after
        /// GetMouseTouchPoint can find the same record.
        /// </summary>
        private class TouchInfo
        {
            public PipContainer pc;
            public int index;
        }

        private static void drawTouchedPointIndicator(GLParameters Glp)
        {
            TouchInfo pt_touchinfo = Temp.get("pt_touchinfo", false) as TouchInfo;
            if (pt_touchinfo != null)
            {
                // The index can be one past the last vertex after rounding up in qq, so it is
                // range-checked before drawing the cross.
                if (0 <= pt_touchinfo.index && pt_touchinfo.index < pt_touchinfo.pc.m_PolyLine.m_vPoints.Count)
                {
                    Glp.drawCross(pt_touchinfo.pc.m_PolyLine.m_vPoints[pt_touchinfo.index], 10);
                }
            }
        }


        /// <summary>
        /// Adds the touched record's values only while this node is the mouse-touched object.
        /// Entries whose ToString is empty are skipped.
        /// </summary>
        public override void getInfo(InfoWindowItems iw)
        {
            base.getInfo(iw);
            if (MouseTouchInfo.isMouseTouched(this))
            {
                TouchInfo pt_touchinfo = Temp.get("pt_touchinfo", false) as TouchInfo;
                if (pt_touchinfo != null)
                {
                    iw.addCategory("Pipetracker record");
                    List<PipeTrackerValueData> data = pt_touchinfo.pc.getPipetrackerInformationAt(pt_touchinfo.index);
                    foreach (PipeTrackerValueData pv in data)
                    {
                        if (!string.IsNullOrEmpty(pv.ToString()))
                            iw.addString(pv.Text, pv.Data);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the previous touch first, so a miss on every draw range leaves no stale record
        /// for the overlays and info window.
        /// </summary>
        public override TouchedObject GetMouseTouchPoint(GLParameters glp)
        {
            Temp.set("pt_touchinfo", null);
            EVector3D nearest = null;
            double bestd2 = 1e300;
            foreach (PipContainer pc in drawRanges)
            {
                qq(glp, pc, ref nearest, ref bestd2);
            }

            if (nearest == null)
                return null;

            return new TouchedObject(nearest, this);
        }

        /// <summary>
        /// Keeps the hit nearest to the camera position across all draw ranges. The touched segment
        /// index is rounded to its nearer end vertex. Example: index 4 with fraction 0.7 stores
        /// vertex 5, and fraction 0.3 stores vertex 4.
        /// </summary>
        private static void qq(GLParameters glp, PipContainer pc, ref EVector3D nearest, ref double bestd2)
        {
            if (pc == null || pc.m_PolyLine == null)
                return;

            EVector3D p = pc.m_PolyLine.TouchAlong(glp);
            if (p == null)
                return;

            double d2 = glp.Camera.PositionENZ_cm.SquaredDistance(p);
            if (d2 < bestd2)
            {
                bestd2 = d2;
                nearest = p;

                int i = pc.m_PolyLine.m_nTouchAlongIndex;
                if (i != -1)
                {
                    if (pc.m_PolyLine.m_dTouchAlongFraction > 0.5)
                        i++;
                    TouchInfo pt_touchinfo = new TouchInfo();
                    pt_touchinfo.pc = pc;
                    pt_touchinfo.index = i;
                    Temp.set("pt_touchinfo", pt_touchinfo);
                }
            }
        }

        /// <summary>
        /// Adds each draw range as a circle-marked polyline to the profile after the base drawing.
        /// </summary>
        public override void drawProfile(GraphicsWrapper g, EProfile.profileDefinition profile)
        {
            base.drawProfile(g, profile);
            foreach (PipContainer pc in drawRanges)
                profile.drawPolyline(this, g, pc.m_PolyLine, EModel.Name, EProfile.profileDefinition.PointSymbol.Circle);
        }

        /// <summary>
        /// The edit cone is drawn only while this manager is the input listener and the mouse is
        /// over the view.
        /// </summary>
        public override void DrawTransparentGL(GLParameters Glp)
        {
            base.DrawTransparentGL(Glp);
            if (isEditing() && Glp.MouseInView())
                drawMouseCone(Glp);
        }

        public bool isRejectMode()
        {
            return m_eMouseMode == mousemode.REJECT;
        }

        /// <summary>
        /// Builds the touch tree on demand, because it may be null before the polyline has been
        /// updated. Returns null when the tree finds no point.
        /// </summary>
        public EVector3D FindNearestPoint(EVector3D point)
        {
            if (allRecords.m_PolyLine.m_TouchTree == null)
                allRecords.m_PolyLine.Update();


            int nearestIndex = allRecords.m_PolyLine.m_TouchTree.FindNearestPoint(point);
            if (nearestIndex >= 0)
                return allRecords.m_vPoints[nearestIndex];

            else
                return null;
        }

        /// <summary>
        /// bt indexes the given ranges by 2D position. Only the ranges whose nodes are near the
        /// point are searched. The out value is the point index j returned by the chosen range, not
        /// the position of that range in the list. With no candidate nodes the result is null and
        /// the out value is 0.
        /// </summary>
        public EVector3D FindNearestGoodPoint(EVector3D point, List<PipeTrackerRange> ranges, EBoxTree bt, out int rangeIndex)
        {
            EVector3D bestPoint = null;
            rangeIndex = 0;

            List<int> nodes = bt.FindNearestNodes((EVector2D)point);
            double bestd2 = 1e300;
            foreach (int i in nodes)
            {
                int j;
                EVector3D np = ranges[i].FindNearestPoint(point, out j);
                double d2 = np.SquaredDistance(point);
                if (d2 < bestd2)
                {
                    bestd2 = d2;
                    bestPoint = np;
                    rangeIndex = j;
                }
            }
            return bestPoint;
        }

        private void drawMouseCone(GLParameters Glp)
        {
            GLParameters.drawCone(Glp, getEditColor(), false, m_dEditOpening);
        }

        /// <summary>
        /// Green for accept and red for reject while editing. White otherwise, including the
        /// NOTHING mode.
        /// </summary>
        public Color getEditColor()
        {
            if (!isEditing())
                return Color.White;
            if (m_eMouseMode == mousemode.ACCEPT)
                return Color.FromArgb(0, 255, 0);
            if (m_eMouseMode == mousemode.REJECT)
                return Color.FromArgb(255, 0, 0);
            return Color.White;
        }

        /// <summary>
        /// Editing means this object is the data model's current input listener, which onAccept and
        /// onReject set and StopManipulatingQuality clears.
        /// </summary>
        public bool isEditing()
        {
            return GetDataModel().IsInputListener(this);
        }

        /// <summary>
        /// Grid entries bind by member name, including private ones such as pointSize_cm and
        /// DrawRawRejected. Renaming those members breaks the grid. The client object is switched
        /// to the project settings only while their own entries are added, then set back to this
        /// manager.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addCategory("Observations");
            dgc.addBool("Visible", "m_bDrawRaw", "Toggle raw data on/off in the 3d view");
            if (m_bDrawRaw)
            {
                dgc.addDoubleWithXYUnit("- Node size", "pointSize_cm", 0.01,  "Size of points when drawing in the 3d view.");
                dgc.addColor("- Accepted Colour", "colorGood", "Color of good accepted data. Values with this quality are in range [5-16].");
                dgc.addBool("- Rejected", "DrawRawRejected", "Toggle rejected data on/off in the 3d view");
                if (DrawRawRejected)
                    dgc.addColor("- Rejected Colour", "colorBad", "Color of bad data. Values with this quality in range [0-4].");
            }
            dgc.addCategory("Filtered");
            dgc.addBool("Visible", "m_bDrawFiltered", "Toggle filtered lines on/off in the 3d view");
            if (m_bDrawFiltered)
                dgc.addColor("- Colour", "FilterColor", "Color of filtered line.");

            ProjectSettings.PipeTrackerSettings pts = GetDataModel().projectSettings.pipeTrackerSettings;
            dgc.currentClientObject = pts;
            pts.GetDynamicGrid(dgc);
            dgc.currentClientObject = this;
        }

        /// <summary>
        /// Builds the hover text from the touched record's information rows. A row with null Text
        /// becomes a separator, and coil rows reading exactly "0 uV" are dropped first.
        /// </summary>
        private void drawTouchText(GLParameters glp)
        {
            TouchInfo pt_touchinfo = Temp.get("pt_touchinfo", false) as TouchInfo;
            if (pt_touchinfo != null)
            {
                EVector3D p = pt_touchinfo.pc.m_vPoints[pt_touchinfo.index];

                // PIPETRACKER INFO:
                if (glp.StaticPar.DrawPipeTrackerOverlay)
                {
                    var list = pt_touchinfo.pc.getPipetrackerInformationAt(pt_touchinfo.index);

                    fixListForUI(list);

                    HoverTextFormatter htf = new HoverTextFormatter();
                    foreach(var row in list)
                    {
                        if (row.Text == null)
                            htf.addSeparator();
                        else
                            htf.add(row.Text, row.Data);
                    }
                    glp.DrawString(p, htf.tostring(), 0, 2, true); // 2: directly above obeservation
                }
            }
        }

        private static void fixListForUI(List<PipeTrackerValueData> list)
        {
            removeZeroVoltCoils(list);
        }

        /// <summary>
        /// Each coil is matched by its exact label text and value string. A row for a coil with any
        /// other value, or with different formatting, is kept.
        /// </summary>
        private static void removeZeroVoltCoils(List<PipeTrackerValueData> list)
        {
            if (getParameter(list, "Coil 1")== "0 uV")
                removeParameter(list, "Coil 1");

            if (getParameter(list, "Coil 2") == "0 uV")
                removeParameter(list, "Coil 2");

            if (getParameter(list, "Coil 3") == "0 uV")
                removeParameter(list, "Coil 3");

            if (getParameter(list, "Coil 4") == "0 uV")
                removeParameter(list, "Coil 4");

            if (getParameter(list, "Coil 5") == "0 uV")
                removeParameter(list, "Coil 5");
            
            if (getParameter(list, "Coil 6") == "0 uV")
                removeParameter(list, "Coil 6");
        }

        private static string getParameter(List<PipeTrackerValueData> list, string v)
        {
            foreach (var row in list)
                if (row.Text == v)
                    return row.Data;
            return null;
        }

        /// <summary>
        /// The index is stepped back after RemoveAt, so consecutive rows with the same label are
        /// all removed.
        /// </summary>
        private static void removeParameter(List<PipeTrackerValueData> list, string v)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].Text == v)
                {
                    list.RemoveAt(i--);
                }
            }
        }

        /// <summary>
        /// Draws the cross and hover text for the record chosen by the last GetMouseTouchPoint
        /// call, on top of the base overlays.
        /// </summary>
        public override void drawTouchOverlays(GLParameters glp)
        {
            base.drawTouchOverlays(glp);
            drawTouchedPointIndicator(glp);
            drawTouchText(glp);
        }

        /// <summary>
        /// Flies along the raw points in stored order. Route and name stay null and empty when
        /// there are no records.
        /// </summary>
        public override void GetFlyRoute(out List<EVector3D> vRoute, out string sName)
        {
            vRoute = null;
            sName = "";
            if (allRecords.m_vPoints.Count > 0)
            {
                vRoute = allRecords.m_vPoints;
                sName = EModel.Name;
            }
        }

        /// <summary>
        /// Exposes the raw points as one editable line. They are scaled from centimetres to metres
        /// on the way out and back by 100 on apply, with Quality carried as a per-point attribute.
        /// Applying replaces only points and quality and then recalculates kp, order and ranges.
        /// </summary>
        public override bool getPolylineCollection(PolylineCollectionParameters pcp)
        {
            switch (pcp.t)
            {
                case PolylineCollectionParameters.polylineTask.collectCapabilities:
                    pcp.canApplyChanges = true;
                    pcp.isSingleLine = true;
                    pcp.LineName = "Raw Pipetracker Points";
                    return allRecords.m_vPoints.Count > 0;

                case PolylineCollectionParameters.polylineTask.getPolylines:
                    pcp.addLine(this, Geometry.scale(allRecords.m_vPoints, 0.01), GetLabel()).addAttributeDouble("Quality", allRecords.m_vQuality);
                    return true;

                case PolylineCollectionParameters.polylineTask.applyChanges:
                    PolylineCollectionParameters.PCLine line = pcp.getLine();
                    allRecords.m_vPoints = Geometry.scale(line.getPoints(), 100);
                    allRecords.m_vQuality = line.getDoubles("Quality");
                    onRecalculate();
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the runline cross-section plane through the given position and returns the
        /// nearest filtered line intersection on it.
        /// </summary>
        public EVector3D getFilteredPointAtLocation(EVector3D p_cm)
        {
            EPlane plane = getRunlinePlaneAtPosition(p_cm);
            return getFilteredPointAtPlane(plane);
        }

        public EVector3D getFilteredPointAtKp(double kp)
        {
            EPlane plane = getRunlinePlaneAtKp(kp);
            return getFilteredPointAtPlane(plane);
        }

        /// <summary>
        /// Among all PipeTrackerRange filtered lines, returns the intersection closest to the
        /// plane's point. Returns null when the plane is null or no line crosses it.
        /// </summary>
        public EVector3D getFilteredPointAtPlane(EPlane plane)
        {
            if (plane == null)
                return null;

            double bestd = 1e300;
            EVector3D best = null;
            IEnumerable<PipeTrackerRange> ranges = getSelectables<PipeTrackerRange>();
            foreach (PipeTrackerRange ptr in ranges)
            {
                EVector3D i = ptr.filteredLine.getIntersection(plane);
                if (i != null)
                {
                    double d = i.Distance(plane.m_P);
                    if (d < bestd)
                    {
                        best = i;
                        bestd = d;
                    }
                }
            }
            return best;
        }

        /// <summary>
        /// Uses the kp provider to get kp and a direction at the position. The position is
        /// converted to metres for the call, and the plane passes through the original centimetre
        /// point with the normalised returned vector as normal. An infinite-sentinel or NaN kp
        /// gives null.
        /// </summary>
        private EPlane getRunlinePlaneAtPosition(EVector3D p_cm)
        {
            if (p_cm == null)
                return null;

            NMRunline wRL = GlobalSingleton.DataModel.GetKpProvider();
            if (wRL == null)
                return null;

            EVector3D pos = new EVector3D();
            double xerr = 0, zerr = 0;
            double kp = wRL.positionToEverything(p_cm * 0.01, ref pos, ref xerr, ref zerr);
            if (kp == 1e300 || kp == -1e300 || double.IsNaN(kp) || pos == null)
                return null; 

            EVector3D direction = pos.hat();
            return new EPlane(p_cm, direction);
        }

        private EPlane getRunlinePlaneAtKp(double kp)
        {
            NMRunline wRL = GlobalSingleton.DataModel.GetKpProvider();
            return wRL==null? null : wRL.getPlaneAtKp( kp );
        }

        /// <summary>
        /// Adjusts the raw points in place and always recalculates, even if the adjuster reports no
        /// change.
        /// </summary>
        public override bool LevelAdjust(ENMSelectable.LevelAdjuster.Adjuster Adjuster)
        {
            bool b = Adjuster.Adjust(allRecords.m_vPoints);
            onRecalculate();
            return b;
        }


        /// <summary>
        /// Removes every record whose source path appears in the new container before adding it, so
        /// reloading a file replaces its records instead of duplicating them. No recalculation
        /// happens here.
        /// </summary>
        public void LoadNewPipetrackerData(PipContainer pc)
        {
            List<string> paths = pc.m_vSource.Select(k => k.path).Distinct().ToList();
            foreach (string p in paths)
                RemovePoints(p);
            allRecords.Add(pc);
        }

        /// <summary>
        /// All records from the file share one PtSource. An exception while copying is swallowed,
        /// and records added before it stay in the container.
        /// </summary>
        public void LoadNewPipetrackerData(GPipe gp)
        {
            if (gp == null)
                return;

            PtSource source = new PtSource(gp.m_sPath, gp.name);
            try
            {
                RemovePoints(gp.m_sPath);
                for (int i = 0; i < gp.m_vPointsENZ_cm.Count; i++)
                {
                    EVector3D p = gp.m_vPointsENZ_cm[i];
                    int q = gp.m_vQuality[i];
                    double kp = gp.m_vKp[i];
                    DateTime time = gp.time[i];
                    GPipe.MetaRecord mr = gp.m_vMeta[i];
                    allRecords.AddRecord(p, q, kp, time, source, mr);
                }
            }
            catch (Exception)
            {
            }
        }

        public override void Notify(NotificationType nEvent, object o)
        { }

        /// <summary>
        /// One CSV export action, gated by the ExportCsv program feature.
        /// </summary>
        public void AddExportActionItems(ActionCollection ac)
        {
            ac.AddSeparator();
            ac.Add("Excel (*.csv)",DataModel.programFeatures.ExportCsv, onSaveAsCsv);
        }

        private void onSaveAsCsv()
        {
            string fn = EFile.saveFileDialog("Excel (*.csv)|*.csv|All files (*.*)|*.*");
            if (fn == null)
                return;

            saveAsCsv(fn);
            EUtil.showFileReadyMessage(fn, "Save as CSV");
        }

        /// <summary>
        /// Writes with a comma and space as separator and overwrites an existing file.
        /// </summary>
        private void saveAsCsv(string fn)
        {
            List<string> list = getCsvLines(", ");
            File.WriteAllLines(fn, list);
        }

        /// <summary>
        /// The header list defines the column order and must match the value order built in
        /// getRecord, with meta columns last in getMetaColumnNames order.
        /// </summary>
        public List<string> getCsvLines(string separator)
        {
            List<string> lines = new List<string>();
            List<string> metacolumns = getMetaColumnNames();
            lines.Add("$KP|$KP");
            lines.Add("E|$XY");
            lines.Add("N|$XY");
            lines.Add("Z|$Z");
            lines.Add("Name");
            lines.Add("File");
            lines.Add("Quality");
            lines.Add("Time");
            lines.AddRange(metacolumns);

            CsvWriter cf = new CsvWriter(lines.ToArray());
            cf.separator = separator;

            int i;
            int num = allRecords.Count;
            for (i = 0; i < num; i++)
            {
                object[] record = getRecord(i, metacolumns);
                cf.addrow(record);
            }
            return cf.getAllLines();
        }

        /// <summary>
        /// Coordinates are turned from centimetres into metres. If anything throws for this index,
        /// an empty row is returned instead of a partial one.
        /// </summary>
        private object[] getRecord(int i, IEnumerable<string> metacolumns)
        {
            try
            {
                List<object> record = new List<object>();
                record.Add(allRecords.m_vKp[i]);
                record.Add(allRecords.m_vPoints[i].x * 0.01);
                record.Add(allRecords.m_vPoints[i].y * 0.01);
                record.Add(allRecords.m_vPoints[i].z * 0.01);
                record.Add(allRecords.m_vSource[i].name);
                record.Add(allRecords.m_vSource[i].path);
                record.Add(allRecords.m_vQuality[i]);
                record.Add(allRecords.m_vTime[i].ToStringCC());

                record.AddRange(allRecords.m_vMeta[i].getValues(metacolumns));
                fixNaviEditStringForRobot(record);
                return record.ToArray();
            }
            catch (Exception)
            {
                
            }
            return new object[] { };
        }

        /// <summary>
        /// Acts only while the test robot is playing. It rewrites string cells so recorded NaviEdit
        /// paths do not depend on the machine.
        /// </summary>
        public static void fixNaviEditStringForRobot(List<object> v)
        {
            if (!TestRobotForm.playing)
                return ;

            for(int i = 0; i < v.Count; i++)
            {
                string s = v[i] as string;
                if (s != null)
                {
                    v[i] = fixNaviEditString(s);
                }
            }
        }

        private static string fixNaviEditString(string s)
        {
            if (s.StartsWith("naviedit://"))
            {
                int o = 0;
                int d = 11; // "naviedit://".Length;
                int compleat = s.IndexOf(';');
                int l = s.Length;
                if (compleat > 0)
                {
                    string t0 = s.Substring(o, d - o);
                    string t2 = s.Substring(compleat, l - compleat);

                    return t0 + "ROBOTPC" + t2;
                }
            }
            return s;
        }

        /// <summary>
        /// Twelve command items follow the base items. Separators are not counted by
        /// OnContextMenuCommand, so any new item needs a check at the same position there.
        /// </summary>
        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            items.Add(new ToolStripSeparator());
            items.Add("New attributes graph...");
            items.Add(new ToolStripSeparator());
            items.Add(RejectSpikesTool.ToolName + "...");
            items.Add("Accept everything...");
            items.Add(new ToolStripSeparator());
            items.Add("Accept");
            items.Add("Reject");
            items.Add("Remove NaviModel flags");
            items.Add(new ToolStripSeparator());
            items.Add("Recalculate");
            items.Add(new ToolStripSeparator());
            items.Add("Remove records outside DTM...");
            items.Add(FindPipetrackerGaps.task +"...");
            items.Add("Save to NaviEdit");
            items.Add("Sort by time");
            items.Add("Connections...");
        }

        /// <summary>
        /// The base consumes its own items and returns the remaining index. Every check then
        /// decrements it, so the one that meets zero runs, and the value returned to derived
        /// classes is reduced by twelve.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex = base.OnContextMenuCommand(nIndex);
            if (nIndex-- == 0)
                onNewAttributesGraph();
            if (nIndex-- == 0)
                onRejectSpikes();
            if (nIndex-- == 0)
                onAcceptEverything();
            if (nIndex-- == 0)
                onAccept();
            if (nIndex-- == 0)
                onReject();
            if (nIndex-- == 0)
                onRemoveNaviModelFlags();
            if (nIndex-- == 0)
                onRecalculate();
            if (nIndex-- == 0)
                onRemoveRecordsOutsideDTM();
            if(nIndex-- == 0)
                onCreatePipetrackerGapEvents();
            if (nIndex-- == 0)
                onSaveToNaviEdit();
            if (nIndex-- == 0)
                onSortInTime();
            if (nIndex-- == 0)
                onRelocate();
            return nIndex;
        }

        /// <summary>
        /// Collects NaviEdit external paths, lets RenameExternalPath produce from/to string pairs
        /// for the unique ones, and applies each replacement in order to every matching source. The
        /// file nodes are then rebuilt to show the new paths.
        /// </summary>
        private void onRelocate()
        {
            List<PtSource> naviEditPaths = allRecords.m_vSource.Where(k => NaviEditExternalPath.isExternalPath(k.path)).ToList();
            List<string> namesOnly = new List<string>(naviEditPaths.Select(k => k.path));
            List<string> namesUnique = RenameExternalPath.getUnique(namesOnly);
            List<string> from, to;
            int numOccurencies = RenameExternalPath.getRenameStrings(namesUnique, out from, out to);
            if (numOccurencies == 0)
                return ;

            foreach(PtSource p in allRecords.m_vSource)
                if (NaviEditExternalPath.isExternalPath(p.path))
                {
                    for (int i = 0; i < numOccurencies; i++)
                        p.path = p.path.Replace(from[i], to[i]);
                }
            updateFilesFolder();
        }

        /// <summary>
        /// The new graph view is created with kp on its axis and added under the data model views
        /// only if creation succeeds.
        /// </summary>
        private void onNewAttributesGraph()
        {
            HostedGraphViewNode gvp = HostedGraphViewNode.create(this, HostedGraphViewNode.axisstyle.kp);
            if (gvp != null)
            {
                gvp.EModel.Name = DefaultName;
                GetDataModel().GetViews().AddChild(gvp);
            }
        }

        /// <summary>
        /// Needs the SaveToNaviEdit feature and at least one NaviEdit-sourced record. Smoothed
        /// records are built by snapping each range's records to its filtered line. The rejection
        /// state is written from the full raw set.
        /// </summary>
        private void onSaveToNaviEdit()
        {
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.SaveToNaviEdit))
                return;


            if (!hasNaviEditData(allRecords))
            {
                EMessageBox.ShowError("There is no data from NaviEdit", "Save to NaviEdit");
                return;
            }

            PipContainer smoothedRecords = new PipContainer();
            IEnumerable<PipeTrackerRange> ranges = getSelectables<PipeTrackerRange>();
            foreach (PipeTrackerRange rng in ranges)
            {
                smoothedRecords.Add( rng.snapRecordsToFilteredLine() );
            }

            PtWriteback.wSaveSmoothedPipetrackerToNE(smoothedRecords);
            PtWriteback.wSavePipetrackerRejectionToNE(allRecords);
        }

        /// <summary>
        /// Scans allRecords, not the argument, for a source path starting with the NaviEdit scheme,
        /// compared case-insensitively.
        /// </summary>
        private bool hasNaviEditData(PipContainer pc)
        {
            foreach (PtSource p in allRecords.m_vSource)
            {
                if (p.path.ToLower().StartsWith("naviedit://"))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Choice 1 is Cancel. Every record is validated and then everything is recalculated.
        /// </summary>
        private void onAcceptEverything()
        {
            if (EMessageBox.Show("Are you sure?", "Accept Everything", "Yes|Cancel") == 1)
                return;

            for (int i = 0; i < allRecords.m_vPoints.Count; i++ )
            {
                allRecords.ValidatePoint(i);
            }
            onRecalculate();
        }

        /// <summary>
        /// The spike tool edits allRecords directly, so a full recalculation follows to refresh kp,
        /// order and ranges.
        /// </summary>
        private void onRejectSpikes()
        {
            new RejectSpikesTool(allRecords).execute();
            onRecalculate();
        }

        public void onCreatePipetrackerGapEvents()
        {
            new FindPipetrackerGaps(allRecords).execute();
        }

        /// <summary>
        /// After confirmation, clears the NaviModel bits of each record's rejection flag and sets
        /// quality to 16 only for records whose flag actually changed.
        /// </summary>
        private void onRemoveNaviModelFlags()
        {
            if (EMessageBox.Show("Are you sure?", "Remove NaviModel Flags", "Yes|Cancel", MessageIcon.Question) == 1)
                return;

            for(int i = 0; i < allRecords.Count; i++)
            {
                long oldState = allRecords.m_vMeta[i].nRejectionFlag;
                // The first AND clears bit 15 (NM rejected), and the second clears the sign bit and
                // above (NM accepted). Flags set outside NaviModel are kept.
                allRecords.m_vMeta[i].nRejectionFlag &= ~32768L;    // remove NM flags (including outside-DTM flag)
                allRecords.m_vMeta[i].nRejectionFlag &= ~(-2147483648L);     // remove NM obsolete flag
                long newState = allRecords.m_vMeta[i].nRejectionFlag;
                if (oldState != newState)
                    allRecords.m_vQuality[i] = 16;
            }

            onRecalculate();
        }

        /// <summary>
        /// Becoming input listener routes mouse and key events here and makes isEditing true. It
        /// stays that way until StopManipulatingQuality.
        /// </summary>
        private void onAccept()
        {
            m_eMouseMode = mousemode.ACCEPT;
            GlobalSingleton.DataModel.SetInputListener(this, null);
        }

        private void onReject()
        {
            m_eMouseMode = mousemode.REJECT;
            GlobalSingleton.DataModel.SetInputListener(this, null);
        }

        /// <summary>
        /// .pip and .nep files load as GPipe and are skipped if Load fails. .pt files load through
        /// PtFormat, and other extensions are ignored. All files are merged into the single project
        /// manager, with one recalculation at the end.
        /// </summary>
        public static void LoadFiles(List<string> vFiles)
        {
            List<GPipe> pipfiles = new List<GPipe>();
            List<PipContainer> pc = new List<PipContainer>();
            for (int i = 0; i < vFiles.Count(); i++)
            {
                string x = Path.GetExtension(vFiles[i]).ToLower();
                if (x == ".pip" || x == ".nep")
                {
                    GPipe p = new GPipe();
                    if (p.Load(vFiles[i]))
                        pipfiles.Add(p);
                }
                else if (x == ".pt")
                {
                    pc.Add(PtFormat.loadPt(vFiles[i]));
                }
            }

            if (pipfiles.Any() || pc.Any())
            {
                PipetrackerManager mpt = GlobalSingleton.DataModel.GetPipeTrackerManager();
                foreach (GPipe p in pipfiles)
                    mpt.LoadNewPipetrackerData(p);
                foreach (PipContainer p in pc)
                    mpt.LoadNewPipetrackerData(p);

                mpt.onRecalculate(); // recalculate and update nodes
            }
        }


        /// <summary>
        /// Escape leaves edit mode. Space switches between accept and reject. Other keys are left
        /// unhandled after the base class.
        /// </summary>
        public override bool OnKeyDown(KeyEventArgs e)
        {
            if (base.OnKeyDown(e))
                return true;

            if (e.KeyData == Keys.Escape)
            {
                StopManipulatingQuality();
                return true;
            }
            if (e.KeyData == Keys.Space)   // toggle isinvalid<->isvalid	
            {
                onToggleInvalidateMode();
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Without Shift the wheel is not consumed while editing. With Shift it scales the cone
        /// opening, clamped to 0.01 to 0.3.
        /// </summary>
        public override bool OnMouseWheel(GLParameters Glp, MouseEventArgs e)
        {
            if (isEditing())
            {
                if ((Control.ModifierKeys & Keys.Shift) == 0)
                {
                    return false;
                }
                else // just Shift 
                {
                    m_dEditOpening *= EUtil.getMouseWheelScale(e, 1);
                    m_dEditOpening = Geometry.limit(m_dEditOpening, 0.01, 0.3);
                    return true;
                }
            }
            return base.OnMouseWheel(Glp, e);
        }

        /// <summary>
        /// Outside edit mode the mode is left alone, but views are still refreshed.
        /// </summary>
        public void onToggleInvalidateMode()
        {
            if (isEditing())
            {
                if (m_eMouseMode == mousemode.REJECT)
                    m_eMouseMode = mousemode.ACCEPT;
                else
                    m_eMouseMode = mousemode.REJECT;
            }
            GlobalSingleton.updateAllViews();
        }

        /// <summary>
        /// Resets the mode and input listener, then runs the deferred range rebuild if clicks
        /// changed any records.
        /// </summary>
        public void StopManipulatingQuality()
        {
            m_eMouseMode = mousemode.NOTHING;
            GetDataModel().SetInputListenerToNothing();
            if (m_bUpdateRanges)
            {
                m_bUpdateRanges = false; // undgå at flere points->update
                updateRanges();
            }
            GlobalSingleton.updateAllViews();
        }

        /// <summary>
        /// Consumes the move while in accept or reject mode, or when the raw polyline is touched
        /// within half the point size.
        /// </summary>
        public override bool OnMouseMove(GLParameters Glp, MouseEventArgs e)
        {
            int sum = 0;
            sum |= m_eMouseMode == mousemode.REJECT ? 1 : 0;
            sum |= m_eMouseMode == mousemode.ACCEPT ? 1 : 0;

            bool touch = allRecords.m_PolyLine.Touch(Glp, pointSize_cm * 0.5);
            sum |= touch ? 1 : 0;

            return ((sum != 0));
        }


        protected override string getFileOrFolderAssociated()
        {
            return projectfn;
        }

        /// <summary>
        /// Removes every record whose source path equals the given path. Ranges and folders are not
        /// refreshed here.
        /// </summary>
        public void RemovePoints(string path)
        {
            allRecords.RemovePoints(path);
        }

        public override void Serialize(ESerializer ser)
        {
            string fn = "";
            if (ser.IsSaving())
            {
                string only = Path.GetFileNameWithoutExtension(ser.m_sFile);
                projectfn = Path.Combine(GetFolderPath(), only + fileExtension);
                fn = PathTool.getRelativePath(projectfn, DataModel.getProjectPath());
                PtFormat.saveAsPt(allRecords, projectfn);
            }

            ser.SerializeString(ref fn, "PipFile", "");
            ser.SerializeDouble(ref pointSize_cm, "PointSize", 1);
            if (ser.IsLoading())
            {
                projectfn = PathTool.getAbsolutePath(DataModel.getProjectPath(), fn);
                if (ser.LoadingVersionEarlierThan("3.1.0.100"))
                {
                    ser.SerializeString(ref projectfn, "File", ""); // filename of Pipefile: .PIP or .NEP or .PT
                }
                allRecords.Renew(PtFormat.loadPt(projectfn));
            }
        }

        /// <summary>
        /// Reorders by time without recomputing kp, so the polyline follows acquisition order.
        /// Ranges are still rebuilt, and they split wherever kp jumps forward.
        /// </summary>
        private void onSortInTime()
        {
            bool b = Geometry.IsSorted(allRecords.m_vKp, true);
            allRecords.SortByTime();
            allRecords.PolyLine_Recalc();
            updateFilesFolder();
            updateRanges();
            b = Geometry.IsSorted(allRecords.m_vKp, true);
        }

        /// <summary>
        /// The order matters: kp must be current before sorting and before ranges, which split on
        /// kp gaps. The polyline and its touch tree must be rebuilt after sorting so their indices
        /// match the record lists.
        /// </summary>
        public void onRecalculate()
        {
            updatekp(allRecords);
            allRecords.Sort();
            allRecords.PolyLine_Recalc();
            updateFilesFolder();
            updateRanges();
        }

        /// <summary>
        /// Replaces all file nodes with one per distinct source, ordered by name.
        /// </summary>
        private void updateFilesFolder()
        {
            IOrderedEnumerable<PtSource> files = from q in allRecords.m_vSource.Distinct() orderby q.name select q;

            m_FilesFolder.m_Children.Clear();
            foreach (PtSource ps in files)
            {
                PipFile pf = new PipFile(ps);
                m_FilesFolder.AddChild(pf);
            }
            m_FilesFolder.Refresh();
        }

        /// <summary>
        /// Falls back to default settings when there is no project. Both the PipeTrackerRange
        /// children and drawRanges are recreated from allRecords, so earlier range objects are
        /// discarded.
        /// </summary>
        private void updateRanges()
        {
            ProjectSettings.PipeTrackerSettings pip = getPipetrackerSettings();
            m_RangeFolder.m_Children.Clear();
            List<PipeTrackerRange> range = new RangeCalculator(pip).newRanges(allRecords);
            for (int i = 0; i < range.Count; i++)
                m_RangeFolder.AddChildNoLog(range[i]);
            drawRanges = calculatePolylinesToDraw(allRecords, m_bDrawRawRejected, pip.m_dPipetrackerSplitDistance_kp);
            m_RangeFolder.Refresh();
        }

        private static void updatekp(PipContainer pip)
        {
            pip.m_vKp = calculatekp(pip.m_vPoints);
        }

        /// <summary>
        /// With a kp provider, kp is computed by the data model using a 0.01 scale for the
        /// centimetre points. Without one, a kp line is derived from the points themselves.
        /// </summary>
        private static List<double> calculatekp(List<EVector3D> v)
        {
            if (GlobalSingleton.DataModel.GetKpProvider() != null)
            {
                List<double> newkp = new List<double>();
                GlobalSingleton.DataModel.CalculateKP(v, 0.01, newkp);
                return newkp;
            }
            return Geometry.calculateReasonableKpLine(v);
        }

        /// <summary>
        /// Only a click, not a drag, in accept or reject mode edits records, and only once the
        /// touch tree exists. The event is always reported as handled.
        /// </summary>
        public override bool OnMouseUp( GLParameters glp, MouseEventArgs e)
        {
            if (m_eMouseMode == mousemode.REJECT || m_eMouseMode == mousemode.ACCEPT)
            {
                if (glp.m_bClicked)
                {
                    if (allRecords.m_PolyLine.m_TouchTree != null)
                        onClicked(glp);
                }
            }
            return true;
        }

        private void onClicked(GLParameters glp)
        {
            int nScopeID = ECrashLog.sScopeBeg("PipetrackerManager.OnMouseup()=>Clicked");
            onClicked(glp, m_dEditOpening);
            ECrashLog.sScopeEnd(nScopeID);
        }

        /// <summary>
        /// The camera cone of the given opening is tested against the master touch tree. Each hit
        /// range covers i0 to i0 + num - 1; for example i0 10 and num 3 gives 10, 11 and 12. Only
        /// calls that report a change are counted.
        /// </summary>
        private void onClicked(GLParameters glp, double opening)
        {
            ITouchVolume tv = glp.Camera.getTouchVolume(opening);

            List<IndexRange> hits = allRecords.m_PolyLine.m_TouchTree.TouchVolume(tv);
            int count = 0;
            foreach (IndexRange ir in hits)
            {
                int i0 = ir.i0;
                int i1 = i0 + ir.num - 1;
                for (int index = i0; index <= i1; index++)
                {
                    if (m_eMouseMode == mousemode.ACCEPT)
                    {
                        if (allRecords.ValidatePoint(index))
                            count++;
                    }
                    else 
                    {
                        if (allRecords.InvalidatePoint(index))
                            count++;
                    }
                }
            }

            // The draw containers have their own indices and touch trees, so the same volume is
            // tested against each. They are flagged and their polylines updated locally, which
            // shows the change without rebuilding ranges.
            foreach (PipContainer pc in drawRanges)
            {
                foreach (IndexRange ir in pc.m_PolyLine.m_TouchTree.TouchVolume(tv))
                {
                    int i0 = ir.i0;
                    int i1 = i0 + ir.num - 1;
                    for(int index = i0; index<=i1; index++)
                    {
                        if (m_eMouseMode == mousemode.ACCEPT)
                        {
                            pc.ValidatePoint(index);
                        }
                        else
                        {
                            pc.InvalidatePoint(index);
                        }
                    }
                    pc.m_PolyLine.UpdateRange(i0, i1);
                }
            }
            m_bUpdateRanges = true;
            GlobalSingleton.LogMessage("Quality changed for " + count + " points in pipetracker (" + GetLabel() + ")");
            GlobalSingleton.updateAllViews();
        }

        /// <summary>
        /// Guards against a missing data model or settings by returning a default settings object.
        /// </summary>
        private static ProjectSettings.PipeTrackerSettings getPipetrackerSettings()
        {
            var pip = GlobalSingleton.DataModel?.projectSettings?.pipeTrackerSettings;
            return pip ?? new ProjectSettings.PipeTrackerSettings();
        }

        /// <summary>
        /// Assumes records are in kp order, as onRecalculate leaves them. Rejected records are
        /// skipped unless they are drawn. Example with split 0.5: after kp 10.0, a record at 10.4
        /// joins the same container and one at 10.6 starts a new one.
        /// </summary>
        private static List<PipContainer> calculatePolylinesToDraw(PipContainer m_Line_all, bool m_bDrawRawRejected, double splitDistance_kp)
        {
            List<PipContainer> newRawRanges = new List<PipContainer>();
            for( int index=0; index<m_Line_all.m_vPoints.Count; index++ )
            {
                if( m_bDrawRawRejected || m_Line_all.m_vMeta[index].isAccepted())
                {
                    EVector3D point = m_Line_all.m_vPoints[index];
                    double quality = m_Line_all.m_vQuality[index];
                    double kp = m_Line_all.m_vKp[index];
                    DateTime time = m_Line_all.m_vTime[index];
                    PtSource source = m_Line_all.m_vSource[index];
                    GPipe.MetaRecord meta = m_Line_all.m_vMeta[index];
                    
                    getRange(newRawRanges, m_Line_all.m_vKp[index], splitDistance_kp).AddRecord(point, quality, kp, time, source, meta);
                }
            }

            // recalc polylines for new ranges
            foreach (PipContainer range in newRawRanges)
            {
                range.PolyLine_Recalc();
            }
            return newRawRanges;
        }

        private static PipContainer getRange(List<PipContainer> newRawRanges, double kp, double split)
        {
            if (newrange(newRawRanges, kp, split))
                newRawRanges.Add(new PipContainer());

            return newRawRanges.Last();
        }

        /// <summary>
        /// Only a forward jump larger than split starts a new container. A kp lower than the last
        /// one stays in the current container.
        /// </summary>
        private static bool newrange(List<PipContainer> newRawRanges, double kp, double split)
        {
            if (newRawRanges.Count == 0)
                return true;
            double last = newRawRanges.Last().m_vKp.Last();
            return kp > split + last;
        }


        /// <summary>
        /// Rasterises the DTM on a grid of about 1000 cells along its longer side, padded by three
        /// cells on each side. Example: a 50000 cm wide box gives 50 cm cells. After fillSecondary,
        /// records whose cell still holds int.MinValue are dropped, and the rest are copied in
        /// order into a new container that renews allRecords.
        /// </summary>
        private void onRemoveRecordsOutsideDTM()
        {
            if (EMessageBox.Show("Removing raw records outside the DTM will influence the filtered line, are you sure you want to continue?", "Remove records outside DTM", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                return;

            BaseSurvey dtm = GetDataModel().GetSurvey();
            if (dtm == null)
            {
                EMessageBox.Show("No DTM!");
                return;
            }
            EBoundingBox bb = dtm.GetBoundingBox();
            int stepsize_cm = (int) Math.Round(Math.Max(bb.dx, bb.dy) / 1000); //  1000x1000
            int x0 = (int)Math.Floor(bb.xmin / stepsize_cm);
            int y0 = (int)Math.Floor(bb.ymin / stepsize_cm);
            int x1 = (int)Math.Ceiling(bb.xmax / stepsize_cm);
            int y1 = (int)Math.Ceiling(bb.ymax / stepsize_cm);

            x0 -= 3;
            y0 -= 3;
            x1 += 3;
            y1 += 3;

            int w = x1 - x0;
            int h = y1 - y0;

            double xLocal = x0 * stepsize_cm;
            double yLocal = y0 * stepsize_cm;

            
            IntMap im = new trackedIntMap(w, h,"PipeTracker");
            Transform t = new Transform(new EVector2D(xLocal, yLocal), stepsize_cm, 0);
            dtm.GetDTMZ(im, t, null, null);
            im.getBounds(ref x0, ref y0, ref x1, ref y1);
            im = im.fillSecondary(false);
            im.getBounds(ref x0, ref y0, ref x1, ref y1);

            PipContainer allRecords_recalc = new PipContainer();
            for (int i = 0; i < allRecords.Count; i++)
            {
                EVector3D p = allRecords.m_vPoints[i];
                int x = (int)((p.x - xLocal) / stepsize_cm);
                int y = (int)((p.y - yLocal) / stepsize_cm);
                if(im.getPixel(x,y) != int.MinValue)
                {
                    EVector3D pos = allRecords.m_vPoints[i];
                    double quality = allRecords.m_vQuality[i];
                    double kp = allRecords.m_vKp[i];
                    DateTime time = allRecords.m_vTime[i];
                    PtSource source = allRecords.m_vSource[i];
                    GPipe.MetaRecord meta = allRecords.m_vMeta[i];
                    allRecords_recalc.AddRecord(pos, quality, kp, time, source, meta);
                }
            }
            allRecords.Renew(allRecords_recalc);
            onRecalculate();
        }

        /// <summary>
        /// Flags the given master indexes and rebuilds ranges immediately, unlike mouse edits,
        /// which defer the rebuild.
        /// </summary>
        public void Invalidate(List<int> indexes)
        {
            foreach (int i in indexes)
                allRecords.InvalidatePoint(i);
            updateRanges();
        }

        public void Validate(List<int> indexes)
        {
            foreach (int i in indexes)
                allRecords.ValidatePoint(i);
            updateRanges();
        }

        /// <summary>
        /// Union of the column names of all records, in first-seen order, found by a linear
        /// Contains check per name.
        /// </summary>
        public List<string> getMetaColumnNames()
        {
            List<string> l = new List<string>();
            foreach (GPipe.MetaRecord r in allRecords.m_vMeta)
                foreach (string s in r.getColumnNames())
                    if (!l.Contains(s))
                        l.Add(s);

            return l;
        }

        /// <summary>
        /// Quality is offered whenever records exist, plus every double attribute name found in any
        /// record. The list is kept sorted.
        /// </summary>
        public List<string> getAvailableGraphs()
        {
            List<string> l = new List<string>();
            if (allRecords.Count > 0)
            {
                l.Add("Quality");
                l.Sort();
            }

            foreach(GPipe.MetaRecord r in allRecords.m_vMeta)
            {
                foreach(string n in r.getAttributes().getDoubleAttributeNames())
                {
                    if ( ! l.Contains(n) )
                    {
                        l.Add(n);
                        l.Sort();
                    }
                }
            }
            return l;
        }

        private Dictionary<string,ValueProvider> providers = new Dictionary<string, ValueProvider>();
        public ValueProvider getValueProvider(string datatype)
        {
            ValueProvider vp;
            // Providers are cached per datatype and hold the container given at the time they were
            // created. That container is renewed in place on load, so they read current records.
            if (!providers.TryGetValue(datatype, out vp))
            {
                if (datatype == "Quality")
                    vp = new QualityGetter(allRecords);
                else
                    vp = new MetaGetter(allRecords, datatype);
                providers[datatype] = vp;
            }
            return vp;
        }

        /// <summary>
        /// Graph source with kp on x and the named meta value on y, read by index from the shared
        /// container.
        /// </summary>
        private class MetaGetter : ValueProvider
        {
            PipContainer allRecords;
            string datatype;

            public MetaGetter(PipContainer allRecords, string datatype)
            {
                this.allRecords = allRecords;
                this.datatype = datatype;
            }

            public int getNumPoints()
            {
                return allRecords.Count;
            }

            public void getXY(int i, ref double x, ref double y)
            {
                x = allRecords.m_vKp[i];
                y = allRecords.m_vMeta[i].get(datatype);
            }
        }


        /// <summary>
        /// Graph source with kp on x and the container's quality on y.
        /// </summary>
        private class QualityGetter : ValueProvider
        {
            PipContainer allRecords;

            public QualityGetter(PipContainer allRecords)
            {
                this.allRecords = allRecords;
            }


            public int getNumPoints()
            {
                return allRecords.Count;
            }

            public void getXY(int i, ref double x, ref double y)
            {
                x = allRecords.m_vKp[i];
                y = allRecords.getQualityAt(i);
            }

        }

        /// <summary>
        /// Converts the metre position to centimetres and finds the nearest place along the raw
        /// polyline. kp is interpolated between the neighbouring records by the returned fraction.
        /// Returns NaN when no valid index is found.
        /// </summary>
        public double pos2kp(EVector3D pos_m)
        {
            int i;
            double f;

            allRecords.m_PolyLine.m_TouchTree.FindNearestAlong(pos_m * 100.0, null, out i, out f, true);
            if (0 <= i && i < allRecords.m_vKp.Count)
            {
                return Geometry.pointAlongLine(allRecords.m_vKp, i, f);
            }
            return double.NaN;
        }

        public void drawHostedGraphOverlay(GraphicsWrapper g, Transform t)
        {
        }

        /// <summary>
        /// Interpolates a centimetre point at the given kp along the raw records and returns it in
        /// metres, or null when the kp cannot be placed.
        /// </summary>
        public EVector3D kp2pos_m(double kp)
        {

            EVector3D v = Geometry.PointAlongLine(allRecords.m_vPoints, allRecords.m_vKp, kp);
            if (v == null)
                return null;

            return v * 0.01;
        }
    }
}
