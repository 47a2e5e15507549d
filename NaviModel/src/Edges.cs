using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace NaviModel
{
    /// <summary>
    /// Computes outer edges of a depth model on a background task; update() is polled and swaps in
    /// the result once the job reports done, bumping revision.
    /// </summary>
    public class Edges
    {
        public Edges()
        {

        }
        public int revision = 0;
        private EdgesJob job = null;
        public string progress
        {
            get
            {
                if (job != null)
                    return Math.Round(job.progress.progress_pct).ToString();
                return "Not running";
            }
        }
        public void stop()
        {
            job?.stop();
        }
        private DBSurvey sur;
        private ENMSelectable boundary;
        private List<EPolygon2D> exclusionZones; // The excluded regions

        /// <summary>
        /// Called repeatedly; a finished matching job is adopted here, otherwise a new job starts
        /// when inputs differ or the refresh interval has elapsed.
        /// </summary>
        public void update(DBSurvey sur, ENMSelectable boundary, Settings currentSettings, List<EPolygon2D> exclusionZones)
        {
            if(jobRunningFor(sur, boundary,currentSettings, exclusionZones))
            {
                // Results are only copied when done is true, so a running job never leaves edges
                // half-written in this object.
                if (job.done)
                {
                    settings = job.settings;
                    this.sur = job.sur;
                    this.boundary = job.boundary;
                    edges = job.edges;
                    this.exclusionZones = job.exclusionZones;
                    revision++;
                    // Restarts the refresh countdown used by getTimeToNextUpdate.
                    createTime = Environment.TickCount;
                    job = null;
                }
                return;
            }
            // Exclusion zones are not part of this check, so a change to them alone waits for the
            // interval to run out before recalculating.
            timeToNextUpdate_sec = getTimeToNextUpdate();
            if (this.sur == sur && this.boundary == boundary && settings.equals(currentSettings) && timeToNextUpdate_sec > 0)
                return;

            // There's work to be done. Start by killing obsolete task.
            startCalculateTask(sur, boundary, currentSettings, exclusionZones); // Start task with new settings

        }
        private bool jobRunningFor(DBSurvey sur, ENMSelectable boundary, Settings currentSettings, List<EPolygon2D> exclusionZones)
        {
            if (job == null)
                return false;
            if (job.sur != sur)
                return false;
            if (job.boundary != boundary)
                return false;
            if (!job.settings.equals(currentSettings))
                return false;
            if (!ExclusionZonesIsSame(exclusionZones, job.exclusionZones))
                return false;

            return true;
        }

        private class Progress
        {
            public Progress(double progress_pct)
            {
                this.progress_pct = progress_pct;
            }
            public double progress_pct;
        }

        private class EdgesJob
        {
            public DBSurvey sur;
            public ENMSelectable boundary;
            public List<EPolygon2D> exclusionZones;
            public Settings settings = new Settings();
            public List<List<EVector3D>> edges = new List<List<EVector3D>>();
            public Progress progress = new Progress(0);
            public bool done = false;
            public bool stopRequest = false;

            public void stop()
            {
                stopRequest = true;
            }

            public void calculateEdges()
            {
                try
                {
                    // The boundary polygon is taken with a tolerance of 0.01; a null survey, tree
                    // or database yields an empty edge list.
                    edges = run_risky(settings, sur?.tree?.db, boundary?.getPolylineCollectionBoundary(0.01), ref progress, ref stopRequest, exclusionZones);
                }
                catch (Exception e)
                {
                    
                }
                // done is set even when an exception is swallowed, so update() then adopts
                // whatever edges held, initially an empty list.
                done = true;
            }
            private static List<List<EVector3D>> run_risky(Settings settings, NaviModelBaseDB db, EPolygon2D boundary, ref Progress progress, ref bool stopRequest, List<EPolygon2D> exclusionZones)
            {
                if (db == null)
                    return new List<List<EVector3D>>();

                int level = settings.level;
                TileCache tc = new TileCache(db, level, "depth.map");
                EdgeWelder ew = new EdgeWelder();
                int tilecount = db.m_mapInfo.mapsize;
                // Cell size scaled by the level; at level 32 (High) the shift is zero, at level 30
                // (Low) the cell size is multiplied by 4.
                int xyScale = db.cellSize << (32 - level);
                // A tile spans tilecount cells, e.g. 256 cells of 400 cm gives 102400 cm per tile.
                int tileSize_cm = tilecount * xyScale;

                // get all maps that data exists in
                List<int[]> maps = getTiles(tc, exclusionZones);


                // Most of the maps we test the data within will be completely outside or completely inside the boundary
                // In this case we can avoid checking the individual cells for outside/inside and speed things up a bit.
                // This varaible holds a list of codes for the tiles so we can avoid testing outside cells and 
                // Elide the outside cell testing when we happen to know that all cells are inside in advance 
                List<EPolygon2D.ClipCodes> ccs = calculateClipCodes(boundary, tileSize_cm, maps);

                int processedMaps = 0;
                for (int i = 0; i < maps.Count; i++)
                {
                    // optimization: skip all tiles that we know are completely outside based on cc
                    // optimization: drop boundary completely if we know that all cells in the current tile will be inside
                    if (ccs[i] == EPolygon2D.ClipCodes.BoxOusidePolygon)
                        continue;
                    int[] map = maps[i];

                    //  if there is a stopRequest we discard our work in the current thread
                    if (stopRequest)
                        return new List<List<EVector3D>>();

                    int countx = tilecount;
                    int county = tilecount;

                    int sx = map[0] * tileSize_cm;
                    int sy = map[1] * tileSize_cm;

                    EPolygon2D currentB = getBoundary(boundary, ccs[i]);

                    int ny = sy;
                    for (int y = 0; y < county; y++)
                    {
                        int nx = sx;
                        for (int x = 0; x < countx; x++)
                        {
                            // Each valid cell emits a segment on every side whose neighbour is
                            // invalid, giving a closed outline around valid data.
                            int v = getCell(tc, nx, ny, exclusionZones);
                            if (isValidCell(v))
                            {
                                // Names are swapped relative to offsets: eastv looks at the cell
                                // to the lower x. Segment directions below depend on which side is
                                // missing, so keep pairing and endpoint order together.
                                int eastv = getCell(tc, nx - xyScale, ny, exclusionZones);
                                int westv = getCell(tc, nx + xyScale, ny, exclusionZones);
                                int northv = getCell(tc, nx, ny + xyScale, exclusionZones);
                                int southv = getCell(tc, nx, ny - xyScale, exclusionZones);
                                if (!isValidCell(eastv))
                                    add(nx, ny, nx, ny + xyScale, v, ew, currentB);
                                if (!isValidCell(southv))
                                    add(nx + xyScale, ny, nx, ny, v, ew, currentB);
                                if (!isValidCell(westv))
                                    add(nx + xyScale, ny + xyScale, nx + xyScale, ny, v, ew, currentB);
                                if (!isValidCell(northv))
                                    add(nx, ny + xyScale, nx + xyScale, ny + xyScale, v, ew, currentB);
                            }
                            nx += xyScale;
                        }
                        ny += xyScale;
                    }
                    processedMaps++;
                    // A new Progress object is assigned instead of mutating, so the reader thread
                    // sees either the old or the new percentage.
                    progress = new Progress(100.0 * processedMaps / maps.Count);
                }
                return filterEdges(ew.getEdges());
            }

            private static EPolygon2D getBoundary(EPolygon2D boundary, EPolygon2D.ClipCodes cc)
            {
                // If no boundary, everything is inside everything
                if (boundary == null)
                    return null;

                // optimization: If all cells are inside boundary skip boudary
                if (cc == EPolygon2D.ClipCodes.BoxInsidePolygon)
                    return null;

                // default: return the full boundary polygon
                return boundary;
            }



            private static List<EPolygon2D.ClipCodes> calculateClipCodes(EPolygon2D boundary, int mapSize_cm, List<int[]> maps)
            {
                List<EPolygon2D.ClipCodes> res = new List<EPolygon2D.ClipCodes>();
                if (boundary == null)
                {
                    // Everything is inside if no boundary exist
                    for (int i = 0; i < maps.Count; i++)
                        res.Add(EPolygon2D.ClipCodes.BoxInsidePolygon);
                    return res;
                }
                // Boundary exist calculate the clip codes for each tile

                EBoundingBox bb = new EBoundingBox();
                foreach (int[] m in maps)
                {
                    bb.xmin = m[0] * mapSize_cm;
                    bb.ymin = m[1] * mapSize_cm;
                    bb.xmax = bb.xmin + mapSize_cm;
                    bb.ymax = bb.ymin + mapSize_cm;

                    EPolygon2D.ClipCodes cc = boundary.calculateClipCode(bb);
                    res.Add(cc);
                }
                return res;
            }
            /// <summary>
            /// Tiles covered by exclusion zones are added even without data so their outlines still
            /// produce edges.
            /// </summary>
            private static List<int[]> getTiles(TileCache tc, List<EPolygon2D> exclusionZones)
            {
                var tiles = new List<int[]>();
                tiles.AddRange(tc.getMaps());
                AppendUniqueExclusionZoneMaps(exclusionZones, tc.TileSize_cm, maps: tiles);
                return tiles;
            }

            private static void AppendUniqueExclusionZoneMaps(List<EPolygon2D> exclusionZones, int mapSize_cm, List<int[]> maps)
            {
                // only append exclusionZone maps that are not already present in the tile list
                foreach (var exclusionZone in exclusionZones)
                foreach (var map in Geometry.getTilesInBoundary(exclusionZone, mapSize_cm))
                    if (!hasmap(maps, map))
                        maps.Add(new[] { map[0], map[1], 0 });
            }

            private static bool hasmap(List<int[]> maps, int[] map)
            {
                for (int i = 0; i < maps.Count; i++)
                    if (mapssame(maps[i], map))
                        return true;
                return false;
            }
            private static bool mapssame(int[] a, int[] b)
            {
                if (a[0] != b[0])
                    return false;
                if (a[1] != b[1])
                    return false;
                return true;
            }

            /// <summary>
            /// Coordinates inside any exclusion zone read as depth 0 instead of the cached value,
            /// which counts as valid in isValidCell; every zone is tested per lookup.
            /// </summary>
            private static int getCell(TileCache tc, int e, int n, List<EPolygon2D> exclusionZones)
            {
                if(exclusionZones.Any(z => z.Contains(e, n))) // if the coordinate is contains in the exclusion zone
                    return 0; // then set to depth to 0.
                    
                return tc.getCell(e, n);
            }

            private static List<List<EVector3D>> filterEdges(List<List<EVector3D>> ee)
            {
                List<List<EVector3D>> res = new List<List<EVector3D>>();
                for (int i = 0; i < ee.Count; i++)
                {
                    // Keeps the first welded edge always and any other only if it has more than
                    // 500 points, dropping small fragments.
                    if (i == 0 || ee[i].Count > 500)
                        res.Add(ee[i]);
                }
                return res;
            }

            private static void add(int e0, int n0, int e1, int n1, int z, EdgeWelder ew, EPolygon2D boundary)
            {
                // so about the terminology "add" would add a line segment between two points.
                // this is however only done if one of the endpoints are within the boundary we are looking at
                if (boundary != null)
                {
                    bool p0InsideBoundary = boundary.pointInside(e0, n0);
                    bool p1InsideBoundary = boundary.pointInside(e1, n1);
                    if (!p0InsideBoundary && !p1InsideBoundary)
                        return;

                }
                ew.add(e0, n0, e1, n1, z);

            }

            private static bool isValidCell(int cellValue)
            {
                // int.MinValue marks a cell without data.
                return cellValue != -2147483648;
            }
        }

        public int updateInterval_sec = 20;
        public int timeToNextUpdate_sec = int.MinValue;
        private int createTime = 0;
        private int getTimeToNextUpdate()
        {
            // An interval of 0 returns 999, keeping the countdown positive so update() never
            // restarts on its own.
            if (updateInterval_sec == 0) // should not update
                return 999;
            int ct = Environment.TickCount;
            // TickCount wraps roughly every 24.9 days; the subtraction still gives the right
            // elapsed time as long as it is under that span.
            int elapsed_sec = (ct - createTime) / 1000;
            return updateInterval_sec - elapsed_sec;
        }
        
        public enum SamplingDetail
        {
            High = 0,
            Medium = 1, 
            Low = 2
        }
        public class Settings
        {
            public SamplingDetail samplingDetail = SamplingDetail.Low;
            public int level {
                get { // level is derived from samplingDetail
                    // High maps to level 32, Medium to 31, Low to 30.
                    return 32 - ((int)samplingDetail); 
                }
            }

            /// <summary>
            /// Only level is compared, which is all samplingDetail determines.
            /// </summary>
            public bool equals(Edges.Settings other)
            {
                if (level != other.level)
                    return false;

                return true;
            }
            public Edges.Settings clone()
            {
                return new Settings() { samplingDetail = samplingDetail };
            }
        }
        private Settings settings = new Settings();
        public List<List<EVector3D>> edges = new List<List<EVector3D>>();

        public void startCalculateTask(DBSurvey sur, ENMSelectable boundary, Settings currentSettings, List<EPolygon2D> exclusionZones)
        {
            // There's work to be done. Start by killing obsolete task.
            job?.stop();
            job = new EdgesJob();
            job.sur = sur;
            job.boundary = boundary;
            // Cloned so later edits to the caller's settings do not change what the running job
            // compares against.
            job.settings = currentSettings.clone(); // Prepare the job launch by setting setting parameters
            job.exclusionZones = exclusionZones;
            Task.Factory.StartNew(job.calculateEdges); // Launch task
        }

        public void onStartCalculateTask()
        {
            startCalculateTask(sur, boundary, settings, exclusionZones); // Start task with new settings
        }


        /// <summary>
        /// Zones are compared by flattened point sequence in order, so the same zones in a
        /// different order count as different.
        /// </summary>
        private static bool ExclusionZonesIsSame(List<EPolygon2D> va, List<EPolygon2D> vb)
        {
            if (vb.Count != va.Count)
                return false;

            var aList = vb.SelectMany(o => o.getPoints()).ToList();
            var bList = va.SelectMany(o => o.getPoints()).ToList();
            if (aList.Count != bList.Count)
                return false;

            for (int i = 0; i < aList.Count; i++)
                if (!bList[i].equalTo(aList[i]))
                    return false;
            return true;
        }
    }
}
