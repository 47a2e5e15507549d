/*
 * Finds clusters of steep cells on a depth grid and measures each as a rock. A per-cell slope map
 * is built by one of three methods, and cells that pass the slope threshold are gathered into
 * strips and then clusters. Each cluster larger than three cells gets an edge polygon, scaled to
 * metres and draped onto the surface. Clusters are sorted largest first so that any cluster lying
 * wholly inside an earlier one can be removed. Each remaining cluster becomes a Rock with volume,
 * height, footprint size and heading, and is kept only if it passes the enabled size filters. A
 * separate static handler samples a named survey at eight doubling widths into point clouds.
 */
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using Alvetro.Common.SystemExtensions;
using Alvetro.Common.Utils;
using Alvetro.Utils;
using NaviModel.CellClusters;
using positionsXYZ = System.Collections.Generic.List<Alvetro.Common.MGeometry.EVector3D>;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel.FindRocksNS
{
    /// <summary>
    /// Holds one Settings object, and Execute runs the whole detection with it; every other member
    /// is static and receives its inputs as arguments.
    /// </summary>
    public class FindRocks
    {
        /// <summary>
        /// Chooses which slope map FindRocksCellStrips builds: surface slope from circle sampling,
        /// slope from height differences, or that slope minus the average of its surroundings.
        /// </summary>
        public enum SlopeMethod
        {
            SlopePlane = 0,
            SlopeColormode = 1,
            RelativSlopeColormode = 2
        }

        /// <summary>
        /// A candidate rock: a cluster of cells together with its outline in cell units and in
        /// metres.
        /// </summary>
        class RockCluster
        {
            public CellCluster cluster;
            public int numcells = 0;
            /// <summary>
            /// In cell (uv) units as returned by calculateEdge_uv; getCellsInsideCluster also tests
            /// hole cells against this outline.
            /// </summary>
            public positionsXYZ edge; // the outer edge of the cluster
            /// <summary>
            /// The edge scaled to metres, with z taken from the surface by drape; containment tests
            /// and rock geometry use this polygon.
            /// </summary>
            public positionsXYZ edge_m;
            public EBoundingBox bb_m;
            EPolygon2D _poly_m;
            /// <summary>
            /// Built from edge_m on first use and then cached, so edge_m must not change after the
            /// polygon is first read.
            /// </summary>
            EPolygon2D poly => _poly_m ?? (_poly_m = new EPolygon2D(edge_m));

            /// <summary>
            /// True when every vertex of c's metre edge lies inside this polygon. The bounding-box
            /// test rejects distant pairs before any point-in-polygon work is done.
            /// </summary>
            public bool contains(RockCluster c)
            {
                if (!bb_m.Touch(c.bb_m))
                {
                    return false;
                }

                return poly_contains(poly,c.edge_m);
            }
        }

        /// <summary>
        /// Result record in mixed units, as the suffixes say: the top point and edge are in
        /// centimetres, the other sizes are in metres.
        /// </summary>
        public class Rock
        {
            public EVector3D top_point_cm;
            public positionsXYZ rockEdge_cm;
            public double width_m;
            public double length_m;
            public double heading_deg;
            public double volume_m3; // from ground level to a given height above every point in selection
            public double area_m2;
            public double height_m;
        }

        /// <summary>
        /// An inclusive range test that can be switched off.
        /// </summary>
        public class SizeFilter
        {
            public bool enabled;
            public double min;
            public double max;

            public SizeFilter(bool enabled, double min, double max)
            {
                this.enabled = enabled;
                this.min = min;
                this.max = max;
            }

            /// <summary>
            /// Combines all three fields, so changing the flag or either bound changes the hash.
            /// </summary>
            public int getHash()
            {
                Hash h = new Hash();
                h.add(enabled);
                h.add(min);
                h.add(max);
                return h.val;
            }

            /// <summary>
            /// A disabled filter accepts every value. Otherwise both bounds are inclusive: with min
            /// 0.2 and max 2, the value 2.0 passes and 2.1 fails.
            /// </summary>
            public bool accept(double d)
            {
                return !enabled || min <= d && d <= max;
            }
        }

        /// <summary>
        /// Inputs for one run. The slope threshold is read differently by each method, and all
        /// three size filters start disabled.
        /// </summary>
        public class Settings
        {
            public double slope = 12;
            public SizeFilter H = new SizeFilter(false, 0.2, 2);
            public SizeFilter D = new SizeFilter(false, 0.5, 2);
            public SizeFilter V = new SizeFilter(false, 0.2, 5);
            public NaviModelBaseDB db;
            public EPolygon2D boundary;
            public SlopeMethod Method;

            /// <summary>
            /// Mixes the database file name, the boundary hash, the method, the slope and the three
            /// filter hashes, so a change to any of them gives a different value; a null db or
            /// boundary adds a null entry.
            /// </summary>
            public int getHash()
            {
                Hash h = new Hash();
                h.add(db?.FileName);
                h.add(boundary?.getHash().ToString());
                h.add((int)this.Method);
                h.add(slope);
                h.add(H.getHash());
                h.add(D.getHash());
                h.add(V.getHash());
                return h.val;
            }
        }

        public Settings settings;

        public FindRocks(Settings settings)
        {
            this.settings = settings;
        }

        /// <summary>
        /// The callback is passed on to the pipeline, which splits its progress into stages.
        /// </summary>
        public List<Rock> Execute(progressCallback OnProgressChanged)
        {
            return FindRocksCellStrips(settings, OnProgressChanged);
        }

        /// <summary>
        /// Returns an empty list when there is no database. The stages run in order: slope strips,
        /// clustering, edges of clusters larger than three cells, a largest-first sort, removal of
        /// nested clusters, then measuring and filtering the rocks.
        /// </summary>
        static List<Rock> FindRocksCellStrips(Settings settings, progressCallback cb)
        {
            NaviModelBaseDB db = settings?.db;
            if (db == null)
            {
                return new List<Rock>();
            }

            CellClustering.Region boundary = new CellClustering.PolygonRegion(settings?.boundary, db.cellSize);
            TileCache tc = new TileCache(db, 32, "depth.map");
            List<int[]> maps = tc.getMaps();

            SplitProgress SP = new SplitProgress("Calculate Strips", cb);
            // Each startStage call passes a larger fraction than the one before, and SP.cb is the
            // callback handed to the work of that stage.
            SP.startStage(0.6);
            List<CellStrip> cells2d = null;
            if (settings.Method == SlopeMethod.SlopePlane)
            {
                cells2d = CollectCellStrips_Plane(maps, db, boundary, SP.cb, settings.slope, tc);
            }
            if (settings.Method == SlopeMethod.SlopeColormode)
            {
                cells2d = CollectCellStrips_slope(maps, db, boundary, SP.cb, settings.slope, tc);
            }
            if (settings.Method == SlopeMethod.RelativSlopeColormode)
            {
                cells2d = CollectCellStrips_relslope(maps, db, boundary, SP.cb, settings.slope, tc);
            }
            SP.startStage(0.7);
            List<CellCluster> clusters = CellClustering.CreateClusters(cells2d, SP.cb);
            SP.startStage(0.8);
            List<RockCluster> kk = new List<RockCluster>(); // list of possible rocks
            for (int i = 0; i < clusters.Count; i++)
            {
                CellCluster cluster = clusters[i];
                // The strips must stay sorted, because edge tracing and the hole filling in
                // getCellsInsideCluster both step through consecutive strips.
                EUtil.Assert(CellCluster.isSorted(cluster.v));
                int count = cluster.getNumCells();

                // Only clusters of four or more cells go on, so a 3-cell patch is never reported
                // as a rock.
                const int RockSizeFilter = 3;
                if (count > RockSizeFilter)
                {
                    RockCluster c = new RockCluster();
                    c.cluster = cluster;
                    c.edge = CellCluster.calculateEdge_uv(cluster.v);
                    // The edge is converted from cell units to metres, then draped so that each
                    // vertex carries the interpolated surface height in metres.
                    c.edge_m = drape(scaleToWorld_m(c.edge, db.cellSize), tc);
                    c.numcells = count;
                    c.bb_m = new EBoundingBox();
                    c.bb_m.Add(c.edge_m);
                    kk.Add(c);
                    SP.cb((double)(i + 1) / clusters.Count, "Calculating edges");
                }
            }
            SP.startStage(0.9);
            // sort biggest first
            kk = kk.OrderByDescending(x => x.numcells).ToList();


            // The list was sorted by cell count just above, so each cluster is tested only against
            // larger or equal ones that come before it.
            removeClustersInsideOtherClusters(kk, SP.cb);


            SP.startStage(1.0);
            return createRocksFromClusters(settings, tc, kk, SP.cb);
        }

        /// <summary>
        /// For each cluster it gathers the cells inside it, sets their ground z, computes the
        /// volume and skips clusters whose volume is not positive. It then derives size and heading
        /// from the metre edge and keeps the rock only if acceptRock approves it.
        /// </summary>
        static List<Rock> createRocksFromClusters(Settings settings, TileCache tc, List<RockCluster> kk, progressCallback cb)
        {
            int cellSize = tc.CellSize_cm;

            List<Rock> rocks = new List<Rock>();
            //calculate volume for every rock
            for (int i = 0; i < kk.Count; i++)
            {
                RockCluster r = kk[i];
                // These are the cluster's cells, including hole cells enclosed by the edge, taken
                // at their cell centres and converted from metres to centimetres.
                List<EVector3D> rockPoints_cm = getCellsCenters_m(getCellsInsideCluster(r.cluster, r.edge), cellSize).scale(100).ToList();
                foreach (EVector3D point in rockPoints_cm)
                {
                    // Each centre is given the interpolated surface z in centimetres;
                    // calculateVolume and getHeight_m both treat this as the ground level.
                    var ground = tc.getInterpolatedz_at_any_cost(point.x, point.y);
                    point.z = ground;
                }
                var vol = calculateVolume(cellSize, r.edge_m, rockPoints_cm);
                // A cluster with zero or negative volume is dropped before the size filters, and
                // no progress is reported for it.
                if (vol <= 0)
                {
                    continue;
                }
                var rockEdge_cm = r.edge_m.scale(100);
                double w_m, h_m, angle_deg;
                EVector3D center;
                LocalGeometry.getWidthAndHeightOfPolygon(r.edge_m, out w_m, out h_m, out angle_deg, out center);

                // top_point_cm is the cell point with the smallest z. The area counts whole cells:
                // 12 cells of 50 cm give 12 × 0.5 × 0.5 = 3 m².
                Rock rock = new Rock()
                {
                    top_point_cm = rockPoints_cm.MinBy(x => x.z),
                    rockEdge_cm = rockEdge_cm,
                    width_m = w_m,
                    length_m = h_m,
                    heading_deg = angle_deg,
                    height_m = getHeight_m(rockPoints_cm, rockEdge_cm),
                    volume_m3 = vol,
                    area_m2 = rockPoints_cm.Count * (cellSize * 0.01) * (cellSize * 0.01),
                };
                if (acceptRock(rock, settings))
                {
                    rocks.Add(rock);
                }
                cb((i + 1.0) / kk.Count, "Calculating volumes");
            }

            return rocks;
        }

        /// <summary>
        /// Takes the largest z on the edge minus the smallest z among the cell points, then divides
        /// by 100. For example, an edge maximum of 350 and a point minimum of 300 give 0.5 m.
        /// </summary>
        static double getHeight_m(positionsXYZ rockPoints_cm, positionsXYZ rockEdge_cm)
        {
            double ground_cm = rockPoints_cm.Min(k => k.z);
            double top_cm = rockEdge_cm.Max(k => k.z);
            return (top_cm - ground_cm) * 0.01;
        }


        /// <summary>
        /// The surface is queried in centimetres, so x and y are multiplied by 100 for the lookup
        /// and z is divided by 100 to store metres. The x and y values are kept unchanged.
        /// </summary>
        static positionsXYZ drape(positionsXYZ v_m, TileCache tc)
        {
            positionsXYZ res = new positionsXYZ(v_m.Count);
            foreach (var v in v_m)
            {
                var z = tc.getInterpolatedz_at_any_cost(v.x * 100, v.y * 100);
                res.Add(new EVector3D(v.x, v.y, z * 0.01));
            }
            return res;
        }

        /// <summary>
        /// The triangulator, built from the edge polygon in centimetres, sets z on each point of
        /// flattenedPoints_cm. For each index, that z minus the ground z in rockPoints_cm is added
        /// up in metres and then multiplied by the area of one cell. For example, with 50 cm cells
        /// and two points 20 cm apart each: 0.4 × 0.5 × 0.5 = 0.1 m³.
        /// </summary>
        static double calculateVolume(int cellsize_cm, positionsXYZ edge_m, positionsXYZ rockPoints_cm)
        {
            positionsXYZ flattenedPoints_cm = rockPoints_cm.scale(1);

            Triangulator T = new Triangulator(edge_m.scale(100), (progressCallback)null);
            foreach (var item in flattenedPoints_cm)
            {
                T.UpdateZ(item);
            }

            double height_m = 0;
            for (int i = 0; i < rockPoints_cm.Count; ++i)
            {
                double groundHeight = rockPoints_cm[i].z;
                double rockHeight = flattenedPoints_cm[i].z;


                // int.MinValue marks a height with no data, and such pairs add nothing to the sum.
                if (groundHeight != int.MinValue && rockHeight != int.MinValue)
                {
                    double deltaHeight = rockHeight - groundHeight;
                    height_m += deltaHeight * 1E-2; // cm -> m
                }
            }
            var res = cellsize_cm * 1E-2 * cellsize_cm * 1E-2 * height_m;
            return res;
        }

        /// <summary>
        /// For every tile that is not wholly outside the region, a relative slope map is built and
        /// handed to CollectStrips together with the threshold.
        /// </summary>
        static List<CellStrip> CollectCellStrips_relslope(List<int[]> maps, NaviModelBaseDB db, CellClustering.Region region, progressCallback cb, double minval, TileCache tc)
        {
            List<CellStrip> res = new List<CellStrip>();

            // create gefilter function. This will be our filter predicate (waterlevel comparer)
            const int ToCentimetersLimit = 1000000; // 1e+6

            // The threshold is put on the same scale as the maps from calculateSlopeMap, which
            // multiply by the same factor: a slope setting of 12 becomes 12,000,000.
            CellClustering.cellfilter gefilter = new CellClustering.gefilter((int)System.Math.Round(minval * (double)ToCentimetersLimit));

            int mapsize = db.m_mapInfo.mapsize;
            for (int i = 0; i < maps.Count; i++)
            {
                if (!region.boxOutside(db.getMapBoundingBox(maps[i])))
                {
                    int[] t = maps[i];

                    int[] relSlopeMap = calculateRelativeSlopeMap(maps[i], tc);
                    if (relSlopeMap != null)
                    {
                        CellClustering.CollectStrips(relSlopeMap, t, mapsize, res, null, null, region, gefilter);
                        cb((i + 1.0) / maps.Count, "Collecting slope strips");
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Like the relative variant, but each tile is built directly by calculateSlopeMap as a
        /// 64×64 map starting at pixel (column × 64, row × 64).
        /// </summary>
        static List<CellStrip> CollectCellStrips_slope(List<int[]> maps, NaviModelBaseDB db, CellClustering.Region region, progressCallback cb, double minval, TileCache tc)
        {
            List<CellStrip> res = new List<CellStrip>();

            // create gefilter function. This will be our filter predicate (waterlevel comparer)
            const int ToCentimetersLimit = 1000000; // 1e+6

            CellClustering.cellfilter gefilter = new CellClustering.gefilter((int)System.Math.Round(minval * (double)ToCentimetersLimit));

            int mapsize = db.m_mapInfo.mapsize;
            for (int i = 0; i < maps.Count; i++)
            {
                if (!region.boxOutside(db.getMapBoundingBox(maps[i])))
                {
                    int[] t = maps[i];

                    int e0 = t[0] * 64;
                    int n0 = t[1] * 64;
                    int[] sloptMap = calculateSlopeMap(e0, n0, 64, tc, ToCentimetersLimit);
                    if (sloptMap != null)
                    {
                        CellClustering.CollectStrips(sloptMap, t, mapsize, res, null, null, region, gefilter);
                        cb((i + 1.0) / maps.Count, "Collecting slope strips");
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// The threshold is used without scaling, because getSlope stores the sampled slope as a
        /// truncated integer. Every cell centre inside the region is sampled; cells outside it get
        /// int.MinValue so they carry no value.
        /// </summary>
        static List<CellStrip> CollectCellStrips_Plane(List<int[]> maps, NaviModelBaseDB db, CellClustering.Region region, progressCallback cb, double dslope, TileCache tc)
        {
            List<CellStrip> res = new List<CellStrip>();

            // create gefilter function. This will be our filter predicate (waterlevel comparer)
            CellClustering.cellfilter gefilter = new CellClustering.gefilter(dslope);

            int mapsize = db.m_mapInfo.mapsize;
            for (int i = 0; i < maps.Count; i++)
            {
                if (!region.boxOutside(db.getMapBoundingBox(maps[i])))
                {
                    int[] t = maps[i];
                    long ex, nx;
                    // Gives the world origin of the tile; each cell centre lies half a cell
                    // further in from its corner.
                    db.tile2en(t[0], t[1], 32, out ex, out nx);
                    int e0 = (int)ex;
                    int n0 = (int)nx;

                    int[] map = new int[mapsize * mapsize];

                    int ix = 0;
                    // The map is filled row by row so that index ix matches the x + y × mapsize
                    // layout expected by CollectStrips.
                    for (int y = 0; y < mapsize; y++)
                    {
                        for (int x = 0; x < mapsize; x++)
                        {
                            double wx = e0 + (x + 0.5) * db.cellSize;
                            double wy = n0 + (y + 0.5) * db.cellSize;
                            if (region.enInside(wx, wy))
                            {
                                map[ix++] = getSlope(wx, wy, tc);
                            }
                            else
                            {
                                map[ix++] = int.MinValue;
                            }
                        }
                    }


                    CellClustering.CollectStrips(map, t, mapsize, res, null, null, region, gefilter);
                    cb((i + 1.0) / maps.Count, "Collecting Slope Strips");
                }
            }
            return res;
        }

        /// <summary>
        /// Computes a 70×70 slope map, with a 3-pixel margin on each side, so that the 7×7 window
        /// in getRelSlope stays inside the array for every one of the 64×64 result cells.
        /// </summary>
        private static int[] calculateRelativeSlopeMap(int[] t /*column and row*/, TileCache tc)
        {
            const int ToCentimetersLimit = 1000000; // 1e+6 to convert to cm. One slope unit (before multiplication with 1000*1000) is cm=0.01

            int e0 = t[0] * 64;
            int n0 = t[1] * 64;
            const int segment = 3;
            int[] bigslope = calculateSlopeMap(e0 - segment, n0 - segment, 64 + 2 * segment, tc, ToCentimetersLimit);
            int[] result = new int[64 * 64];
            {
                int ix = 0;
                for (int y = 0; y < 64; y++)
                {
                    for (int x = 0; x < 64; x++)
                    { // xc and yc are a base position in the slope map each change of i and j will increase the width and height to copute the average
                        int relslope = getRelSlope(bigslope, 64 + 2 * segment, x + segment, y + segment);
                        result[ix++] = relslope;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the cell's slope minus the integer mean of the valid slopes in its 7×7 window,
        /// leaving out the centre 3×3. That leaves 40 neighbours at most. If the cell is 5,000,000
        /// and the mean is 3,000,000, the result is 2,000,000. A missing cell, or one with no valid
        /// neighbours, gives int.MinValue.
        /// </summary>
        private static int getRelSlope(int[] bigslope, int w, int xc, int yc)
        {
            int current_slope = bigslope[xc + yc * w];
            if (current_slope == int.MinValue)
            {
                return int.MinValue;
            }

            int sum = 0;
            int count = 0;
            for (int i = -3; i <= 3; i++)
            {
                for (int j = -3; j <= 3; j++)
                {
                    //at x and y speed. 3x3 is already calculated in calculateSlopezMap. Ignore it to speed up this function.
                    if (-1 > j || j > 1 || -1 > i || i > 1)
                    {
                        int xx = (xc + j);
                        int yy = (yc + i);
                        int slope = bigslope[xx + yy * w];
                        if (slope != int.MinValue)
                        {
                            sum += slope;
                            count++;
                        }
                    }
                }
            }

            if (count == 0)
            {
                return int.MinValue;
            }

            int avg = sum / count;
            int rel = current_slope - avg;
            return rel;
        }

        /// <summary>
        /// For each pixel it takes the surface normal from central differences, (hp − hm, hn − hs,
        /// −2 × cell size), and stores its angle to the straight-down vector, times intscale. A
        /// flat cell gives 0, and a difference of two cell sizes across the cell gives a 45-degree
        /// tilt. A neighbour with no data is replaced by the centre height, and a centre with no
        /// data yields int.MinValue. sn is reused for every pixel.
        /// </summary>
        private static int[] calculateSlopeMap(int x0, int y0, int size, TileCache tc, double intscale)
        {
            int[] map = new int[size * size];
            EVector3D p8 = new EVector3D(0, 0, -1);
            EVector3D sn = new EVector3D();
            int ix = 0;
            for (int dy = 0; dy < size; dy++)
            {

                for (int dx = 0; dx < size; dx++)
                {
                    int x = x0 + dx;
                    int y = y0 + dy;
                    int h = tc.getPixel_interpolate(x, y);
                    int slope;
                    if (h == int.MinValue)
                    {
                        slope = int.MinValue;
                    }
                    else
                    {
                        int hm = tc.getPixel_interpolate(x - 1, y);
                        int hp = tc.getPixel_interpolate(x + 1, y);
                        int hs = tc.getPixel_interpolate(x, y - 1);
                        int hn = tc.getPixel_interpolate(x, y + 1);

                        if (hm == int.MinValue)
                        {
                            hm = h;
                        }

                        if (hp == int.MinValue)
                        {
                            hp = h;
                        }

                        if (hs == int.MinValue)
                        {
                            hs = h;
                        }

                        if (hn == int.MinValue)
                        {
                            hn = h;
                        }
                        sn.x = hp - hm;
                        sn.y = hn - hs;
                        sn.z = -2 * tc.CellSize_cm;
                        slope = (int)Math.Round(sn.Angle(p8) * intscale);
                    }
                    map[ix++] = slope;
                }
            }


            return map;
        }


        /// <summary>
        /// Returns null when LocalGeometry cannot fit a slope to the samples.
        /// </summary>
        static Slope getSurfaceSlope(EVector2D pos_cm, positionsXYZ samples, EVector2D refDir = null, double ignoreWidth = 0)
        {
            double slope = 0, dir = 0;
            if (LocalGeometry.GetSlopeFromSamples(pos_cm, ignoreWidth, refDir, ref slope, ref dir, samples))
            {
                return new Slope(slope, dir);
            }
            return null;
        }

        /// <summary>
        /// The fractional part of the slope is dropped, and int.MinValue stands for no slope, which
        /// matches the no-data marker used elsewhere in the maps.
        /// </summary>
        static int getSlope(double e, double n, TileCache tc)
        {
            Slope slop = CalculateSlope(new EVector2D(e, n), tc);

            return (slop != null) ? (int)slop.slope : int.MinValue;
        }

        /// <summary>
        /// Samples a circle with a radius of two cells. The circumference 4 × 3.14 × cell size,
        /// divided by one cell, gives about 13 segments for any cell size of 1 or more. A floor of
        /// 3 applies, and the count is then multiplied by 10, so about 130 heights are used.
        /// </summary>
        static Slope CalculateSlope(EVector2D pos, TileCache tc)
        {
            var cellsize = tc.CellSize_cm;
            double circumference = cellsize * 2 * 3.14 * 2;
            double proposedSegmentLength = cellsize;
            if (proposedSegmentLength < 1)
            {
                proposedSegmentLength = 1;
            }

            int numberOfSegments = (int)Math.Round(circumference / proposedSegmentLength);
            if (numberOfSegments < 3)
            {
                numberOfSegments = 3;
            }

            positionsXYZ samples = getSurfaceCircleNoDepth(pos.x, pos.y, cellsize * 2, numberOfSegments * 10);
            foreach (var item in samples)
            {
                // The sample coordinates are truncated to integers before each cell lookup.
                item.z = tc.getCell((int)item.x, (int)item.y);
            }

            Slope slope = getSurfaceSlope(pos, samples);
            return slope;
        }

        /// <summary>
        /// Places nSegments points evenly around the circle, starting at angle zero and turning
        /// counter-clockwise. z is set to int.MinValue until the caller fills it in.
        /// </summary>
        static positionsXYZ getSurfaceCircleNoDepth(double e_cm, double n_cm, double r_cm, int nSegments)
        {

            positionsXYZ res = new positionsXYZ(nSegments);
            for (int w = 0; w < nSegments; ++w)
            {
                double radV = 2 * w * Math.PI / nSegments;
                double px = (r_cm * Math.Cos(radV)) + e_cm;
                double py = (r_cm * Math.Sin(radV)) + n_cm;
                EVector3D p = new EVector3D(px, py, int.MinValue);
                res.Add(p);
            }

            return res;
        }

        /// <summary>
        /// Multiplies x and y by the cell size in metres, so uv (10, 4) with 50 cm cells becomes
        /// (5.0, 2.0) m. z is not copied.
        /// </summary>
        static positionsXYZ scaleToWorld_m(positionsXYZ edge, int cellSize_cm)
        {
            positionsXYZ res = new positionsXYZ();
            for (int i = 0; i < edge.Count; i++)
            {
                EVector3D r = new EVector3D();
                EVector3D v = edge[i];
                r.x = v.x * cellSize_cm * 0.01;
                r.y = v.y * cellSize_cm * 0.01;
                res.Add(r);
            }

            return res;
        }

        /// <summary>
        /// Adds every cell of every strip. Between two consecutive strips on the same row it also
        /// adds each gap cell whose centre, in cell units, lies inside the edge polygon, so
        /// enclosed holes count as part of the rock.
        /// </summary>
        static positionsXYZ getCellsInsideCluster(CellCluster cluster, positionsXYZ edge)
        {
            EPolygon2D polygon = new EPolygon2D(edge);
            positionsXYZ rockPoints_cm = new positionsXYZ();
            for (int i = 0; i < cluster.v.Count; i++)
            {
                EUtil.Assert(CellCluster.isSorted(cluster.v));

                CellStrip from = cluster.v[i];
                for (int x = from.xbeg; x <= from.xend; ++x)
                {
                    rockPoints_cm.Add(new EVector3D(x, from.y, 0));
                }
                // handle holes in the selection!
                if (i < cluster.v.Count - 1)
                {
                    CellStrip next = cluster.v[i + 1];
                    if (next.y == from.y) // only check gaps for strips on the same line
                    {
                        for (int x = from.xend + 1; x < next.xbeg; ++x) // no need to check the actual from->next points
                        {
                            // we are checking the middle of the hole cm
                            double sampleX = x + 0.5;
                            double sampleY = from.y + 0.5;
                            if (polygon.Contains(sampleX, sampleY))
                            {
                                rockPoints_cm.Add(new EVector3D(x, from.y, 0));
                            }
                        }
                    }
                }
            }
            return rockPoints_cm;
        }

        /// <summary>
        /// The first pass only counts the pairs, n(n−1)/2, so that progress can be reported as a
        /// fraction. When fewer than two clusters exist, no division takes place.
        /// </summary>
        static void removeClustersInsideOtherClusters(List<RockCluster> kk, progressCallback cb)
        {
            int count = 0;
            for (int i = 0; i < kk.Count; i++)
            {
                for (int j = i + 1; j < kk.Count; j++)
                {
                    count++;
                }
            }
            int cur = 0;
            for (int i = 0; i < kk.Count; i++)
            {
                for (int j = i + 1; j < kk.Count; j++)
                {
                    if (kk[i].contains(kk[j]))
                    {
                        // Decrementing j after the removal keeps the next cluster, which has just
                        // moved into slot j, from being skipped.
                        kk.RemoveAt(j--);
                    }
                    cur++;
                    if (cur % 100 == 0)
                    {
                        // Progress is reported only every 100 comparisons, to keep the callbacks
                        // few.
                        cb((cur + 1.0) / count, "Removing rocks inside rocks");
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when every point is inside the polygon; an empty point list counts as
        /// contained.
        /// </summary>
        static bool poly_contains(EPolygon2D pp, positionsXYZ pts)
        {
            //quick check passed. bounding box of rock intersect with bounding box of choosen list of cells.
            for (int w = 0; w < pts.Count; ++w)
            {//for each corner in polygon
                if (!pp.Contains(pts[w]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Moves each cell corner to its centre: cell (10, 4) with 50 cm cells becomes (5.25, 2.25)
        /// m.
        /// </summary>
        static positionsXYZ getCellsCenters_m(positionsXYZ cells, int cellsize_cm)
        {
            positionsXYZ cells_m = scaleToWorld_m(cells, cellsize_cm);
            double halfcell_m = cellsize_cm * 0.01 * 0.5;
            return cells_m.offset(halfcell_m, halfcell_m, 0);
        }

        /// <summary>
        /// A rock must pass all three filters. H checks height, D checks length_m (not width), and
        /// V checks volume.
        /// </summary>
        static bool acceptRock(Rock r, Settings settings)
        {

            if (!settings.H.accept(r.height_m))
            {
                return false;
            }

            if (!settings.D.accept(r.length_m))
            {
                return false;
            }

            if (!settings.V.accept(r.volume_m3))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Holds slope and direction exactly as LocalGeometry.GetSlopeFromSamples reports them.
        /// </summary>
        [System.Diagnostics.DebuggerDisplay("Slope: {slope} Direction: {direction}")]
        public class Slope
        {
            public double slope;
            public double direction;

            public Slope(double slope, double direction)
            {
                this.slope = slope;
                this.direction = direction;
            }
        }

        /// <summary>
        /// Returns without doing anything when the "Smooth grid" survey does not exist. Otherwise
        /// it collects the world centre of every valid cell in all depth.map tiles at level 32. It
        /// then calls GetDTMZ on that same list eight times, with widths cs × 2^i: 50, 100 and so
        /// on up to 6400 for 50 cm cells. After each call it adds a point cloud named "k" plus the
        /// width.
        /// </summary>
        public static void s_onSmoothSurface(ENMSelectable.logWindowParams parameters)
        {
            string fname = "depth.map";
            DBSurvey s = GlobalSingleton.DataModel.getDbSurvey("Smooth grid");
            if (s == null)
            {
                return;
            }

            int fid = s.tree.db.getFileID(fname, false);
            var allmaps = s.tree.db.getAllMaps(fid, 32);
            int size = s.tree.db.m_mapInfo.mapsize;
            int cs = s.tree.db.cellSize;

            positionsXYZ allvertices = new positionsXYZ(size * size);
            DTMTileInfo ti = new DTMTileInfo();
            ti.mapID = fid;
            foreach (var item in allmaps)
            {
                ti.tX = item[0];
                ti.tY = item[1];
                ti.level = item[2];

                var vals = s.tree.db.loadMap(ti);
                long bx, by;
                s.tree.db.tile2en(ti.tX, ti.tY, ti.level, out bx, out by);
                int ix = 0;
                for (int y = 0; y < size; y++)
                {
                    for (int x = 0; x < size; x++)
                    {
                        // Cells holding int.MinValue have no data and give no vertex.
                        int st = vals[ix++];
                        if (st != int.MinValue)
                        {
                            double wx = bx + (x + 0.5) * cs;
                            double wy = by + (y + 0.5) * cs;
                            allvertices.Add(new EVector3D(wx, wy, 0));
                        }
                    }
                }
            }

            for (int i = 0; i < 8; i++)
            {
                int b = cs * (1 << i);
                s.GetDTMZ(allvertices, b, null, fname);
                Pointcloud.Memory.MemoryPointCloud.addNewPointCloud(allvertices, "k" + b.ToString());
            }
        }
    }
}
