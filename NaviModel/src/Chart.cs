/*
 * Represents a rotated rectangular chart area, held in centimetres, at a depth in metres, and lets
 * the user draw, pick, drag, subdivide and export it. All geometry lives in m_Rectangle, and
 * drawing, picking, bounding box and manipulator code all convert the depth to centimetres before
 * using it as z. Editing works through a Manipulator that exists only while edit mode is on:
 * temporary transforms are previewed in DrawGL and committed through ApplyTransformation and
 * ApplyRotation. Context-menu indices must stay in the same order in GetContextMenuItems and
 * OnContextMenuCommand. Export goes through ChartExportCommand, either queued or run directly, and
 * results come back in cmd_CommandCompleted.
 */
using Alvetro.Common.Utils;
using Alvetro.Common.MGeometry;
using SelroNor;
using static SelroNor.AutoControl;
using Alvetro.Utils;
using CaltaTec;
using NaviModel.Commands;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace NaviModel
{
    public class Chart : ENMSelectable, IManipulatable
    {
        /// <summary>
        /// This is in metres and is multiplied by 100 wherever it becomes a z coordinate in
        /// centimetres. getPolylineCollection is the exception and uses it as metres.
        /// </summary>
        public double m_dDepth_m = 0.0;
        /// <summary>
        /// Holds the centre x/y, width, height and angle in degrees, all in centimetres except the
        /// angle.
        /// </summary>
        public ERect m_Rectangle;
        /// <summary>
        /// Non-null only while edit mode is on. onEdit creates it and toggles it off again, and
        /// SetSelected(false) also drops it.
        /// </summary>
        public Manipulator manipulator;

        #region Properties

        /// <summary>
        /// These properties show the centimetre rectangle in metres. For example, setting Easting
        /// to 1234.5 stores 123450.
        /// </summary>
        public double Easting { get { return m_Rectangle.x * 0.01; } set { m_Rectangle.x = value * 100.0; } }
        public double Northing { get { return m_Rectangle.y * 0.01; } set { m_Rectangle.y = value * 100.0; } }
        public double Width { get { return m_Rectangle.w_cm * 0.01; } set { m_Rectangle.w_cm = value * 100.0; } }
        public double Height { get { return m_Rectangle.h_cm * 0.01; } set { m_Rectangle.h_cm = value * 100.0; } }
        public double Angle { get { return m_Rectangle.angle_deg; } set { m_Rectangle.angle_deg = value; } }

        public System.Drawing.Color chartColor = System.Drawing.Color.White;
        /// <summary>
        /// This is the export cell size in centimetres. It feeds resx, resy and the grid's CellSize
        /// entry.
        /// </summary>
        public int m_nCellSize_cm = 20;
        #endregion

        /// <summary>
        /// The arguments are handed to ERect unchanged. onSubdivideIntoChartGrid passes centimetre
        /// values here.
        /// </summary>
        public Chart(double e, double n, double w, double h, double heading, string name)
        {
            EModel.Name = name;
            m_Rectangle = new ERect(new EVector2D(e, n), w, h, heading);
        }

        /// <summary>
        /// The chart is centred on the box and sized to its extents. A cellsize below 1 makes
        /// calcCellSize derive one from the box.
        /// </summary>
        public Chart(EBoundingBox bb, string sName, double dRotation, int cellsize)
        {
            EModel.Name = sName;
            var bbCenterX = bb.Center.x;
            var bbCenterY = bb.Center.y;
            var dx = bb.dx;
            var dy = bb.dy;
            
            if (cellsize < 1)
                m_nCellSize_cm = calcCellSize(bb);
            else
                m_nCellSize_cm = cellsize;

            m_Rectangle = new ERect(new EVector2D(bbCenterX, bbCenterY), dx, dy, dRotation);
        }

        /// <summary>
        /// This is the pixel count across, truncated. For example, a width of 10000 cm with 20 cm
        /// cells gives 500.
        /// </summary>
        public int resx { get { return (int)((m_Rectangle.w_cm / m_nCellSize_cm)); } }
        public int resy { get { return (int)((m_Rectangle.h_cm / m_nCellSize_cm)); } }
        public string ImageSize { get { return resx.ToString() + " x " + resy.ToString(); } }

        public bool Visible { get { return m_bVisible; } set { m_bVisible = value; } }

        public static string s_GetTypeName() { return "ChartBox"; }
        public override string GetTypeName() { return s_GetTypeName(); }

        /// <summary>
        /// Samples the survey on a 10x10 grid that starts at the upper-left corner and steps a
        /// tenth of each edge, so the right and bottom edges themselves are never sampled. It keeps
        /// samples that aren't int.MinValue and sets the depth to the median, scaled by 0.01. With
        /// 37 valid samples the sorted index is 18. With none, the depth stays as it was.
        /// </summary>
        public void Drape()
        {
            var survey = this.GetDataModel().GetSurvey();
            if (survey != null)
            {
                var vRight = m_Rectangle.UpperRight - m_Rectangle.UpperLeft;
                var vDown = m_Rectangle.LowerLeft - m_Rectangle.UpperLeft;

                vRight /= 10;
                vDown /= 10;

                List<int> depths = new List<int>();
                for (int y = 0; y < 10; y++)
                {
                    for (int x = 0; x < 10; x++)
                    {
                        var pos = m_Rectangle.UpperLeft + vRight * x + vDown * y;
                        double zd = survey.GetFastZ(pos.x, pos.y);
                        int z = (int)zd;
                        if (z != int.MinValue)
                        {
                            depths.Add(z);
                        }
                    }
                }
                depths.Sort();
                if (depths.Count > 0)
                {
                    // For an even count this takes the upper of the two middle values.
                    m_dDepth_m = depths[depths.Count / 2] * 0.01;
                }
            }

        }

        /// <summary>
        /// The manipulator's temporary transforms are applied inside the pushed matrix, so a drag
        /// in progress is previewed without changing m_Rectangle. The colour attribute is pushed so
        /// chartColor does not leak into later drawing.
        /// </summary>
        public override void DrawGL(GLParameters Glp)
        {
            eGl.PushMatrix();
            if (manipulator != null)
                manipulator.ApplyTempTransformations();

            eGl.PushAttributes(eGl.AttributeMask.CurrentBit);

            eGl.glColor(chartColor);
            drawRect(Glp);

            eGl.PopAttributes();
            eGl.PopMatrix();

        }

        /// <summary>
        /// The name is drawn in the transparent pass so that drawChartName can switch off depth
        /// testing for the text.
        /// </summary>
        public override void DrawTransparentGL(GLParameters Glp)
        {
            drawChartName(Glp);
        }

        private void drawChartName(GLParameters Glp)
        {
            var targetpos = Glp.Camera.TargetENZ_cm;

            var size3d = m_Rectangle.h_cm;
            EVector3D pos3d = new EVector3D();
            pos3d.x = m_Rectangle.x;
            pos3d.y = m_Rectangle.y;
            pos3d.z = m_dDepth_m;

            // The label shows only when the chart or its parent is selected and the rectangle's
            // height projects to between 30 and 800 pixels.
            var psized = Glp.Camera.ScreenSize_px(size3d, pos3d);
            var isSelected = IsSelected((ENMSelectable)this) || IsSelected(m_Parent as ENMSelectable);
            var isVisible = 30 < psized && psized < 800;

            if (isSelected && isVisible)
            {
                eGl.PushMatrix();
                eGl.PushAttributes(eGl.AttributeMask.EnableBit);
                eGl.DisableDepthTest();
                // Geometry is drawn relative to the camera target, so the label is placed at the
                // chart centre minus that target.
                eGl.glTranslate((m_Rectangle.x - targetpos.x), (m_Rectangle.y - targetpos.y), (m_dDepth_m * 100.0 - targetpos.z));
                Glp.DrawString(GetLabel(), 1, 1);
                eGl.PopAttributes();
                eGl.PopMatrix();
            }
        }

        /// <summary>
        /// The box covers the four corners and is flat at the chart depth in centimetres.
        /// </summary>
        public override EBoundingBox GetBoundingBox()
        {
            EBoundingBox bb = new EBoundingBox();
            foreach (var p in m_Rectangle.m_Corners)
                bb.AddXY(p.x, p.y);

            bb.zmin = m_dDepth_m * 100.0;
            bb.zmax = m_dDepth_m * 100.0;

            return bb;
        }

        /// <summary>
        /// The order of these items must match the index checks in OnContextMenuCommand.
        /// </summary>
        public override void GetContextMenuItems(System.Windows.Forms.ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            addItem("Edit", "Y", null, items);
            items.Add("Geotiff from screenshots...");
            items.Add("Subdivide into chart grid...");
            if (items.Count > 0)
                items.Add(new System.Windows.Forms.ToolStripSeparator());
        }

        /// <summary>
        /// The base handles its own items and returns the index shifted past them. Each check here
        /// then tests for zero and decrements. If the base returns 1, Edit is skipped, the geotiff
        /// export runs, and -2 is returned; in every case the returned value is 3 lower than what
        /// the base returned.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex = base.OnContextMenuCommand(nIndex);

            if (nIndex-- == 0)
                onEdit();

            if (nIndex-- == 0)
                onGeotiffFromScreenshots();

            if (nIndex-- == 0)
                onSubdivideIntoChartGrid(Label);

            return nIndex;
        }
        /// <summary>
        /// Toggles edit mode. Turning it on creates a manipulator with only the Z transform tool
        /// enabled.
        /// </summary>
        private void onEdit()
        {
            if (manipulator != null)
            {
                manipulator.Disable();
                manipulator = null;
            }
            else
            {
                manipulator = new Manipulator(this, true);
                manipulator.EnableTools(Manipulator.TransformType.Z);
                manipulator.Enable();
            }
        }

        /// <summary>
        /// The chart's own cell size is used unless the survey database supplies one, which is
        /// converted from centimetres to metres. The dialog sees a box spanning 0..width and
        /// 0..height. It returns null when the user cancels.
        /// </summary>
        private CellSizeSettings getSettingsFromUser(string task)
        {
            var cellSize_meter = m_nCellSize_cm / 100.0;
            var db = GetDataModel().getDbSurvey(null);
            if (db != null)
                cellSize_meter = db.GetCellsize() / 100.0;

            var bb = new EBoundingBox();
            bb.Add(0.0, 0.0, 0.0);
            bb.Add(m_Rectangle.w_cm, m_Rectangle.h_cm, 0.0);
            var settings = new CellSizeSettings(bb);
            settings.cellSize = cellSize_meter;

            AutoForm acf = new AutoForm(settings, task, 300, resizeable: true, pixelMaxHeight: 600);
            if (!acf.ShowDialog(GlobalSingleton.MF)) return null;

            return settings;
        }

        public override void GetTreeNodeInfo(SelroNor.TreeNodeInfo tni)
        {
            base.GetTreeNodeInfo(tni);
            tni.status_bulps.Add(new SelroNor.ColorWidget(this.chartColor));
        }

        /// <summary>
        /// After the feature and 2D checks and the settings dialog, this describes one image
        /// covering the chart in a timestamped temp PNG. It then hides the chart and its
        /// manipulator so they don't appear in the screenshots, and onDone runs when capture
        /// finishes.
        /// </summary>
        private void onGeotiffFromScreenshots()
        {
            string task = "Geotiff from screenshots";
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.ExportShadedRelief)) return;
            if (!GeotiffFromScreenshots.Ensure2D(task)) return;

            var settings = getSettingsFromUser(task);
            if (settings == null) return;

            string fn = System.IO.Path.Combine(EUtil.getTempFolder(), "GT_" + DateTime.Now.ToStringGG() + ".png");

            GeotiffFromScreenshots.ImageSettings iii = new GeotiffFromScreenshots.ImageSettings();
            iii.center_cm = GetCenterPositionENZ_cm();
            iii.w_cm = m_Rectangle.w_cm;
            iii.h_cm = m_Rectangle.h_cm;
            // The angle is negated here, and onDone negates it again for the world file, so the
            // world file receives the chart's own angle.
            iii.angle_deg = -m_Rectangle.angle_deg;
            iii.cellSize_cm = settings.cellSize * 100.0;
            iii.fn = fn;

            var l = new List<GeotiffFromScreenshots.ImageSettings>();
            l.Add(iii);

            // The manipulator is disabled but the field is kept.
            if (manipulator != null)
                manipulator.Disable();
            m_bVisible = false;
            GeotiffFromScreenshots gts = new GeotiffFromScreenshots();
            gts.start(settings.BgMode, l, () => onDone(iii));
        }

        /// <summary>
        /// Makes the chart visible again and asks for a target path. It re-saves the temp image in
        /// the format of the chosen extension and writes a world file with the centre in metres,
        /// the cell size and the image dimensions. The temp files are deleted whether or not saving
        /// succeeded.
        /// </summary>
        private void onDone(GeotiffFromScreenshots.ImageSettings isettings)
        {
            m_bVisible = true;
            string path = EFile.saveFileDialog(EUtil.getSaveDialogImageFilters(Recent.getString("imagetype", ".png")), @"c:\temp\", "geotiffssavepath");
            string message = null;
            if (path != null)
            {
                // The chosen extension becomes the default filter for the next save dialog.
                Recent.setString("imagetype", System.IO.Path.GetExtension(path));
                try
                {
                    System.Drawing.Bitmap img = System.Drawing.Image.FromFile(isettings.fn) as System.Drawing.Bitmap;
                    img.Save(path, EUtil.getImageFormat(path));
                    new WorldFileWriter().writeWorldFile(path, isettings.center_cm.to2D() * 0.01, -isettings.angle_deg, isettings.cellSize_cm, img.Width, img.Height);
                    img.Dispose();
                }
                catch (Exception)
                {
                    message = "Couldn't save image to " + path;
                }
            }
            deleteTempFile(isettings.fn);

            if (message != null)
                EMessageBox.ShowError(message, "Error saving image");
            else
                EUtil.showFileReadyMessage(path, "Geotiff ready");
        }

        /// <summary>
        /// Removes the temp PNG and its .pgw sidecar. Any failure is ignored, so a missing file
        /// does not interrupt onDone.
        /// </summary>
        private void deleteTempFile(string fn)
        {
            try
            {
                System.IO.File.Delete(fn);
                System.IO.File.Delete(System.IO.Path.ChangeExtension(fn, ".pgw"));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Entries bind to members by name. CellSize uses factor 0.01 to show centimetres as
        /// metres, while Width and the other properties are already in metres.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            dgc.addCategory("Chart");
            dgc.addDouble("Angle", "Angle", "deg", 1.0, "Angle of the chart in degree");
            dgc.addDoubleWithXYUnit("Width", "Width", 1.0, "Width of the chart in meter");
            dgc.addDoubleWithXYUnit("Height", "Height", 1.0, "Height of the chart in meter");
            dgc.addDoubleWithXYUnit("Easting", "Easting", 1.0, "Easting of center point");
            dgc.addDoubleWithXYUnit("Northing", "Northing", 1.0, "Northing of center point");

            dgc.addCategory("Misc");
            dgc.addColor("Color", nameof(chartColor), "Color of chart as drawn in the 3D view. You can use color to assign some kind of status to the chart area.");
            dgc.addDoubleWithXYUnit("CellSize", nameof(m_nCellSize_cm), 0.01, "Cell size to use for this chart when exporting.");           
            dgc.addDoubleWithXYUnit("Depth", nameof(m_dDepth_m), 1.0, "Depth at where the chart is drawn.");
            dgc.add("Image size", nameof(ImageSize)).setReadOnly(true).setDescription("Resolution of resulting image. Depends on cellsize, width and height of this chart.");
        }

        /// <summary>
        /// Lets one property edit apply to all charts under the parent. charts is null when the
        /// parent is null.
        /// </summary>
        public static void GetMultiProperties(dynamicGridContent dgc, ENMSelectable parent)
        {
            var charts = parent?.getSelectables<Chart>()?.Cast<ENMSelectable>();
            MultiPropertyBuilder.add(dgc, nameof(Angle), charts);
            MultiPropertyBuilder.add(dgc, nameof(Width), charts);
            MultiPropertyBuilder.add(dgc, nameof(Height), charts);
            MultiPropertyBuilder.add(dgc, nameof(m_dDepth_m), charts);
            MultiPropertyBuilder.add(dgc, nameof(m_nCellSize_cm), charts);
        }

        /// <summary>
        /// Manipulator handles get first chance at the mouse before the chart's own edge hit is
        /// added.
        /// </summary>
        public override void collectMouseTouch(GLParameters glp, List<TouchedObject> v)
        {
            if (manipulator != null && manipulator.IsEnabled)
            {
                manipulator.collectMouseTouch(glp, v);
            }

            var vTouchedRectPos = getRectTouch(glp); if (vTouchedRectPos == null) return;
            v.Add(new TouchedObject(vTouchedRectPos, this, null));
        }

        /// <summary>
        /// Intersects each rectangle edge, at chart depth, with the mouse ray. distL between 0 and
        /// 1 keeps the point on the edge segment, and distR of 0 or more keeps it in front of the
        /// ray source. A hit counts when the two closest points are within 5 screen pixels,
        /// converted to centimetres at that spot. The first edge that qualifies is returned, not
        /// the nearest.
        /// </summary>
        private EVector3D getRectTouch(GLParameters glp)
        {
            EVector3D A = glp.Camera.MouseRaySource;
            EVector3D B = glp.Camera.MouseRaySource + glp.Camera.MouseRayDirection;
            EVector3D p31 = null;
            EVector3D checkResult = null;

            for (int i = 0; i < this.m_Rectangle.m_Corners.Length; i++)
            {
                int nc1 = i;
                // The modulo wraps the last corner back to the first, which closes the loop.
                int nc2 = (i + 1) % 4;
                var p1 = new EVector3D(this.m_Rectangle.m_Corners[nc1], this.m_dDepth_m * 100.0);
                var p2 = new EVector3D(this.m_Rectangle.m_Corners[nc2], this.m_dDepth_m * 100.0);
                var inter = Geometry.CalculateLineLineIntersection(p1, p2, A, B, out checkResult, out p31, out double distL, out double distR);
                
                if (!inter || distL < 0 || distR < 0 || distL > 1 || checkResult == null || p31 == null) continue; 
                double pixelSize = glp.Camera.LogicSizeFast_cm(5, checkResult);
                if (checkResult.SquaredDistance(p31) < pixelSize*pixelSize)
                    return checkResult;
            }
            return null;
        }

        /// <summary>
        /// Exports only when a survey and a parent ChartSeries exist and the series' settings
        /// dialog is confirmed. The export is always queued.
        /// </summary>
        public void onExportBoundary()
        {
            var sur = GetDataModel().getSurvey("Export Chart");
            if (sur == null)
                return;
            var chartSeries = this.getParent<ChartSeries>();
            if (chartSeries == null)
                return;
            var settings = chartSeries.GetExportSettingsFromUser();
            if (settings == null)
                return;
            StartExport(settings, sur, true, null);
        }

        /// <summary>
        /// When bThreaded is true, the command is queued on the command manager. Otherwise it runs
        /// immediately on the calling thread with np for progress. bOnlyForDisplay is false, so
        /// cmd_CommandCompleted adds nothing to the project for these exports.
        /// </summary>
        public void StartExport(ChartExportCommand.Settings settings, BaseSurvey sur, bool bThreaded, Alvetro.Common.MGeometry.ProgressScope np)
        {
            var exportCommand = new ChartExportCommand(m_Rectangle, EModel.Name, getCellSize_cm(settings, sur), sur, settings, GetDataModel());
            exportCommand.bOnlyForDisplay = false;
            exportCommand.CommandCompleted += cmd_CommandCompleted;
            if (bThreaded)
            {
                GlobalSingleton.CmdManager.AddCommand(exportCommand);
            }
            else
            {
                exportCommand.exportNow(np);
            }
        }

        /// <summary>
        /// "Custom" rounds metres to centimetres, so 0.255 becomes 26. "DTM" takes the survey's
        /// cell size, and any other mode uses the chart's own size.
        /// </summary>
        private int getCellSize_cm(ChartExportCommand.Settings settings, BaseSurvey sur)
        {
            if (settings.cellsizemode == "Custom")
                return (int)Math.Round(settings.customcellsize_m * 100.0);
            if (settings.cellsizemode == "DTM")
                return sur.GetCellsize();
            return m_nCellSize_cm;
        }

        /// <summary>
        /// The dialog model has a 2x2 default grid and an overlap in metres.
        /// </summary>
        private class SubdivideSettings : AutoForm.Host
        {
            public int cols = 2;
            public int rows = 2;
            public double overlap_m;

            public void ExposeGui(Handler v)
            {
                v.Int("Columns", ref cols);
                v.Int("Rows", ref rows);
                v.DoubleWithXYUnit("Overlap", ref overlap_m);
            }
        }

        /// <summary>
        /// Splits the chart into rows x cols children with the same angle, depth and cell size.
        /// left and top are the offsets of the first child centre from this chart's centre. For
        /// example, a width of 1000 cm with 4 columns gives cw 250 and left -375, so centres fall
        /// at -375, -125, 125 and 375. Overlap is added to each child's full width and height. The
        /// dialog is shown before the ChartSeries check, so without a parent series nothing is
        /// created.
        /// </summary>
        private void onSubdivideIntoChartGrid(string parentChartName)
        {
            Chart.SubdivideSettings settings = new Chart.SubdivideSettings();
            AutoForm acf = new AutoForm(settings, "Subdivide Chart", 300, resizeable: false, pixelMaxHeight: 600);
            if (!acf.ShowDialog(GlobalSingleton.MF))
                return;

            double cw = m_Rectangle.w_cm / settings.cols;
            double ch = m_Rectangle.h_cm / settings.rows;

            EVector2D right = new EVector2D(1, 0);
            right.rotateDEG(m_Rectangle.angle_deg);
            EVector2D down = right.hat();

            double left = -(settings.cols-1) * cw / 2;
            double top = -(settings.rows-1) * ch / 2;
            var originPoint = m_Rectangle.center_cm;

            var cs = this.getParent<ChartSeries>();
            if (cs == null)
                return;

            for (int ry = 0; ry < settings.rows; ry++)
            {
                for (int rx = 0; rx < settings.cols; rx++)
                {
                    var cpos = originPoint + right * (left + rx * cw) + down * (top + ry * ch);

                    // Children are named row-then-column, so a parent "A" yields "A_1-2", and an
                    // empty name yields "1-2".
                    var c = new Chart(cpos.x, cpos.y, cw + settings.overlap_m*100.0, ch + settings.overlap_m * 100.0, m_Rectangle.angle_deg, GetParentChartName(parentChartName) + (ry + 1).ToString() + "-" + (rx + 1).ToString());
                    c.m_dDepth_m = this.m_dDepth_m;
                    c.m_nCellSize_cm = this.m_nCellSize_cm;
                    // Children are added without logging, and the series is refreshed once after
                    // the loop.
                    cs.AddChildNoLog(c);
                }
            }
            cs.Refresh();
        }

        private static string GetParentChartName(string chartName)
        {
            // A name that is empty after trimming is returned with no "_" suffix.
            string letter = chartName.Trim();
            if (string.IsNullOrEmpty(letter))
                return letter;
            return letter + "_";
        }

        /// <summary>
        /// Aims for about 1500 cells along the larger box side, snapped by FindNiceStep and clamped
        /// to at least 1.
        /// </summary>
        private int calcCellSize(EBoundingBox bb)
        {
            var size = (int)Geometry.FindNiceStep(Math.Max(bb.dx, bb.dy) / 1500, 1);
            if (size < 1) size = 1;
            return size;
        }

        /// <summary>
        /// May be raised on a worker thread, so it re-posts itself to the UI thread first. The
        /// point cloud is built from the metre plot scaled by 100. When both the cloud and the
        /// contours exist, the cloud wins. Results are added to the project only for display-only
        /// commands.
        /// </summary>
        private void cmd_CommandCompleted(Alvetro.Utils.Command cmd, object ob)
        {
            if (GlobalSingleton.MF.InvokeRequired)
            {
                GlobalSingleton.MF.BeginInvoke(new Alvetro.Utils.CommandEventHandler(cmd_CommandCompleted), cmd, ob);
                return;
            }

            ChartExportCommand exportCommand = (ChartExportCommand)cmd;
            ENMSelectable chartDataModel = null;
            var nmc = exportCommand.m_NMContours;
            var npc = exportCommand.m_NMBathyPlot_m != null ? new NaviModel.Pointcloud.Memory.MemoryPointCloud(exportCommand.m_NMBathyPlot_m.scale(100.0), false, false) : null;
            if (nmc != null)
            {
                chartDataModel = nmc;
            }
            if (npc != null)
            {
                chartDataModel = npc;
            }

            if (exportCommand.bOnlyForDisplay && chartDataModel != null)
            {
                chartDataModel.addToProject();
                this.Select(nmc);
            }
        }

        /// <summary>
        /// For the capabilities query, the chart reports itself as a boundary. For the polyline
        /// request, it returns its corners in metres at the depth in metres, with the first point
        /// repeated to close the ring.
        /// </summary>
        public override bool getPolylineCollection(PolylineCollectionParameters pcp)
        {
            if (pcp.t == PolylineCollectionParameters.polylineTask.collectCapabilities)
            {
                pcp.isBoundary = true;
                return true;
            }

           else if (pcp.t == PolylineCollectionParameters.polylineTask.getPolylines)
            {
                EVector2D[] evec = m_Rectangle.m_Corners;
                List<EVector3D> pts = new List<EVector3D>(evec.Length);
                foreach (EVector2D v in evec)
                {
                    pts.Add(new EVector3D(v.x * 0.01, v.y * 0.01, this.m_dDepth_m));
                }
                pts.Add(new EVector3D(pts[0]));
                pcp.addLine(this, pts, this.GetLabel());
                return true;
            }

            return false;
        }

        /// <summary>
        /// Draws around the chart centre relative to the camera target, rotated by Angle about z.
        /// It adds a chevron at the top edge midpoint, sized to half the smaller half-extent, to
        /// mark the chart's orientation.
        /// </summary>
        private void drawRect(GLParameters Glp)
        {
            eGl.LineWidth(getCurrentLineWidth(this));
            var targetpos = Glp.Camera.TargetENZ_cm;

            eGl.PushMatrix();
            eGl.glTranslate((m_Rectangle.x - targetpos.x), (m_Rectangle.y - targetpos.y), (m_dDepth_m * 100.0 - targetpos.z));

            eGl.Rotate(this.Angle, 0, 0, 1);

            var hw = m_Rectangle.w_cm * 0.5;
            var hh = m_Rectangle.h_cm * 0.5;

            eGl.BeginLineLoop();
            eGl.glVertex(-hw, hh, 0);
            eGl.glVertex(hw, hh, 0);
            eGl.glVertex(hw, -hh, 0);
            eGl.glVertex(-hw, -hh, 0);
            eGl.End();

            var arrowSize = Math.Min(hw, hh) * 0.5;

            eGl.PushMatrix();
            eGl.glTranslate(0, hh, 0);
            eGl.BeginLineStrip();
            eGl.glVertex(-arrowSize, -arrowSize, 0);
            eGl.glVertex(0, 0, 0);
            eGl.glVertex(arrowSize, -arrowSize, 0);
            eGl.End();
            eGl.PopMatrix();

            eGl.PopMatrix();
        }

        /// <summary>
        /// Deselecting ends edit mode by discarding the manipulator.
        /// </summary>
        public override void SetSelected(bool bSelected)
        {
            if (!bSelected && manipulator != null)
            {
                manipulator.Disable();
                manipulator = null;
            }
        }

        /// <summary>
        /// Y toggles edit mode, matching the shortcut shown on the Edit menu item.
        /// </summary>
        public override bool OnKeyDown(System.Windows.Forms.KeyEventArgs e)
        {
            if (base.OnKeyDown(e))
                return true;

            if (e.KeyCode == System.Windows.Forms.Keys.Y)
            {
                onEdit();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only rotation about Z changes the chart, and other axes are ignored.
        /// </summary>
        public void ApplyRotation(double angle, Manipulator.Axis axis)
        {
            if (axis == Manipulator.Axis.Z)
            {
                this.Angle += angle;
            }
        }

        /// <summary>
        /// The translation is in centimetres, so z is converted before being added to the depth in
        /// metres.
        /// </summary>
        public void ApplyTransformation(EVector3D translation)
        {
            m_Rectangle.x += translation.x;
            m_Rectangle.y += translation.y;
            this.m_dDepth_m += translation.z / 100.0;
        }

        /// <summary>
        /// The manipulator is anchored at the centre and depth, both in centimetres.
        /// </summary>
        public EVector3D GetManipulatorPosition()
        {
            return (new EVector3D(m_Rectangle.center_cm, this.m_dDepth_m * 100.0));
        }
    }
}
