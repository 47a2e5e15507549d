/*
 * Keeps a named 3D polyline whose vertices are stored in centimeters, and connects it to text
 * import, drawing, KP-axis strips, profile views, ASCII export and project save and load. Points
 * come in through a column-based text import, through this class's own "#key=value" header plus
 * CSV file, through setPoints, or through edits applied in getPolylineCollection. Outward
 * interfaces get them scaled back to meters. After any change to the point list, PointsUpdated
 * must run so that the drawable EPolyline3D and the bounding box match the list.
 * Relative-to-seabed imports finish asynchronously: a z-value command samples the survey, and its
 * completion handler adds that depth on the UI thread.
 */
using System;
using static NaviModel.KpAxisWindow;
using System.Collections.Generic;
using CaltaTec;
using Alvetro.Utils;
using Alvetro.Common.MGeometry;
using System.IO;
using System.Drawing;
using SelroNor;
using Alvetro.Common.ESerializer;
using System.Globalization;
using static NaviModel.EProfile;
using System.ComponentModel;
using Microsoft.SqlServer.Server;
using System.Drawing.Design;
using System.Security.Policy;
using System.Linq;
using Alvetro.MGeodesy;

namespace NaviModel
{
    public class GeneralPolyline : ETopping, Importable
    {
        /// <summary>
        /// Column settings for importing a polyline from a delimited text file; the properties wrap
        /// the m_ fields so a property grid can edit them, and Serialize stores the same fields.
        /// </summary>
        public class ImportTemplate : EImportTemplate
        {
            public string m_sE = "";
            public string m_sN = "";
            public string m_sD = "";
            public bool m_bRelativeToSeabed = false;
            public bool m_bGeographical = false;

            public ImportTemplate() : base((UnitScheme)null)
            {
            }

            [Category("\tMisc"), Description("Check this if the profile is relative to seabed. Resulting z = file z + terrain z")]
            public bool Relative { get { return m_bRelativeToSeabed; } set { m_bRelativeToSeabed = value; } }
            [Category("\tColumns"), Description("Column where easting (int meters) can be found.")]
            public string Easting { get { return m_sE; } set { m_sE = value; } }
            [Category("\tColumns"), Description("Column where northing (int meters) can be found.")]
            public string Northing { get { return m_sN; } set { m_sN = value; } }
            [Category("\tColumns"), Description("Column where depth (int meters) can be found. -1 skip reading a column and put 0 as z value.")]
            public string Depth { get { return m_sD; } set { m_sD = value; } }
            [Category("\tGeodesy"), DisplayName("Lat/Long"), Description("If the easting and northings are inface geographical coordinates in degrees.")]
            public bool Geographical { get { return m_bGeographical; } set { m_bGeographical = value; } }

            /// <summary>
            /// Base state is written first, then the three column names and the two flags, each
            /// under its own key string.
            /// </summary>
            public override void Serialize(ESerializer ser)
            {
                base.Serialize(ser);
                ser.SerializeString(ref m_sE, "EastingColumn");
                ser.SerializeString(ref m_sN, "NorthingColumn");
                ser.SerializeString(ref m_sD, "DepthColumn");
                ser.SerializeBool(ref m_bRelativeToSeabed, "Relative");
                ser.SerializeBool(ref m_bGeographical, "Geographical");
            }
            /// <summary>
            /// Registers each configured column with the role label it fills (E, N, Depth).
            /// </summary>
            public override void GetColumnNames(ColumnList cl)
            {
                cl.Add(m_sE, "E");
                cl.Add(m_sN, "N");
                cl.Add(m_sD, "Depth");
            }
        }

        /// <summary>
        /// Factory used by the import framework: it supplies the display name, an empty
        /// ImportTemplate and a fresh GeneralPolyline to receive the data.
        /// </summary>
        public class ImportableBuilder : EImportableBuilder
        {
            public override string GetObjectName() { return "Polyline"; }
            public override EImportTemplate CreateImportableTemplate() { return new ImportTemplate(); }
            public override Importable CreateImportableInstance() { return new GeneralPolyline(); }
        }

        public static new string s_GetTypeName() { return "GeneralPolyline"; }
        public override string GetTypeName() { return s_GetTypeName(); }

        /// <summary>
        /// Replaces the point list with the points from each line of sFile whose easting and
        /// northing parse; other lines are skipped. Depth falls back to 0 when its column cannot be
        /// read. File values are taken as meters and stored ×100, so e=512.3 becomes 51230 cm. When
        /// Geographical is set, the model's geodesy is passed to ParseEN.
        /// </summary>
        public void LoadFromTemplate(EImportTemplate it, string sFile)
        {
            ImportTemplate temp = (ImportTemplate)it;

            System.IO.StreamReader file = EFile.readTextFile(sFile);
            // An unreadable file returns here, before the old points are replaced.
            if (file == null) return;

            m_vPointList_cm = new List<EVector3D>();

            double e, n, z;
            SimpleGeodesy geo = null;
            if (temp.m_bGeographical) geo = GlobalSingleton.DataModel.GetGeodesy();
            while (true)
            {
                string line = file.ReadLine();
                if (line == null) break;

                string[] ar = temp.SplitLine(line);
                if (temp.ParseEN(ar, temp.m_sE, temp.m_sN, out e, out n, geo))
                {
                    temp.ParseDouble(ar, temp.m_sD, out z, 0);
                    m_vPointList_cm.Add(new EVector3D(e * 100, n * 100, z * 100));
                }
            }
            file.Close();

            // Relative mode leaves PointsUpdated to OnDrapeReady, which runs once terrain depth
            // has been added; otherwise the new points are published at once.
            if (temp.m_bRelativeToSeabed)
            {
                AddTerrainDepth();
            }
            else PointsUpdated();
        }

        /// <summary>
        /// Hands the cm list to m_Polyline with a 0.01 scale and rebuilds the bounding box from
        /// scratch, so points that have been removed no longer widen it.
        /// </summary>
        public void PointsUpdated()
        {
            m_Polyline.SetPoints(m_vPointList_cm, 0.01);
            m_BoundingBox_cm.Reset();
            m_BoundingBox_cm.Add(m_vPointList_cm);
        }

        /// <summary>
        /// Keeps the caller's list object itself as the point store (values in cm), so later edits
        /// to that list reach m_Polyline only after another PointsUpdated.
        /// </summary>
        public void setPoints(List<EVector3D> list_cm)
        {
            m_vPointList_cm = list_cm;
            PointsUpdated();
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addCategory("Polyline");
            dgc.addColor("Color", "m_Color", "Color of this polyline");
            dgc.addDoubleWithXYUnit("Diameter", "linediameter_m", 1, "Diameter of the polyline as drawn in the 3D view.");
            dgc.addDoubleWithXYUnit("Points Diameter", "pointdiameter_m", 1, "Diameter of the polyline points as drawn in the 3D view.");
        }

        /// <summary>
        /// Horizontal length in cm, recomputed from all points on every read.
        /// </summary>
        public double Length2D_cm { get { return Geometry.calculateLength(m_vPointList_cm, true); } }

        /// <summary>
        /// In meters; DrawGL multiplies it by 100 into m_Polyline on each frame.
        /// </summary>
        public double linediameter_m = 0;
        public double pointdiameter_m = 0.1;
        /// <summary>
        /// Vertices in centimeters; consumers that work in meters multiply by 0.01.
        /// </summary>
        List<EVector3D> m_vPointList_cm = new List<EVector3D>();
        public EPolyline3D m_Polyline = new EPolyline3D();
        Color m_Color = Color.LightCoral;

        /// <summary>
        /// Each instance gets a unique name built from "Polyline" and the next color from the
        /// profile palette.
        /// </summary>
        public GeneralPolyline()
        {
            EModel.Name = getUniqueName("Polyline");
            m_Color = AlvetroWebColors.getNextProfileColor();
        }

        /// <summary>
        /// Hit test along the drawn polyline; null means the mouse is not on it.
        /// </summary>
        public override TouchedObject GetMouseTouchPoint(GLParameters glp)
        {
            EVector3D touch3d = m_Polyline.TouchAlong(glp);
            if (touch3d != null) return new TouchedObject(touch3d, this);
            return null;
        }

        public override void DrawGL(GLParameters Glp)
        {
            base.DrawGL(Glp);

            if (Glp.StaticPar.DrawLegend)
            {
                // The legend tag carries the color's RGB as a decimal integer with alpha masked
                // off; LightCoral, 0xF08080, gives 15761536.
                int nSel = m_Color.ToArgb() & 0xffffff;
                string sLabel = GetLabel() + " [%LINE " + nSel.ToString() + "%]";
                Glp.AddMessage(sLabel);
            }

            // Selection and mouse-over each add one, so a selected, hovered line is boosted twice;
            // the line width gets the same increments below.
            int nExtraBoost = 0;
            if (IsSelected(this)) ++nExtraBoost;
            if (MouseTouchInfo.isMouseTouched(this)) ++nExtraBoost;
            Color drawcolor = EUtil.boostColor(m_Color, nExtraBoost);
            m_Polyline.SetColor(drawcolor);
            m_Polyline.m_dLineDiameter_cm = linediameter_m * 100;
            m_Polyline.m_dPointSize_m = this.pointdiameter_m;

            // The width change sits between push and pop so that later drawables keep the previous
            // width.
            eGl.PushAttributes(eGl.AttributeMask.LineBit);
            float nLineWidth = eGl.getLineWidth();
            if (IsSelected(this)) ++nLineWidth;
            if (MouseTouchInfo.isMouseTouched(this)) ++nLineWidth;
            eGl.LineWidth(nLineWidth);
            m_Polyline.DrawGL(Glp);
            eGl.PopAttributes();
        }

        public override void collectKpAxisObjects(List<KpAxisDrawable> v)
        {
            base.collectKpAxisObjects(v);
            v.Add(this);
        }

		public override void getStripNames(List<string> v)
		{
			base.getStripNames(v);
			v.Add(EModel.Name);
		}

        /// <summary>
        /// Returns one range only when sNames equals this polyline's name, a KP provider exists and
        /// there is at least one point. The first and last vertices are converted to meters and
        /// then to KP, and they are swapped when needed, so a line drawn against the runline from
        /// KP 12.4 to 10.1 yields 10.1–12.4. Inner points do not affect the range.
        /// </summary>
        public override List<KPAxisRange> collectKpAxisStrip(string sNames, double kp0, double kp1)
        {
            List<KPAxisRange> v = new List<KPAxisRange>();
            if (sNames == EModel.Name)
            {
                Runline.NMRunline rl = GlobalSingleton.DataModel.GetKpProvider();
                if (rl == null || m_vPointList_cm.Count == 0) return v;
                Pen pen = new Pen(m_Color, 2);

                double start = rl.PositionToKp(m_vPointList_cm.First() * 0.01);
                double end = rl.PositionToKp(m_vPointList_cm.Last() * 0.01);
                if (start > end)
                {
                    double temp = start;
                    start = end;
                    end = temp;
                }
                v.Add(new KPAxisRange(start, end, pen, EModel.Name));
            }
            return v;
        }

        public string GetFolderTypeName()
        {
            return null;
        }

        public override ENMSelectable getDefaultLocationInTree()
        {
            return GlobalSingleton.DataModel.GetToppingManager(true);
        }

        public override void drawProfile(GraphicsWrapper g, profileDefinition profile)
        {
            if (this.m_Polyline == null) return;

            profileDefinition.PointSymbol sym = profileDefinition.PointSymbol.Circle;
            profile.drawPolyline(this, g, m_Polyline, EModel.Name, sym);
        }

        /// <summary>
        /// Dispatches on pcp.t. collectCapabilities reports an editable single line and returns
        /// false when there are no points. getPolylines hands out the points scaled to meters.
        /// applyChanges takes the edited meter points back into cm and refreshes. Any other task
        /// returns false.
        /// </summary>
        public override bool getPolylineCollection(PolylineCollectionParameters pcp)
        {
            if (pcp.t == PolylineCollectionParameters.polylineTask.collectCapabilities)
            {
                pcp.canApplyChanges = true;
                pcp.isSingleLine = true;
                return m_vPointList_cm.Count > 0;
            }
            else if (pcp.t == PolylineCollectionParameters.polylineTask.getPolylines)
            {
                pcp.addLine(this, Geometry.scale(m_vPointList_cm, 0.01), GetLabel());
                return true;
            }
            else if (pcp.t == PolylineCollectionParameters.polylineTask.applyChanges)
            {
                m_vPointList_cm = Geometry.scale(pcp.getPoints(), 100);
                PointsUpdated();
                return true;
            }
            return false;
        }

        public override void GetContextMenuItems(System.Windows.Forms.ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
        }

        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex = base.OnContextMenuCommand(nIndex);
            return nIndex;
        }

        /// <summary>
        /// Queues a CmdGetZValue on the survey with a per-point copy of the list, so the command
        /// fills its own points while m_vPointList_cm keeps the depths read from the file.
        /// </summary>
        public void AddTerrainDepth()
        {
            List<EVector3D> vPointsWithoutZ = new List<EVector3D>(m_vPointList_cm.Count);
            foreach (EVector3D p in m_vPointList_cm)
            {
                vPointsWithoutZ.Add(new EVector3D(p));
            }

            BaseSurvey model = GetDataModel().GetSurvey();
            if (model != null)
            {
                Commands.CmdGetZValue command = new Commands.CmdGetZValue(model, vPointsWithoutZ);
                command.CommandCompleted += OnDrapeReady;
                GlobalSingleton.CmdManager.AddCommand(command);
            }
        }

        /// <summary>
        /// The command may complete off the UI thread; in that case the handler re-posts itself
        /// with BeginInvoke and returns, so the point list is changed only on the UI thread.
        /// </summary>
        private void OnDrapeReady(Command cmd, object ob)
        {
            MainForm mf = GlobalSingleton.MF;
            if (mf.InvokeRequired)
            {
                mf.BeginInvoke(new CommandEventHandler(OnDrapeReady), new object[] { cmd, ob });
                return;
            }
            Commands.CmdGetZValue command = (Commands.CmdGetZValue)cmd;
            List<EVector3D> points3d = command.m_ENZList;

            // Samples whose z equals the marker value passed here are filled by
            // InterpolateInvalid_z before anything is added.
            Geometry.InterpolateInvalid_z(points3d, -2147483648.0);
            // Index n pairs the returned list with m_vPointList_cm, which relies on both keeping
            // the count and order they had in AddTerrainDepth. A file z of -300 cm plus a terrain
            // z of -4550 cm gives -4850 cm.
            for (int n = 0; n < points3d.Count; ++n)
            {
                m_vPointList_cm[n].z += points3d[n].z;
            }

            PointsUpdated(); 
        }

        public override void SetSelected(bool bSelected)
        {
            base.SetSelected(bSelected);

            // Deselecting closes any open SmoothForm.
            if (!bSelected) SmoothForm.CloseInstance();
        }

        /// <summary>
        /// Emits depth in meters for indices from 0 to nEnd in steps of cd.nStepSize. nEnd is the
        /// last index, cut to Antal when Antal is positive and smaller. With 10 points, Antal 4 and
        /// step 2, it emits points 0, 2 and 4 and sets progress to (4-0+1)/2 = 2. A step of 0
        /// returns before anything is emitted, and an empty list emits nothing.
        /// </summary>
        public override void GetDataOfType(ColumnData cd, int Antal)
        {
            int nStep = cd.nStepSize;
            int nStart = 0;
            int nEnd = m_vPointList_cm.Count - 1;
            if (Antal > 0 && Antal < nEnd) nEnd = Antal;
            if (nStep == 0) return;
            cd.InitProgress((nEnd - nStart + 1) / nStep);
            if (cd.DataType == "Polyline - Depth of center")
            {
                for (int n = nStart; n <= nEnd; n += nStep)
                {
                    cd.AddData(m_vPointList_cm[n].z * 0.01);
                }
            }
            else if (cd.DataType == "Polyline - Depth of top")
            {
                // The top value subtracts half of m_Polyline.m_dLineDiameter_cm, which DrawGL sets
                // from linediameter_m.
                double r = m_Polyline.m_dLineDiameter_cm * 0.5;
                for (int n = nStart; n <= nEnd; n += nStep)
                {
                    cd.AddData(m_vPointList_cm[n].z * 0.01 - r);
                }
            }
        }

        /// <summary>
        /// Offers the two depth outputs handled by GetDataOfType.
        /// </summary>
        public override void GetDataTypes(AsciiExportForm.ExportTypes et)
        {
            et.Add("Depth of center", "", "Polyline");
            et.Add("Depth of top", "", "Polyline");
        }

        /// <summary>
        /// Returns the live cm list itself, not a copy; step is not used.
        /// </summary>
        public override List<EVector3D> GetExportPointList(out string sName, out bool bInterpolate, double step)
        {
            sName = "Polyline";
            bInterpolate = true;
            return m_vPointList_cm;
        }

        /// <summary>
        /// Only color and diameters go through this stream, since DoFileSave writes the points. On
        /// loading, PointsUpdated refreshes the drawable from whatever points are in memory.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeColor(ref m_Color, "Color", m_Color);
            ser.SerializeDouble(ref this.linediameter_m, "LineDiameter", this.linediameter_m);
            ser.SerializeDouble(ref this.pointdiameter_m, "PointsDiameter", this.pointdiameter_m);
            if (ser.IsLoading())
            {
                PointsUpdated();
            }
        }

        /// <summary>
        /// Attaches to the general polyline manager, creating it if needed, and selects the new
        /// node.
        /// </summary>
        public override void addToProject()
        { 
            GlobalSingleton.DataModel.GetGenPolylineManager(true).AddChild(this);
            Select(this);
        }

        protected override string GetSaveFolderName()
        {
            return ProjectTree.GeneralPolylineManager.savefolder;
        }

        public override string GetFileExtension()
        {
            return ProjectTree.GeneralPolylineManager.fileExtension;
        }

        /// <summary>
        /// Writes "#key=value" lines that parseHeaderLine reads back, then a caption line, then one
        /// "e,n,z" line per point in meters in invariant culture, so 51230 cm is written as 512.3.
        /// </summary>
        protected override bool DoFileSave(string absolutePath)
        {
            StreamWriter writer = Alvetro.Utils.EFile.writeFile(absolutePath);
            if (writer == null) return false;

            CultureInfo inv = CultureInfo.InvariantCulture;
            writer.WriteLine("#LineDiameter=" + linediameter_m.ToString(CultureInfo.InvariantCulture));
            writer.WriteLine("#PointDiameter=" + pointdiameter_m.ToString(CultureInfo.InvariantCulture));
            writer.WriteLine("#Color=" + this.m_Color.FormatColor());
            writer.WriteLine("#EASTING,NORTHING,DEPTH");
            foreach (EVector3D p in m_vPointList_cm)
            {
                double e = p.x * 0.01;
                double n = p.y * 0.01;
                double z = p.z * 0.01;
                string s = e.ToString(inv) + "," + n.ToString(inv) + "," + z.ToString(inv);
                writer.WriteLine(s);
            }

            writer.Close();
            return true;
        }

        protected override void Save()
        {

        }

        /// <summary>
        /// Adds to the points already held rather than clearing them. Lines that parseHeaderLine
        /// accepts set header fields. Other lines count only when they give exactly three tokens
        /// that all parse as numbers, stored ×100. The caption "#EASTING,NORTHING,DEPTH" has no
        /// "=", so it reaches the tokenizer, fails TryParse and is skipped. The method returns true
        /// whatever it reads.
        /// </summary>
        protected override bool Load()
        {
            bool bOk = true;
            Tokenizer tok = new Tokenizer();
            CultureInfo inv = CultureInfo.InvariantCulture;
            StreamReader file = new StreamReader(this.selFileInfo.filepath);
            while (!file.EndOfStream)
            {
                string line = file.ReadLine();
                if (!parseHeaderLine(line))
                {
                    string[] v = tok.TokenizeLine(line);
                    if (v.Length == 3 && bOk)
                    {
                        bool ok = double.TryParse(v[0], NumberStyles.Float, inv, out double ce);
                        ok &= double.TryParse(v[1], NumberStyles.Float, inv, out double cn);
                        ok &= double.TryParse(v[2], NumberStyles.Float, inv, out double cz);
                        if (ok)
                        {
                            m_vPointList_cm.Add(new EVector3D(ce * 100.0, cn * 100.0, cz * 100.0));
                        }
                    }
                }
            }
            file.Close();
            this.SetFilePath(this.selFileInfo.filepath);
            PointsUpdated();
            return true;
        }

        /// <summary>
        /// Accepts only "#" lines with exactly one "=". Keys are matched after trimming '#' and
        /// spaces and lowering case, so "#Color=..." and "# color = ..." both set m_Color. Unknown
        /// keys are still consumed and ignored.
        /// </summary>
        private bool parseHeaderLine(string s)
        {
            if (!s.StartsWith("#")) return false;
            string[] parts = s.Split('=');
            if (parts.Length != 2) return false;
            string key = parts[0].Trim('#').Trim().ToLower();
            string val = parts[1].Trim();
            if (key == "linediameter") EUtil.Parse(val, ref linediameter_m);
            else if (key == "pointdiameter") EUtil.Parse(val, ref pointdiameter_m);
            else if (key == "color") EUtil.ParseColor(val, ref m_Color);
            return true;
        }

        /// <summary>
        /// Records the path before calling Load, and the loaded points are added to any points
        /// already held.
        /// </summary>
        public void LoadFromFile(string filepath)
        {
            this.SetFilePath(filepath);
            this.Load();
        }

        /// <summary>
        /// Appends cm points without calling PointsUpdated, so m_Polyline and the bounding box
        /// catch up only on its next call.
        /// </summary>
        public void AddPoints(List<EVector3D> vPoints)
        {
            m_vPointList_cm.AddRange(vPoints);
        }
    }
}
