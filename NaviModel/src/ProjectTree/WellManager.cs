/*
 * Manages well paths in the project tree and builds graph views from them: a top view of easting
 * against northing and, for one selected well, a side profile along its start-to-end direction and
 * a proximity plot of horizontal distance to each other well at each of its points. Double-clicks
 * in the graphs move the camera to the matching 3D point, multiplying metres by 100 for
 * centimetres. The context menu also opens a casing specifications text file, created from a
 * built-in default when absent, and can build a random seafloor landscape database around the
 * selected wells' average seafloor point, then open it through the drag-and-drop path.
 */
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.DTM.Points.Serialization;
using Alvetro.Common.DTM.Maps.Helpers;
using Alvetro.Common.DTM.Points.Indexation;
using Alvetro.Common.MGeometry;
using SelroNor;
using ZenbeDex;
using Alvetro.Utils;
using static Alvetro.Utils.GraphPainter;
using CaltaTec;
using NaviModel.ProjectTree;
using NaviModel.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel.ProjectTree
{
    public class WellManager : ProjectTreeManager
    {
        public static string savefolder = "Wellpaths";
        public static string fileExtension = ".wellpath";

        public static string s_GetTypeName()
        {
            return "WellManager";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public WellManager()
            :base(savefolder)
        {
        }

     

      

        /// <summary>
        /// The top view is always created; the side and proximity views need a selected well
        /// because both are laid out relative to it.
        /// </summary>
        internal void onGraphs(WellPath singleSelected)
        {
            createTopView(singleSelected);

            if (singleSelected != null)
            {
                createSideProfileView(singleSelected);
                createDistanceView(singleSelected);
            }
        }

        /// <summary>
        /// Adds one line per well path in plan coordinates; with a selection only that well's line
        /// starts visible, otherwise every line is.
        /// </summary>
        private void createTopView(WellPath singleSelected)
        {
            var w = GetDataModel().AddGraphWindow("Easting vs. Northing");
            w.owner = this;
            w.allowEdit = false;

            w.painter.XLabel = "Easting";
            w.painter.YLabel = "Northing";
            w.painter.invertedY = false;
            w.painter.xNumberFormat = new GraphPainter.XYUnitFormatter();
            w.painter.yNumberFormat = new GraphPainter.XYUnitFormatter();
          
            w.painter.legendLocation = GraphPainter.LegendLocations.RightBottom;
            w.painter.Caption = "Easting vs. Northing";
            w.TabText = "TOP";

            // A double-click snaps the camera to the well point nearest the clicked plan position.
            w.setDoubleClickMethod((p) =>
            {
                graphDoubleClick(p);
                return;
            });

            foreach (WellPath w2 in getSelectables<WellPath>())
            {
                GraphLine GRL = new GraphLine(w2.absoluteLine.Select(k => new EVector2D(k)).ToList());
                GRL.drawType = GraphLine.DrawType.Linear;
                GRL.Name = w2.EModel.Name;
                GRL.visible = true;
                if (singleSelected != null)
                {
                    GRL.visible = (w2 == singleSelected);

                }
                w.painter.addLine(GRL);
            }
        }

        /// <summary>
        /// The horizontal axis is distance along the unit plan direction rx from the well's first
        /// to last point; each point of every well is projected onto it and plotted against its z.
        /// For example p0 at (0,0) and p1 at (3,4) give rx=(0.6,0.8), so a point at plan offset
        /// (6,8) lands at x=10.
        /// </summary>
        private void createSideProfileView(WellPath singleSelected)
        {
            EVector3D p0 = singleSelected.absoluteLine.First();
            EVector3D p1 = singleSelected.absoluteLine.Last();
            EVector2D rx = new EVector2D(p1 - p0).normalize();

            var w = GetDataModel().AddGraphWindow("Depth vs. Distance");
            w.owner = this;
            w.allowEdit = false;

            w.painter.XLabel = "Distance";
            w.painter.YLabel = "Depth";
            w.painter.invertedY = true;
            w.painter.xNumberFormat = new GraphPainter.XYUnitFormatter();
            w.painter.yNumberFormat = new GraphPainter.ZUnitFormatter();
            w.painter.Caption = "Distance vs. Depth";
            w.TabText = "SIDE";
            w.setDoubleClickMethod((p) =>
            {
                // Maps the clicked (distance, depth) back to world space: p0's plan position plus
                // rx times the distance, with the clicked depth as z, then times 100 for
                // centimetres.
                GlobalSingleton.setCameraTarget(new EVector3D(new EVector2D(p0) + rx * p.x,p.y) * 100);
                return;
            });

            w.painter.legendLocation = GraphPainter.LegendLocations.RightBottom;

            foreach (WellPath singleSelectable in getSelectables<WellPath>())
            {
                List<EVector2D> proj = new List<EVector2D>();
                foreach (EVector3D v in singleSelectable.absoluteLine)
                {
                    var p = new EVector2D(v - p0);
                    double xp = rx.dot(p);
                    p.x = xp;
                    p.y = v.z;
                    proj.Add(p);
                }

                GraphLine GRL = new GraphLine(proj);
                GRL.drawType = GraphLine.DrawType.Linear;
                GRL.Name = singleSelectable.EModel.Name;
                GRL.visible = true;
                // Only the selected well starts visible; the other wells' lines are added hidden
                // and can be shown from the graph.
                GRL.visible = (singleSelectable == singleSelected);
                w.painter.addLine(GRL);
            }
        }

        /// <summary>
        /// Returns without a window when exactly one well path exists. For each other well, a
        /// horizontal plane through each point of the selected well is intersected with that well's
        /// polyline; because the intersection lies in p's plane, its distance to p is horizontal,
        /// and it is plotted against depth. Points whose plane misses the other well are left out.
        /// </summary>
        private void createDistanceView(WellPath singleSelected)
        {
            var wellPaths = getSelectables<WellPath>();
            if (wellPaths.Count == 1)
            {
                return;
            }

            var w = GetDataModel().AddGraphWindow("Horizontal Distance vs. Depth");
            w.owner = this;
            w.allowEdit = false;

            w.painter.XLabel = "Horizontal Distance";
            w.painter.YLabel = "Depth";
            w.painter.invertedY = true;
            w.painter.xNumberFormat = new GraphPainter.XYUnitFormatter();
            w.painter.yNumberFormat = new GraphPainter.ZUnitFormatter();
            w.TabText = "Proximity";
            w.painter.legendLocation = GraphPainter.LegendLocations.RightBottom;
            w.painter.Caption = singleSelected.GetLabel() + ": Horizontal Distance vs. Depth";

            foreach (var wellPath in wellPaths)
            {
                if (wellPath != singleSelected)
                {
                    var intersections = new List<EVector3D>();
                    var points = new List<EVector2D>();
                    foreach (var p in singleSelected.absoluteLine)
                    {
                        // The polyline works in centimetres, so p is scaled by 100 before building
                        // the horizontal plane (normal along z).
                        EPlane plane = new EPlane(p * 100, new EVector3D(0, 0, 1));
                        intersections.Clear();
                        wellPath.polyline.PlaneIntersections(plane, intersections);
                        if (intersections.Count > 0)
                        {
                            // Intersections are scaled back to metres, and only the first one is
                            // used when the other well crosses the plane more than once.
                            intersections = Geometry.scale(intersections, 0.01);
                            double d = intersections[0].Distance(p);
                            double z = intersections[0].z;
                            var pp = new EVector2D(d, z);
                            points.Add(pp);
                        }
                    }

                    GraphLine GRL = null;
                    GRL = new GraphLine(points);
                    GRL.drawType = GraphLine.DrawType.Linear;
                    GRL.Name = singleSelected.EModel.Name + " to " + wellPath.EModel.Name;
                    GRL.visible = true;
                    w.painter.addLine(GRL);
                }
            }
        }

        /// <summary>
        /// Searches every well path for the point nearest the clicked plan position and targets the
        /// camera at it. FindNearestAlong works in centimetres and gives a segment index and
        /// fraction u; the point is interpolated between absoluteLine[index-1] and
        /// absoluteLine[index], so u=0.25 lies a quarter of the way from the earlier point.
        /// Candidates are compared by squared plan distance, and any exception leaves the camera
        /// unchanged.
        /// </summary>
        private void graphDoubleClick(EVector2D p)
        {
            try
            {
                EVector3D bestPos = new EVector3D();
                // 1e300 stands in for infinity, so the first finite distance always replaces it.
                double bestd2 = 1e300;

                EVector3D clickedPos = new EVector3D(p);

                foreach (WellPath w2 in getSelectables<WellPath>())
                {
                    int index;
                    double u;

                    w2.polyline.m_TouchTree.FindNearestAlong(clickedPos * 100.0, null, out index, out u,true);
                    var p1 = w2.absoluteLine[index - 1];
                    var p2 = w2.absoluteLine[index];

                    var bestProjected = (p2 - p1) * u + p1;

                    double dist = p.SquaredDistance(new EVector2D(bestProjected));
                    if (dist < bestd2)
                    {
                        bestd2 = dist;
                        bestPos = bestProjected;
                    }
                }

                GlobalSingleton.glp.Camera.SetTarget(bestPos * 100);


            }
            catch (Exception)
            {

                // do nothing
            }

        }

        public override void GetContextMenuItems(System.Windows.Forms.ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            items.Add("Create seafloor...");
            items.Add("Edit casing specifications...");
        }

        /// <summary>
        /// The base class consumes its items first; the returned index is then counted down through
        /// this class's two items in the order GetContextMenuItems added them, so the two must stay
        /// in step. nIndex-- compares before decrementing: 0 selects the seafloor command, 1 the
        /// casing editor, and the remainder is returned.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex)
        {

            nIndex = base.OnContextMenuCommand(nIndex);

            if (nIndex-- == 0)
            {
                onCreateSeafloor();
            }

            if (nIndex-- == 0)
            {
                onEditCasingSpecifications();
            }

            return nIndex;
        }

        /// <summary>
        /// The file sits in a Wellpath subfolder of the program data folder; on first use the
        /// folder is created and the file seeded from the default resource text, so the returned
        /// path exists unless that write throws.
        /// </summary>
        public static string getCasingSpecificationsFile()
        {
            string dir = EUtil.GetProgramDataFolder() + @"\Wellpath";
            string file = dir + @"\Casing Specifications.txt";
            if (!File.Exists(file))
            {
                Directory.CreateDirectory(dir);
                File.WriteAllText(file, Resources.DefaultCasingSpecifications);
            }
            return file;
        }

            /// <summary>
            /// Errors from creating or opening the file are shown in an error box instead of
            /// propagating.
            /// </summary>
            private void onEditCasingSpecifications()
        {
            try
            {
                string file = getCasingSpecificationsFile();

                GlobalSingleton.DataModel.StartTextEditor(file, true);
            }
            catch (Exception e)
            {
                EMessageBox.ShowError(e.Message, "Edit Casing Specifications");
            }
        }

        /// <summary>
        /// Picks an unused file name for the landscape database in the surveys folder, falling back
        /// to the temp folder when that folder does not exist.
        /// </summary>
        private string getfn()
        {
            var folder = SurveysManager.GetFolderPath(true);
            if (!Directory.Exists(folder))
            {
                folder = DataModel.getTempFolder();
            }
            // Path.Combine, as the database is opened by the native SQLite, which takes a backslash literally off Windows.
            string fn = EUtil.getUniqueFilename(Path.Combine(folder, "Landscape.db"));
            return fn;
        }

        /// <summary>
        /// A null result means the user cancelled. The landscape is generated over a 20-point
        /// circle round the wells' average seafloor point, shifted vertically, then written point
        /// by point into a new database after converting centimetres to metres. Maps are
        /// invalidated per point and built once at the end, after indexer.done() has finished the
        /// point index. The finished file is then opened as if dropped onto the program.
        /// </summary>
        private void onCreateSeafloor()
        {
            var wps = this.getSelectablesFromUser<WellPath>("Create Seafloor");
            if (wps == null)
            {
                return;
            }

            var fn = getfn();
            var center = getAvarageSeafloorPoint_cm(wps);
            var landscape = Geometry.createRandomLandscape(new EPolygon2D(getAreaPolygon(center)), center.z, 0.5);
            OffsetVerticallyToMatchWellPathSeafloor(center, landscape);

            var db = new NaviModelDB(new BlobPackerFactory(), fn, (int)landscape.cellSize_cm, 64, -1);
            int fileId = db.getFileID("landscape", true);
            var mapCommitter = new commitMapData(db);
            var indexer = new dbRawPointIndexer_ZOrderContinuity(db, fileId);
            foreach (var p in landscape.points)
            {
                double x = p.x * 0.01;
                double y = p.y * 0.01;
                double z = p.z * 0.01;
                indexer.addPoint(x, y, z, float.MaxValue);
                db.InvalidateMaps(mapCommitter, x, y, z);
            }
            indexer.done();
            db.createMapsFromPoints(null, mapCommitter);

            GetDataModel().OnDragDrop(fn,false);
        }

        /// <summary>
        /// Takes the landscape point horizontally closest to the target and shifts every point by
        /// the same amount so that point's height equals the target z; a target at z -12000 cm and
        /// nearest point at -11800 give an offset of -200 applied to all.
        /// </summary>
        private static void OffsetVerticallyToMatchWellPathSeafloor(EVector3D averageSeafloorPoint_cm, Geometry.RandomLandscape landscape)
        {
            EVector3D bestp = null;
            double bestd = Double.MaxValue;
            foreach (var p in landscape.points)
            {
                double d = p.horizontalDistance(averageSeafloorPoint_cm);
                if (d < bestd)
                {
                    bestd = d;
                    bestp = p;
                }
            }

            double offset = averageSeafloorPoint_cm.z - bestp.z;

            foreach (var p in landscape.points)
            {
                p.z += offset;
            }
        }

        /// <summary>
        /// The radius is half the larger side of this manager's bounding box; the loop bound 20 and
        /// n must agree, giving points 18 degrees apart, so i=5 gives t=π/2 and a point rad north
        /// of center. Every point keeps center's z.
        /// </summary>
        private List<EVector3D> getAreaPolygon(EVector3D center)
        {
            var bb = GetBoundingBox();
            var rad = Math.Max(bb.dx, bb.dy) * 0.5;
            double n = 20;

            var pp = new List<EVector3D>();
            for (int i = 0; i < 20; i++)
            {
                double t = i * 2.0 * Math.PI / n;
                double dx = rad * Math.Cos(t);
                double dy = rad * Math.Sin(t);

                EVector3D p = new EVector3D(center);
                p.x += dx;
                p.y += dy;
                pp.Add(p);
            }

            return pp;
        }

        /// <summary>
        /// Averages the wells' seafloor points and multiplies by 100 for centimetres; seafloor
        /// depths of -100 and -120 m average to -11000 cm.
        /// </summary>
        private EVector3D getAvarageSeafloorPoint_cm(List<WellPath> v)
        {
            EVector3D p = new EVector3D();

            foreach (var wellPath in v)
            {
                var wp = wellPath.getSeafloorPoint();
                p.Add(wp);
            }

            return p * (1.0 / v.Count) * 100;
        }
    }
}
