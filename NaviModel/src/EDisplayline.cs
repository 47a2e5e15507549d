/*
 * Loads, edits, draws and saves display lines: sets of 2D polylines read from a text format where
 * each line holds x, y and a command number. Load parses a file into centimetre polylines and a
 * bounding box, and prepareDepths then drapes them onto the terrain or moves them to a fixed
 * depth. The polyline-collection protocol hands the lines to shared editing tools in metres and
 * takes edits back into centimetres. DrawGL records the lines once into a play list relative to
 * the bounding-box centre and replays it each frame. Static helpers write the same format, and the
 * outline dialog saves a boundary in a local frame built from two waypoints.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Globalization;

using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using SelroNor;
using CaltaTec;
using Alvetro.Common.Utils;
using Alvetro.Common.PointCloud;
using Alvetro.Common.DTM;

namespace NaviModel
{
    public class EDisplayline : ETopping
    {
        /// <summary>
        /// When true, prepareDepths drapes the lines onto the terrain at drapedDistanceAbove_m;
        /// when false they sit at m_dDepth_cm.
        /// </summary>
        private bool draped=true;
        private double drapedDistanceAbove_m=0.1;
        /// <summary>
        /// Fixed depth in centimetres, used only when not draped; prepareDepths converts it to
        /// metres.
        /// </summary>
        private double m_dDepth_cm;

        #region Drawing properties
        /// <summary>
        /// When set, DrawList and DrawGL use m_cColor and m_fLineWidth instead of each polyline's
        /// own LineSetup.
        /// </summary>
        bool m_bOverwriteDisSettings;
        Color m_cColor = Color.Black;
        float m_fLineWidth = 1;
        #endregion
         
        #region class Polyline + LineSetup

        /// <summary>
        /// Drawing state read from command lines in a file. Load keeps one instance and changes it
        /// as commands arrive, so it applies to every polyline started after the change.
        /// </summary>
        public class LineSetup
        {
            public bool bClosed;
            public int nStyle, nColor, nWidth;

        };

        public class Polyline : List<EVector3D>
        {
            public LineSetup m_LS = new LineSetup();

            /// <summary>
            /// Copies the setup field by field, so later changes Load makes to its shared LineSetup
            /// do not affect polylines already created.
            /// </summary>
            public Polyline(LineSetup p)
            {
                m_LS.bClosed = p.bClosed;
                m_LS.nColor = p.nColor;
                m_LS.nStyle = p.nStyle;
                m_LS.nWidth = p.nWidth;
            }
        };
        /// <summary>
        /// All polylines of this object, with vertex coordinates in centimetres (file metres ×
        /// 100).
        /// </summary>
        List<Polyline> m_vPolylines = new List<Polyline>();

        #endregion
         
        #region Appearance
        public static string s_GetTypeName() { return "DISPLAYLINE"; }
        public override string GetTypeName() { return s_GetTypeName(); }
        public override string ToString() { return EModel.Name; }
        #endregion

        #region Output
        /// <summary>
        /// Dialog model for SaveOutline: the boundary to export, two waypoints that define the
        /// local axes, and the output file name.
        /// </summary>
        class OutlineSettings : SelroNor.AutoForm.Host
        {
            public ENMSelectable boundary;
            public Waypoint p0;
            public Waypoint p1;
            public string name;

            /// <summary>
            /// Each "..." button opens the matching object selector and writes the choice back into
            /// the field through ref; the text shows the current selection's label.
            /// </summary>
            public void ExposeGui(SelroNor.AutoControl.Handler v)
            {
                v.StringButtonsReadOnly("Outline", new string[] { "..." }, () => ObjectSelector.getLabel(boundary), (int i) => { ObjectSelector.selectBoundary(ref boundary); });
                v.StringButtonsReadOnly("Pivot", new string[] { "..." }, () => ObjectSelector.getLabel(p0), (int i) => { ObjectSelector.select<Waypoint>(ref p0); });
                v.StringButtonsReadOnly("Next Pivot", new string[] { "..." }, () => ObjectSelector.getLabel(p1), (int i) => { ObjectSelector.select<Waypoint>(ref p1); });
                v.String("Name", ref name);
            }
        };

        /// <summary>
        /// Opens the outline dialog; the work happens in onSaveOutlineOkClick once the user
        /// confirms.
        /// </summary>
        public static void SaveOutline()
        {
            SelroNor.AutoForm form = new AutoForm(new OutlineSettings(), "Save Outline");
           
            form.Show(GlobalSingleton.MF, onSaveOutlineOkClick);
        }
        /// <summary>
        /// Expresses each boundary vertex in a 2D frame with its origin at p0 and first axis
        /// pointing toward p1, then writes the result as a .dis file under the program data
        /// "Outlines" folder, named after the dialog's Name field.
        /// </summary>
        static private void onSaveOutlineOkClick(AutoForm.Host h)
        {
            var p = h as OutlineSettings;
            // All three selections are needed: the boundary supplies the points and both waypoints
            // define the frame.
            if (p.boundary == null || p.p0 == null || p.p1 == null)
            {
                EMessageBox.ShowError("Please fill all fields", "Save Outline");
                return;
            }

            PolylineCollectionParameters boundaryPo = p.boundary.getPolylines();

            List<List<EVector3D>> vv_m = new List<List<EVector3D>>();

            // Waypoint centres come in centimetres; × 0.01 puts them in the same metre units as
            // the boundary polylines.
            EVector3D origin_m = p.p0.GetCenterPositionENZ_cm() * 0.01;
            EVector3D other_m = p.p1.GetCenterPositionENZ_cm() * 0.01;
            // Z is zeroed on both points so the frame is horizontal and the axis lies in the map
            // plane.
            origin_m.z = 0;
            other_m.z = 0;


            EVector3D e1 = other_m - origin_m;
            e1.normalize(1 / origin_m.Distance(other_m));
            EVector3D e2 = e1.hat();

            foreach (List<EVector3D> polyline in boundaryPo.vv_m)
            {
                List<EVector3D> copy = new List<EVector3D>();

                foreach (EVector3D w in polyline)
                {
                    
                    // Example: origin (100, 50), e1 = (1, 0), and if e2 is (0, 1), the point (103,
                    // 54) gives u = (3, 4), so the stored point is (3, 4, 0).
                    EVector3D u = w - origin_m;
                    double ux = e1.dot(u);
                    double uy = e2.dot(u);
                    
                    copy.Add(new EVector3D(ux, uy ,0));
                }
                vv_m.Add(copy);
            }
            string file = EUtil.GetProgramDataFolder() + "\\Outlines";
            Directory.CreateDirectory(file);
            string fn = file + "\\" + p.name + ".dis";
            // Coordinates are already metres, so the resolution factor is 1.0.
            EDisplayline.saveAs(vv_m, fn, 1.0);
            EUtil.showFileReadyMessage(fn);   
        }
        #endregion Output

        #region Behavior
        /// <summary>
        /// Fields are bound by name, so these strings must match the field names exactly. Only one
        /// depth property is shown, chosen by draped, and the custom colour and width are read-only
        /// until the override flag is set.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addCategory("Displayline");
            dgc.addBool("Draped", "draped","Toggle if this object is draped to the seafloor. No to select a depth at which it is displayed.");
            if (draped)
                dgc.addDoubleWithXYUnit("Distance Above Terrain", "drapedDistanceAbove_m",1.0, "Object is draped to this much over the seafloor.");
            else
                dgc.addDoubleWithZUnit("Depth", "m_dDepth_cm",0.01, "Offset to apply in the z direction when drawing. If the displayline is draped, this value should probably be 0. If your displayline is flat, this is where you define the depth at which the drawing is placed.");

            dgc.addCategory("Custom visualization");
            dgc.addBool("Overwrite .dis settings", "m_bOverwriteDisSettings", "Toggle custom visualization settings on/off. Use parameters below, instead of parameters of the displayline itself.");
            dgc.addColor("Color", "m_cColor","Color to use if custom visuzlization settings are used.").setReadOnly(!m_bOverwriteDisSettings) ;
            dgc.addFloat("Line width", "m_fLineWidth", "pixels", 1, "Line width to use when using custom visualization settings.").setReadOnly(!m_bOverwriteDisSettings);

        }
        /// <summary>
        /// Any property edit may change draped, the drape distance or the depth, so positions are
        /// recomputed after every change.
        /// </summary>
        public override void OnPropertyChanged(ref int index)
        {
            base.OnPropertyChanged(ref index);
            prepareDepths();
        }

        /// <summary>
        /// Tracks the appearance values DrawGL last recorded with; clearing it resets that state so
        /// the play list is re-recorded.
        /// </summary>
        DirtyCheck dc = new DirtyCheck();
        /// <summary>
        /// Puts the lines at their display heights. Draped lines are sent to the terrain drape at
        /// the configured distance; waitForCompletion is passed on to that call. Flat lines move to
        /// m_dDepth_cm converted to metres, e.g. 1500 cm gives 15 m.
        /// </summary>
        public void prepareDepths(bool waitForCompletion = false)
        {
            dc.clear();
            if (draped)
            {
                PolylineCollectionParameters.doDrapeToTerrain(getPolylines(), drapedDistanceAbove_m, waitForCompletion);//PV15-807 force drape display line to seafloor
            }
            else
            {
                var pc = getPolylineCapabilities();
                pc.onMoveToFixedDepth(m_dDepth_cm * 0.01);
            }
            Refresh(this);
        }
        #endregion

        #region Properties
        protected override string GetSaveFolderName() { return ProjectTree.DisplayLinesManager.savefolder; }
        public override string GetFileExtension()  { return ProjectTree.DisplayLinesManager.fileExtension; }
        public override string GetFileName() { return Path.GetFileNameWithoutExtension(EModel.Name); }
        #endregion

        #region Operations
        public override void addToProject()
        {
            GlobalSingleton.DataModel.GetDisplayLinesManager(true).AddChild(this);
            Select(this);
        }
        protected override void Save()
        { }
        /// <summary>
        /// Keys and defaults must stay stable for saved projects to load. The line-width default
        /// here is 0, which DrawGL treats as 1 pixel.
        /// </summary>
        public override void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeBool(ref this.draped, "Draped",true);
            ser.SerializeDouble(ref this.drapedDistanceAbove_m, "DrapedDistance", 0.1);

            ser.SerializeDouble(ref this.m_dDepth_cm, "Depth",0d);
            ser.SerializeBool(ref this.m_bOverwriteDisSettings, "OverwriteDisSettings",false);
            ser.SerializeColor(ref this.m_cColor, "Color", Color.Black);
            ser.SerializeFloat(ref this.m_fLineWidth, "LineWidth", 0);
        }
        /// <summary>
        /// Depths depend on terrain, so they are recomputed when a project loads and when the drop
        /// includes this object's own file.
        /// </summary>
        public override void Notify(ENMSelectable.NotificationType nEvent, object o)
        {
            switch (nEvent)
            {
                case ENMSelectable.NotificationType.OnNewProjectLoaded:
                    prepareDepths();
                    break;

                case ENMSelectable.NotificationType.FilesDropped:
                    {

                        // Each guard ends the handler quietly on a missing or empty drop.
                        if (null == o) return;
                        EDropInfo dropFiles = o as EDropInfo;
                        if (null == dropFiles) return;
                        if (null == dropFiles.vFiles) return;
                        if (0 == dropFiles.vFiles.Length) return;
                        var droppedFiles = new List<string>(dropFiles.vFiles);
                        if (droppedFiles.Contains(selFileInfo.filepath))
                        {
                            prepareDepths();
                        }
                    }
                    break;
            }

        }

        #endregion

        public IReadOnlyCollection<Polyline> Polylines { get { return m_vPolylines.AsReadOnly(); } }
        public Color Color { get { return m_cColor; } }
        public bool OverwriteDisSettings { get { return m_bOverwriteDisSettings; } }

        /// <summary>
        /// Each polyline becomes one loop of the polygon, still in centimetres.
        /// </summary>
        public EPolygon2D GetPolyLine()
        {
            EPolygon2D polygonOut = new EPolygon2D();

            foreach (Polyline polyline in m_vPolylines)
            {
                polygonOut.addLoop(polyline);
            }

            return polygonOut;
        }
        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
        }
        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex = base.OnContextMenuCommand(nIndex);
            return nIndex;
        }
        /// <summary>
        /// Answers the shared polyline tool protocol: reports capabilities, exports the lines in
        /// metres, or takes edited points back in centimetres. Tasks it does not handle return
        /// false.
        /// </summary>
        public override bool getPolylineCollection(PolylineCollectionParameters pcp)
        {
            if (pcp.t == PolylineCollectionParameters.polylineTask.collectCapabilities)
            {
                pcp.canApplyChanges = true;
                pcp.isBoundary = true;
                pcp.isSingleLine = m_vPolylines.Count == 1;
                pcp.canChangeNumberOfPoints = true;
                return true;
            }
            else if (pcp.t == PolylineCollectionParameters.polylineTask.getPolylines)
            {
                for (int i = 0; i < m_vPolylines.Count; i++)
                {
                    // Stored centimetres are scaled to metres for the tools; each line is labelled
                    // with this object's label.
                    pcp.addLine(this, Geometry.scale(m_vPolylines[i], 0.01), GetLabel());
                }
                return true;
            }
            else if (pcp.t == PolylineCollectionParameters.polylineTask.applyChanges)
            {
                for (int i = 0; i < m_vPolylines.Count; i++)
                {
                    // Edited points arrive in metres and are multiplied by 100, e.g. 2.5 m is
                    // stored as 250 cm.
                    List<EVector3D> vSrc = pcp.getPoints();
                    m_vPolylines[i].Clear();
                    for (int j = 0; j < vSrc.Count; j++)
                    {
                        m_vPolylines[i].Add(vSrc[j] * 100.0);
                    }
                }
                dc.clear();
                
                // A drape command also switches the object to draped mode; its distance arrives in
                // centimetres, e.g. 30 becomes 0.3 m.
                if (pcp.command == "drape")
                {
                    draped = true;
                    var command = (Commands.DrapeCommand)pcp.args;
                    drapedDistanceAbove_m = command.distance_above_cm * 0.01;
                }
                updateBoundingBox();

                return true;
            }

            return false;

        }
        /// <summary>
        /// Rebuilds the centimetre bounding box from all vertices. For flat lines, z min and max
        /// are both set to the fixed depth.
        /// </summary>
        private void updateBoundingBox()
        {
            EBoundingBox b = new EBoundingBox();
            foreach (var p in m_vPolylines)
            {
                b.Add(p);
            }
            if (!draped)
            {
                //some process use the BB z min/max
                b.zmin = m_dDepth_cm;
                b.zmax = m_dDepth_cm;
            }
            m_BoundingBox_cm = b;
            
        }
        private GLPlayList playList = new GLPlayList();
        public bool IsValid()
        {
            return true;
        }
        public EDisplayline()
        {
        }

        /// <summary>
        /// Reads the file named by selFileInfo; the object's name becomes the file name. Each line
        /// with three numbers is x, y and a command. -2 starts a new polyline, -1 adds a point to
        /// the current one, 3 picks a palette colour, 4 sets style and width, and 10 and 7 set
        /// closed and open. Returns true only if at least one polyline was read.
        /// </summary>
        protected override bool Load()
        {
            FileInfo info = new FileInfo(selFileInfo.filepath);
            EModel.Name = info.Name;

            StreamReader sr = null;
            try
            {
                LineSetup ls = new LineSetup();
                sr = EFile.readTextFile(selFileInfo.filepath);
                if (null == sr) return false;
                string str = null;
                double[] adValue = new double[3];
                Polyline pL = null;
                int n_unknown_commands = 0;
                // Defaults used until the file sets a colour, style or width.
                ls.nColor = 0xFFFFFF;
                ls.nStyle = 1;
                ls.nWidth = 1;
                int n = 0;// Count the lines read so that files without any polyline are abandoned early. The file is read line by line instead of all at once.
                do
                {
                    str = sr.ReadLine(); ++n;
                    if (null == str) break;
                    // Lines that do not parse into exactly three values are skipped.
                    if (3 == Geometry.parseLine(str, adValue, 1.0))
                    {
                        if (-2.0 == adValue[2])
                        {
                            pL = new Polyline(ls);
                            m_vPolylines.Add(pL);
                            // File coordinates are metres; × 100 stores centimetres. Z stays 0
                            // until prepareDepths sets heights.
                            double dx = adValue[0] * 100.0, dy = adValue[1] * 100.0;
                            pL.Add(new EVector3D(dx, dy, 0.0));
                            m_BoundingBox_cm.Add(dx, dy, 0.0);
                        }
                        else if (-1.0 == adValue[2])
                        {
                            // Points that come before any -2 start command have no polyline and
                            // are dropped.
                            if (null != pL)
                            {
                                double dx = adValue[0] * 100.0, dy = adValue[1] * 100.0;
                                pL.Add(new EVector3D(dx, dy, 0.0));
                                m_BoundingBox_cm.Add(dx, dy, 0.0);
                            }
                        }
                        else if (3.0 == adValue[2])
                        {
                            int n_pal = (int)adValue[0];
                            int n_ext = (int)adValue[1];
                            // A palette index outside the table falls back to entry 1. A non-zero
                            // second value is counted as an unknown command.
                            if (0 > n_pal || n_pal >= s_aSystemPalette.Length) n_pal = 1;
                            ls.nColor = s_aSystemPalette[n_pal];
                            if (0 != n_ext) ++n_unknown_commands;
                        }
                        else if (4.0 == adValue[2])
                        {
                            ls.nStyle = (int)adValue[0];
                            ls.nWidth = (int)adValue[1];
                        }
                        else if (10.0 == adValue[2])
                        {
                            ls.bClosed = true;
                        }
                        else if (7.0 == adValue[2])
                        {
                            ls.bClosed = false;
                        }
                        else ++n_unknown_commands;
                    }

                }
                while (10 != n || 0 != m_vPolylines.Count); ;
                // Unknown commands are only reported to the console; the polylines already read
                // are kept.
                if (0 != n_unknown_commands) Console.WriteLine("** Unknown commands was encountered reading .dis file!");
            }
            catch (Exception e)
            {
                // A read error is logged. Polylines read before it stay, so a partly read file
                // still loads if it produced a line.
                Console.WriteLine("*** error reading displayline " + selFileInfo.filepath + ": " + e.Message);
            }

            if (null != sr)
            {
                sr.Close();
                sr = null;
            }

            return  0 < m_vPolylines.Count;
        }
        /// <summary>
        /// Sends every polyline as a line strip to be recorded into the play list. Vertices are
        /// given relative to the bounding-box centre; DrawGL adds the centre back with a
        /// translation.
        /// </summary>
        protected void DrawList(GLParameters Glp)
        {
            // Saves the enable and current-colour state changed below, so PopAttributes restores
            // it for other drawing.
            eGl.PushAttributes(
                eGl.AttributeMask.EnableBit,
                    eGl.AttributeMask.CurrentBit);

            eGl.DisableLighting();
            eGl.DisableTexture2D();
            eGl.EnableColorMaterial();


            if (m_bOverwriteDisSettings)
            {
                eGl.glColor(m_cColor.ToArgb());
            }


            var center = m_BoundingBox_cm.Center;//The center of the bounding box is used to snap the display line to the grid in order to avoid floating point issues
            for (int p = 0; p < m_vPolylines.Count; p++)
            {
                Polyline pl = m_vPolylines[p];

                if (!m_bOverwriteDisSettings)
                {
                    // nColor holds 0xRRGGBB; e.g. 0x12AB34 gives r=18, g=171, b=52.
                    byte r = (byte)((pl.m_LS.nColor >> 16) & 0xFF);
                    byte g = (byte)((pl.m_LS.nColor >> 8) & 0xFF);
                    byte b = (byte)(pl.m_LS.nColor & 0xFF);
                    eGl.glColor(r, g, b);
                }
                eGl.BeginLineStrip();
                for (int i = 0; i < pl.Count; i++)
                {
                    EVector3D vertex = pl[i];
                    eGl.glVertex(vertex.x-center.x, vertex.y-center.y, vertex.z-center.z);
                }
                // Closed lines repeat their first vertex to draw the closing segment.
                if (pl.m_LS.bClosed)
                {
                    EVector3D vertex = pl[0];
                    eGl.glVertex(vertex.x - center.x, vertex.y - center.y, vertex.z - center.z);
                }
                eGl.End();
            }
            eGl.PopAttributes();
        }

        public override TouchedObject GetMouseTouchPoint(GLParameters glp)
        {
            return base.GetMouseTouchPoint(glp);
        }
        /// <summary>
        /// Re-records the play list only when an appearance value checked by dc has changed or
        /// nothing is recorded yet, then replays it. Line width is set outside the recording, so
        /// width and selection changes take effect without re-recording.
        /// </summary>
        public override void DrawGL(GLParameters Glp)
        {
            dc.begin();
            dc.add(m_bOverwriteDisSettings);
            dc.add(m_cColor);
            dc.add(m_fLineWidth);
            if (dc.isDirty()) playList.clear();
            if (!playList.isRecorded())
            {
                playList.beginRecord();
                DrawList(Glp);
                playList.endRecord();
            }
            eGl.PushMatrix();
            eGl.PushAttributes(eGl.AttributeMask.LineBit);
            if (m_bOverwriteDisSettings)
            {
                float lineWidth = m_fLineWidth;
                // A zero or negative width, such as the serializer default of 0, is drawn as 1
                // pixel.
                if (lineWidth <= 0)
                {
                    lineWidth = 1;
                }
                eGl.LineWidth(lineWidth);
            }

            // Selected lines are drawn one pixel wider than the current width.
            if (IsSelected(this))
            {
                float w = eGl.getLineWidth();
                eGl.LineWidth(w + 1);
            }
           
            var center = m_BoundingBox_cm.Center;//The center of the bounding box is used to snap the display line to the grid in order to avoid floating point issues
            var renderOrigo=Glp.Camera.TargetENZ_cm;
            // Recorded vertices are relative to the box centre, so the translation is the centre
            // minus the camera target. Example: centre x 100000 and target x 99000 give a shift of
            // 1000.
            eGl.glTranslate(center.x-renderOrigo.x, center.y-renderOrigo.y, center.z-renderOrigo.z);

            playList.play();
            eGl.PopAttributes();
            eGl.PopMatrix();
        }

        /// <summary>
        /// Drops z from each point and writes the lines in the format Load reads.
        /// </summary>
        public static bool saveAs(List<List<EVector3D>> vv_m, String fn, double resolution_m)
        {
            return EDisplayline.saveAs(Geometry.convertTo2D(vv_m), fn, resolution_m);
        }

        /// <summary>
        /// Writes a single polyline.
        /// </summary>
        public static bool saveAs(List<EVector2D> v_m, String fn, double resolution_m)
        {
            return EDisplayline.saveAs(new List<List<EVector2D>> { v_m }, fn, resolution_m);
        }

        /// <summary>
        /// Writes each point as "x,y,cmd" with three decimals and an invariant decimal point. cmd
        /// is -2 for a polyline's first point and -1 for the rest, matching Load. Coordinates are
        /// multiplied by resolution_m, e.g. (1.5, 2.25) at 1.0 gives "1.500,2.250,-2". Null inner
        /// lists are skipped; the result is false only when the list is null or the file cannot be
        /// opened.
        /// </summary>
        public static bool saveAs(List<List<EVector2D>> vv, String fn, double resolution_m)
        {
            if (null == vv) return false;
            StreamWriter sw = EFile.writeFile(fn);
            if (null == sw) return false;

            foreach (List<EVector2D> v in vv)
                if (null != v)
                    for (int i = 0; i < v.Count; ++i)
                    {
                        int cmd = (i == 0) ? -2 : -1;
                        string s_x = (v[i].x * resolution_m).ToString("F3", CultureInfo.InvariantCulture);
                        string s_y = (v[i].y * resolution_m).ToString("F3", CultureInfo.InvariantCulture);
                        string s_cmd = cmd.ToString();
                        sw.WriteLine(s_x + "," + s_y + "," + s_cmd);
                    }
            sw.Close();
            return true;
        }


        // Appendix A DISPLAY LINE UTILITIES   
        static private int[] s_aSystemPalette = { 0, 0xFFFFFF, 0x800000, 0xFFFF00, 0x008000, 0x008080, 0x000080, 0x800080, 0x000000, 0x00FF00, 0x00FFFF, 0x0000FF, 0xFF00FF, 0xFF0000, 0xFF8040, 0x804000, 0xC3C393, 0xDDDBB4, 0x808000, 0x404040, 0x808080, 0xC0C0C0 };

        #region Structured Cleaning Region
        /// <summary>
        /// A named box region with two cleaning actions in its context menu. Its name and colour
        /// record which actions have been run.
        /// </summary>
        public class StructuredCleaningRegion : ENMSelectable
        {
            public EBoundingBox bb;
            public StructuredCleaningRegion(EBoundingBox bb, String name)
                : base(name)
            {
                baseName = name;
                this.bb = new EBoundingBox(bb);
            }

            public override string GetTypeName()
            {
                return "StructuredCleaningRegion";
            }
          
            public override void GetContextMenuItems(ToolStripItemCollection items)
            {
                base.GetContextMenuItems(items);
                items.Add("Point Editor");
                items.Add("Histogram Plane Cleaning");
            }

            /// <summary>
            /// Set once the matching action has actually run; updateName builds the displayed name
            /// and colour from them.
            /// </summary>
            bool planeClean = false;
            bool pointEdit = false;
            string baseName;
            Color col = Color.Red;

            /// <summary>
            /// The base class handles its own entries and returns the index minus its count, so 0
            /// means Point Editor and 1 means Histogram Plane Cleaning. The post-decrement lets
            /// both checks share one counter, e.g. 1 fails the first check and becomes 0 for the
            /// second. The rest is returned to any further handlers.
            /// </summary>
            public override int OnContextMenuCommand(int nIndex)
            {
                nIndex = base.OnContextMenuCommand(nIndex);
                if (nIndex-- == 0)
                {
                    onPointEditor();
                }
                if (nIndex-- == 0)
                {
                    onHistogramPlaneCleaning();
                }
                return nIndex;
            }
            /// <summary>
            /// Example: after both actions the name is "base(done pointEdit planeClean)" and the
            /// colour green; after one action it is yellow. With neither done, only the base name
            /// is restored and nothing is refreshed.
            /// </summary>
            void updateName()
            {
                EModel.Name = baseName;
                if (pointEdit || planeClean)
                {
                    EModel.Name = EModel.Name + "(done";
                    if (pointEdit)
                    {
                        EModel.Name = EModel.Name + " pointEdit";
                    }
                    if (planeClean)
                    {
                        EModel.Name = EModel.Name + " planeClean";
                    }
                    EModel.Name = EModel.Name + ")";
                    col = Color.Yellow;
                    if (pointEdit && planeClean)
                    {
                        col = Color.Green;
                    }
                    Refresh(this);
                }
            }
            /// <summary>
            /// Uses the first four of the box's corners, sets each one's z from the survey terrain,
            /// and passes them as a plane to the survey's plane cleaning.
            /// </summary>
            private void onHistogramPlaneCleaning()
            {
                if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.CleaningHistogram)) return;


                var all = new List<EVector3D>(bb.GetCorners());
                DBSurvey s = (DBSurvey)GetDataModel().GetSurvey();

                // Keeps the first four corners of the list and drops the remaining four; the list
                // must hold at least eight, or RemoveRange throws.
                all.RemoveRange(4, 4);

                double averageZ = 0;
                int countNotNaN = 0;
                foreach (var v in all)
                {
                    // The cell size passed is the box width in centimetres divided by 100. A
                    // result of int.MinValue means no terrain value at that corner.
                    v.z = s.GetDTMZ(v.x, v.y, (int)(bb.dx / 100), false, "Average");
                    if (v.z != int.MinValue)
                    {
                        averageZ += v.z;
                        countNotNaN++;
                    }
                }
                if (countNotNaN != 0)
                {
                    // Missing corners take the average of the found ones, e.g. 10, 12, missing and
                    // 14 give 12 for the missing corner. If no corner had a value, no plane is
                    // cleaned and the flag stays false.
                    averageZ /= countNotNaN;
                    foreach (var v in all)
                    {
                        if (v.z == int.MinValue) v.z = averageZ;
                    }
                    GetDataModel().GetSurvey().CleanPlane(all, "StructuredCleanPlane");
                    planeClean = true;
                }
                updateName();


            }
            /// <summary>
            /// Same corner and terrain-height preparation as the plane cleaning, but the four
            /// corners are opened in the point editor instead.
            /// </summary>
            private void onPointEditor()
            {
                if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.CleaningPointEdit)) return;
                var all = new List<EVector3D>(bb.GetCorners());
                DBSurvey s = (DBSurvey)GetDataModel().GetSurvey();

                all.RemoveRange(4, 4);

                double averageZ = 0;
                int countNotNaN = 0;
                foreach (var v in all)
                {
                    v.z = s.GetDTMZ(v.x, v.y, (int)(bb.dx / 100), false, "Average");
                    if (v.z != int.MinValue)
                    {
                        averageZ += v.z;
                        countNotNaN++;
                    }
                }

                if (countNotNaN != 0)
                {
                    averageZ /= countNotNaN;
                    foreach (var v in all)
                    {
                        if (v.z == int.MinValue) v.z = averageZ;
                    }
                    PointEdit.open(all);
                    pointEdit = true;
                }
                updateName();
            }
        }
        #endregion
    }
}
