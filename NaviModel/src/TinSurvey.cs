/*
 * Holds a terrain surface as a triangulated irregular network in centimetre coordinates and
 * connects it to loading, editing, drawing, volume and export features. Data comes in from the
 * native .tin text format, LandXML, two comma-separated grid and point formats, templated XYZ
 * files or plain x y z text, and each path ends by setting the single Triangulator field that the
 * height, volume, export and drawing code reads. Most loaders replace that field outright, while
 * the plain-text path merges existing vertices with the new points before rebuilding. Height
 * queries go through GetFastZ, which returns int.MinValue wherever no live triangle lies under the
 * point, and both grid exports sample it at cell centres. recordPlaylist builds the GL playlists;
 * the dirtyplaylist flag, raised by edits, loads and the change check in OnTimer, marks them as
 * stale, and the tool form and triangle editor share the frm and currentEditor fields.
 */
using CaltaTec;
using System;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model;
using Alvetro.Common.Utils;
using System.Drawing;
using SelroNor;
using System.Windows.Forms;
using System.Collections.Generic;
using Alvetro.Common.ESerializer;
using Alvetro.Utils;
using System.Linq;
using System.Globalization;
using System.IO;
using System.ComponentModel;
using NaviModel.AscExport;
using Alvetro.MGeodesy;
using NaviModel.UI;
using NaviModel.ProjectTree;
using static NaviModel.ProjectTree.TinManager;
using static NaviModel.GlobalSingleton;
using static NaviModel.DataModel;

namespace NaviModel
{
    /// <summary>
    /// A survey consisting of triangles, typically used for digital terrain models
    /// </summary>
    public partial class TinSurvey : BaseSurvey, Alvetro.Utils.Importable
    {

        /// <summary>
        /// Each entry is "menu label|file pattern"; getExportItems and onExportTriangles split on
        /// '|' and use the array position (0 tin, 1 LandXML, 2 DXF) to choose the writer, so
        /// reordering entries changes which exporter a menu item runs.
        /// </summary>
        static string[] filters = new string[] { 
            "NaviModel TIN (.tin)|*.tin", 
            "Land XML (.xml)|*.xml", 
            "AutoCAD (.dxf)|*.dxf" };

        /// <summary>
        /// The one triangulation that drawing, height queries, volumes and exports all read; it is
        /// null until a loader runs, and loaders swap in a new Triangulator instead of editing this
        /// one.
        /// </summary>
        private Triangulator triangles_cm = null;


		/// <summary>
		/// Carries the text values that exportLandXML_now writes into the root, Application,
		/// Project and Surface tags; the fields are internal, so code outside this assembly can
		/// only pass fortest's result or a default instance.
		/// </summary>
		public class LandXmlHeader
		{
			internal string date;
			internal string time;
			internal string projectname;
			internal string version;
			internal string surfacename;

            public LandXmlHeader()
            {

            }
			/// <summary>
			/// Fills every field with a fixed literal, so repeated exports with this header produce
			/// identical header text.
			/// </summary>
			public static LandXmlHeader fortest()
			{
                return new LandXmlHeader() { 
					date = "DATE", 
					time = "TIME", 
					projectname = "PROJECTNAME", 
					version = "VERSION", 
					surfacename = "SURFACENAME" };
			}
		}

        /// <summary>
        /// Triangulates closed loops plus loose points into a new named survey; any exception
        /// raised while building is swallowed and reaches the caller only as a null result.
        /// </summary>
        public static TinSurvey CreateTin(List<List<EVector3D>> loops_cm,  List<EVector3D> extraPoints_cm, string name)
        {
            try
            {
                TinSurvey tmp = new TinSurvey(name );
                tmp.LoadContours( loops_cm, extraPoints_cm);
                return tmp;
            }
            catch( Exception )
            {
            }
            return null;
        }

        /// <summary>
        /// Loads a tin from contour lines.
        /// </summary>
        public void LoadContours(List<List<EVector3D>> lines_cm, List<EVector3D> extraPoints_cm)
        {
            // Replaces any existing triangulation outright; unlike LoadPoints it leaves
            // dirtyplaylist as it is.
            triangles_cm = new Triangulator(lines_cm, extraPoints_cm);
        }



        /// <summary>
        /// defaultColor feeds DefaultFilter and the grid point export; lineColor and thickness_px
        /// are exposed in GetDynamicGrid and persisted by Serialize.
        /// </summary>
        public Color defaultColor = Color.FromArgb(180, 180, 180 );
        public Color lineColor = Color.FromArgb(0, 0, 0);
        public double thickness_px = 0.6;

        public enum displayType {Surface, Lines, Triangles, Invisible};
        /// <summary>
        /// Bound to the property grid by the string "m_currentType" in GetDynamicGrid, so renaming
        /// the field breaks that binding; new surveys start as Triangles, while a saved project
        /// without the "Style" key loads as Surface.
        /// </summary>
        public displayType m_currentType = displayType.Triangles;
        
        /// <summary>
        /// Both playlists are recorded from the same color-sorted triangle list in recordPlaylist.
        /// </summary>
        GLPlayList playlistSurface = new GLPlayList();

        GLPlayList playlistLines = new GLPlayList();
        /// <summary>
        /// Raised whenever triangles, colors or opacity change so that the recorded playlists count
        /// as stale; it is public so tools outside the class can raise it too.
        /// </summary>
        public bool dirtyplaylist = true;

        /// <summary>
        /// Installs DefaultFilter so that filterowner is non-null from construction on; OnTimer and
        /// recordPlaylist call it without checking.
        /// </summary>
        public TinSurvey( )
		{
			EModel.Name = "TinSurvey";

            filterowner = new DefaultFilter( this );
        }

        /// <summary>
        /// The chained parameterless constructor has already set a default name and filter; this
        /// one overwrites the name and installs a fresh DefaultFilter.
        /// </summary>
        public TinSurvey(string name)
            : this()
        {
            EModel.Name = name;

            filterowner = new DefaultFilter(this);
        }

        /// <summary>
        /// A fraction from 0 to 1; it chooses the draw pass (exactly 1 draws in the opaque pass)
        /// and becomes the alpha byte of every playlist color.
        /// </summary>
        double opacity = 1;
        /// <summary>
        /// Set by OnMouseDown when the triangle editor reports a change.
        /// </summary>
        public bool edited;
        public ITinFilterOwner filterowner;

        /// <summary>
        /// Passing null reverts to the single-color default filter, which keeps filterowner
        /// non-null.
        /// </summary>
        public void setFilter(ITinFilterOwner k)
        {
            if (k == null)
                k = new DefaultFilter( this );

            filterowner = k;
        }


        /// <summary>
        /// Places the survey under the TIN manager, makes it the data model's current survey, then
        /// selects it.
        /// </summary>
        public override void addToProject()
        {
            GlobalSingleton.DataModel.GetManager<TinManager>(true).AddChild(this);
            GlobalSingleton.DataModel.SetSurvey(this);
            base.Select(this);
        }

		public static string s_GetTypeName()
		{
            return "TinSurvey";
		}

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }


        /// <summary>
        /// For another TIN, each of its triangles is passed to this survey's Triangulator.getVolume
        /// and the per-triangle areas and volumes above and below are summed. For any other survey
        /// type the work is handed to that survey with the roles swapped, and its result is
        /// inverted. Errors are logged and give null.
        /// </summary>
        public override VolumeReportResult CalculateDifference(BaseSurvey sur, progressCallback cb)
        {
            try
            {
                if (sur == null)
                    return null;
                if (!(sur is TinSurvey))
                {
                    VolumeReportResult q2 = sur.CalculateDifference(this, cb);
                    q2.invert();
                    return q2;
                }
                TinSurvey s2 = (TinSurvey)sur;

                VolumeReportResult q = new VolumeReportResult();
                foreach (Triangulator.tinTriangle t in s2.GetTriangles())
                {
                    double vl, vh, al, ah;
                    // getVolume fills below-volume, above-volume, below-area and above-area in
                    // that order, which matches the sums that follow.
                    this.triangles_cm.getVolume(t, out vl, out vh, out al, out ah);
					q.aAbove += ah;
					q.aBelow += al;
					q.vAbove += vh;
					q.vBelow += vl;
				}
                // Sums are in cm² and cm³ because coordinates are in centimetres; dividing by
                // 10,000 and 1,000,000 gives m² and m³, so 250,000,000 cm³ becomes 250 m³.
                q.aAbove /= 10000.0;
				q.aBelow /= 10000.0;
                q.vAbove /= 1000000.0;
                q.vBelow /= 1000000.0;
                return q;
            }
            catch (Exception)
            {
                LogError("Couldn't calculate volume");
            }
            return null;
        }

    #region Opticy
        /// <summary>
        /// Exposes the opacity field to the base class under the key "opacity".
        /// </summary>
        protected override bool getOpaticy(out string name, out double frac)
        {
            name = "opacity";
            frac = opacity;
            return true;
        }

        #endregion



        /// <summary>
        /// Widens the easting, northing and z ranges over every vertex of every triangle, without
        /// checking isDeleted. Each coordinate is multiplied by 0.1 and truncated to int, so x =
        /// 12,345 cm gives 1234; the starting extremes come from IterateData itself.
        /// </summary>
        public IterateData GetIterateData()
        {

            IterateData id = new IterateData();
            foreach (var v in GetTriangles())
            {

                foreach (var p in v.points)
                {                   

                    id.nMaxE = Math.Max(id.nMaxE, (int)(p.x * 0.1));
                    id.nMinE = Math.Min(id.nMinE, (int)(p.x * 0.1));


                    id.nMaxN = Math.Max(id.nMaxN, (int)(p.y * 0.1));
                    id.nMinN = Math.Min(id.nMinN, (int)(p.y * 0.1));

                    id.nMaxZ = Math.Max(id.nMaxZ, (int)(p.z * 0.1));
                    id.nMinZ = Math.Min(id.nMinZ, (int)(p.z * 0.1));

                }

               
            }
            return id;

        }


        /// <summary>
        /// Hands out the live triangulation, which may be null; changes made through it do not
        /// raise dirtyplaylist.
        /// </summary>
        public Triangulator GetTriangulator()
        {
            return triangles_cm;
        }
        /// <summary>
        /// An empty list is returned when there is no triangulation, so callers can loop without a
        /// null check.
        /// </summary>
        private List<Triangulator.tinTriangle> GetTriangles()
        {
            if (triangles_cm == null)
                return new List<Triangulator.tinTriangle>();
            return triangles_cm.GetTriangles();
        }

        public override double GetFastZInterpolated(double x, double y)
        {
            return GetFastZ(x, y);
        }

        /// <summary>
        /// Copies the triangulation's outer boundary into a new digitized line named "Edge of "
        /// plus the survey name, optionally adding it to the project tree; returns null when there
        /// is no triangulation or getBoundary gives null.
        /// </summary>
        public EDigitizedLine createDigitizedlineFromTin(bool bAddInTree)
        {
            List<EVector3D> l = triangles_cm?.getBoundary();
            if (l == null)
                return null;

            EDigitizedLine dl = new EDigitizedLine();
            dl.EModel.Name = "Edge of " + EModel.Name;
            dl.m_bNameAsLabel = true;

            foreach (var p in l)
            {
                dl.m_vPointList_cm.Add(p);
                // One m_vKP entry is added per point so that list stays the same length as
                // m_vPointList_cm.
                dl.m_vKP.Add(1e300);
            }

            if (bAddInTree)
            {
                GlobalSingleton.DataModel.GetDigitizedLineManager(true).AddChild(dl, true);
            }

            return dl;
        }


        /// <summary>
        /// The opaque pass draws only when opacity is exactly 1 and DrawTransparentGL only
        /// otherwise, so the survey is drawn in one of the two passes, not both.
        /// </summary>
        public override void DrawGL( GLParameters Glp)
        {
            if (opacity == 1)
                drawnow( Glp );
        }

        public override void DrawTransparentGL(GLParameters Glp)
        {
            if (opacity != 1)
                drawnow( Glp );
        }

        /// <summary>
        /// Brackets safeDrawGL in a SafeScopeGL push and pop; a NullReferenceException during
        /// drawing is swallowed, and pop still runs after it.
        /// </summary>
        public void drawnow(GLParameters Glp)
		{
            SafeScopeGL ssgl = SafeScopeGL.push();
            try
            {
                safeDrawGL( Glp);
            }
            catch (NullReferenceException)
            {

            }
            ssgl.pop();
		}

        /// <summary>
        /// Builds a change code from the filter's dirty code and the opacity; when it differs from
        /// the last check, the playlists are flagged stale and every view repaints. With the
        /// default filter the code is defaultColor's ARGB, so choosing a new color in the property
        /// grid leads to a redraw here.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            bool bRes = base.OnTimer(ticks);

            if (DirtyCheck.begin(this, "ghty").add(filterowner.getDirtyCode()).add(opacity).isDirty())
            {
                dirtyplaylist = true;
                GlobalSingleton.updateAllViews();
            }

            return bRes;
        }


        /// <summary>
        /// Gives null when there is no triangulation; onExportGrid tests for that before sampling.
        /// </summary>
        public override EBoundingBox GetBoundingBox()	// return bounding box in cm
        {
            if (triangles_cm == null)
                return null;
            EBoundingBox r = new EBoundingBox();
            r.Add(triangles_cm.GetBoundingBox());
            return r;
        }

        public override int GetCellsize()
        {
            return 100;
        }




        /// <summary>
        /// The Export, Modify and volume submenus are filled through the get*Items callbacks; the
        /// volume entries list other surveys through getOtherSurveyActions and pass each one to
        /// onCalculateVolume.
        /// </summary>
        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);

            ContextWrap ss = new ContextWrap(this, items);
            ss.add("Export", getExportItems);
            ss.add("Modify", getModifyItems);
            ss.addSeparator();

            ss.add("Calculate volume", getVolumeItems);
            ss.add("Calculate model Area", onCalculateModelArea, true, false);
            ss.add("Calculate model Area 3D", onCalculateModelArea3D, true, false);
            ss.add("Create line from edge", onCreateLineFromEdge, true, false);
        }




        /// <summary>
        /// Labels come from the left half of each filters entry, and each lambda passes the same
        /// index to onExportTriangles, which keeps label and writer paired.
        /// </summary>
        private void getExportItems(ActionEater ae)
        {
            ae.add(filters[0].Split('|')[0], () => { onExportTriangles(0); }, true, false);
            ae.add(filters[1].Split('|')[0], () => { onExportTriangles(1); }, true, false);
            ae.add(filters[2].Split('|')[0], () => { onExportTriangles(2); }, true, false);
            ae.addSeparator();
            ae.add("Grid (*.xyz)...", onExportGrid, true, false);
            ae.add("ESRI grid (*.asc)...", onExportEsriGrid, true, false);
        }

        private void getModifyItems(ActionEater ae)
        {
            ae.add("Offset Z...", onOffsetZ, true, false);
            ae.add("Scale Z...", onScaleZ, true, false);

            ae.addSeparator();
            ae.add("Edit triangles...", onEditTriangles, true, false);
            ae.add("Remove large triangles...", onRemoveLargeTriangles, true, false);
            // "L" is the shortcut text shown in the menu and matches the L key handled in
            // OnKeyDown.
            ae.add("Remove triangles on line...", onRemoveTrianglesOnLine, true, false, "L");
        }



        private void getVolumeItems(ActionEater ae)
        {
            getOtherSurveyActions(ae, onCalculateVolume);
        }




		private void onCreateLineFromEdge()
		{
            createDigitizedlineFromTin(true);
        }

        /// <summary>
        /// Base handling wins; otherwise L starts the remove-triangles-on-line tool and consumes
        /// the key.
        /// </summary>
        public override bool OnKeyDown(KeyEventArgs e)
        {
            if (base.OnKeyDown(e))
                return true;

            if (e.KeyCode == Keys.L)
            {
                RemoveTrianglesOnLineTool.onRemoveTrianglesOnLine(this);
                return true;
            }
            return false;
        }

		/// <summary>
		/// Returns the triangulation or null; a non-null action names the operation in the "No
		/// triangles" error box, while null keeps the failure silent.
		/// </summary>
		private Triangulator getTriangles(string action)
		{
			if (triangles_cm != null)
				return triangles_cm;
			if( action != null)
				EMessageBox.ShowError("No triangles", action);
			return null;
		}

		/// <summary>
		/// Multiplies every z by the entered factor; the default of -1 mirrors the surface
		/// vertically, so z = 250 cm becomes -250 cm. Cancelling the prompt leaves the model
		/// untouched.
		/// </summary>
		private void onScaleZ()
		{
			Triangulator t = getTriangles("Scale Z");
			if (t == null)
                return;

            double scale = -1;
			if (!EUtil.GetUserValue("Enter scaling for z coordinates, -1 flips model.", "Scale Z", ref scale, ""))
                return;

			t.scalez(scale);
			dirtyplaylist = true;
			onMoveTo();
		}
		/// <summary>
		/// The entered offset is in metres after z-unit handling and is converted to centimetres
		/// for offset_z, so 1.5 m becomes 150 cm; the prompt labels positive values as downward.
		/// </summary>
		private void onOffsetZ()
		{

			Triangulator t = getTriangles("Offset Z");
            if (t == null)
				return;

			double offset_m = 0;
            if( !EUtil.GetUserValueUseZUnit( "Positive down", "Offset Z", ref offset_m, "offsetz"))
                return;

            t.offset_z(offset_m * 100);
			dirtyplaylist = true;
			onMoveTo();
		}
        
        private void onExportEsriGrid()
        {
            TinAscExport.onExportAsc(new List<TinSurvey>() { this });
        }

        /// <summary>
        /// Asks for the cell size, file name and writer on the UI thread and captures the unit
        /// scheme, then queues the sampling through CmdManager; CalculateGridAndWriteToFile closes
        /// the writer when it finishes.
        /// </summary>
        private void onExportGrid()
        {
            if (GetBoundingBox() == null)
            {
                EMessageBox.ShowError("No Bounds", "Export Grid");
                return;
            }
            double cmDefault = GlobalUnitScheme.GetXYValueInMeter(1);

            if (!EUtil.GetUserValueUseXYUnit("Cellsize of the exported grid?", "Export Grid", ref cmDefault, "export_grid_cellsize"))
                return;

            // The prompted cell size is treated as metres and rounded to whole centimetres, so 0.5
            // becomes 50 and 0.254 becomes 25.
            int cmCellsize = (int)Math.Round(cmDefault * 100);

            string fn = EFile.saveFileDialog("Acsii XYZ (*.xyz)|*.xyz", GetDataModel().ExportPath, null, EModel.Name);
            if (fn == null)
                return;

            StreamWriter sw = EFile.writeFile(fn);
            if (sw == null)
                return;

            var us = GlobalUnitScheme.instance;

            CmdManager.Add("Export Grid", (object o, progressCallback cb) => { wExportGrid(sw, fn, cmCellsize, us, cb); });
        }

        /// <summary>
        /// After writing, completion is marshalled to the main form. The file name is wrapped twice
        /// because BeginInvoke's object array is the argument list, so its single element becomes
        /// ExportGridComplete's args, itself a one-element array.
        /// </summary>
        private void wExportGrid(StreamWriter sw, string fn, int cellSize_cm, UnitScheme us, progressCallback progress)
        {
            CalculateGridAndWriteToFile( sw, cellSize_cm,false, null, "Export Grid", us, progress);
            MF.BeginInvoke(new simpleDel(ExportGridComplete), new object[] { new object[] { fn } });
        }



        /// <summary>
        /// Samples the surface at the centre of each cell of a grid snapped to the cell size and
        /// writes "x,y,z" lines with invariant-culture numbers, skipping cells with no surface. It
        /// closes the writer it is given, so the caller must not reuse it afterwards.
        /// </summary>
        public void CalculateGridAndWriteToFile(StreamWriter sw, int cellSize_cm, bool geographic, SimpleGeodesy geo, string progressCaption, UnitScheme us, progressCallback progress)
        {
            EBoundingBox eb = new EBoundingBox(GetBoundingBox());
            eb.SnapBounding(cellSize_cm);
            int xmin = (int)eb.xmin;
            int xmax = (int)eb.xmax;
            int ymin = (int)eb.ymin;
            int ymax = (int)eb.ymax;

            if (cellSize_cm == 0)
                cellSize_cm = 100;

            // Cell counts come from integer division over the snapped bounds; for xmin 0, xmax
            // 1,000 cm and a 100 cm cell, nx = 10, with centres at 50, 150 and on up to 950 cm.
            int nx = (xmax - xmin) / cellSize_cm;
            int ny = (ymax - ymin) / cellSize_cm;
            double n = (double)nx * (double)ny;


            int count = 0;

            double unitScaleXY = us.GetXYUnitScale();
            double unitScaleZ = us.GetZUnitScale();

            for (int row = 0; row < ny; row++)
            {
                for (int col = 0; col < nx; col++)
                {
                    double x = xmin + (col + 0.5) * cellSize_cm;
                    double y = ymin + (row + 0.5) * cellSize_cm;
                    double z = GetDTMZ(x, y);

                    count++;
                    // Progress is reported once every 4,096 cells, as the fraction of nx times ny
                    // visited so far.
                    if ((count & 0xfff) == 0)
					{ 
                        progress(count / n, progressCaption);
					}

                    // int.MinValue is GetFastZ's marker for a point outside every live triangle,
                    // so such cells produce no line.
                    if (z == int.MinValue)
                        continue;

                    // Converts centimetres to metres before unit scaling: 950 cm becomes 9.5 m,
                    // which is then multiplied by the XY or Z unit scale.
                    x = x * 0.01;
                    y = y * 0.01;
                    z = z * 0.01;

                    string sx;
                    string sy;

                    string sz = (z * unitScaleZ).ToString(CultureInfo.InvariantCulture);

                    // In geographic mode geo must be non-null; easting and northing in metres
                    // become longitude and latitude in degrees with eight decimals, and the XY
                    // unit scale is not applied to them.
                    if (geographic)
                    {
                        EVector2D v = geo.EN2LonLat_deg(new EVector2D(x, y));
                        sx = v.x.ToString("F8", CultureInfo.InvariantCulture);
                        sy = v.y.ToString("F8", CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        sx = (x * unitScaleXY).ToString(CultureInfo.InvariantCulture);
                        sy = (y * unitScaleXY).ToString(CultureInfo.InvariantCulture);
                    }

                    sw.WriteLine(sx + "," + sy + "," + sz);
                }
            }
            sw.Close();
        }
		/// <summary>
		/// Expects a one-element array holding the file name; any other shape is ignored.
		/// </summary>
		private void ExportGridComplete(object args)
		{
			object[] v = args as object[];
            if (v == null)
                return;
            if (v.Length != 1)
                return;
			EUtil.showFileReadyMessage(v[0] as string, "Grid Complete", true, true);
        }

		/// <summary>
		/// The index chooses both the save-dialog filter from filters and the writer; write errors
		/// are caught and shown with their message, and the ready message appears only after a
		/// successful write.
		/// </summary>
		protected void onExportTriangles(int index)
		{
            if (triangles_cm == null)
			{
                EMessageBox.ShowError("No triangles", "Export Triangles");
                return;
			}

            string fileType = filters[index].Split('|')[0];
            string format   = filters[index].Split('|')[1];


            string fn = UI.GUI.saveFileDialog( this, format, fileType);
            if (fn == null)
                return;
            try
            {
                if (index == 0)
                    exportTin(fn);
                if (index == 1)
                    exportLandXML(fn);
                if (index == 2)
                    exportDxf(fn);
            }
            catch (Exception e1)
            {
                EMessageBox.ShowError("E6832 " + e1.Message, "Couldn't save file");
                return;
            }
            EUtil.showFileReadyMessage(fn, fileType, true, true);
		}
		
		/// <summary>
		/// Non-null only while the triangle editor is running; OnMouseDown and getMouseIntersection
		/// each read it into a local once per call.
		/// </summary>
		TinSurveyEditor currentEditor = null;

        /// <summary>
        /// The single tool form this survey keeps; each tool entry point closes the previous one
        /// first.
        /// </summary>
        private AutoForm frm = null;


        /// <summary>
        /// Opens the editor on the current triangulation and makes this survey the input listener
        /// so clicks reach OnMouseDown; frm_FormClosed undoes both.
        /// </summary>
        private void onEditTriangles()
        {
            frm?.Close();
            currentEditor = new TinSurveyEditor( this, triangles_cm);
            frm = new AutoForm(currentEditor, "Tin editor", 300, false);
            frm.FormClosed += frm_FormClosed;
            frm.Show(GlobalSingleton.MF, true);
            GlobalSingleton.DataModel.SetInputListener(this, null);
        }

        /// <summary>
        /// Clears the editor and repaints so no editor hover state is left on screen, then shows
        /// the removal tool with its ok and cancel handlers.
        /// </summary>
        private void onRemoveLargeTriangles()
        {
            frm?.Close();
            currentEditor = null;
            GlobalSingleton.updateAllViews();
            RemoveLargeTrianglesTool cal = new RemoveLargeTrianglesTool(this);

            frm = new AutoForm(cal, "Remove Large Triangles", 300, false);
            frm.Show(GlobalSingleton.MF, cal.onok, cal.oncancel);
        }

        private void onRemoveTrianglesOnLine()
        {
            frm?.Close();
            currentEditor = null;
            GlobalSingleton.updateAllViews();
            RemoveTrianglesOnLineTool.onRemoveTrianglesOnLine(this);
        }

        /// <summary>
        /// Releases the input listener only if this survey still holds it, so another object that
        /// has since taken input keeps it.
        /// </summary>
        void frm_FormClosed(object sender, FormClosedEventArgs e)
        {
            currentEditor = null;
            frm = null;
            if (GetDataModel().IsInputListener(this))
                GetDataModel().SetInputListenerToNothing();
        }

		/// <summary>
		/// Gated by the volume-calculation feature; sums area() over all triangles returned and
		/// divides by 10,000, so 25,000,000 cm² is reported as 2,500 m² in the user's area unit.
		/// </summary>
		private void onCalculateModelArea()
		{
			if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.VolumeCalculation))
				return;
			double area = 0;

			foreach( var t in GetTriangles() )
			{
				area += t.area();
			}

			area /= 10000.0;
			EMessageBox.Show("Area = " + EUtil.FormatWithAreaUnit(area));
		}

        /// <summary>
        /// Same gate and totals as the planar version, but each triangle is measured from its
        /// source points in 3D, so sloped faces count their full surface area.
        /// </summary>
        private void onCalculateModelArea3D()
        {
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.VolumeCalculation))
                return;
            double area = 0;

            foreach (var t in GetTriangles())
            {
                area += calculateArea3D(t);
            }

            area /= 10000.0;
            EMessageBox.Show("Area = " + EUtil.FormatWithAreaUnit(area));
        }

        /// <summary>
        /// Uses the longest edge as base and the third vertex's distance from that edge as height.
        /// For (0,0,0), (4,0,0), (0,3,0) the longest edge runs from the second to the third point
        /// with length 5, the height is 2.4, and the area is 5 × 2.4 / 2 = 6.
        /// </summary>
        private double calculateArea3D(Triangulator.tinTriangle t)
        {
            List<EVector3D> p = t.points.Select(k => k.sourcePoint).ToList();
            // Appending the first two points lets indices bypass + 1 and bypass + 2 wrap around
            // the triangle for every choice of bypass from 0 to 2.
            p.Add(p[0]);
            p.Add(p[1]);
            int bypass = -1;
            double longestDist = 0;
            for (int i = 0; i < 3; i++)
            {
                double dist = p[i].Distance(p[i + 1]);
                if (dist > longestDist)
                {
                    longestDist = dist;
                    bypass = i;
                }
            }
            EVector3D v1 = p[bypass + 1] - p[bypass];
            EVector3D v2 = p[bypass + 2] - p[bypass];
            EVector3D vZ = v1.cross(v2);
            // v1 × (v1 × v2) lies in the triangle's plane at right angles to the base, so after
            // normalising, its dot product with v2 is the third vertex's height above the base
            // line.
            EVector3D vY = v1.cross(vZ);
            vY.normalize(1);
            double height = Math.Abs(vY.dot(v2));

            return longestDist * height / 2;
        }

        /// <summary>
        /// Gets XYZ from model by searching until the correct grid cell is found.
        /// </summary>
        public override void GetDTMZ(List<EVector3D> vEND_cm, string geometryMode, int iBeg, int iEnd, int nSampleSize, geometryProgress progressCallback)
		{

			if(vEND_cm == null)
				return;

			Triangulator tri = triangles_cm;
			if(tri == null)
				return;

			// Indices run from iBeg to iEnd inclusive, so iEnd must be below the list count;
			// UpdateZ sets each point's z in place, and points off the surface get int.MinValue so
			// callers can test them like GetFastZ results.
			for (int i = iBeg; i <= iEnd; i++)
			{
				EVector3D q = vEND_cm[i];
				if (q == null)
					continue;
				if (!tri.UpdateZ(q))
				{
					q.z = int.MinValue;
				}
			}
		}

        /// <summary>
        /// Behaves exactly as GetFastZ, including int.MinValue off the surface.
        /// </summary>
        public override double  GetDTMZ(double x, double y)	// returns z value at (x,y)
		{
			return  GetFastZ(x,y);
		}
		
        
		/// <summary>
		/// The field names passed as strings ("m_currentType", "defaultColor", "lineColor",
		/// "thickness_px") must match the fields exactly for the grid to bind them.
		/// </summary>
		public override void GetDynamicGrid(dynamicGridContent dgc)
		{
			base.GetDynamicGrid(dgc);
            addProfileViewProperties(dgc);
            AddAttributeToDynamicGrid(dgc);
            dgc.addCategory("TIN Settings");

			dgc.addEnum("Style", "m_currentType", "");
			dgc.addColor("Color", "defaultColor", "Color of triangles");
			dgc.addColor("Line color", "lineColor", "");

			dgc.addSlider("Line thickness", "thickness_px", "px", 1, 0, 10, "", false);
        }

        /// <summary>
        /// Finds the triangle under (x, y) in plan with GetIntersection2D and returns the hit
        /// point's z. int.MinValue comes back when there is no triangulation, no hit, no target
        /// point, or the hit triangle is flagged deleted, so removed triangles act as holes.
        /// </summary>
        public override double GetFastZ(double x, double y)
        {

            Triangulator t = triangles_cm;
            if (t == null)
                return int.MinValue;
            var ir = t.GetIntersection2D(new EVector2D(x, y));
            if (ir == null)
                return int.MinValue;

            if (ir.target == null)
                return int.MinValue;
            if (ir.triangle.isDeleted)
                return int.MinValue;

            return ir.target.z;
        }



        /// <summary>
        /// While the editor is running, clicks go to it first; a true result means triangles
        /// changed, so the survey is flagged edited and its playlists stale. Base handling runs in
        /// every case.
        /// </summary>
        public override bool OnMouseDown(GLParameters Glp, MouseEventArgs e)
        {
            var ed = currentEditor;
            Triangulator trg = triangles_cm;
            if (ed != null && trg != null)
            {
                if (ed.OnMouseDown(trg))
                {
                    edited = true;
                    dirtyplaylist = true;
                }
            }
            return base.OnMouseDown( Glp, e);
        }

        /// <summary>
        /// Clears the editor's hover state before casting so a miss leaves no stale highlight. The
        /// camera's mouse ray is then intersected with the triangulation; a hit returns the point
        /// and camera distance and, while editing, stores the hovered triangle and closest edge for
        /// the editor.
        /// </summary>
        public override EMouseIntersectionPoint3D getMouseIntersection(GLParameters Glp)
        {
            var ed = currentEditor;
            if( ed != null)
            {
				ed.mouseHooverTriangle = null;
				ed.mouseClosestLine = null;
            }
            if(triangles_cm == null)
                return null;

            var v = triangles_cm.GetIntersection(Glp.Camera.MouseRaySource, Glp.Camera.MouseRayDirection);
            if (v == null)
                return null;
            if (v.target != null)
            {
                EMouseIntersectionPoint3D m = new EMouseIntersectionPoint3D();

                m.set(v.target);

				m.m_dCameraDistance_cm = v.targetDistance;

				if (ed!=null)
				{
					ed.mouseHooverTriangle = v.triangle;
					ed.mouseClosestLine = v.closestLine;
				}
                return m;
            }
            return null;
		}


        /// <summary>
        /// Wraps the 3D mouse hit with this survey as owner, or gives null when the ray misses.
        /// </summary>
        public override TouchedObject GetMouseTouchPoint(GLParameters glp)
        {
            EMouseIntersectionPoint3D g = getMouseIntersection(glp);
            if (g == null)
                return null;
            return new TouchedObject(g, this);
        }


        public override void GetRawPoints(EPolygon2D boundary, RawPointEater eaterGetRawPoints, geometryProgress progress = null)
		{

		}

        /// <summary>
        /// Requires a triangulation holding at least one triangle; deleted flags are not
        /// considered.
        /// </summary>
        public override bool IsValid()
        {
            if (triangles_cm == null)
                return false;
            if (triangles_cm.triangles == null)
                return false;
            if (triangles_cm.triangles.count == 0)
                return false;
            return true;
        }






        public override void LoadFiles(List<string> files)
        {
            LoadFilesQ( files, null);
        }


        /// <summary>
        /// Dispatches on extension: the first .tin, .xml, .edm or .epdm file is loaded at once and
        /// the method returns, ignoring any files after it. Other files are read as text lines of x
        /// y z, taken through sourceTransform into metres and stored in centimetres. Once every
        /// file is read, a progress form runs load, which triangulates the points together with any
        /// existing vertices.
        /// </summary>
        public void LoadFilesQ(List<string> files, SourceTransform sourceTransform = null )
		{
			if (sourceTransform == null)
				sourceTransform = SourceTransform.defaultTransform();
            
			List<EVector3D> points = new List<EVector3D>();
            
			foreach (string s in files)
			{
				if (s.EndsWith(".tin", true, CultureInfo.InvariantCulture))	
				{
					loadTin( s);
					return;
				}
				if (s.EndsWith(".xml", true, CultureInfo.InvariantCulture))
				{
					loadLandXML( s);
					return;
				}
				if (s.EndsWith(".edm", true, CultureInfo.CurrentCulture))
				{
					edmReader(s);
					return;
				}
				if (s.EndsWith(".epdm", true, CultureInfo.CurrentCulture))
				{
					epdmReader(s);
					return;
				}

                foreach (string sline in EFile.ReadAllLines(s))
                {
                    EVector3D v = new EVector3D();
                    if (Geometry.parseLine(sline, ref v.x, ref v.y, ref v.z, 1))
                    {
                        double x, y, z;
                        sourceTransform.transform2m(v.x, v.y, v.z, out x, out y, out z);
                        // transform2m gives metres; multiplying by 100 stores centimetres, so
                        // 12.34 m becomes 1234 cm.
                        v.x = 100 * x;
                        v.y = 100 * y;
                        v.z = 100 * z;

						// If the list cannot grow, all points gathered so far are dropped, the
						// error is logged on the main form's thread, and no triangulation is
						// built.
						try
						{
                        points.Add(v);
						}
                        catch (OutOfMemoryException)
						{
							points.Clear();
							GlobalSingleton.MF_BeginInvoke(()=>{
                                GlobalSingleton.LogError("Failed to create TIN Survey because we run out of memory.");
							});
							return;
						}
                    }

                }
            }
			Alvetro.Utils.ProgressForm.Start(
				"Building TIN model", 
				"Calculating optimal set of triangles", 
				(Alvetro.Utils.ProgressForm.ThreadInfo ti) => { load(points, ti); }, true, null, GlobalSingleton.MF);
		}

        /// <summary>
        /// Replaces the current triangulation with the grid points; no merge with existing vertices
        /// takes place.
        /// </summary>
        private void edmReader(string fn)
        {
            var v = ReadEDMpoints(fn);
            LoadPoints(v);
        }

        /// <summary>
        /// Reads a comma-separated height grid. The first row yielding a value gives the column
        /// coordinates (x, into v2); each later row starts with its row coordinate (y, into v1),
        /// followed by z values (into v3). Blank lines and lines containing '#' anywhere are
        /// skipped, and all values pass through the unit scheme into metres and then centimetres.
        /// </summary>
        private List<EVector3D> ReadEDMpoints(string fn)
        {
            var file = EFile.readTextFile(fn, false);
            if (file == null)
                return new List<EVector3D>();

            string s = file.ReadLine();

            List<double> v1 = new List<double>();
            List<double> v2 = new List<double>();
            List<double> v3 = new List<double>();

            double d = 0.0;

            List<int[]> missingValues = new List<int[]>();

            bool first = true;
            bool ValidColumnNames = false;

            List<EVector3D> Points_cm = new List<EVector3D>();

            while (s != null)
            {
                if (string.IsNullOrWhiteSpace(s))
                {
                    s = file.ReadLine();
                    continue;
                }
                if (s.Contains("#"))
                {
                    s = file.ReadLine();
                    continue;
                }
                string[] lines = s.Split(',');
                for (int j = 0; j < lines.Length; j++)
                {
                    if (string.IsNullOrWhiteSpace(lines[j]))
                    {
                        // Field j maps to header entry j - 1 because field 0 holds the row
                        // coordinate. With header ",0,10", v2 = [0, 10]; the row "5,1.2," gives v1
                        // = [5], v3 = [1.2] and a missing cell (0, 1), so only the point (0, 5,
                        // 1.2) is produced.
                        if (!first)
                        {
                            missingValues.Add(new int[2] { v1.Count - 1, j - 1 });
                        }
                        continue;
                    }
                    try
                    {
                        // TryParse sets d to 0 when a field is not a number, so such a field is
                        // stored as 0 instead of being rejected.
                        double.TryParse(lines[j], NumberStyles.Float, CultureInfo.CurrentCulture, out d);
                        if (!first)
                        {
                            if (j == 0)
                            {
                                v1.Add(d);
                            }
                            else
                            {
                                v3.Add(d);
                            }
                        }
                        else
                        {
                            v2.Add(d);
                            ValidColumnNames = true;
                        }
                    }
                    catch
                    {
                        throw new FileLoadException("File has wrong format");
                    }

                }
                // The header ends with the first row that produced at least one value; earlier
                // rows whose fields were all blank leave first set.
                if (ValidColumnNames)
                {
                    first = false;
                }
                s = file.ReadLine();

            }
            int count = 0;
            bool missing = false;
            // This builds the grid by pairing each header value (j) with each row value (i). v3 is
            // read in order through count, so v3 must hold one value per non-missing cell, in the
            // same order, row by row; missing cells are stored as (row, column).
            for (int i = 0; i < v1.Count; i++)
            {
                for (int j = 0; j < v2.Count; j++)
                {
                    foreach (var col in missingValues)
                    {
                        if (col[0] == i && col[1] == j)
                        {
                            missing = true;
                        }
                    }

                    if (!missing)
                    {
                        Points_cm.Add(new EVector3D(
                                                GlobalUnitScheme.GetXYValueInMeter(v2[j]) * 100,
                                                GlobalUnitScheme.GetXYValueInMeter(v1[i]) * 100,
                                                GlobalUnitScheme.GetZValueInMeter(v3[count]) * 100));
                        count += 1;
                    }
                    else
                    {
                        missing = false;
                    }
                }
            }

            file.Close();
            return Points_cm;
        }

        private void epdmReader(string fn)
        {
            var v = ReadEPDMpoints(fn);
            LoadPoints(v);
        }

        /// <summary>
        /// Reads comma-separated x,y,z rows; fields beginning with a letter, such as a row of
        /// column names, are skipped, and a fourth field raises FileLoadException. Column 0 goes to
        /// v2 (x), 1 to v1 (y) and 2 to v3 (z), and one point is built per z value, converted
        /// through the unit scheme to centimetres.
        /// </summary>
        private List<EVector3D> ReadEPDMpoints(string fn)
        {
            var file = EFile.readTextFile(fn, false);
            if (file == null)
                return new List<EVector3D>();

            string s = file.ReadLine();
            List<double> v1 = new List<double>();
            List<double> v2 = new List<double>();
            List<double> v3 = new List<double>();
            double d = 0.0;

            List<EVector3D> Points_cm = new List<EVector3D>();

            while (s != null)
            {
                if (string.IsNullOrWhiteSpace(s))
                {
                    s = file.ReadLine();
                    continue;
                }
                if (s.Contains("#"))
                {
                    s = file.ReadLine();
                    continue;
                }
                string[] lines = s.Split(',');
                for (int j = 0; j < lines.Length; j++)
                {
                    if (string.IsNullOrWhiteSpace(lines[j]))
                    {
                        continue;
                    }
                    try
                    {
                        if (string.IsNullOrWhiteSpace(lines[j]) || char.IsLetter(lines[j][0]))
                            continue;

                        double.TryParse(lines[j], NumberStyles.Float, CultureInfo.CurrentCulture, out d);
                        switch (j)
                        {
                            case 0:
                                v2.Add(d);
                                break;
                            case 1:
                                v1.Add(d);
                                break;
                            case 2:
                                v3.Add(d);
                                break;
                            default:
                                throw new FileLoadException("File has wrong format");
                        }
                    }
                    catch
                    {
                        throw new FileLoadException("File has wrong format");
                    }
                }
                s = file.ReadLine();
            }
            for (int i = 0; i < v3.Count; i++)
            {
                Points_cm.Add(new EVector3D(
                                        GlobalUnitScheme.GetXYValueInMeter(v2[i]) * 100,
                                        GlobalUnitScheme.GetXYValueInMeter(v1[i]) * 100,
                                        GlobalUnitScheme.GetZValueInMeter(v3[i]) * 100));
            }

            file.Close();
            return Points_cm;
        }

		/// <summary>
		/// Runs under the progress form started by LoadFilesQ; merges in the existing vertices,
		/// builds a new Triangulator that reports progress to the form, then flags the playlists
		/// stale.
		/// </summary>
		private void load(List<EVector3D> points, Alvetro.Utils.ProgressForm.ThreadInfo ti)
		{
            points = getTotalList(points); // Always loads existing points also

            triangles_cm = new Triangulator(points, 
                (double frac, string message)=> { ti.onProgress(frac, message); } );
            dirtyplaylist = true;
        }

        /// <summary>
        /// With no triangulation the new points are used as they are. Otherwise each triangle's
        /// three source points are gathered, so shared vertices appear several times, the new
        /// points are appended, and Distinct removes repeats using EVector3D's equality.
        /// </summary>
        private List<EVector3D> getTotalList(List<EVector3D> points)
        {
            List<EVector3D> total_points = null;
            if (triangles_cm == null)
            {
                total_points = points;
            }
            else
			{
                total_points = new List<EVector3D>();
                foreach( var ttr in triangles_cm.GetTriangles())
				{
                    foreach (var tp in ttr.points)
                    {
                        total_points.Add(tp.sourcePoint);
                    }
                }

				total_points.AddRange(points);

                total_points = total_points.Distinct().ToList(); // remove duplicates
            }

            return total_points;
        }

		/// <summary>
		/// Triangulates the given points from scratch, discarding the current triangulation, and
		/// flags the playlists stale.
		/// </summary>
		public void LoadPoints(List<EVector3D> Points_cm)
        {
            triangles_cm = new Triangulator( Points_cm, null);
            dirtyplaylist = true;
        }


		public override string GetFileExtension()
		{
            return TinManager.fileExtension;
		}
		protected override string GetSaveFolderName()
		{
			return TinManager.saveFolder;
		}
		/// <summary>
		/// Writes the triangles in the native .tin format and records the path as the repository
		/// path.
		/// </summary>
		protected override bool DoFileSave(string absolutePath)
		{
			// serialization is done in this call
			exportTin(absolutePath);
			m_sRepositoryPath = absolutePath;
			return true;
		}

        /// <summary>
        /// Stores only the data file's relative path plus display settings, because the triangles
        /// live in that file; defaults apply when a key is absent.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);


            string fn = selFileInfo.GetRelativePath;

            ser.SerializeColor(ref  defaultColor, "Color", Color.White);

           
            ser.SerializeString(ref fn, "FileName", null );

            ser.SerializeEnum( ref m_currentType, "Style", displayType.Surface);

            ser.SerializeColor( ref lineColor, "LineColor", Color.Black );
            ser.SerializeDouble(ref thickness_px, "LineThickness", 0.6);
            ser.SerializeDouble(ref opacity, "Opacity", 1);




            if (ser.IsLoading())
            {
                // On load the stored path is resolved against the project folder and reloaded
                // through LoadFiles, whose extension dispatch picks the reader.
                string absolute = PathTool.getAbsolutePath( DataModel.getProjectPath(), fn);

                List<string> lfiles = new List<string>();
                lfiles.Add(absolute);
                LoadFiles(lfiles);


                m_sRepositoryPath = absolute;
            }
        }

		/// <summary>
		/// Builds a flat rectangle at height z over the box, split into two triangles along the
		/// diagonal from (xmin, ymin) to (xmax, ymax), and sums the triangulator's volumes and
		/// areas for both halves. Outputs stay in centimetre units and are matched to the
		/// Triangulator.getVolume results by name, not by position. A triangulation must exist.
		/// </summary>
		internal void getVolume(EBoundingBox tmpBB, int z, out double vh, out double vl, out double ah, out double al)
		{
            Triangulator.tinPoint t1 = new Triangulator.tinPoint(new EVector3D(tmpBB.xmin, tmpBB.ymin, z));
            Triangulator.tinPoint t2 = new Triangulator.tinPoint(new EVector3D(tmpBB.xmin, tmpBB.ymax, z));
            Triangulator.tinPoint t3 = new Triangulator.tinPoint(new EVector3D(tmpBB.xmax, tmpBB.ymax, z));
            Triangulator.tinPoint t4 = new Triangulator.tinPoint(new EVector3D(tmpBB.xmax, tmpBB.ymin, z));
			Triangulator.tinTriangle T1 = new Triangulator.tinTriangle (new Triangulator.tinLine( t1,t2), new Triangulator.tinLine( t2,t3), new Triangulator.tinLine(t1 ,t3  ) );
			Triangulator.tinTriangle T2 = new Triangulator.tinTriangle (new Triangulator.tinLine( t1,t4), new Triangulator.tinLine( t3,t4), new Triangulator.tinLine(t1 ,t3  ) );

            this.triangles_cm.getVolume(T1, out vl, out vh, out al, out ah);
            double vl2, vh2, al2, ah2;
            this.triangles_cm.getVolume(T2, out vl2, out vh2, out al2, out ah2);

            vl += vl2;
            vh += vh2;
            al += al2;
            ah += ah2;
        }


        /// <summary>
        /// Without a header, one is filled from the current time, the project file path (or
        /// "Project" when there is no data model), the application version and the survey name.
        /// </summary>
        public void exportLandXML(string fn, LandXmlHeader h = null)
        {
            if (h == null)
            {
				h = new LandXmlHeader();
                h.date = DateTime.Now.ToStringVV();
                h.time = DateTime.Now.ToStringHH();
                h.projectname = GetDataModel() != null ? GetDataModel()._ProjectFilePath : "Project";
                h.version = Application.ProductVersion;
                h.surfacename = EModel.Name;
            }

			exportLandXML_now(triangles_cm, fn, h);
		}
		/// <summary>
		/// Writes a LandXML 1.2 document with metric units and one TIN surface; does nothing when
		/// there is no triangulation.
		/// </summary>
		public static void exportLandXML_now(Triangulator triangles_cm, string fn, LandXmlHeader h = null)
		{
            if (triangles_cm == null)
                return;
            simpleXMLWriter xmlWriter = new simpleXMLWriter();
            var b = xmlWriter.addTag("LandXML")
                .setParam("xmlns", "http://www.landxml.org/schema/LandXML-1.2")
                .setParam("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance")
                .setParam("xsi:schemaLocation", "http://www.landxml.org/schema/LandXML-1.2 http://www.landxml.org/schema/landxml-1.2/LandXML-1.2.xsd")
                .setParam("version", "1.2")
                .setParam("date", h.date)
                .setParam("time", h.time);
            var Units = b.addTag("Units");
            Units.addTag("Metric")
                .setParam("areaUnit", "squareMeter")
                .setParam("linearUnit", "meter")
                .setParam("volumeUnit", "cubicMeter")
                .setParam("temperatureUnit", "celsius")
                .setParam("pressureUnit", "HPA");
            var Applications = b.addTag("Application");
            Applications.setParam("name", "Examplesoft NaviModel")
                .setParam("manufacturer", "Examplesoft")
                .setParam("version", h.version)
                .setParam("manufacturerURL", "www.examplesoft.example");
            var Project = b.addTag("Project").setParam("name", h.projectname);
            var Surfaces = b.addTag("Surfaces");
            var Surface = Surfaces.addTag("Surface").setParam("name", h.surfacename);
            Surface.addTag("SourceData");
            var Definition = Surface.addTag("Definition").setParam("surfType", "TIN");

            //add points
            Dictionary<Triangulator.tinPoint, int> pointColl = new Dictionary<Triangulator.tinPoint, int>();

            int nextPointIndex = 0;

            CultureInfo c = CultureInfo.InvariantCulture;


            // point_indexes is reused for every triangle; the loop sets all three slots before the
            // face is written.
            int[] point_indexes = new int[3];
            var tag_pnts = Definition.addTag("Pnts");
            var tag_faces = Definition.addTag("Faces");

            foreach (Triangulator.tinTriangle t in triangles_cm.GetTriangles())
            {
                for (int i = 0; i < 3; i++)
                {
                    Triangulator.tinPoint p = t.points[i];
                    // Each distinct tinPoint gets one P element with a 0-based id the first time
                    // it is seen; later triangles sharing the vertex reuse that id through
                    // pointColl.
                    if (!pointColl.TryGetValue(p, out point_indexes[i]))
                    {
                        pointColl.Add(p, nextPointIndex);
                        point_indexes[i] = nextPointIndex;
                        // Content order is y, x and negated z, each divided by 100 into metres,
                        // matching LandXML's northing, easting, elevation order; x = 50,000, y =
                        // 20,000, z = -1,500 cm writes "200 500 15", and loadLandXML undoes the
                        // swap and the sign.
                        tag_pnts.addTag("P").setParam("id", nextPointIndex.ToString()).setContent(
                            (p.sourcePoint.y / 100.0).ToString(c) + " " +
                            (p.sourcePoint.x / 100.0).ToString(c) + " " +
                            (-p.sourcePoint.z / 100.0).ToString(c));
                        nextPointIndex++;
                    }
                }
                tag_faces.addTag("F").setContent(point_indexes[0].ToString() + " " + point_indexes[1].ToString() + " " + point_indexes[2].ToString());
            }
            xmlWriter.write(fn, true);
        }
        /// <summary>
        /// Writes an ENTITIES section with one 3DFACE per triangle on layer "1" with color 3 and
        /// coordinates in metres; a write failure reported by EFile.isAborted is shown before
        /// closing.
        /// </summary>
        private void exportDxf(string fn)
        {
            System.IO.StreamWriter sw = Alvetro.Utils.EFile.writeFile(fn);
            if (sw == null)
                return;

            sw.WriteLine("0");
            sw.WriteLine("SECTION");
            sw.WriteLine("2");
            sw.WriteLine("ENTITIES");

            if (triangles_cm != null)
            {
                CultureInfo c = CultureInfo.InvariantCulture;

                foreach (Triangulator.tinTriangle t in GetTriangles())
                {
                    
                    sw.WriteLine("0");
                    sw.WriteLine("3DFACE");

                    sw.WriteLine("8");
                    sw.WriteLine("1");
                    sw.WriteLine("62");
                    sw.WriteLine("3");

                    // A 3DFACE takes four corners, group codes 10/20/30 through 13/23/33; the
                    // fourth corner repeats the third vertex so that the face is a triangle.
                    for (int index = 0; index < 4; index++) 
                    {                   
                        int i = index;
                        if (index == 3)
                           i = 2;
                        Triangulator.tinPoint p = t.points[i];
                        sw.WriteLine("1" + index.ToString());
                        sw.WriteLine((p.sourcePoint.x * 0.01).ToString(c));
                        sw.WriteLine("2" + index.ToString());
                        sw.WriteLine((p.sourcePoint.y * 0.01).ToString(c));
                        sw.WriteLine("3" + index.ToString());
                        sw.WriteLine((p.sourcePoint.z * 0.01).ToString(c));
                    }
                }
            }
            sw.WriteLine("0");
            sw.WriteLine("ENDSEC");
            sw.WriteLine("0");
            sw.WriteLine("EOF");

            if (EFile.isAborted(sw))
                EMessageBox.Show("Error writing TIN model file..");

            sw.Close();
        }
        /// <summary>
        /// Delegates to Triangulator.saveAsTin with factor 0.01, the inverse of the 100 that
        /// loadTin passes to parseLine.
        /// </summary>
        private void exportTin(string fn)
        {
            Triangulator.saveAsTin(triangles_cm, fn, 0.01);
        }

        /// <summary>
        /// Builds a triangulation from indexed faces; on failure the current triangulation is kept
        /// and false is returned. dirtyplaylist is not raised here.
        /// </summary>
        public bool loadTriangles(IEnumerable<EVector3D> points, List<int[]> triangles)
		{
			var t = Triangulator.fromTriangles(points, triangles);
			if(t == null)
				return false;

			triangles_cm = t;
			return true;
		}

        /// <summary>
        /// Names the survey after the file name without its last four characters (".xml"). Files
        /// whose root is not LandXML, whose version is outside 1.0 to 1.2, or which lack Units or
        /// Surfaces are rejected with false.
        /// </summary>
        private bool loadLandXML(string fn)
        {
            FileInfo fi = new FileInfo(fn);
            EModel.Name = fi.Name.Substring(0, fi.Name.Length - 4);
            simpleXMLReader landXMLreader = new simpleXMLReader(fn);


            double unitconv = 1;
            if (landXMLreader.getName() != "LandXML")
                return false;

            if (landXMLreader.getParam("version") != "1.0" && landXMLreader.getParam("version") != "1.1" && landXMLreader.getParam("version") != "1.2")
                return false;//File created in not in the required verion of the XML file

            if (landXMLreader.findChild("Units") == null)
                return false; //Units does not exit

            if (landXMLreader.findChild("Surfaces") == null)
                return false; // Surfaces does not exit

            var Units = landXMLreader.findChild("Units").findChild("Metric");
            if (Units == null)
                Units = landXMLreader.findChild("Units").findChild("Imperial");
            // unitconv turns the file's linear unit into centimetres, so a value of 10 in a foot
            // file becomes 304.8 cm; an unlisted or missing unit keeps the factor 1.
            if (Units != null)
            {
                string length_unit = Units.getParam("linearUnit");// metre or foot
                if (length_unit == "kilometer")
                    unitconv = 1e5;
                if (length_unit == "meter")
                    unitconv = 100;
                if (length_unit == "centimeter")
                    unitconv = 1; // need to scale. internal unit is 1 cm
                if (length_unit == "millimeter")
                    unitconv = 0.1; // need to scale. internal unit is 1 cm
                if (length_unit == "foot")
                    unitconv = 30.48;
                if (length_unit == "inch")
                    unitconv = 2.54;
                if (length_unit == "mile")
                    unitconv = 1.609344e5;
                if (length_unit == "USSurveyFoot")
                    unitconv = 30.480060960121918;
            }

            simpleXMLTag surfaceNode = null;

            // Each Surface is loaded in turn through loadTriangles, so with several surfaces each
            // replaces the one before and the last one that loads remains; a surface without a TIN
            // Definition ends the read with false.
            while (true)
            {
                surfaceNode = landXMLreader.findChild("Surfaces").findNextChild(surfaceNode, "Surface");
                if (surfaceNode == null) break; // no more surfaces

                string name = surfaceNode.getParam("name");
                var definitionNode = surfaceNode.findChild("Definition");
                if (definitionNode == null)
                    return false; // Difintion does not exit
                
                if (definitionNode.getParam("surfType") != "TIN")
                    return false;//The surface is not a TIN surface


                //add points
                simpleXMLTag points_list = definitionNode.findChild("Pnts");
                Dictionary<int, int> pointIndexById = new Dictionary<int, int>();
                List<EVector3D> sortedPoints = new List<EVector3D>();
                // A P element without an id takes the previous id plus one, starting at 1;
                // pointIndexById maps file ids to list positions, and a repeated id makes
                // Dictionary.Add throw.
                int i = 1;
                foreach (simpleXMLTag p in points_list.subTags)
                {
                    string index = p.getParam("id");
                    if (index.Length > 0) 
                        i = Int32.Parse(index);

                    string[] points_str = p.getContent().Trim( new char[]{ '\r', '\n', ' ', '\t' }).Split(' ');

                    // Content is northing, easting, elevation, so field 1 becomes x, field 0
                    // becomes y, and the elevation is negated into internal z, all scaled by
                    // unitconv.
                    EVector3D ev = new EVector3D(double.Parse(points_str[1], CultureInfo.InvariantCulture) * unitconv,
                                                double.Parse(points_str[0], CultureInfo.InvariantCulture) * unitconv,
                                                -double.Parse(points_str[2], CultureInfo.InvariantCulture) * unitconv);
                    pointIndexById.Add(i, sortedPoints.Count);
                    sortedPoints.Add(ev);
                    i++;
                }

                //add triangles
                 
                var face_list = definitionNode.findChild("Faces");
                List<int[]> triangles = new List<int[]>();
                foreach (simpleXMLTag t in face_list.subTags)
                {
                    string[] points_str = t.getContent().Trim(new char[] { '\r', '\n', ' ', '\t' }).Split(' ');
                    int[] face = new int[3];
                    for (int k = 0; k < 3; k++)
                    {
                        // Face entries are file ids translated to list positions; a single unknown
                        // id rejects the whole file.
                        if (!pointIndexById.TryGetValue(Int32.Parse(points_str[k]), out face[k]))
                            return false; // face refers to a point that does not exist
                    }
                    triangles.Add(face);
                }

				if (!loadTriangles(sortedPoints, triangles))
					return false;
            }
            return true;
        }


        /// <summary>
        /// Reads the native text format: a "#TINMODEL 1.0" first line, then "P x y z" lines and "T
        /// a b c" lines with 0-based indices into the points read so far, so points must come
        /// before the triangles that use them. Lines shorter than three characters are ignored. A
        /// parse error stops reading, shows a message and leaves the current triangulation
        /// unchanged.
        /// </summary>
        private void loadTin(string fn)
        {

            EModel.Name = Path.GetFileNameWithoutExtension(fn);
            var file = EFile.readTextFile(fn, false);
            if (file == null)
                return;


            string s;
            List<EVector3D> points = new List<EVector3D>();

            List<int[]> triangles = new List<int[]>();
            bool error = false;


            s = file.ReadLine();
            if (s == null)
                return;
            if (!s.StartsWith("#TINMODEL 1.0"))
                return;


            for (s = file.ReadLine(); s != null; s = file.ReadLine())
            {
                if (s.Length < 3)
                    continue;

                double x = 0, y = 0, z = 0;
                switch (s[0])
                {
                    case 'P':
                        // Remove(0, 2) drops the leading "P " before parsing, and 100 is the scale
                        // passed to parseLine, mirrored by the 0.01 in exportTin.
                        if (Geometry.parseLine(s.Remove(0, 2), ref x, ref y, ref z, 100))
                            points.Add(new EVector3D(x, y, z));
                        else
                            error = true;
                        break;
                    case 'T':
                        string[] line = s.Split(' ');
                        if (line.Length < 4)
                        {
                            error = true;
                            break;
                        }

                        int a = Int32.Parse(line[1]);
                        int b = Int32.Parse(line[2]);
                        int c = Int32.Parse(line[3]);

                        if (a < 0 || a >= points.Count || b < 0 || b >= points.Count || c < 0 || c >= points.Count)
                            error = true;

                        triangles.Add(new int[3] { a, b, c });
                        break;
                }
                if (error)
                    break;

            }

            file.Close(); file.Dispose();

            if (error)
            {
                EMessageBox.Show("An error occured during reading the .TIN file: \n" + fn, "Error in .TIN file");
                return;
            }

            loadTriangles(points, triangles );

        }

        /// <summary>
        /// Keeps each triangle that is not deleted and has all three source points, colors it
        /// through the current filter, then sorts by color so the surface playlist changes the GL
        /// color only where the color changes.
        /// </summary>
        private void recordPlaylist(EVector3D playlistCenter)
        {
            List<gltriangle> lt = new List<gltriangle>();
            var filter = filterowner.getFilter();
            foreach (Triangulator.tinTriangle t in GetTriangles())
            {
                if (t.isDeleted)
                    continue;
                if (t.points[0].sourcePoint == null)
                    continue;
                if (t.points[1].sourcePoint == null)
                    continue;
                if (t.points[2].sourcePoint == null)
                    continue;

                EVector3D v1 = t.points[1].sourcePoint - t.points[0].sourcePoint;
                EVector3D v2 = t.points[2].sourcePoint - t.points[0].sourcePoint;
                // The normal is the unnormalised cross product, so its direction follows the
                // vertex order.
                EVector3D normal1 = v1.cross(v2);


                gltriangle tmp = new gltriangle();
                tmp.t = t;
                tmp.color = filter.getColor(t);
                tmp.normal = normal1;


                // Opacity replaces the alpha byte: 0.5 gives 127, so a filter color 0xFF808080
                // becomes 0x7F808080.
                int iOpacity = (int)(opacity * 255);
                tmp.color &= 0xffffff;
                tmp.color |= (iOpacity << 24);

                lt.Add(tmp);
            }

            lt.Sort(sortbycolor);

			createSurfacePlaylist(playlistCenter, lt);
            createLinesPlaylist(playlistCenter, lt);      
        }

        private class gltriangle
        {
            public int color;
            public Triangulator.tinTriangle t;
            public EVector3D normal;
        }

        /// <summary>
        /// Records the same triangles as vertex positions only, with no color or normal calls.
        /// </summary>
        private void createLinesPlaylist(EVector3D playlistCenter, List<gltriangle> v)
        {
            playlistLines.beginRecord(playlistCenter);
            eGl.BeginTriangles();
            foreach (gltriangle tmp in v)
            {
                for (int i = 0; i < 3; i++)
                {
                    // Vertices are stored as offsets from playlistCenter, the origin handed to
                    // beginRecord.
                    eGl.glVertex(tmp.t.points[i].sourcePoint.x - playlistCenter.x,
                        tmp.t.points[i].sourcePoint.y - playlistCenter.y,
                        tmp.t.points[i].sourcePoint.z - playlistCenter.z);
                }
            }
            eGl.End();
            playlistLines.endRecord();
        }

        /// <summary>
        /// Records one colored, lit triangle per entry, in the color-sorted order prepared by
        /// recordPlaylist.
        /// </summary>
        private void createSurfacePlaylist(EVector3D playlistCenter, List<gltriangle> v)
        {
            playlistSurface.beginRecord(playlistCenter);
            eGl.BeginTriangles();

            // glColor4 is issued only when a triangle's color differs from the previous one, so a
            // sorted list sets each distinct color once.
            int lastColor = -6;

            foreach (gltriangle tmp in v)
            {
                if (lastColor != tmp.color)
                {
                    lastColor = tmp.color;
                    eGl.glColor4(lastColor);

                }

                eGl.Normal(tmp.normal.x,

                    tmp.normal.y,
                    tmp.normal.z);


                for (int i = 0; i < 3; i++)
                {
                    eGl.glVertex(tmp.t.points[i].sourcePoint.x - playlistCenter.x,
                        tmp.t.points[i].sourcePoint.y - playlistCenter.y,
                        tmp.t.points[i].sourcePoint.z - playlistCenter.z);
                }
            }
            eGl.End();
            playlistSurface.endRecord();
        }

        /// <summary>
        /// Compares colors as signed ints, so colors whose alpha is 128 or more are negative and
        /// sort before more transparent ones.
        /// </summary>
        int sortbycolor(gltriangle x, gltriangle y)
        {
            return x.color.CompareTo( y.color );
        }

		/// <summary>
		/// Lets callers that changed triangles in place mark the playlists stale and refresh
		/// picking; triangles_cm must be non-null.
		/// </summary>
		internal void update()
		{
            dirtyplaylist = true;
			triangles_cm.updatePicking();
		}


		#region Importable implementation

		/// <summary>
		/// Reads the file line by line, splits each line with the template, and keeps lines whose
		/// easting and northing parse, through the data model's geodesy when the template is
		/// geographic. z is read with the Z unit, and all three values are multiplied by 100 into
		/// centimetres. The survey is named after the file, triangulated from scratch, and large
		/// triangles are then flagged deleted according to the template.
		/// </summary>
		public void LoadFromTemplate(EImportTemplate it, string sFile)
		{
            ImportTemplate glt = (ImportTemplate)it;

            var file = EFile.readTextFile(sFile, false);
            if (file == null)
                return;

            List<EVector3D> points_cm = new List<EVector3D>();


            SimpleGeodesy geod = glt.m_bGeographical ? GlobalSingleton.DataModel.GetGeodesy() : null;


            for (; ; )
            {

                string s = file.ReadLine();
                if (s == null)
                    break;
                string[] p = glt.SplitLine(s);

                double e, n;
                if( glt.ParseEN(p, glt.m_sE, glt.m_sN, out e, out n, geod))
				{
					double d;
					glt.ParseDoubleWithZUnit(p, glt.m_sD, out d);
					points_cm.Add(new EVector3D(e * 100, n * 100, d * 100));
				}

			}
			EModel.Name = Path.GetFileNameWithoutExtension(sFile);
			LoadPoints(points_cm);
			removeLargeTriangles(glt.removeLargeTriangles_m);
            
		}

		/// <summary>
		/// Lets the import framework create an empty TIN survey and its column template under the
		/// object name "TIN".
		/// </summary>
		public class ImportableBuilder : EImportableBuilder
		{
			public override Importable CreateImportableInstance()
			{
				return new TinSurvey();
			}

			public override EImportTemplate CreateImportableTemplate()
			{
				return new ImportTemplate();
			}

			public override string GetObjectName()
			{
				return "TIN";
			}
		}



        /// <summary>
        /// Add a template fir the formatting of XYZ files so we can have a XYZ file with a different order of the XYZ values (Only Support)
        /// </summary>
        public class ImportTemplate : EImportTemplate
        {
            public ImportTemplate() : base(null)
            {                
            }

            /// <summary>
            /// Column names chosen by the user; Serialize and GetColumnNames use these fields
            /// directly, while the properties below only wrap them for the property grid.
            /// </summary>
            public string m_sD = "";
            public string m_sE = "";

            public string m_sN = "";
            public bool m_bGeographical = false;

            /// <summary>
            /// Edge-length limit in metres; zero or less turns the removal off.
            /// </summary>
            public double removeLargeTriangles_m = 0;

            /// <summary>
            /// Eastings values column name
            /// </summary>
            [Category(" Columns")]
            public string Easting
            {
                get { return m_sE; }
                set { m_sE = value; }
            }

            /// <summary>
            /// Northing values column name
            /// </summary>
            [Category(" Columns")]
            public string Northing
            {
                get { return m_sN; }
                set { m_sN = value; }
            }

            /// <summary>
            /// Z/Depth values column name
            /// </summary>
            [Category(" Columns")]
            public string Z
            {
                get { return m_sD; }
                set { m_sD = value; }
            }

            [Category("Geodesy")]
            [DisplayName("Lat/Long")]
            [Description("If the easting and northings are inface geographical coordinates in degrees.")]
            public bool Geographical
            {
                get { return m_bGeographical; }
                set { m_bGeographical = value; }
            }


            [Category(" Triangles")]
            [DisplayName("Remove triangles")]
            [Description("Remove triangles that have edges longer than this.")]
            public string triangleMaxSize_m
            {
                // Shows the metre value in the user's XY unit, and the setter parses typed text in
                // that unit back into metres.
                get { return EUtil.FormatWithXYUnit(removeLargeTriangles_m, true); }
                set { EUtil.ParseWithXYUnit(value, ref removeLargeTriangles_m, 1); }
            }


            public override void GetColumnNames(ColumnList cl)
            {
                cl.Add(m_sE, "Easting");
                cl.Add(m_sN, "Northing");
                cl.Add(m_sD, "Z");
            }


            public override void Serialize(ESerializer ser)
            {
                base.Serialize(ser);
				ser.SerializeString(ref m_sE, "EastingColumn");
				ser.SerializeString(ref m_sN, "NorthingColumn");
                ser.SerializeString(ref m_sD, "ZColumn|DepthColumn");
                ser.SerializeBool(ref m_bGeographical, "Geographical");
                ser.SerializeDouble(ref removeLargeTriangles_m, "TriangleMaxSize");
            }
        }



        #endregion


        /// <summary>
        /// Compares squared edge lengths with the squared limit in cm² to avoid square roots; 5 m
        /// gives 500 cm and a limit of 250,000. Triangles are only flagged deleted, so they remain
        /// in the triangulation while GetFastZ and recordPlaylist skip them.
        /// </summary>
        private void removeLargeTriangles(double size_m)
		{
            if (size_m <= 0)
				return;

			double m_cm_sq = size_m * 100 * (size_m * 100);
            foreach (Triangulator.tinTriangle t in GetTriangles())
			{
                if(isLargeTriangle( t, m_cm_sq))
				{
                    t.isDeleted = true;
				}
			}
		}

        /// <summary>
        /// One edge longer than the limit is enough to flag the triangle.
        /// </summary>
        private static bool isLargeTriangle(Triangulator.tinTriangle t, double r2)
        {
            double d1 = t.points[0].squaredDistance(t.points[1]);
            double d2 = t.points[1].squaredDistance(t.points[2]);
            double d3 = t.points[2].squaredDistance(t.points[0]);

            return (d1 > r2 || d2 > r2 || d3 > r2);
        }

        public string GetFolderTypeName()
        {
            return null;
        }

        public override ENMSelectable getDefaultLocationInTree()
        {
            return GlobalSingleton.DataModel.GetManager<TinManager>(true);
        }




        public override void getSourceDesctriptors(List<SourceDescriptor> sources)
        {
            base.getSourceDesctriptors(sources);

            sources.Add( new SD(this));
        }

        /// <summary>
        /// Describes this TIN as a grid-arranged point source; createPointIterator pairs the survey
        /// with its cell-size settings in an ExportJob.
        /// </summary>
        private class SD : SourceDescriptor
        {
            private TinSurvey tin;

            public SD(TinSurvey tin) : base( "TIN Surface", tin.GetLabel(), "", PointArrangement.Grid)
            {
                this.tin = tin;
            }

            public override SourceSettings createSettings()
            {
                return new CustomExportSettings();
            }
            public override IPointIterator createPointIterator( IPointEater bw, SourceSettings ss, CustomArgs ca)
            {
                return new ExportJob( bw, tin, ss as CustomExportSettings);
            }
            public override void getRgbOptions(List<string> v)
            {
                
            }

            public override void getIntensityOptions(List<string> v)
            {
                
            }
        }

        /// <summary>
        /// Cell size in metres, entered in the user's XY unit through the settings GUI.
        /// </summary>
        private class CustomExportSettings : SourceSettings
        {
            public double cellsize_m;
            public override void ExposeGui(SelroNor.AutoControl.Handler v)
            {
                v.DoubleWithXYUnit("Cell size|BHKRE", ref cellsize_m);
            }

        }
        /// <summary>
        /// Samples the survey on a regular grid and feeds each surface point to the eater given at
        /// construction.
        /// </summary>
        class ExportJob : IPointIterator
        {
            IPointEater bw;
            CustomExportSettings ss;
            TinSurvey tin;

            public ExportJob( IPointEater bw, TinSurvey tin, CustomExportSettings ss)
            {
                this.tin = tin;
                this.ss = ss;
                this.bw = bw;
            }

            /// <summary>
            /// Uses the same cell-centre sampling as CalculateGridAndWriteToFile, but the cell size
            /// is truncated, not rounded, so 0.255 m gives 25 cm. Each surface point goes out in
            /// metres with defaultColor, and null is returned for success.
            /// </summary>
            public string run(progressCallback cb, IPointEater writer)
            {
                int cmCellsize = (int)(ss.cellsize_m * 100);
                EBoundingBox eb = new EBoundingBox( tin.GetBoundingBox());
                eb.SnapBounding(cmCellsize);
                int xmin = (int)eb.xmin;
                int xmax = (int)eb.xmax;
                int ymin = (int)eb.ymin;
                int ymax = (int)eb.ymax;

                if (cmCellsize == 0)
                    cmCellsize = 100;

                int nx = (xmax - xmin) / cmCellsize;
                int ny = (ymax - ymin) / cmCellsize;
                double n = (double)nx * (double)ny;


                int count = 0;
                // A single iteratept is refilled for every cell, so an eater that keeps points
                // must copy the values.
                iteratept pt = new iteratept();

                var c = tin.defaultColor;
                for (int row = 0; row < ny; row++)
                {
                    for (int col = 0; col < nx; col++)
                    {
                        double x = xmin + (col + 0.5) * cmCellsize;
                        double y = ymin + (row + 0.5) * cmCellsize;
                        double z = tin.GetDTMZ(x, y);

                        count++;
                        if ((count & 0xfff) == 0)
                        {
                            cb(count / n, "");
                        }

                        if (z == int.MinValue)
                            continue;

                        x = x * 0.01;
                        y = y * 0.01;
                        z = z * 0.01;

                        pt.x = x;
                        pt.y = y;
                        pt.z = z;
                        pt.c = c;
                        bw.writep(pt);
                    }
                }

                return null; // OK
            }
        }

        /// <summary>
        /// Acts as both filter owner and filter, giving every triangle the survey's defaultColor.
        /// </summary>
        private class DefaultFilter : ITinFilter, ITinFilterOwner
        {
            TinSurvey tin;
            public DefaultFilter(TinSurvey tin )
            {
                this.tin = tin;
            }

            public int getColor(Triangulator.tinTriangle t)
            {
                return tin.defaultColor.ToArgb();
            }

            /// <summary>
            /// The color doubles as the change code, so OnTimer rebuilds the playlists when
            /// defaultColor changes.
            /// </summary>
            public int getDirtyCode()
            {
                return tin.defaultColor.ToArgb(); // change if color changes
            }

            public ITinFilter getFilter()
            {
                return this; // same as filter
            }
        }

    }
}
