/*
 * Works out the roll, pitch and seabed height that a tracked vehicle takes when it rests on a
 * seabed surface along a reference line, and shows the results in 3D, profile and graph views.
 * OnTimer watches the reference line, the vehicle folder and the surface; on any change it starts
 * a background RouteJob that resamples the line and drapes the vehicle footprint at each sample
 * with findRollPitchOfObject. A later tick then swaps the finished Route into the route field.
 * DrawGL drapes the same footprint live at the camera target and keeps the result in
 * vehiclePosition, which the outline and profile drawing read. The route feeds the roll/pitch
 * graphs through VP, the limit overlays, the CSV exports and offset line creation, while Trencher
 * loads and caches the vehicle's assets from a folder, falling back to built-in defaults.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model;
using Alvetro.Common.Utils;
using SelroNor;
using static Alvetro.AlvetroLock;
using Alvetro.Utils;
using Alvetro.Utils.LiveData;
using CaltaTec;
using OpenTK.Graphics.OpenGL;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Alvetro.Common.DTM;

namespace NaviModel
{
    public class TrenchingRoute : ENMSelectable, GraphHost
    {

        #region types
        /// <summary>
        /// Outcome of one drape. cs is the vehicle frame: P is its position in centimetres and X,
        /// Y, Z are its side, forward and up axes. transformed holds the footprint in world
        /// coordinates from the last iteration, and seafloorTouchPoints holds the contact points
        /// that were chosen.
        /// </summary>
        public class DrapeResult
        {
            public ECoordSystem3D cs;
            public List<EVector3D> transformed;
            public List<EVector3D> seafloorTouchPoints;

            /// <summary>
            /// The sign is flipped relative to the tilt of the forward (Y) axis, so the value
            /// reported here is the negated Y pitch.
            /// </summary>
            internal double getPitch()
            {
                return -cs.Y.pitch();
            }

            /// <summary>
            /// Roll is read from the tilt of the side (X) axis of the frame.
            /// </summary>
            internal double getRoll()
            {
                return cs.X.pitch();
            }

            /// <summary>
            /// Built from the forward axis of the frame.
            /// </summary>
            internal EVector2D getHeadingVector()
            {
                return new EVector2D(cs.Y);
            }

            internal EVector3D getPosition_cm()
            {
                return cs.P;
            }

            /// <summary>
            /// Converts the centimetre position to metres, for example (12000, 5000, -3000) becomes
            /// (120, 50, -30).
            /// </summary>
            internal EVector3D getPosition_m()
            {
                return cs.P * 0.01;
            }
        }


        /// <summary>
        /// One sample of the computed route. p is the point on the reference axis in metres (it is
        /// multiplied by 100 before draping). s is the distance along the axis; the exports and
        /// graphs show it multiplied by 0.001 as KP. dtmp is the draped vehicle position in
        /// centimetres. roll and pitch come from the drape, and the exports label them as degrees.
        /// </summary>
        public class RoutePoint
        {
            public EVector3D p;
            public double roll;
            public double pitch;
            public double heading;
            public double s;
            public EVector3D dtmp;
        }

        /// <summary>
        /// routePoints follow the order of the resampled reference line. ca is the curved axis
        /// built from those same points and is used for KP conversion and nearest-along lookups.
        /// </summary>
        public class Route
        {
            public List<RoutePoint> routePoints = new List<RoutePoint>();

            public CurvedAxis ca;

            /// <summary>
            /// Linear search for a stored point whose own position and both neighbours equal pre,
            /// cur and nex. A null neighbour only matches an index outside the list, so the first
            /// and last samples only match at the ends. Any neighbour that differs gives null, so
            /// samples next to a moved control point are recalculated, while samples whose triple
            /// is unchanged can be reused.
            /// </summary>
            public RoutePoint getRoutePoint(EVector3D pre, EVector3D cur, EVector3D nex)
            {
                for (int i = 0; i < routePoints.Count; i++)
                {
                    if (equals(cur, i))
                    {
                        if (equals(pre, i - 1) && equals(nex, i + 1))
                        {
                            return routePoints[i];
                        }
                    }
                }
                return null;
            }

            /// <summary>
            /// Two nulls count as equal, so a missing neighbour at either end of the new line
            /// matches an out-of-range index here.
            /// </summary>
            private bool equals(EVector3D t, int i)
            {
                var point = getp(i);
                if (t == null && point == null)
                {
                    return true;
                }
                if (t != null && point != null && t.equalTo(point))
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Returns null for an index outside the list, which stands for "no neighbour".
            /// </summary>
            private EVector3D getp(int i)
            {
                if (0 <= i && i < routePoints.Count)
                {
                    return routePoints[i].p;
                }
                return null;
            }
        }

        #endregion

        #region trencher model

        /// <summary>
        /// Describes one vehicle from a folder. Each asset is loaded on first request and then
        /// cached in a field. An empty folder gives the "&lt;NONE&gt;" name and the built-in
        /// footprint and outlines. To reload after a file changes, the whole object is replaced,
        /// which drops every cache at once.
        /// </summary>
        class Trencher
        {
            internal string folder;

            /// <summary>
            /// Size in metres of the plus mark drawn for each footprint point in the default
            /// outlines.
            /// </summary>
            private static double defaulProfileDotSize_m = 0.5;

            public Trencher(string folder)
            {
                this.folder = folder;
            }

            public override string ToString()
            {
                return getName();
            }

            internal string getName()
            {
                if (string.IsNullOrEmpty(folder))
                {
                    return "<NONE>";
                }
                return Path.GetFileName(folder);
            }

            /// <summary>
            /// Cached sampling points under the vehicle, in centimetres in the vehicle frame; null
            /// until getFootPrint_cm first runs.
            /// </summary>
            internal List<EVector3D> footprint;

            /// <summary>
            /// Reads footprint.xyz one line at a time and keeps only the lines that parse to
            /// exactly three numbers. If the file can't be read, an error is logged and the default
            /// footprint is used instead. The result is cached even when it is empty, so the file
            /// is read only once per Trencher instance.
            /// </summary>
            internal List<EVector3D> getFootPrint_cm()
            {
                if (footprint != null)
                {
                    return footprint;
                }
                if (string.IsNullOrEmpty(folder))
                {
                    footprint = getDefaultFootPrint_cm();
                    return footprint;
                }
                string fn = folder + "\\footprint.xyz";
                List<EVector3D> evs = new List<EVector3D>();
                var sr = EFile.readTextFile(fn, true, null);
                if (sr == null)
                {
                    GlobalSingleton.LogError("Couln't load trencher footstep file " + fn);
                    evs = getDefaultFootPrint_cm();
                }
                else
                {
                    while (true)
                    {
                        var line = sr.ReadLine();
                        if (line == null)
                        {
                            break;
                        }
                        var s = Geometry.parseLine(line, 100);
                        if (s.Count == 3)
                        {
                            EVector3D p = new EVector3D(s);
                            evs.Add(p);
                        }
                    }
                }
                footprint = evs;
                return footprint;
            }

            /// <summary>
            /// Builds a 10 cm grid with y from -300 to 350 and x from -280 to 280, keeping only the
            /// two strips where x is below -200 or above 200, i.e. eight x values on each side.
            /// That gives 66 rows times 16 points, 1056 in all. z is 0 except at the front, where
            /// it rises by 1.2 per cm beyond y = 270; at y = 350, z is 96.
            /// </summary>
            public static List<EVector3D> getDefaultFootPrint_cm()
            {
                List<EVector3D> ff = new List<EVector3D>();
                for (int y = -300; y <= 350; y += 10)
                {
                    for (int x = -280; x <= 280; x += 10)
                    {
                        double z = 0;
                        if (y > 270)
                        {
                            z = (y - 270) * 1.2;
                        }
                        if (x < -200 || x > 200)
                        {
                            ff.Add(new EVector3D(x, y, z));
                        }
                    }
                }
                return ff;
            }

            /// <summary>
            /// Cached outline for the along-track profile: side.shp from the folder, or defaults
            /// built from the footprint.
            /// </summary>
            NaviPacShape sideLines;

            /// <summary>
            /// getTrencherFilePath returns null when the folder is empty or side.shp is absent, and
            /// in that case the outline is built from the footprint instead.
            /// </summary>
            internal NaviPacShape getSideDisplayLines()
            {
                if (sideLines != null)
                {
                    return sideLines;
                }
                var fn = getTrencherFilePath("side.shp");
                if (fn == null)
                {
                    sideLines = getDefaultSideDisplayLines();
                }
                else
                {
                    sideLines = new NaviPacShape(fn);
                }
                return sideLines;
            }

            /// <summary>
            /// Cached outline for the cross-track profile, loaded in the same way from behind.shp.
            /// </summary>
            NaviPacShape behindLines;

            internal NaviPacShape getBehindDisplayLines()
            {
                if (behindLines != null)
                {
                    return behindLines;
                }
                var fn = getTrencherFilePath("behind.shp");
                if (fn == null)
                {
                    behindLines = getDefaultBehindDisplayLines();
                }
                else
                {
                    behindLines = new NaviPacShape(fn);
                }
                return behindLines;
            }

            /// <summary>
            /// Turns each footprint point into a plus mark in the x/z plane, in metres, with arms
            /// of 0.25 m on each side (half of 0.5). For example, the point (250, 0, 0) cm gives a
            /// line from (2.25, 0) to (2.75, 0) and another from (2.5, -0.25) to (2.5, 0.25).
            /// </summary>
            private NaviPacShape getDefaultBehindDisplayLines()
            {
                NaviPacShape ps = new NaviPacShape();
                var p = getFootPrint_cm();
                var gg = defaulProfileDotSize_m * 0.5;
                foreach (var v in p)
                {
                    NaviPacShape.Line pl = new NaviPacShape.Line();
                    pl.Add(new EVector2D(v.x * 0.01 - gg, v.z * 0.01));
                    pl.Add(new EVector2D(v.x * 0.01 + gg, v.z * 0.01));
                    ps.Add(pl);

                    pl = new NaviPacShape.Line();
                    pl.Add(new EVector2D(v.x * 0.01, v.z * 0.01 - gg));
                    pl.Add(new EVector2D(v.x * 0.01, v.z * 0.01 + gg));
                    ps.Add(pl);
                }
                return ps;
            }

            /// <summary>
            /// Gives null both for an empty folder and for a missing file, so every caller has a
            /// single fallback case to handle.
            /// </summary>
            private string getTrencherFilePath(string f)
            {
                if (string.IsNullOrEmpty(folder))
                {
                    return null;
                }

                var fn = Path.Combine(folder, f);
                if (!File.Exists(fn))
                {
                    return null;
                }
                return fn;
            }

            /// <summary>
            /// Same plus marks as the behind outline, but using the footprint y for the horizontal
            /// axis, which gives a side view.
            /// </summary>
            public NaviPacShape getDefaultSideDisplayLines()
            {
                NaviPacShape ps = new NaviPacShape();
                var p = getFootPrint_cm();
                var gg = defaulProfileDotSize_m * 0.5;
                foreach (var v in p)
                {
                    NaviPacShape.Line pl = new NaviPacShape.Line();
                    pl.Add(new EVector2D(v.y * 0.01 - gg, v.z * 0.01));
                    pl.Add(new EVector2D(v.y * 0.01 + gg, v.z * 0.01));
                    ps.Add(pl);

                    pl = new NaviPacShape.Line();
                    pl.Add(new EVector2D(v.y * 0.01, v.z * 0.01 - gg));
                    pl.Add(new EVector2D(v.y * 0.01, v.z * 0.01 + gg));
                    ps.Add(pl);
                }
                return ps;
            }

            /// <summary>
            /// Stays null until LoadModel finds a .3ds or .obj file; draw3DModel skips drawing
            /// while it is null.
            /// </summary>
            internal NM3DObject model;

            /// <summary>
            /// Loads at most once per instance. If no model file exists it does nothing, so model
            /// stays null.
            /// </summary>
            internal void LoadModel()
            {
                var fn = get3dfn();
                if (model != null || fn == null)
                {
                    return;
                }
                model = NM3DObject.Load3DModelInfo(fn, null, NM3DObject.ImportOptions.Target, false);
            }

            /// <summary>
            /// Looks inside the folder for a file named after the folder itself, trying .3ds before
            /// .obj. For example, a folder named T1 is searched for T1\T1.3ds and then T1\T1.obj.
            /// </summary>
            private string get3dfn()
            {
                string p2 = Path.Combine(folder, Path.GetFileName(folder));
                var str = p2 + ".3ds";
                if (File.Exists(str))
                {
                    return str;
                }
                str = p2 + ".obj";
                if (File.Exists(str))
                {
                    return str;
                }
                return null;
            }

            private Bitmap sideimage;

            /// <summary>
            /// Any load failure is replaced by a 1x1 bitmap. That bitmap is cached too, so the file
            /// is not tried again until the Trencher is replaced.
            /// </summary>
            internal Bitmap getSideImage()
            {
                if (sideimage != null)
                {
                    return sideimage;
                }
                try
                {
                    sideimage = EUtil.ImageFromFile(Path.Combine(folder, "side.png"));
                }
                catch (Exception)
                {
                    sideimage = new Bitmap(1, 1);
                }
                return sideimage;
            }

            private Bitmap behindimage;

            /// <summary>
            /// Same caching and 1x1 fallback as the side image, for behind.png.
            /// </summary>
            internal Bitmap getBehindImage()
            {
                if (behindimage != null)
                {
                    return behindimage;
                }
                try
                {
                    behindimage = EUtil.ImageFromFile(Path.Combine(folder, "behind.png"));
                }
                catch (Exception)
                {
                    behindimage = new Bitmap(1, 1);
                }
                return behindimage;
            }

            /// <summary>
            /// TrencherInfo values are in metres; these getters multiply by 100 to give
            /// centimetres, so a length of 6 gives 600.
            /// </summary>
            internal double getLength_cm()
            {
                return getTrencherInfo().length * 100;
            }

            internal double getWidth_cm()
            {
                return getTrencherInfo().width * 100;
            }

            internal double getDob_cm()
            {
                return getTrencherInfo().dob * 100;
            }

            private TrencherInfo ti;

            /// <summary>
            /// Loads trencherinfo.txt once into a new TrencherInfo and caches it for later calls.
            /// </summary>
            private TrencherInfo getTrencherInfo()
            {
                if (ti != null)
                {
                    return ti;
                }
                ti = new TrencherInfo();
                ESettingsFile.load(ti, getTrencherFilePath("trencherinfo.txt"));
                return ti;
            }

            private class TrencherInfo : ISettingsObject
            {
                public double width;
                public double length;
                public double dob;

                /// <summary>
                /// Maps the fields to the keys Width, Length and Dob, with 1, 1 and 0 passed as the
                /// last argument of each call.
                /// </summary>
                public void ListSettings(ESettingsFile sf)
                {
                    sf.Double(ref width, "Width", 1);
                    sf.Double(ref length, "Length", 1);
                    sf.Double(ref dob, "Dob", 0);
                }
            }
        }
        #endregion

        /// <summary>
        /// Starts with an empty folder, so the default footprint and outlines apply until a vehicle
        /// is chosen or loaded from a project.
        /// </summary>
        private Trencher currentTrencher = new Trencher("");

        #region options

        public static string s_GetTypeName()
        {
            return "TrenchingRoute";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        bool _drawSamplingPoints = true;
        bool _drawCoordinateSystem = true;
        bool _draw3DModel = true;
        /// <summary>
        /// Limits for the sliders and for rollok/pitchok; the grid shows them in degrees with a
        /// range of 1 to 30.
        /// </summary>
        double _maxroll = 10;
        double _maxpitch = 10;
        bool _drawCrossSectionOutline;
        bool _drawAlongSectionOutline;


        #endregion


        /// <summary>
        /// The selectable whose polyline gives the route's control points.
        /// </summary>
        NMReference<ENMSelectable> refline = new NMReference<ENMSelectable>();
        /// <summary>
        /// Replaced as a whole by OnTimer when a job finishes. Readers take route?.routePoints once
        /// and then work on that list.
        /// </summary>
        public Route route = new Route();
        /// <summary>
        /// Supplies the seabed surface for draping and a dirty code that OnTimer watches.
        /// </summary>
        SurfaceBridge surface = new SurfaceBridge();
        /// <summary>
        /// Watches the selected vehicle folder so that edits to its files reload the assets.
        /// </summary>
        Alvetro.Utils.EFileSystemWatcher fsw = new EFileSystemWatcher();


        public TrenchingRoute()
        {
            EModel.Name = "Trencher Route";
        }

        /// <summary>
        /// The sliders and check boxes bind to the option fields by name, so renaming those fields
        /// must keep the nameof references in step.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            dgc.addCategory("Route");
            dgc.addSingleLine("Reference line", refline, "");
            dgc.addClass(surface);
            dgc.addCategory("Trencher");
            dgc.addTextButton("Model", getTrencherModelName, onTrencherModelClick, "");
            dgc.addSlider("Roll max", nameof(_maxroll), "deg", 1, 1, 30, "", false);
            dgc.addSlider("Pitch max", nameof(_maxpitch), "deg", 1, 1, 30, "", false);
            dgc.addCategory("Map View");
            dgc.addBool("3D model", nameof(_draw3DModel), "");
            dgc.addBool("Footprint", nameof(_drawSamplingPoints), "");
            dgc.addBool("Coordinate system", nameof(_drawCoordinateSystem), "");
            dgc.addBool("Cross profile outline", nameof(_drawCrossSectionOutline), "");
            dgc.addBool("Along profile outline", nameof(_drawAlongSectionOutline), "");
        }

        private string getTrencherModelName()
        {
            return currentTrencher.getName();
        }

        /// <summary>
        /// Each subfolder of this folder is a candidate vehicle.
        /// </summary>
        public static string getTrenchersFolder()
        {
            return EUtil.GetProgramDataFolder() + "\\Trenchers";
        }

        /// <summary>
        /// Only subfolders that contain footprint.xyz are offered in the thumbnail picker.
        /// </summary>
        private void onTrencherModelClick()
        {
            var dd = Directory.GetDirectories(getTrenchersFolder());
            var ll = new List<Trencher>();
            for (int i = 0; i < dd.Length; i++)
            {
                if (File.Exists(dd[i] + "\\footprint.xyz"))
                {
                    Trencher tc = new Trencher(dd[i]);
                    ll.Add(tc);
                }
            }

            WindowTools.openThumbnailSelectWindow(ll, onTrencherClicked, getTrencherThumbnail, "Trencher");
        }

        /// <summary>
        /// Gives null when thumb.png can't be loaded; the exception is swallowed.
        /// </summary>
        private Bitmap getTrencherThumbnail(Trencher trencher)
        {
            try
            {
                return EUtil.ImageFromFile(Path.Combine(trencher.folder, "thumb.png"));
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Restarts the watcher on the new folder and loads the 3D model straight away. The changed
        /// folder string marks the OnTimer "tt" check dirty, which recalculates the whole route.
        /// </summary>
        private void onTrencherClicked(Trencher obj)
        {
            currentTrencher = obj;
            fsw.stop();
            fsw.start(currentTrencher?.folder, "*.*", onFilechanged, false);
            currentTrencher.LoadModel();
        }

        /// <summary>
        /// A fresh instance for the same folder drops every cached footprint, outline, image and
        /// info value, so the next access reads the changed files again.
        /// </summary>
        private void onFilechanged()
        {
            currentTrencher = new Trencher(currentTrencher.folder);
            GlobalSingleton.updateAllViews();
        }

        /// <summary>
        /// The same routine saves and loads, and the third argument of each call gives the value
        /// used when the key is missing. The folder path goes through
        /// SerializeFileAndCopyToProject, which may rewrite it. When saving, the returned path is
        /// written back to the current vehicle; when loading, a new Trencher is created so all its
        /// caches start empty.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeReference(refline, nameof(refline));
            ser.SerializeBool(ref _draw3DModel, nameof(_draw3DModel), true);
            ser.SerializeBool(ref _drawSamplingPoints, nameof(_drawSamplingPoints), true);
            ser.SerializeBool(ref _drawCoordinateSystem, nameof(_drawCoordinateSystem), true);
            ser.SerializeBool(ref _drawCrossSectionOutline, nameof(_drawCrossSectionOutline), false);
            ser.SerializeBool(ref _drawAlongSectionOutline, nameof(_drawAlongSectionOutline), false);
            ser.SerializeDouble(ref _maxroll, nameof(_maxroll), 10);
            ser.SerializeDouble(ref _maxpitch, nameof(_maxpitch), 10);
            ser.SerializeSerializable(surface, nameof(surface));
            string trencher = currentTrencher.folder;
            ser.SerializeFileAndCopyToProject(ref trencher, "Trencher", NMExtensions.FileUse.Shared);
            if (ser.IsSaving())
            {
                currentTrencher.folder = trencher;
            }
            else
            {
                currentTrencher = new Trencher(trencher);
            }
        }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);

            ContextWrap cw = new ContextWrap(this, items);
            cw.addMenu("Views")
                .add("RPH values", onRPHValues)
                .add("RP graphs", onRPGraphs)
                .add("Cross/long profile", onCrossLongProfiles);
            cw.addSeparator();

            cw.add("Open models folder", onOpenModelFolder);
            cw.addSeparator();
            cw.add("Export route...", onExportRoute);
            cw.add("Export areas beyond limits...", onExportAreasBeyondLimits);
            cw.add("Create line at offset...", onCreateLineAtOffset);
        }

        private void onOpenModelFolder()
        {
            EUtil.OpenFolder(getTrenchersFolder());
        }

        /// <summary>
        /// Writes one CSV row per run of consecutive route points in which roll or pitch reaches or
        /// exceeds its limit. If the dialog is cancelled, nothing happens. If there is no route,
        /// calculateRanges returns an empty list and no rows are added.
        /// </summary>
        private void onExportAreasBeyondLimits()
        {
            string fn = EFile.saveFileDialog("Ranges (*.csv)|*.csv|All Files|*.*", null, "rangeexport");
            if (fn == null)
            {
                return;
            }

            var pts = route?.routePoints;

            var ranges = calculateRanges(pts, (i) =>
             {
                 return !rollok(pts[i].roll) || !pitchok(pts[i].pitch);
             });

            CsvWriter cw = new CsvWriter("From,To,Length,MaxRoll,MaxPitch,Easting,Northing,Depth", "$KP,$KP,$XY,deg,deg,$XY,$XY,$XY");
            for (int i = 0; i < ranges.Count; i++)
            {
                cw.addrow(getRangeLine(ranges[i], pts));
            }
            cw.write(fn, "Save areas beyond limits");
        }

        /// <summary>
        /// From and To are the s values of the first and last point of the run, multiplied by
        /// 0.001. Length is to - from in unscaled s units. MaxRoll and MaxPitch are the largest
        /// absolute values within the run, and the position is that of the middle index. For
        /// example, a run from index 10 to 15 with s from 10 to 15 gives 0.010, 0.015 and 5, with
        /// the middle at index 12.
        /// </summary>
        private double[] getRangeLine(Range range, List<RoutePoint> pts)
        {
            var p0 = pts[range.a];
            var p1 = pts[range.b];
            double from = p0.s;
            double to = p1.s;
            minmaxd ra = new minmaxd();
            minmaxd pa = new minmaxd();
            for (int i = range.a; i <= range.b; i++)
            {
                ra.add(Math.Abs(pts[i].roll));
                pa.add(Math.Abs(pts[i].pitch));
            }
            int mid = (range.a + range.b) / 2;
            var midp = pts[mid].p;
            return new double[]
            {
                from*0.001,
                to*0.001,
                to-from,
                ra.max,
                pa.max,
                midp.x,
                midp.y,
                midp.z,
            };
        }

        /// <summary>
        /// The new graph view gets its lines from this object as a GraphHost, through
        /// getAvailableGraphs and getValueProvider. Colours are then matched by line name.
        /// </summary>
        private void onRPGraphs()
        {
            var vn = HostedGraphViewNode.create(this, HostedGraphViewNode.axisstyle.kp);
            if (vn != null)
            {
                vn.EModel.Name = "Trencher Graph";
                vn.labelx = "Distance";
                vn.labely = "Degrees";
                applyColorsToGraphs(vn);
                GetDataModel().GetViews().AddChild(vn);
            }
        }

        /// <summary>
        /// Only lines named exactly "Roll" or "Pitch" are recoloured, so the names must match
        /// getAvailableGraphs.
        /// </summary>
        private void applyColorsToGraphs(HostedGraphViewNode vn)
        {
            var ll = vn.getSelectables<HostedGraphLine>();
            foreach (var l in ll)
            {
                if (l.EModel.Name == "Roll")
                {
                    l.color = rollcolor;
                }
                if (l.EModel.Name == "Pitch")
                {
                    l.color = pitchcolor;
                }
            }
        }

        /// <summary>
        /// Gets the TrenchingRoute from the data model and selects it.
        /// </summary>
        public static void s_onTrencher(logWindowParams parameters)
        {
            var tr = GlobalSingleton.DataModel.GetManager<TrenchingRoute>(true);
            tr.Select(tr);
        }

        /// <summary>
        /// Without a computed axis, the position is the camera target and the heading comes from
        /// the movement since the last call, stored in Temp under "lastpos" and "lastheading". When
        /// the target has not moved, the last heading is kept rather than dropping to 0. With an
        /// axis, the target is converted to metres, snapped to the nearest point along the axis,
        /// converted back to centimetres, and the heading is taken from the axis plane normal
        /// there.
        /// </summary>
        public void getPositionAndHeading(EVector3D TargetENZ_cm, out EVector3D pos_cm, out double heading_deg)
        {
            pos_cm = TargetENZ_cm;
            heading_deg = 0;
            var ca = route?.ca;
            if (ca == null)
            {
                var opos = Temp.get("lastpos", false) as EVector3D;
                var npos = pos_cm;
                if (opos != null && npos != null && !opos.equalTo(npos))
                {
                    heading_deg = (npos - opos).heading();
                }
                else
                {
                    heading_deg = Temp.getDouble("lastheading", 0);
                }
                Temp.set("lastpos", npos);
                Temp.setDouble("lastheading", heading_deg);
            }
            else
            {
                var M = TargetENZ_cm * 0.01;
                var s1 = ca.findNearestAlong(M, true);
                pos_cm = s1.alongPoint * 100;
                heading_deg = s1.planeNormal.heading();
            }
        }


        /// <summary>
        /// Three independent dirty checks, keyed "rr", "tt" and "yy", cover the control points, the
        /// vehicle folder and the surface. Any change stops the running job by clearing its run
        /// flag and starts a new one. A finished result is picked up on a later tick. The method
        /// returns true only on the tick where a new route is installed.
        /// </summary>
        public override bool OnTimer(int ticks)
        {

            var controlpoints = refline.Target?.getPolylineCollectionLine();
            bool a = DirtyCheck.begin(this, "rr").add(controlpoints).isDirty();
            bool b = DirtyCheck.begin(this, "tt").add(currentTrencher.folder).isDirty();
            bool c = DirtyCheck.begin(this, "yy").add(surface.getDirtyCode()).isDirty();
            var rt = (a || b || c);
            if (rt)
            {
                if (job != null)
                {
                    job.run = false;
                }
                job = new RouteJob();
                job.controlpoints = Geometry.scale(controlpoints, 1);

                job.db = surface.getSurface(); ;

                // A change of vehicle or surface alters every drape, so an empty old route forces
                // every point to be recalculated. If only the control points changed, the current
                // route is passed so that unchanged samples can be reused.
                job.oldroute = (b | c ? new Route() : route);
                Task.Factory.StartNew(() => calculateRoute(job));
            }
            // An abandoned job returns without setting result, and job already refers to its
            // replacement, so only the latest calculation is ever installed.
            if (job != null && job.result != null)
            {
                GlobalSingleton.LogMessage("new route");
                route = job.result;
                job = null;
                return true;
            }

            surface.onTimer();

            return false;
        }

        /// <summary>
        /// The most recent background job, or null when idle. getRoute refuses exports while it is
        /// set.
        /// </summary>
        private RouteJob job;

        /// <summary>
        /// run is cleared to abandon the job, result is set once at the very end, and maxIterations
        /// bounds the drape loop for each point.
        /// </summary>
        class RouteJob
        {
            public List<EVector3D> controlpoints;
            public ISurfaceQ db;
            public Route oldroute;
            public Route result;
            public bool run = true;
            public int maxIterations = 100;
        }

        /// <summary>
        /// Fewer than two control points or a missing surface sets an empty Route right away, so
        /// OnTimer still installs a result. Before each point the run flag is checked and the
        /// method exits without a result once it is cleared. A new sample is draped at its
        /// along-axis point, converted to centimetres, with the heading of the axis normal. Reused
        /// points are the old RoutePoint objects, shared with the previous route, and their s is
        /// overwritten here.
        /// </summary>
        private void calculateRoute(RouteJob rj)
        {
            if (rj.controlpoints == null || rj.controlpoints.Count < 2 || rj.db == null)
            {
                rj.result = new Route();
                return;
            }

            var pp = Geometry.interpolatePolyline(rj.controlpoints, 1, true, false);
            var ca = new CurvedAxis(pp, null);
            var vehicleUnderside = getVehicleUndersideSamplingPoints();
            List<RoutePoint> v = new List<RoutePoint>();
            zgetter gg = new zgetter3(rj.db);
            for (int i = 0; i < pp.Count; i++)
            {
                if (!rj.run)
                {
                    return;
                }
                var op = tryGetFromOldRoute(pp, i, rj.oldroute);
                var ps = ca.getAt(i);
                if (op == null)
                {
                    var p = ps.alongPoint;
                    double h = ps.planeNormal.heading();
                    var point = findRollPitchOfObject(vehicleUnderside, p * 100, h, rj.maxIterations, gg);
                    op = new RoutePoint();
                    op.p = p;
                    op.roll = point.getRoll();
                    op.pitch = point.getPitch();
                    op.heading = h;
                    op.dtmp = point.getPosition_cm();
                }
                op.s = ps.s;
                v.Add(op);
            }

            rj.result = new Route() { routePoints = v, ca = ca };
        }

        /// <summary>
        /// The latest drape at the camera target. DrawGL writes it, and the outline and profile
        /// drawing read it. It stays null until DrawGL has run with a surface.
        /// </summary>
        DrapeResult vehiclePosition;

        public DrapeResult currentVehiclePosition()
        {
            return vehiclePosition;
        }

        protected override string getFileOrFolderAssociated()
        {
            if (!Directory.Exists(currentTrencher?.folder))
            {
                return null;
            }
            return currentTrencher.folder;
        }

        /// <summary>
        /// The order is: take position and heading, drape, publish live Roll/Pitch/Heading values,
        /// then build a matrix that translates relative to the camera target, negates Z and rotates
        /// by heading about -Z, pitch about X and roll about Y. The footprint points and the model
        /// are drawn in that vehicle frame. The outlines are drawn after PopMatrix because they
        /// compute world positions from vehiclePosition.cs themselves. If there is no surface, the
        /// method returns before pushing any state and vehiclePosition keeps its previous value.
        /// </summary>
        public override void DrawGL(GLParameters Glp)
        {
            base.DrawGL(Glp);
            getPositionAndHeading(Glp.Camera.TargetENZ_cm, out var pos_cm, out var heading);
            var vehicleUnderside = getVehicleUndersideSamplingPoints();
            int maxIterations = 100;
            var db = surface.getSurface();
            if (db == null)
            {
                return;
            }
            vehiclePosition = findRollPitchOfObject(vehicleUnderside, pos_cm, heading, maxIterations, new zgetter3(db));
            var pos = vehiclePosition.getPosition_cm();
            var pitch = vehiclePosition.getPitch();
            var roll = vehiclePosition.getRoll();

            GlobalSingleton.LiveDataHandler.AddData(this, roll, "Roll", "Angles");
            GlobalSingleton.LiveDataHandler.AddData(this, pitch, "Pitch", "Angles");
            GlobalSingleton.LiveDataHandler.AddData(this, heading, "Heading", "Angles");

            GL.PushAttrib(AttribMask.PointBit);
            GL.PushMatrix();
            eGl.glTranslate(pos - Glp.Camera.TargetENZ_cm);
            // Negating Z matches the z inversion that findRollPitchOfObject applies to the
            // footprint before draping.
            GL.Scale(1, 1, -1);
            GL.Rotate(heading, 0, 0, -1);
            GL.Rotate(pitch, 1, 0, 0);
            GL.Rotate(roll, 0, 1, 0);
            if (_drawSamplingPoints)
            {
                drawVehicleUndersideSamplingPoints(Glp, pos, heading, vehicleUnderside, pitch, roll);
            }
            if (_drawCoordinateSystem)
            {
                Glp.DrawCoordinateSystem(true, 100);
            }
            if (_draw3DModel)
            {
                draw3DModel(Glp, pos, heading, pitch, roll);
            }
            GL.PopMatrix();
            if (_drawCrossSectionOutline)
            {
                drawCrossSectionOutline(Glp);
            }
            if (_drawAlongSectionOutline)
            {
                drawAlongSectionOutline(Glp);
            }
            eGl.PopAttributes();
        }

        /// <summary>
        /// Places the side outline in the plane spanned by the forward (Y) and up (Z) axes of the
        /// draped frame.
        /// </summary>
        private void drawAlongSectionOutline(GLParameters Glp)
        {
            if (vehiclePosition == null)
            {
                return;
            }
            var gg = getVehicleAlongProfileLines();
            if (gg == null)
            {
                return;
            }
            var X = vehiclePosition.cs.Y;
            var Y = vehiclePosition.cs.Z;

            drawVehicleProfileIn3D(Glp, gg, X, Y);
        }

        /// <summary>
        /// Places the behind outline in the plane spanned by the side (X) and up (Z) axes of the
        /// draped frame.
        /// </summary>
        private void drawCrossSectionOutline(GLParameters Glp)
        {
            if (vehiclePosition == null)
            {
                return;
            }
            var gg = getVehicleCrossProfileLines();
            if (gg == null)
            {
                return;
            }
            var X = vehiclePosition.cs.X;
            var Y = vehiclePosition.cs.Z;

            drawVehicleProfileIn3D(Glp, gg, X, Y);
        }

        /// <summary>
        /// Each outline vertex, in metres, maps to P + X*x*100 - Y*y*100 in centimetres and is then
        /// offset by the camera target. For example, the vertex (1, 0.5) becomes P + 100 X - 50 Y,
        /// where the Y argument is the frame's up axis.
        /// </summary>
        private void drawVehicleProfileIn3D(GLParameters Glp, NaviPacShape gg, EVector3D X, EVector3D Y)
        {
            var P = vehiclePosition.cs.P;
            var M = Glp.Camera.TargetENZ_cm;
            for (int i = 0; i < gg.lines.Count; i++)
            {
                var ff = gg.lines[i].v;
                GL.Begin(PrimitiveType.LineStrip);
                for (int j = 0; j < ff.Count; j++)
                {
                    var pp = P + X * ff[j].x * 100 - Y * ff[j].y * 100;
                    eGl.glVertex(pp - M);
                }
                GL.End();
            }
        }

        private void onCrossLongProfiles()
        {
            var vn = new TrencherCrossProfile(this);
            GetDataModel().GetViews().AddChild(vn);
            var vn2 = new TrencherAlongProfile(this);
            GetDataModel().GetViews().AddChild(vn2);
        }

        /// <summary>
        /// Acts only for profiles owned by a TrencherCrossProfile or a TrencherAlongProfile, and
        /// draws the vehicle at the pixel position of the current drape. The pen is green while the
        /// angle is within its limit and red otherwise. The cross view uses roll and the behind
        /// assets; the along view uses negated pitch and the side assets. The _drawImage,
        /// _drawShape and _drawText flags on the profile owner choose which layers appear.
        /// </summary>
        public override void drawProfile(GraphicsWrapper g, EProfile.profileDefinition profile)
        {
            base.drawProfile(g, profile);
            if (vehiclePosition == null)
            {
                return;
            }
            var cp = profile.parent as TrencherCrossProfile;
            var ap = profile.parent as TrencherAlongProfile;
            if (cp == null && ap == null)
            {
                return;
            }
            double x = 0;
            double id = 0;
            // Nothing is drawn when the drape position can't be mapped to a pixel.
            if (profile.getPixelPosition(vehiclePosition?.getPosition_m(), ref x, ref id))
            {
                var g0 = g.CreatePen(Color.LimeGreen);
                var g1 = g.CreatePen(Color.Red);
                g0.Width = 3;
                g1.Width = 4;
                EVector2D vp = new EVector2D(x, id);
                if (cp != null)
                {
                    var roll = vehiclePosition.getRoll();
                    var angle = roll.ToString("F2");
                    var pen = (rollok(roll) ? g0 : g1);
                    var imrot = getVehicleCrossProfileLines();

                    if (cp._drawImage)
                    {
                        drawProfileImage(g, profile, currentTrencher.getBehindImage(), currentTrencher.getWidth_cm(), currentTrencher.getDob_cm(), x, id, roll);
                    }
                    if (cp._drawShape)
                    {
                        drawVehicleInProfileView(g, profile, vp, pen, roll, imrot);
                    }
                    if (cp._drawText)
                    {
                        drawTextInProfileView(g, vp, angle, pen.Color);
                    }
                }
                if (ap != null)
                {
                    var pitch = vehiclePosition.getPitch();
                    var angle = pitch.ToString("F2");
                    var pen = (pitchok(pitch) ? g0 : g1);
                    var imrot = getVehicleAlongProfileLines();
                    if (ap._drawImage)
                    {
                        drawProfileImage(g, profile, currentTrencher.getSideImage(), currentTrencher.getLength_cm(), currentTrencher.getDob_cm(), x, id, -pitch);
                    }
                    if (ap._drawShape)
                    {
                        drawVehicleInProfileView(g, profile, vp, pen, -pitch, imrot);
                    }
                    if (ap._drawText)
                    {
                        drawTextInProfileView(g, vp, angle, pen.Color);
                    }
                }
            }
        }

        /// <summary>
        /// GDI+ prepends each transform, so the image coordinates pass through the steps in reverse
        /// order. First the image moves so its bottom centre is at the origin. It is then scaled so
        /// its width spans imageWidth_cm, shifted by dob_cm and by the negated lowest footprint z,
        /// rotated by angle, scaled from centimetres to pixels and finally moved to the vehicle
        /// pixel. For example, a 500 px image of a 200 cm wide vehicle gives an imageScale of 0.4
        /// cm per pixel. On an exception the values are logged and the exception is rethrown.
        /// </summary>
        private void drawProfileImage(GraphicsWrapper g, EProfile.profileDefinition profile, Bitmap bm, double imageWidth_cm, double dob_cm, double xx, double yy, double angle)
        {
            double pivotZ = 0;
            var ff = currentTrencher.getFootPrint_cm();
            if (ff != null && ff.Count > 0)
            {
                pivotZ = ff.Min(kk => kk.z);
            }
            var ggg = g as FormGraphicsWrapper;
            var scalex = 1.0 / profile.x_cm_pr_pixel;
            var scaley = 1.0 / profile.z_cm_pr_pixel;
            var imageScale = imageWidth_cm / bm.Width;
            var ss = ggg.g.Save();
            try
            {
                ggg.g.TranslateTransform((float)xx, (float)yy);
                ggg.g.ScaleTransform((float)scalex, (float)scaley);
                ggg.g.RotateTransform((float)angle);
                ggg.g.TranslateTransform(0, (float)-pivotZ);
                ggg.g.TranslateTransform(0, (float)dob_cm);
                ggg.g.ScaleTransform((float)imageScale, (float)imageScale);
                ggg.g.TranslateTransform(-(float)(bm.Width * 0.5), (float)(-(float)(bm.Height)));

                ggg.g.DrawImage(bm, 0, 0);
            }
            catch (Exception)
            {
                ECrashLog.sLogMessage("fcghtr54 scalex=" + scalex + " scaley=" + scaley + " xx=" + xx + " yy=" + yy + " angle=" + angle + " pivotz=" + pivotZ + " imageScale=" + imageScale);
                throw;
            }
            ggg.g.Restore(ss);
        }

        /// <summary>
        /// The comparison is strict, so an absolute value equal to the limit counts as beyond it.
        /// With a limit of 10, a roll of -10 fails and 9.99 passes.
        /// </summary>
        bool rollok(double angle)
        {
            return (Math.Abs(angle) < _maxroll);
        }

        bool pitchok(double angle)
        {
            return (Math.Abs(angle) < _maxpitch);
        }

        /// <summary>
        /// Inclusive start and end indices into the route point list.
        /// </summary>
        class Range
        {
            public int a;
            public int b;
        }

        /// <summary>
        /// Merges consecutive indices for which the predicate is true into inclusive ranges; a
        /// false index closes the current range. For example, the flags F T T F T give [1,2] and
        /// [4,4]. A null list gives an empty result.
        /// </summary>
        private static List<Range> calculateRanges(List<RoutePoint> pts, Func<int, bool> nodeInRange)
        {
            List<Range> illegalRanges = new List<Range>();
            if (pts == null)
            {
                return illegalRanges;
            }
            Range cr = null;
            for (int i = 0; i < pts.Count; i++)
            {
                if (nodeInRange(i))
                {
                    if (cr == null)
                    {
                        cr = new Range();
                        illegalRanges.Add(cr);
                        cr.a = i;
                        cr.b = i;
                    }
                    else
                    {
                        cr.b = i;
                    }
                }
                else
                {
                    cr = null;
                }
            }
            return illegalRanges;
        }

        /// <summary>
        /// Uses the first graph line in the views whose datatype matches the name, and returns
        /// false when there is none.
        /// </summary>
        private bool graphVisible(string name)
        {
            var gg = GetDataModel().GetViews().getSelectables<HostedGraphLine>();
            for (int i = 0; i < gg.Count; i++)
            {
                if (gg[i].datatype == name)
                {
                    return gg[i].m_bVisible;
                }
            }
            return false;
        }

        /// <summary>
        /// For each of the Pitch and Roll graphs that is visible, shades the runs beyond the limit
        /// and draws lines at plus and minus the limit. A null route simply gives no shaded runs.
        /// </summary>
        public void drawHostedGraphOverlay(GraphicsWrapper g, Transform t)
        {
            var pts = route?.routePoints;

            if (graphVisible("Pitch"))
            {
                var illegalRanges = calculateRanges(pts, (i) =>
                {
                    return !pitchok(pts[i].pitch);
                });
                drawIllegalRanges(g, t, _maxpitch, pitchcolor, illegalRanges, pts);
            }
            if (graphVisible("Roll"))
            {
                var illegalRanges = calculateRanges(pts, (i) =>
                {
                    return !rollok(pts[i].roll);
                });
                drawIllegalRanges(g, t, _maxroll, rollcolor, illegalRanges, pts);
            }
        }

        /// <summary>
        /// The limit lines run across the full width at the y of -limit and +limit, using alpha 150
        /// so they stay lighter than the curve.
        /// </summary>
        private static void drawIllegalRanges(GraphicsWrapper g, Transform t, double limit, Color color, List<Range> illegalRanges, List<RoutePoint> pts)
        {
            drawRanges(g, t, pts, illegalRanges, color);
            var pen = g.CreatePen(applyAlphaToColor(150, color));
            double ys = t.transformY(0, -limit);
            double yb = t.transformY(0, limit);
            g.DrawLine(pen, 0, ys, g.Width, ys);
            g.DrawLine(pen, 0, yb, g.Width, yb);
        }

        /// <summary>
        /// x comes from s multiplied by 0.001, the same scale VP.getXY uses, so the shading lines
        /// up with the curve. Each band is widened by 2 pixels on each side so a run of a single
        /// point still shows, and it fills the full height.
        /// </summary>
        private static void drawRanges(GraphicsWrapper g, Transform t, List<RoutePoint> pts, List<Range> illegalRanges, Color color)
        {
            var brush = g.CreateBrush(applyAlphaToColor(100, color));

            for (int i = 0; i < illegalRanges.Count; i++)
            {
                var cr = illegalRanges[i];
                int a = cr.a;
                int b = cr.b;
                var pa = pts[a];
                var pb = pts[b];
                var aa = pa.s * 0.001;
                var bb = pb.s * 0.001;
                double a0 = t.transformX(aa, 0);
                double a1 = t.transformX(bb, 0);
                a0 -= 2;
                a1 += 2;
                g.FillRectangle(brush, a0, 0, a1 - a0, g.Height);
            }
        }

        private static Color applyAlphaToColor(byte alpha, Color c)
        {
            return Color.FromArgb(alpha, c.R, c.G, c.B);
        }

        /// <summary>
        /// xu is the unit vector at the angle and yu is its perpendicular from hatcw. Each
        /// component is divided by the centimetres per pixel of its axis and then multiplied by
        /// 100, so outline coordinates in metres become pixels. For example, at angle 0 with 2 cm
        /// per pixel, xu is (50, 0), and a point 1 m along the outline lands 50 px from vp. A 10 px
        /// cross marks vp itself.
        /// </summary>
        private static void drawVehicleInProfileView(GraphicsWrapper g, EProfile.profileDefinition profile, EVector2D vp, GraphicsWrapper.GraphicsPen pen, double angle_deg, NaviPacShape vv)
        {
            double ar = angle_deg * Math.PI / 180;
            EVector2D xu = new EVector2D(Math.Cos(ar), Math.Sin(ar));
            EVector2D yu = xu.hatcw();
            xu.x /= profile.x_cm_pr_pixel;
            xu.y /= profile.z_cm_pr_pixel;
            yu.x /= profile.x_cm_pr_pixel;
            yu.y /= profile.z_cm_pr_pixel;
            xu.scale(100);
            yu.scale(100);

            double ps = 10;
            g.DrawLine(pen, vp.x - ps, vp.y + 0, vp.x + ps, vp.y + 0);
            g.DrawLine(pen, vp.x + 0, vp.y - ps, vp.x + 0, vp.y + ps);

            for (int j = 0; j < vv.lines.Count; j++)
            {
                var f = vv.lines[j].v;
                for (int i = 1; i < f.Count; i++)
                {
                    var f0 = f[i - 1];
                    var f1 = f[i];
                    EVector2D p0 = vp + xu * f0.x + yu * f0.y;
                    EVector2D p1 = vp + xu * f1.x + yu * f1.y;
                    g.DrawLine(pen, p0.x, p0.y, p1.x, p1.y);
                }
            }
        }

        /// <summary>
        /// The text is centred 30 px below the vehicle point.
        /// </summary>
        private static void drawTextInProfileView(GraphicsWrapper g, EVector2D vp, string text, Color color)
        {
            var sf = new StringFormat();
            sf.LineAlignment = StringAlignment.Center;
            sf.Alignment = StringAlignment.Center;
            g.DrawString(text, g.CreateFont("Arial", 16), g.CreateBrush(color), vp.x, vp.y + 30, sf);
        }

        private List<EVector3D> getVehicleUndersideSamplingPoints()
        {
            return currentTrencher.getFootPrint_cm();
        }

        private NaviPacShape getVehicleAlongProfileLines()
        {
            return currentTrencher.getSideDisplayLines();
        }

        private NaviPacShape getVehicleCrossProfileLines()
        {
            return currentTrencher.getBehindDisplayLines();
        }

        /// <summary>
        /// Maps each point from the vehicle frame to world coordinates into a new list.
        /// </summary>
        private static List<EVector3D> transformPoints(ECoordSystem3D cs, List<EVector3D> v)
        {
            List<EVector3D> rt = new List<EVector3D>(v.Count);
            for (int i = 0; i < v.Count; i++)
            {
                var v0 = cs.TransformC2P(v[i]);
                rt.Add(v0);
            }
            return rt;
        }

        /// <summary>
        /// Returns the smallest terrain_z - z over the points that have terrain; a value of
        /// int.MinValue marks no terrain. Adding the result to every z makes that point's z equal
        /// to its terrain z and leaves terrain_z - z at 0 or more for all the others. Returns 1e300
        /// when no point has terrain.
        /// </summary>
        private static double getDrapeDistance(List<EVector3D> v, List<double> terrain_z)
        {
            var closest = 1e300;
            for (int i = 0; i < v.Count; i++)
            {
                if (terrain_z[i] == int.MinValue)
                {
                    continue;
                }
                var d = terrain_z[i] - v[i].z;
                if (d < closest)
                {
                    closest = d;
                }
            }
            return closest;
        }

        /// <summary>
        /// Gives the terrain z for each point in order. Callers treat a value of int.MinValue as no
        /// terrain at that point.
        /// </summary>
        private abstract class zgetter
        {
            public abstract List<double> getDrapedZ(List<EVector3D> v);
        }

        /// <summary>
        /// getdtmz_interpolated writes terrain into the z of the points, so the values are swapped
        /// back afterwards: the input keeps its original z and the returned list holds the terrain
        /// z.
        /// </summary>
        private class zgetter1 : zgetter
        {
            BaseSurvey sur;
            public zgetter1()
            {
                sur = GlobalSingleton.DataModel.GetSurvey();
            }

            public override List<double> getDrapedZ(List<EVector3D> v)
            {
                var oldz = v.Select(x => x.z).ToList();
                sur.getdtmz_interpolated(v, "Average");
                for (int i = 0; i < v.Count; i++)
                {
                    var t = oldz[i];
                    oldz[i] = v[i].z;
                    v[i].z = t;
                }
                return oldz;
            }
        }

        /// <summary>
        /// Samples the tile cache at x and y truncated to integers, and returns the cell value as
        /// an integer.
        /// </summary>
        private class zgetter2 : zgetter
        {
            TileCache tc;
            public zgetter2(NaviModelBaseDB db)
            {
                tc = new TileCache(db, 32, "depth.map");
            }
            public override List<double> getDrapedZ(List<EVector3D> v)
            {
                List<double> rt = new List<double>(v.Count);
                for (int i = 0; i < v.Count; i++)
                {
                    var p = v[i];
                    int x0 = (int)p.x;
                    int y0 = (int)p.y;
                    int z0 = tc.getCellInterpolate(x0, y0);
                    rt.Add(z0);
                }
                return rt;
            }
        }

        /// <summary>
        /// Queries the surface on copies, so the caller's points keep their z and only the returned
        /// list carries terrain values.
        /// </summary>
        private class zgetter3 : zgetter
        {
            private ISurfaceQ surface;

            public zgetter3(ISurfaceQ surface)
            {
                this.surface = surface;
            }

            public override List<double> getDrapedZ(List<EVector3D> v)
            {
                var aa = v.Select(k => new EVector3D(k)).ToList();
                surface.getDTMZ(aa);
                return aa.Select(k => k.z).ToList();
            }
        }

        /// <summary>
        /// returns trans position, transformed points, intersected terrain points
        /// </summary>
        private static DrapeResult findRollPitchOfObject(List<EVector3D> vehicleUnderside, EVector3D pos_cm, double heading, int maxIterations, zgetter gg)
        {
            // The footprint z is negated and the frame starts level at the given heading, with P
            // at (x, y, 0). Each iteration moves the footprint vertically so its nearest point
            // touches the terrain, then takes the points within 2 units of the terrain as contact
            // candidates. With fewer than three contacts it tilts the frame by guess_256 about a
            // horizontal axis chosen from those contacts. It returns once three contacts are
            // found, when no point has terrain, or after maxIterations.
            var inv = Geometry.scale(vehicleUnderside, 1, 1, -1);
            DrapeResult rt = new DrapeResult();
            double guess_256 = 0.5;
            var m = EMatrix3D.rotationMatrix(0, 0, heading * (Math.PI / 180));
            rt.cs = new ECoordSystem3D();
            rt.cs.X = m.col(0);
            rt.cs.Y = m.col(1);
            rt.cs.Z = m.col(2);
            rt.cs.P = new EVector3D(pos_cm.x, pos_cm.y, 0);
            for (int iter = 0; iter < maxIterations; iter++)
            {
                rt.transformed = transformPoints(rt.cs, inv);

                var terrain_z = gg.getDrapedZ(rt.transformed);
                var drapeDistance = getDrapeDistance(rt.transformed, terrain_z);

                // No footprint point has terrain below it, so the frame is returned as it stands;
                // on the first iteration seafloorTouchPoints is still null.
                if (drapeDistance == 1e300)
                {
                    return rt;
                }

                rt.cs.P.z += drapeDistance;
                for (int i = 0; i < rt.transformed.Count; i++)
                {
                    rt.transformed[i].z += drapeDistance;
                }
                var diff = new List<double>(rt.transformed.Count);
                for (int i = 0; i < rt.transformed.Count; i++)
                {
                    if (terrain_z[i] == int.MinValue)
                    {
                        diff.Add(int.MinValue);
                    }
                    else
                    {
                        diff.Add(terrain_z[i] - rt.transformed[i].z);
                    }
                }
                var seaFloorTouchPointsCandidates = new List<EVector3D>();
                for (int i = 0; i < diff.Count; i++)
                {
                    // A candidate lies within 2 units of its terrain after the vertical shift, so
                    // at least the shifted minimum point always qualifies.
                    if (diff[i] != int.MinValue && diff[i] < 2)
                    {
                        seaFloorTouchPointsCandidates.Add(rt.transformed[i]);
                    }
                }
                var rotCenter = new EVector3D(pos_cm.x, pos_cm.y, drapeDistance);

                rt.seafloorTouchPoints = new List<EVector3D>();

                // With a single contact, the frame tilts about the horizontal direction between
                // that contact and the rotation centre.
                if (seaFloorTouchPointsCandidates.Count == 1)
                {
                    rt.seafloorTouchPoints.Add(seaFloorTouchPointsCandidates[0]);

                    var rotax = (rotCenter - seaFloorTouchPointsCandidates[0]).hat();
                    rotax.z = 0;
                    rt.cs.Rotate(guess_256, rotax);
                }
                else
                {
                    List<double> dists = new List<double>(seaFloorTouchPointsCandidates.Count);
                    for (int i = 0; i < seaFloorTouchPointsCandidates.Count; i++)
                    {
                        var d = seaFloorTouchPointsCandidates[i].Distance(rotCenter);
                        dists.Add(d);
                    }

                    // req0 is the candidate nearest to the rotation centre.
                    EVector3D req0 = null;
                    var closest = 1e300;
                    for (int i = 0; i < dists.Count; i++)
                    {
                        if (dists[i] < closest)
                        {
                            closest = dists[i];
                            req0 = seaFloorTouchPointsCandidates[i];
                        }
                    }

                    rt.seafloorTouchPoints.Add(req0);

                    // req1 is the nearest candidate lying past the centre as seen from req0, i.e.
                    // with a positive dot product against the horizontal vector from req0 to the
                    // centre.
                    EVector3D req1 = null;
                    var r1 = rotCenter - req0;
                    r1.z = 0;
                    closest = 1e300;
                    for (int i = 0; i < seaFloorTouchPointsCandidates.Count; i++)
                    {
                        if (r1.dot(seaFloorTouchPointsCandidates[i] - rotCenter) > 0 && dists[i] < closest)
                        {
                            closest = dists[i];
                            req1 = seaFloorTouchPointsCandidates[i];
                        }
                    }

                    // With no candidate past the centre, the frame tilts about the horizontal
                    // direction between req0 and the centre, as in the single contact case.
                    if (req1 == null)
                    {
                        var ra = (rotCenter - req0).hat();
                        ra.z = 0;
                        rt.cs.Rotate(guess_256, ra);
                    }
                    else
                    {
                        rt.seafloorTouchPoints.Add(req1);

                        // r1 lies along the horizontal req0–req1 line and is flipped if it points
                        // away from the centre side. dir flips with it, which sets the sign of the
                        // tilt about req1 - req0.
                        r1 = (req1 - req0).hat();
                        r1.z = 0;
                        double dir = -1;
                        if (r1.dot(rotCenter - req0) < 0)
                        {
                            r1.Scale(-1);
                            dir = 1;
                        }
                        EVector3D req2 = null;
                        closest = 1e300;
                        for (int i = 0; i < seaFloorTouchPointsCandidates.Count; i++)
                        {
                            if (r1.dot(seaFloorTouchPointsCandidates[i] - rotCenter) > 0 && dists[i] < closest)
                            {
                                closest = dists[i];
                                req2 = seaFloorTouchPointsCandidates[i];
                            }
                        }

                        // Without a third contact the frame tilts about the req0–req1 axis. With
                        // one, all three contacts are recorded and the drape ends.
                        if (req2 == null)
                        {
                            rt.cs.Rotate(dir * guess_256, req1 - req0);
                        }
                        else
                        {
                            rt.seafloorTouchPoints.Add(req2);
                            return rt;
                        }
                    }
                }
            }
            return rt;
        }

        /// <summary>
        /// These names must match the type strings VP accepts (compared in lower case) and the
        /// names applyColorsToGraphs checks.
        /// </summary>
        public List<string> getAvailableGraphs()
        {
            return new List<string>()
            {
                "Roll",
                "Pitch",
            };
        }

        /// <summary>
        /// The provider holds the route list as it is now; a later route replacement does not
        /// change the list it already holds.
        /// </summary>
        public ValueProvider getValueProvider(string datatype)
        {
            var p = route?.routePoints;
            return new VP(datatype, p);
        }

        /// <summary>
        /// An unknown type leaves gety null, so getNumPoints returns 0 and the graph shows no
        /// points. x is s multiplied by 0.001.
        /// </summary>
        public class VP : ValueProvider
        {
            public List<RoutePoint> r;
            private Func<RoutePoint, double> gety;

            public VP(string type, List<RoutePoint> r)
            {
                this.r = r;
                string t = type.ToLower();
                if (t == "roll")
                {
                    gety = getroll;
                    return;
                }
                if (t == "pitch")
                {
                    gety = getpitch;
                    return;
                }
            }

            public virtual int getNumPoints()
            {
                if (r == null || gety == null)
                {
                    return 0;
                }
                return r.Count;
            }

            public void getXY(int i, ref double x, ref double y)
            {
                RoutePoint rp = r[i];
                x = rp.s * 0.001;
                y = gety(rp);
            }

            private double getroll(RoutePoint rp)
            {
                return rp.roll;
            }

            private double getpitch(RoutePoint rp)
            {
                return rp.pitch;
            }
        }

        /// <summary>
        /// Converts KP to metres along the axis with both side and height offsets at 0, and returns
        /// null while no axis exists. For example, 2.5 gives s = 2500.
        /// </summary>
        public EVector3D kp2pos_m(double kp)
        {
            var t = route?.ca;
            if (t == null)
            {
                return null;
            }
            return t.stz2xyz(kp * 1000, 0, 0);
        }

        /// <summary>
        /// The inverse of kp2pos_m: the along-axis coordinate multiplied by 0.001. Returns NaN when
        /// there is no axis or the projection gives null; an along value of 2500 gives 2.5.
        /// </summary>
        public double pos2kp(EVector3D pos_m)
        {
            var t = route?.ca;
            if (t == null)
            {
                return double.NaN;
            }
            var k = t.xyz2stz(pos_m);
            if (k == null)
            {
                return double.NaN;
            }
            return k.x * 0.001;
        }
        /// <summary>
        /// Builds the previous/current/next triple from the newly resampled points. Against an
        /// empty old route this always returns null, so every point is recalculated.
        /// </summary>
        private RoutePoint tryGetFromOldRoute(List<EVector3D> pts, int i, Route oldroute)
        {
            EVector3D pre = getp(pts, i - 1);
            EVector3D cur = getp(pts, i);
            EVector3D nex = getp(pts, i + 1);
            return oldroute.getRoutePoint(pre, cur, nex);
        }

        /// <summary>
        /// Returns null outside the list, matching how Route.getp marks a missing neighbour.
        /// </summary>
        private EVector3D getp(List<EVector3D> pts, int i)
        {
            if (0 <= i && i < pts.Count)
            {
                return pts[i];
            }
            return null;
        }

        /// <summary>
        /// Draws the raw footprint points as 5 px white dots; the vehicle-frame matrix set up by
        /// DrawGL places them.
        /// </summary>
        private static void drawVehicleUndersideSamplingPoints(GLParameters Glp, EVector3D pos_cm, double heading, List<EVector3D> vehicleUnderside, double pitch, double roll)
        {
            GL.Color3(1.0, 1.0, 1.0);
            GL.PointSize(5);
            GL.Begin(PrimitiveType.Points);
            for (int i = 0; i < vehicleUnderside.Count; i++)
            {
                eGl.glVertex(vehicleUnderside[i]);
            }
            GL.End();
        }

        /// <summary>
        /// Skips drawing until a model is loaded and ready; the model is rendered in the current
        /// vehicle-frame matrix.
        /// </summary>
        private void draw3DModel(GLParameters glp, EVector3D pos_cm, double heading, double pitch, double roll)
        {
            var m = currentTrencher.model;
            if (m == null || !m.DatabasesAndInfoReady())
            {
                return;
            }
            m.Render3DModel(glp);
        }

        /// <summary>
        /// Draws world points as 3 px red dots relative to the camera target.
        /// </summary>
        private static void drawTransformedPoints(GLParameters Glp, List<EVector3D> vp)
        {
            GL.Color3(1.0, 0.0, 0.0);
            GL.PointSize(3);
            var m = Glp.Camera.TargetENZ_cm;
            GL.Begin(PrimitiveType.Points);
            for (int i = 0; i < vp.Count; i++)
            {
                eGl.glVertex(vp[i] - m);
            }
            GL.End();
        }

        /// <summary>
        /// The series come from the Roll, Pitch and Heading live values that DrawGL publishes. They
        /// are renamed and coloured only when exactly three series come back.
        /// </summary>
        private void onRPHValues()
        {
            var vn = new DataViewWindowNode(true);
            vn.EModel.Name = "RPH Values";
            GetDataModel().GetViews().AddChild(vn);
            List<TimeSeriesKey> names = new List<TimeSeriesKey>();
            names.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<double>(this, "Roll"));
            names.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<double>(this, "Pitch"));
            names.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<double>(this, "Heading"));
            vn.AddLiveData(names);
            var series = vn.getSelectables<DataViewWindowNode.LiveDataSerie>();
            if (series.Count == 3)
            {
                series[0].EModel.Name = "Roll";
                series[1].EModel.Name = "Pitch";
                series[2].EModel.Name = "Heading";
                series[0].SeriesColor = rollcolor;
                series[1].SeriesColor = pitchcolor;
                series[2].SeriesColor = headingcolor;
            }
        }

        /// <summary>
        /// Colour slots shared by the graphs, the live data view and the limit overlays, so
        /// matching curves and shading use the same colour.
        /// </summary>
        private Color rollcolor => AlvetroGraphColors.Colors[0];
        private Color pitchcolor => AlvetroGraphColors.Colors[4];
        private Color headingcolor => AlvetroGraphColors.Colors[2];

        /// <summary>
        /// Writes one row per route point: the s value multiplied by 0.001, the axis point's
        /// easting and northing, the draped z converted from centimetres to metres, then heading,
        /// roll and pitch.
        /// </summary>
        private void onExportRoute()
        {
            var r = getRoute("Export route");
            if (r == null)
            {
                return;
            }
            string fn = EFile.saveFileDialog("Route (*.txt)|*.txt|All Files (*.*)|*.*", GetDataModel().ExportPath, "routeexport");
            if (fn == null)
            {
                return;
            }
            var cw = new CsvWriter("DAL,Easting,Northing,Depth,Heading,Roll,Pitch", "$KP,$XY,$XY,$Z,deg,deg,deg");
            foreach (RoutePoint rp in r)
            {
                List<double> v = new List<double>();
                v.Add(rp.s * 0.001);
                v.Add(rp.p.x);
                v.Add(rp.p.y);
                v.Add(rp.dtmp.z * 0.01);
                v.Add(rp.heading);
                v.Add(rp.roll);
                v.Add(rp.pitch);
                cw.addrow(v.ToArray());
            }
            cw.write(fn, "Save Route");
        }

        /// <summary>
        /// Asks for a single X, Y, Z offset in the vehicle frame. At each route point it builds a
        /// frame from the draped position in metres and that point's roll, pitch and heading, maps
        /// the offset to world coordinates, and adds the resulting points as a digitized line named
        /// "Offset".
        /// </summary>
        private void onCreateLineAtOffset()
        {
            string task = "Create line at offset";
            var r = getRoute(task);
            if (r == null)
            {
                return;
            }

            var values = AutoForm.GetDoublesFromUser(null, task, "X{XY}|Y{XY}|Z{XY}", true);
            if (values == null)
            {
                return;
            }
            var d = new EVector3D(values);
            var lll = new List<EVector3D>(r.Count);
            foreach (RoutePoint item in r)
            {
                var ncs = new ECoordSystem3D(item.dtmp * 0.01, item.roll, item.pitch, item.heading);
                var p = ncs.TransformC2P(d);
                lll.Add(p);
            }
            GlobalSingleton.DataModel.addDigitizedLine(lll, "Offset");
        }

        /// <summary>
        /// Refuses while a job is pending so that exports never use a route about to be replaced,
        /// and reports "No route" when none has been computed yet.
        /// </summary>
        private List<RoutePoint> getRoute(string task)
        {
            if (job != null)
            {
                EMessageBox.ShowError("Route is being calculated, please wait a minute", task);
                return null;
            }
            var r = route?.routePoints;
            if (r == null)
            {
                EMessageBox.ShowError("No route", task);
                return null;
            }

            return r;
        }


    }
}
