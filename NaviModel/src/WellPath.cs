/*
 * Models a well path from survey records of measured depth, inclination and azimuth. One of three
 * selectable methods turns the records into 3D points relative to a wellhead position, and those
 * points are offset by the position for drawing, bounds and picking. Records, position and method
 * are root observables, and the constructor chains the relative line, absolute line, bounding box
 * and polyline onto them as dependent observables, read through their target properties. Records
 * come from a .wellpath or .csv survey file, or from a column import template; saving writes the
 * .wellpath text format. On each timer tick, child casing sections get their true vertical depth
 * and a polyline clipped from the path.
 */
using System;

using System.Linq;

using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using System.ComponentModel;

using SelroNor;
using CaltaTec;
using Alvetro.Common.ESerializer;


using System.IO;

using System.Collections.Generic;


using System.Globalization;
using System.Drawing;




using NaviModel.ProjectTree;
using Alvetro.Common.Utils;

namespace NaviModel
{

    public class WellPath : ENMSelectable, Importable
    {

        /// <summary>
        /// Reads and writes go through o_records, so assigning a new list replaces the target that
        /// the relative line is declared to depend on.
        /// </summary>
        List<record> records { get { return o_records.target; } set { o_records.target = value; } }
        /// <summary>
        /// Wellhead offset that updateAbsoluteLine adds to every relative point; ee, nn and zz edit
        /// it one axis at a time.
        /// </summary>
        EVector3D pos_m { get { return o_pos.target; } set { o_pos.target = value; } }

        // real world
        double diameter_m;

        Color color = Color.Red;
        double pointSize_m = 1;

        // string
        string method { get { return o_method.target; } set { o_method.target = value; } }
        /// <summary>
        /// Order matters: updateRelativeLine matches the method string against entries 0 to 2, the
        /// constructor and Serialize default to entry 0, and the property grid offers these strings
        /// as the choice list.
        /// </summary>
        static readonly string[] methods = new string[] { "Tangential", "Minimum curvature", "Radius of curvature" };

        // ref
        private NMReference<NM3DObject> object_lastRecord = new NMReference<NM3DObject>();
        /// <summary>
        /// Optional 3D models chosen in the property grid: object_lastRecord is drawn at the path's
        /// end along its last segment, and object_seafloor at the second path point.
        /// </summary>
        private NMReference<NM3DObject> object_seafloor = new NMReference<NM3DObject>();

        /// <summary>
        /// Path of the survey file this well was read from and is saved to; load picks the parser
        /// from its extension, and DoFileSave replaces it after a successful save.
        /// </summary>
        string file;


        /// <summary>
        /// Builds the observable graph: records and method feed the relative line, which feeds the
        /// absolute line together with the position, which then feeds the bounding box and the
        /// polyline. The roots get non-null targets here because every update function dereferences
        /// them.
        /// </summary>
        public WellPath()
        {
            o_records = new root_observable<List<record>>();
            o_records.target = new List<record>();

            o_method = new root_observable<string>();
            o_method.target = methods[0];

            o_pos = new root_observable<EVector3D>();
            o_pos.target = new EVector3D();

            o_relativeLine =
                   new observable<List<EVector3D>>(
                       updateRelativeLine
                       );
            o_relativeLine.addDependency(o_records);
            o_relativeLine.addDependency(o_method);

            o_absoluteLine =
                   new observable<List<EVector3D>>(
                       updateAbsoluteLine
                       );
            o_absoluteLine.addDependency(o_pos);
            o_absoluteLine.addDependency(o_relativeLine);

            o_bb = new observable<EBoundingBox>(updateBoundingBox);
            o_bb.addDependency(o_absoluteLine);

            o_polyline = new observable<EPolyline3D>(updatePolyline);
            o_polyline.addDependency(o_absoluteLine);
        }

        public List<EVector3D> absoluteLine { get { return o_absoluteLine.target; } }
        List<EVector3D> relativeLine_m { get { return o_relativeLine.target; } }
        EBoundingBox bb { get { return o_bb.target; } }

        /// <summary>
        /// Roots are assigned directly; the other observables get their targets from the update
        /// functions passed to their constructors.
        /// </summary>
        root_observable<List<record>> o_records;
        root_observable<EVector3D> o_pos;
        root_observable<string> o_method;
        observable<List<EVector3D>> o_relativeLine;
        observable<List<EVector3D>> o_absoluteLine;
        observable<EBoundingBox> o_bb;
        private PolylineHoverText hoverText = new PolylineHoverText();

        observable<EPolyline3D> o_polyline;


        /// <summary>
        /// The seafloor is the second path point, index 1, matching getSeafloorMD and
        /// onDrawSchematic; a path with fewer than two points has none and gives null.
        /// </summary>
        internal EVector3D getSeafloorPoint()
        {
            var path = absoluteLine;
            if (path == null) return null;
            if (path.Count < 2) return null;
            return path[1];
        }

        public EPolyline3D polyline { get { return o_polyline.target; } }

        /// <summary>
        /// The polyline wraps the absolute line; DrawGL renders it, GetMouseTouchPoint picks
        /// against it and the hover text follows it.
        /// </summary>
        EPolyline3D updatePolyline()
        {
            return new EPolyline3D(absoluteLine);
        }

        EBoundingBox updateBoundingBox()
        {
            var bb = new EBoundingBox();
            bb.Add(absoluteLine);
            bb.Scale(100);
            return bb;
        }

        /// <summary>
        /// Translates each relative point by the wellhead position, keeping count and order; e.g.
        /// relative (10, 0, 50) with position (1000, 2000, 0) becomes (1010, 2000, 50).
        /// </summary>
        List<EVector3D> updateAbsoluteLine()
        {
            List<EVector3D> l = new List<EVector3D>(relativeLine_m.Count);

            var pos = pos_m;

            foreach (var x in relativeLine_m) l.Add(pos_m + x);
            return l;
        }

        /// <summary>
        /// Dispatches on an exact string match against the methods table. Any other string logs an
        /// error and yields an empty path, which leaves the absolute line and everything built on
        /// it empty.
        /// </summary>
        List<EVector3D> updateRelativeLine()
        {
            if (method == methods[0]) return tangential(records);
            if (method == methods[1]) return minimumCurvature(records);
            if (method == methods[2]) return radiusOfCurvature(records);

            GlobalSingleton.LogError("Unknown calculation method!");
            return new List<EVector3D>();
        }


        #region laver lortegeometri i virkeligheden
        public static string s_GetTypeName()
        {
            return "WellPath";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        /// <summary>
        /// Collects every existing .wellpath file, plus .csv files whose first line starts with
        /// "Plan/survey", into one drop action; other files are skipped, and the action is added
        /// even if the list ends up empty.
        /// </summary>
        public static void _GetDropActions(DropInfo di, DropActions da)
        {
            List<EFileInfo> files = new List<EFileInfo>();
            foreach (var fi in di.Files)
            {
                if (!fi.Exists) continue;
                if (fi.FileExtension == ".wellpath")
                {
                    files.Add(fi);
                }
                if (fi.FileExtension == ".csv")
                {
                    var line = fi.FirstLine;
                    if (line.StartsWith("Plan/survey"))
                    {
                        files.Add(fi);
                    }
                }
            }
            da.Add(files, "Well path file", onDropFiles);
        }

        /// <summary>
        /// Each dropped file becomes a new WellPath under the well manager. file must be set before
        /// load because load picks the parser from its extension; the node is named after the file
        /// without extension, e.g. "A-12.wellpath" gives "A-12". The manager is refreshed once,
        /// after all files are added.
        /// </summary>
        static void onDropFiles(IEnumerable<EFileInfo> v)
        {
            var wm = GlobalSingleton.DataModel.GetManager<WellManager>(true);
            foreach (var fi in v)
            {
                var temp = new WellPath();
                temp.file = fi.fn;
                temp.load();
                temp.EModel.Name = System.IO.Path.GetFileNameWithoutExtension(temp.file);

                wm.AddChild(temp);
            }
            wm.Refresh();
        }

        /// <summary>
        /// Two-step protocol: when asked for capabilities it reports a single line, and when asked
        /// for lines it hands over the absolute line under the node name. Any other task returns
        /// false.
        /// </summary>
        public override bool getPolylineCollection(PolylineCollectionParameters pcp)
        {

            if (pcp.t == PolylineCollectionParameters.polylineTask.collectCapabilities)
            {
                pcp.isSingleLine = true;
                return true;
            }

            if (pcp.t == PolylineCollectionParameters.polylineTask.getPolylines)
            {
                pcp.addLine(this, absoluteLine, EModel.Name);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The entries are appended after the base items, and OnContextMenuCommand depends on that
        /// order.
        /// </summary>
        public override void GetContextMenuItems(System.Windows.Forms.ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);

            items.Add("Graphs");
            items.Add("Create casing section");
        }

        /// <summary>
        /// The base consumes its own indices and returns the remainder, so remainder 0 is Graphs
        /// and 1 is Create casing section. The returned value is that remainder minus the two local
        /// entries.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex = base.OnContextMenuCommand(nIndex);
            // nIndex-- compares first and decrements afterwards; e.g. a remainder of 1 fails this
            // test, becomes 0 and triggers onCreateCasingSection on the next line.
            if (nIndex-- == 0) onGraphs();
            if (nIndex-- == 0) onCreateCasingSection();
            return nIndex;
        }

        /// <summary>
        /// Adds a new schematic view node bound to this well to the data model's view list.
        /// </summary>
        void onSchematicView()
        {
            var wpsview = new WellPathSchematicViewNode(this);
            GetDataModel().GetViews().AddChild(wpsview, true);
        }

        /// <summary>
        /// The first casing section defaults to the full measured-depth range, 0 to the last
        /// record's md. With no records the range keeps its defaults.
        /// </summary>
        void onCreateCasingSection()
        {
            var cs = new CasingSection();
            // m_Children counts every child of this node, not only casing sections; once any child
            // exists, new sections keep CasingSection's own range.
            if (m_Children.Count == 0 && records.Count > 0)
            {
                cs.md0 = 0;
                cs.md1 = records.Last().md;
            }

            AddChild(cs, true);
        }


        /// <summary>
        /// Called on every timer tick but recomputes only when the number of casing sections or any
        /// md0/md1 changed since the last check, tracked by a DirtyCheck on this node. The returned
        /// flag tells OnTimer whether anything was recomputed.
        /// </summary>
        bool updateCasingSections()
        {

            DirtyCheck dc = DirtyCheck.begin(this, "xhceq");
            var css = base.getSelectables<CasingSection>();
            dc.add(css.Count);
            foreach (var x in css)
            {
                dc.add(x.md0);
                dc.add(x.md1);
            }
            if (!dc.isDirty()) return false;

            // Depths are the record md values in order; they index the absolute line one to one,
            // because each survey method emits one point per record.
            var depths = records.Select(x => x.md).ToList();



            for (int i = 0; i < css.Count; i++)
            {
                // An exception for one section, such as an index past the end of the absolute
                // line, leaves that section's earlier tvd and polyline unchanged and moves on to
                // the next section.
                try
                {
                    // Sections may be entered with md0 deeper than md1; taking the min and max
                    // makes md_a the shallower end.
                    double md_a = Math.Min(css[i].md0, css[i].md1);
                    double md_b = Math.Max(css[i].md0, css[i].md1);



                    // As used here, PointAlongLine returns a segment index and a fraction along
                    // it, which interpolate between absoluteLine[segment] and [segment + 1]. E.g.
                    // if depths [0, 100, 300] and md 200 give segment 1 with fraction 0.5, the
                    // point lies midway between path points 1 and 2.
                    int segment0; double frac0;
                    Geometry.PointAlongLine(depths, md_a, out segment0, out frac0);
                    int segment1; double frac1;
                    Geometry.PointAlongLine(depths, md_b, out segment1, out frac1);

                    EVector3D p_a = Geometry.interpolate(
                        absoluteLine[segment0],
                        absoluteLine[segment0 + 1],
                        frac0);
                    EVector3D p_b = Geometry.interpolate(
                        absoluteLine[segment1],
                        absoluteLine[segment1 + 1],
                        frac1);

                    // The tvd values are the z of the absolute points, so they include the
                    // wellhead position's z.
                    css[i].tvd0 = p_a.z;
                    css[i].tvd1 = p_b.z;


                    // The clipped polyline is the start point, every survey point from segment0 +
                    // 1 through segment1, then the end point. A zero-length section with md0 equal
                    // to md1 gets an empty polyline.
                    List<EVector3D> polyline = new List<EVector3D>();
                    if (md_b > md_a)
                    {
                        polyline.Add(p_a);
                        for (int j = segment0 + 1; j <= segment1; j++)
                        {
                            polyline.Add(absoluteLine[j]);
                        }
                        polyline.Add(p_b);
                    }

                    css[i].polyline = new EPolyline3D(polyline);
                    css[i].polyline.m_bDrawPoints = false;
                }
                catch (Exception)
                {

                }
            }



            return true;
        }

        /// <summary>
        /// Graph handling belongs to the parent WellManager, found through getParent.
        /// </summary>
        void onGraphs()
        {
            var wm = getParent<WellManager>();
            wm.onGraphs(this);
        }
        public override EBoundingBox GetBoundingBox()
        {
            return bb;
        }
        /// <summary>
        /// Draws the path polyline with this node's colour, node size and diameter, then the
        /// optional end model, then the optional seafloor model, and last the hover text. The line
        /// width is pushed and popped around the polyline only.
        /// </summary>
        public override void DrawGL(GLParameters Glp)
        {
            base.DrawGL(Glp);

            float lineWidth = getCurrentLineWidth(this, 1);


            // update polyline
            eGl.PushAttributes(eGl.AttributeMask.LineBit);
            eGl.LineWidth(lineWidth);

            {
                var poly = polyline;
                if (poly != null)
                {
                    poly.lineColor = color;
                    poly.m_dPointSize_m = pointSize_m;
                    // The polyline takes its diameter in centimetres, so metres are multiplied by
                    // 100; e.g. the default 0.1 m becomes 10 cm.
                    poly.m_dLineDiameter_cm = diameter_m * 100;
                    poly.DrawGL(Glp);
                }
            }
            eGl.PopAttributes();

            {
                // The end model needs at least two points. It is translated to the last point,
                // then rotated by minus the final segment's heading about z and by minus its angle
                // from +z about x.
                var model = object_lastRecord.Target;
                if (model != null && absoluteLine.Count >= 2)
                {
                    var point1 = absoluteLine[absoluteLine.Count - 2];
                    var dif = absoluteLine[absoluteLine.Count - 1] - point1;



                    var azimuth = dif.heading();
                    var inclination = dif.Angle(new EVector3D(0, 0, 1));




                    var pos = absoluteLine.Last();
                    eGl.PushMatrix();
                    // The point is scaled by 100 and taken relative to the camera target, the same
                    // transform used for the seafloor model below.
                    eGl.glTranslate(pos * 100 - Glp.Camera.TargetENZ_cm);
                    eGl.Rotate(-azimuth, 0, 0, 1);
                    eGl.Rotate(-inclination, 1, 0, 0);
                    model.DrawGL(Glp);
                    eGl.PopMatrix();
                }
            }

            // The seafloor model is placed at the second path point with no rotation.
            if (object_seafloor.Target != null && getSeafloorPoint() != null)
            {
                var model = object_seafloor.Target;
                var pos = getSeafloorPoint();
                eGl.PushMatrix();
                eGl.glTranslate(pos * 100 - Glp.Camera.TargetENZ_cm);
                model.DrawGL(Glp);
                eGl.PopMatrix();
            }



            /// the hover text
            hoverText.DrawGL(Glp);
        }

        /// <summary>
        /// Picking tests the drawn polyline, so touch points carry the wellhead offset of the
        /// absolute line.
        /// </summary>
        public override TouchedObject GetMouseTouchPoint(GLParameters glp)
        {
            var p = polyline.TouchAlong(glp);
            if (p == null) return null;
            return new TouchedObject(p, this);
        }

        /// <summary>
        /// Each tick refreshes the hover text, passing the polyline only while the mouse touches
        /// this node and null otherwise, then updates the casing sections. Both results are stored
        /// before the OR, so neither update is skipped by short-circuiting.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            bool b = base.OnTimer(ticks);

            var mouseTouched = MouseTouchInfo.isMouseTouched(this);

            bool b2 = hoverText.updateHoverText(
                mouseTouched ? polyline : null,
                GetLabel());


            // updating casing section
            bool b3 = updateCasingSections();


            return b || b2 || b3;

        }

        /// <summary>
        /// The seafloor md is the second record's md, matching getSeafloorPoint; with fewer than
        /// two records it is NaN, which the read-only grid field then shows.
        /// </summary>
        double getSeafloorMD()
        {
            if (records == null) return double.NaN;
            if (records.Count < 2) return double.NaN;
            return records[1].md;
        }

        /// <summary>
        /// Editable fields are bound by member name as strings, so diameter_m, color, pointSize_m,
        /// ee, nn, zz and method must keep those names. The seafloor MD is passed as a value
        /// computed at this call.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            dgc.addDoubleWithXYUnit("Diameter", "diameter_m", 1, "");
            dgc.addColor("Colour", "color", "");
            dgc.addDoubleWithXYUnit("Node size", "pointSize_m", 1, "");

            dgc.addCategory("Position");
            dgc.addDoubleWithXYUnit("Easting", "ee", 1, "");
            dgc.addDoubleWithXYUnit("Northing", "nn", 1, "");
            dgc.addDoubleWithZUnit("Depth", "zz", 1, "");

            dgc.addCategory("Seafloor");
            dgc.addDoubleWithZUnitReadOnly("MD", getSeafloorMD(), 1, "");

            dgc.addCategory("Survey Calculations");
            dgc.addList("Method", "method", methods, "The method to use for calculating the curve of the well path.");

            dgc.addCategory("3D Models");
            dgc.addReference("Last record", object_lastRecord, "");
            dgc.addReference("Seafloor (2nd record)", object_seafloor, "");

        }

        /// <summary>
        /// Each setter builds a new vector instead of changing pos_m, so the assignment reaches the
        /// root observable the absolute line depends on; e.g. setting nn to 5 with position (1, 2,
        /// 3) gives (1, 5, 3).
        /// </summary>
        double ee
        {
            get { return pos_m.x; }
            set { pos_m = new EVector3D(value, nn, zz); }
        }
        double nn
        {
            get { return pos_m.y; }
            set { pos_m = new EVector3D(ee, value, zz); }
        }
        double zz
        {
            get { return pos_m.z; }
            set { pos_m = new EVector3D(ee, nn, value); }
        }

        /// <summary>
        /// True only when both paths are set, differ ignoring case, and lie in the same directory
        /// compared in lower case; so a rename within one folder deletes the old file, while saving
        /// elsewhere keeps it. Any exception gives false.
        /// </summary>
        bool deleteOldFile(string newfn)
        {

            try
            {

                if (file == null) return false;
                if (newfn == null) return false;
                if (string.Equals(file, newfn, StringComparison.OrdinalIgnoreCase)) return false;
                var dir0 = Path.GetDirectoryName(file);
                var dir1 = Path.GetDirectoryName(newfn);

                return dir0.ToLower() == dir1.ToLower();
            }
            catch (Exception)
            {

            }

            return false;
        }

        #endregion

        #region file handling

        protected override string GetSaveFolderName()
        {
            return WellManager.savefolder;
        }
        public override string GetFileExtension()
        {
            return WellManager.fileExtension;
        }

        /// <summary>
        /// Order matters: the new file is written first, the old one is deleted only after the
        /// write succeeds, and file is updated last so deleteOldFile still sees the old path. If
        /// the delete throws, false is returned and file keeps the old path, although the new file
        /// was already written.
        /// </summary>
        protected override bool DoFileSave(string absolutePath)
        {
            bool b = save(absolutePath);
            if (!b) return false;
            if (deleteOldFile(absolutePath))
            {
                try
                {
                    File.Delete(file);

                }
                catch (Exception)
                {

                    return false;
                }
            }
            file = absolutePath;
            return b;
        }



        /// <summary>
        /// One method both writes and reads. On loading, the method string is copied back into the
        /// observable and the survey records are read again from the referenced file, not from the
        /// project. If that file can't be read, load swallows the error.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);

            ser.SerializeFile(ref file, "File");
            // On loading, an absent colour key gives Gray, unlike the Red field initialiser used
            // for new wells.
            ser.SerializeColor(ref color, "Color", Color.Gray);
            ser.SerializeDouble(ref pointSize_m, "PointSize", 1);
            ser.SerializeDouble(ref diameter_m, "Diameter", 0.1);


            ser.SerializeReference(object_lastRecord, "DrillHeadModel");
            ser.SerializeReference(object_seafloor, "SeafloorModel");

            // method is a property, so it is copied to a local for the ref parameter and written
            // back only when loading.
            string method = this.method;
            ser.SerializeString(ref method, "method", methods[0]);
            if (ser.IsLoading()) this.method = method;

            if (ser.IsLoading())
            {
                load();
            }
        }

        /// <summary>
        /// Picks the parser by lower-cased extension; any other extension reads nothing. Any
        /// exception, including one from a null file, is swallowed, and the earlier records and
        /// position stay because both readers assign them only at the end.
        /// </summary>
        void load()
        {
            try
            {
                if (file.ToLower().EndsWith(".wellpath"))
                {
                    loadFromWellPath();
                }
                if (file.ToLower().EndsWith(".csv"))
                {
                    loadFromCsv();
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Reads a survey CSV in one pass. A DEPTHUNIT: line whose first value is ft sets the md
        /// scale to 0.3048 for the lines after it; e.g. 1000 ft becomes 304.8. Only md is scaled.
        /// Each line with exactly 13 comma fields gives md, inclination and azimuth from columns 0
        /// to 2, and lines that fail to parse are skipped.
        /// </summary>
        void loadFromCsv()
        {
            StreamReader sr = new StreamReader(file);

            List<record> temp = new List<record>();
            bool firstRead = false;
            double firsteast = 0;
            double firstnorth = 0;
            double firstaltitude = 0;
            double scale = 1;

            while (true)
            {
                var line = sr.ReadLine();
                if (line == null) break;

                if (line.StartsWith("DEPTHUNIT:"))
                {
                    if (line.Substring(10).Split(',')[0].Trim() == "ft")
                        scale = 0.3048;
                }
                var split = line.Split(',');
                if (split.Length == 13)
                {
                    try
                    {
                        record temprecord = new record();

                        temprecord.md = scale * Double.Parse(split[0], CultureInfo.InvariantCulture);
                        temprecord.inclination = Double.Parse(split[1], CultureInfo.InvariantCulture);
                        temprecord.azimuth = Double.Parse(split[2], CultureInfo.InvariantCulture);

                        // The position comes from the first line that parses completely: easting
                        // from column 9, northing from column 8, altitude 0. If either column
                        // fails, the whole line is dropped and the next 13-field line supplies the
                        // position.
                        if (!firstRead)
                        {
                            firsteast = Double.Parse(split[9], CultureInfo.InvariantCulture);
                            firstnorth = Double.Parse(split[8], CultureInfo.InvariantCulture);
                            firstaltitude = 0;
                            firstRead = true;
                        }

                        temp.Add(temprecord);
                    }
                    catch (Exception)
                    {

                    }
                }

            }

            sr.Close();

            pos_m = new EVector3D(firsteast, firstnorth, firstaltitude);
            records = temp;
        }

        /// <summary>
        /// Scans lines, trimmed and lower-cased, for headers, which matches the upper-case headers
        /// save writes. "position" reads the next line as the wellhead vector, and "md,i,a"
        /// consumes the rest of the stream as records, so it has to be the last section. A missing
        /// section is logged and replaced by a zero position or an empty list.
        /// </summary>
        void loadFromWellPath()
        {
            EVector3D pos = null;
            List<record> relativeline = null;
            StreamReader sr = new StreamReader(file);
            while (true)
            {
                var line = sr.ReadLine();
                if (line == null) break;
                line = line.Trim().ToLower();
                if (line == "") continue;

                if (line == "position")
                {
                    pos = readPositionSection(sr);
                }
                if (line == "md,i,a")
                {
                    relativeline = readRelativeLine(sr);
                }
            }

            if (pos == null)
            {
                GlobalSingleton.LogError("No position section found in wellpath file" + file);
                pos = new EVector3D();
            }
            if (relativeline == null)
            {
                GlobalSingleton.LogError("No md,i,a records found in wellpath file " + file);
                relativeline = new List<record>();
            }
            pos_m = pos;
            records = relativeline;

            sr.Close();
        }

        /// <summary>
        /// Reads to the end of the stream; each line that parses into exactly three numbers becomes
        /// md, inclination and azimuth, and all other lines are ignored.
        /// </summary>
        static List<record> readRelativeLine(StreamReader sr)
        {
            List<record> relativeline = new List<record>();
            while (true)
            {
                var line = sr.ReadLine();
                if (line == null) return relativeline;

                List<double> parts = Geometry.parseLine(line, 1);
                if (parts.Count == 3)
                {
                    record r = new record();
                    r.md = parts[0];
                    r.inclination = parts[1];
                    r.azimuth = parts[2];

                    relativeline.Add(r);
                }
            }
        }

        static EVector3D readPositionSection(StreamReader sr)
        { // position is written as comma separated easting northing and depth

            return EVector3D.FromString(sr.ReadLine());
        }

        /// <summary>
        /// Writes the format loadFromWellPath reads: a Position header, the position as a
        /// comma-joined vector, an MD,I,A header, then one invariant-culture line per record, e.g.
        /// 1250.5,12.3,45. A failure logs its message through MF_BeginInvoke and returns false.
        /// </summary>
        bool save(string fn)
        {
            try
            {
                StreamWriter sw = new StreamWriter(fn);
                sw.WriteLine("Position");
                sw.WriteLine(pos_m.ToString(','));
                sw.WriteLine("MD,I,A");

                foreach (var p in records)
                {
                    sw.WriteLine(p.md.ToString(CultureInfo.InvariantCulture) + "," +
                        p.inclination.ToString(CultureInfo.InvariantCulture) + "," +
                        p.azimuth.ToString(CultureInfo.InvariantCulture));

                }

                sw.Close();

            }
            catch (Exception e)
            {
                GlobalSingleton.MF_BeginInvoke(() =>
                {
                    GlobalSingleton.LogError("Failed to save wellpath file for this reason: " + e.Message);
                });
                return false;
            }

            return true;


        }
        #endregion

        public override string getTouchInfoText(TouchedObject to)
        {
            return base.getTouchInfoText(to);
        }

        protected override string getFileOrFolderAssociated()
        {
            return file;
        }




        /// <summary>
        /// One survey station; minimumCurvature and radiusOfCurvature convert its inclination and
        /// azimuth from degrees.
        /// </summary>
        public class record
        {
            public record() { }
            public double md;
            public double inclination;
            public double azimuth;
        }

        /// <summary>
        /// Scales depth so the deepest record's md reaches the bottom and draws the seafloor line
        /// at the second record. E.g. height 400, seafloor md 100 and max md 2000 give ratio 0.05
        /// and y 20. Each casing section becomes two wall bars either side of the centre.
        /// </summary>
        internal void onDrawSchematic(GraphicsWrapper gw)
        {
            var pen = gw.CreatePen(Color.Red);

            if (records.Count < 2) return;
            double seaFloor_md = records[1].md;
            double maxMD = records.Last().md;

            double ratio = seaFloor_md / maxMD;
            double y = gw.Height * ratio;
            gw.DrawLine(pen, 0, y, gw.Width, y);

            var css = getSelectables<CasingSection>();

            // Widths are scaled so the largest outer diameter spans half the width. E.g. width
            // 200, outer equal to that largest diameter, and inner 0.8 of it give xout 100, xin 80
            // and pipelen 10, so the bars start at x 50 and 140.
            double maxdiam = css.Select(x => x.outer_diameter_m).DefaultIfEmpty(0).Max();
            double maxWidth = gw.Width * 0.5;

            double midx = gw.Width * 0.5;

            var brushInner = gw.CreateBrush(Color.Red);
            foreach (var x in css)
            {
                double xout = maxWidth * x.outer_diameter_m / maxdiam;
                double xin = maxWidth * x.inner_diameter_m / maxdiam;

                double ypos0 = gw.Height * x.md0 / maxMD;
                double ypos1 = gw.Height * x.md1 / maxMD;

                double pipelen = (xout - xin) * 0.5;
                double xpos0 = midx - xout * 0.5;

                double xpos1 = midx + xout * 0.5 - pipelen;

                gw.FillRectangle(brushInner, xpos0, ypos0, pipelen, ypos1 - ypos0);
                gw.FillRectangle(brushInner, xpos1, ypos0, pipelen, ypos1 - ypos0);
            }

        }

        /// <summary>
        /// Opens two graph windows comparing (sin(i2)-sin(i1))/(i2-i1), the dz factor in
        /// radiusOfCurvature, with and without equal angles being pushed 1e-6 radians apart.
        /// </summary>
        public static void s_onTestRoc(logWindowParams param)
        {
            EMessageBox.Show("Two windows are opening, one includes the divide-by-zero-fix, the other does not", "Testing radius of curvature fix");
            openGraphWindow(true);
            openGraphWindow(false);
        }

        /// <summary>
        /// For each start angle i1 from -45 to 45 degrees, it plots one curve over i2 from -45 to
        /// 45. Where i2 equals i1, the raw quotient is 0/0, giving NaN, while the nudged version
        /// gives about cos(i1), the limit of the quotient.
        /// </summary>
        static void openGraphWindow(bool includeFix)
        {
            string formula = "(sin(i2)-sin(i1))/(i2-i1)";
            if (includeFix) formula += " FIX INCLUDED";
            else formula += " FIX NOT INCLUDED";
            var graph = GlobalSingleton.DataModel.AddGraphWindow(formula);

            {
                for (int sensitivity = -45; sensitivity <= 45; sensitivity++)
                {
                    List<EVector2D> evector2Ds = new List<EVector2D>();
                    for (int i = -45; i <= 45; i++)
                    {
                        double i2 = (double)i * Math.PI / 180.0;
                        double i1 = (double)sensitivity * Math.PI / 180.0;

                        if (includeFix)
                        {
                            if (i2 == i1)
                            {
                                i2 -= 0.000001;
                                i1 += 0.000001;
                            }
                        }

                        double sin1 = Math.Sin(i1);
                        double sin2 = Math.Sin(i2);


                        double readCurv = (sin2 - sin1) / (i2 - i1);

                        evector2Ds.Add(new EVector2D(i, readCurv));


                    }
                    GraphPainter.GraphLine gl = new GraphPainter.GraphLine(evector2Ds);

                    gl.drawType = GraphPainter.GraphLine.DrawType.drawPoints | GraphPainter.GraphLine.DrawType.withLabel;
                    gl.Name = "eee";
                    graph.painter.addLine(gl);

                }

            }
        }

        /// <summary>
        /// Builds one point per record, starting at the origin, and adds the offsets of each
        /// interval of length S to the previous point; with no records only the origin is returned.
        /// Equal inclinations or azimuths are pushed 1e-6 radians apart to keep the denominators
        /// non-zero. E.g. a vertical interval of 100 gives dz close to 100.
        /// </summary>
        public static List<EVector3D> radiusOfCurvature(List<record> v)
        {
            List<EVector3D> ps = new List<EVector3D>(v.Count);

            ps.Add(new EVector3D(0, 0, 0));

            for (int i = 1; i < v.Count; i++)
            {
                double S = v[i].md - v[i - 1].md;

                double i0 = v[i - 1].inclination * Math.PI / 180.0;
                double a0 = v[i - 1].azimuth * Math.PI / 180.0;

                double i1 = v[i].inclination * Math.PI / 180.0;
                double a1 = v[i].azimuth * Math.PI / 180.0;

                if (i0 == i1)
                {
                    i0 -= 0.000001;
                    i1 += 0.000001;
                }
                if (a0 == a1)
                {
                    a0 -= 0.000001;
                    a1 += 0.000001;
                }


                double cos0 = Math.Cos(i0);
                double cos1 = Math.Cos(i1);
                double sin0 = Math.Sin(i0);
                double sin1 = Math.Sin(i1);

                double cos2 = Math.Cos(a0);
                double cos3 = Math.Cos(a1);
                double sin2 = Math.Sin(a0);
                double sin3 = Math.Sin(a1);

                double denom = (i1 - i0) * (a1 - a0);
                double dn = S * (cos2 - cos3) * (cos0 - cos1) / denom;
                double de = S * (sin3 - sin2) * (cos0 - cos1) / denom;
                double dz = S * (sin1 - sin0) / (i1 - i0);

                ps.Add(ps.Last() + new EVector3D(dn, de, dz));
            }

            return ps;
        }

        /// <summary>
        /// DL is the dogleg angle between the two station directions, and RF = 2 tan(DL/2)/DL bends
        /// the averaged direction into an arc, with RF 1 when DL is 0 to avoid 0/0. E.g. both
        /// stations vertical over S = 100 give DL 0, RF 1 and dz = 50 * (1 + 1) = 100.
        /// </summary>
        public static List<EVector3D> minimumCurvature(List<record> v)
        {

            List<EVector3D> ps = new List<EVector3D>(v.Count);

            ps.Add(new EVector3D(0, 0, 0));

            for (int i = 1; i < v.Count; i++)
            {
                double S = v[i].md - v[i - 1].md;

                double i0 = v[i - 1].inclination * Math.PI / 180.0;
                double a0 = v[i - 1].azimuth * Math.PI / 180.0;

                double i1 = v[i].inclination * Math.PI / 180.0;
                double a1 = v[i].azimuth * Math.PI / 180.0;

                double DL = Math.Acos(Math.Cos(i1 - i0) - Math.Sin(i0) * Math.Sin(i1) * (1 - Math.Cos(a1 - a0)));

                double RF = 1;
                if (DL > 0)
                {
                    RF = 2 * Math.Tan(DL / 2) / DL;
                }
                double dn = S / 2 * (Math.Sin(i0) * Math.Sin(a0) + Math.Sin(i1) * Math.Sin(a1)) * RF;
                double de = S / 2 * (Math.Sin(i0) * Math.Cos(a0) + Math.Sin(i1) * Math.Cos(a1)) * RF;
                double dz = S / 2 * (Math.Cos(i0) + Math.Cos(i1)) * RF;



                ps.Add(ps.Last() + new EVector3D(dn, de, dz));
            }

            return ps;
        }

        /// <summary>
        /// Each interval uses only the lower station's angles: a vector of length S along +z is
        /// rotated about x by inclination, then about z by azimuth, and added to the previous
        /// point. E.g. md 0 and 100 with both angles 0 add (0, 0, 100).
        /// </summary>
        public static List<EVector3D> tangential(List<record> v)
        {

            List<EVector3D> ps = new List<EVector3D>(v.Count);

            ps.Add(new EVector3D(0, 0, 0));
            for (int i = 1; i < v.Count; i++)
            {
                double len = v[i].md - v[i - 1].md;


                var cur = v[i];

                // start at north direction, tilted
                EVector3D dir = new EVector3D(0, 0, len);

                // rotate the west/east axis
                dir = dir.rotate(cur.inclination, new EVector3D(1, 0, 0));

                // rotate the north axis
                dir = dir.rotate(cur.azimuth, new EVector3D(0, 0, 1));


                ps.Add(ps.Last() + dir);

            }

            return ps;
        }

        /// <summary>
        /// A line becomes a record only when md, inclination and azimuth all parse from the
        /// configured columns, so headers and bad lines drop out. The node is named after the file,
        /// the new list replaces the old records, and Refresh is called; the position is left
        /// unchanged. A null reader returns before anything changes.
        /// </summary>
        public void LoadFromTemplate(EImportTemplate it, string sFile)
        {
            ImportTemplate template = (ImportTemplate)it;

            StreamReader sr = EFile.readTextFile(sFile);
            if (sr == null) return;

            List<record> recs = new List<record>();

            EModel.Name = Path.GetFileNameWithoutExtension(sFile);

            int nLine = 0;
            while (true)
            {
                string sLine = sr.ReadLine();
                if (sLine == null) break;

                nLine++;
                string[] sLineElements = template.SplitLine(sLine);
                
                record r = new record();
                if(template.ParseDouble(sLineElements, template.m_sMD, out r.md))
                    if(template.ParseDouble(sLineElements, template.m_sInclination, out r.inclination))
                        if(template.ParseDouble(sLineElements, template.m_sAzimuth, out r.azimuth))
                            recs.Add(r);

            }


            records = recs;
            Refresh();
            
        }

        /// <summary>
        /// Supplies the import display name, a blank ImportTemplate and a new WellPath that
        /// LoadFromTemplate fills.
        /// </summary>
        public class ImportableBuilder : EImportableBuilder
        {


            public override string GetObjectName()
            {
                return "Well path";
            }

            public override EImportTemplate CreateImportableTemplate()
            {
                return new ImportTemplate();
            }

            public override Importable CreateImportableInstance()
            {
                return new WellPath();
            }
        }

        /// <summary>
        /// Holds the three source column names, empty by default. q1 to q3 expose them in the
        /// property grid under Columns, GetColumnNames lists them, and Serialize stores them under
        /// fixed keys.
        /// </summary>
        public class ImportTemplate : EImportTemplate
        {

            public ImportTemplate()
                : base(null)
            {
                
            }
            
            [DisplayName("Measured depth")]
            [Category("Columns")]
            [PropertyOrder(0)]
            [Description("")]
            public string q1
            {
                get { return m_sMD; }
                set { m_sMD = value; }
            }

            [DisplayName("Inclination")]
            [Category("Columns")]
            [PropertyOrder(0)]
            [Description("")]
            public string q2
            {
                get { return m_sInclination; }
                set { m_sInclination = value; }
            }

            [DisplayName("Azimuth")]
            [Category("Columns")]
            [PropertyOrder(0)]
            [Description("")]
            public string q3
            {
                get { return m_sAzimuth; }
                set { m_sAzimuth = value; }
            }
            

            public string m_sMD = "";
            public string m_sInclination = "";
            public string m_sAzimuth = "";

            public override void GetColumnNames(ColumnList cl)
            {
                cl.Add(m_sMD, "Measured depth");
                cl.Add(m_sInclination, "Inclination");
                cl.Add(m_sAzimuth, "Azimuth");
            }

            public override void Serialize(ESerializer ser)
            {
                base.Serialize(ser);
                ser.SerializeString(ref m_sMD, "MeasuredDepth");
                ser.SerializeString(ref m_sInclination, "Inclination");
                ser.SerializeString(ref m_sAzimuth, "Azimuth");

            }
        }

        public string GetFolderTypeName()
        {
            return null;
        }

        /// <summary>
        /// New wells default to the well manager, the same parent that onDropFiles adds dropped
        /// files to.
        /// </summary>
        public override ENMSelectable getDefaultLocationInTree()
        {
            return GlobalSingleton.DataModel.GetManager<WellManager>(true);
        }
    }
}
