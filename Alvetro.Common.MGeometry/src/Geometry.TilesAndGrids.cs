using System;
using System.Collections.Generic;
using System.Linq;
using ClipperLib;
using System.Text.RegularExpressions;
using System.IO;

namespace Alvetro.Common.MGeometry
{
    /// <summary>
    /// Class that defines geometrical tools and contains the tools for easy working with geometrical data
    /// </summary>
    public static partial class Geometry
    {
        /// <summary>
        /// Distance between two point in the Horizontal plane only ignoreing elevation
        /// </summary>
        /// <param name="a">start point</param>
        /// <param name="b">end point</param>
        /// <returns>distance in meter in the horizontal plane</returns>
        public static double distance2d(EVector3D a, EVector3D b)
        {
            // Null input gives NaN rather than throwing, so callers must check for NaN.
            if (a == null)
            {
                return Double.NaN;
            }

            if (b == null)
            {
                return Double.NaN;
            }

            return a.horizontalDistance(b);
        }

        /// <summary>
        /// Calculates the arc length from lat/lon0 and lat/lon1 at a spherical surface with the radius sphereRadius
        /// </summary>
        /// <param name="lon0">Start Longitude</param>
        /// <param name="lat0">Start Latitude</param>
        /// <param name="lon1">End Longitude</param>
        /// <param name="lat1">End Latitude</param>
        /// <param name="sphereRadius">Radius of the spherical surface</param>
        /// <returns>Length of arc in the same unit as the radius</returns>
        public static double arcLen(double lon0, double lat0, double lon1, double lat1, double sphereRadius)
        {
            EVector3D startpointXYZ = Geometry.llr2xyz(lon0, lat0, sphereRadius);
            EVector3D endpointXYZ = Geometry.llr2xyz(lon1, lat1, sphereRadius);

            // Angle is treated as degrees here, and DEG2RAD turns it into radians for the arc
            // formula. For example, a 90 degree separation on radius 6371000 gives about 10007543.
            double angleBetweenPoints = startpointXYZ.Angle(endpointXYZ);

            // The result is in the unit of sphereRadius.
            return sphereRadius * angleBetweenPoints * (DEG2RAD);
        }

        /// <summary>
        /// Calculates the distance in 3D cartesian space
        /// </summary>
        /// <param name="a">Start 3d point</param>
        /// <param name="b">End 3d point</param>
        /// <returns>distance in 3d space</returns>
        public static double distance3d(EVector3D a, EVector3D b)
        {
            // Null input gives NaN, the same as in distance2d.
            if (a == null)
            {
                return Double.NaN;
            }
            if (b == null)
            {
                return Double.NaN;
            }

            return a.Distance(b);
        }

        /// <summary>
        /// Calculates the total length of a polyline in the 2D Cartesian space
        /// </summary>
        /// <param name="v">Polyline</param>
        public static double calculateLength(List<EVector2D> v)
        {
            if (v == null)
            {
                return 0;
            }

            // An empty list also gives 0, because the loop does not run.
            if (v.Count == 1)
            {
                return 0;
            }

            double result = 0;
            for (int i = 1; i < v.Count; i++)
            {
                result += v[i - 1].Distance(v[i]);
            }

            return result;
        }

        /// <summary>
        /// Calculates the dilution of precision, poorly spread out satellites disperse powerwise the position estimate of the receiver
        /// </summary>
        /// <param name="pos">The position of the receiver</param>
        /// <param name="satellites">List of positions of all satellites</param>
        /// <param name="gdop">Geometrical dilution of precision</param>
        /// <param name="pdop">Positional dilution of precision</param>
        /// <param name="tdop">Temporal dilution of precision (clock error)</param>
        public static void calculateDilutionOfPrecision(EVector3D pos, List<EVector3D> satellites, out double gdop, out double pdop, out double tdop)
        {
            // Each satellite gives one row of the design matrix: the unit line-of-sight vector
            // followed by -1 for the receiver clock term.
            double[] H = new double[satellites.Count * 4];

            for (int i = 0; i < satellites.Count; i++)
            {
                EVector3D rho = satellites[i] - pos;
                rho.normalize(1);
                H[i * 4] = rho.x;
                H[i * 4 + 1] = rho.y;
                H[i * 4 + 2] = rho.z;
                H[i * 4 + 3] = -1;
            }

            gdop = pdop = tdop = 0;
            EMatrix hmat = new EMatrix(4, satellites.Count, H);
            // Q is the cofactor matrix inv(HᵀH). Its diagonal holds the x, y, z and clock
            // variances in that order.
            EMatrix Q = (hmat.t() * hmat).i();

            if (Q == null)
            {
                // When no inverse is returned, all three outputs stay at 0 rather than NaN.
                return;
            }

            double sum = 0;
            // The running trace gives pdop after the three position terms (i == 2) and gdop after
            // all four (i == 3).
            for (int i = 0; i < 4; i++) 
            {
                sum += Q[i, i];
                if (i == 3)
                {
                    gdop = Math.Sqrt(sum);
                }
                if (i == 2) 
                {
                    pdop = Math.Sqrt(sum);
                }
            }
            // tdop uses only the clock variance, not the running sum.
            tdop = Math.Sqrt(Q[3, 3]);
        }

        /// <summary>
        /// Splits a polyline by inserting new vertecies on a line that are longer than a given distance
        /// </summary>
        /// <param name="list">List of points in polyline</param>
        /// <param name="maxDist">Maximum allowed distance between points in line</param>
        public static List<EVector3D> splitLongSegments(List<EVector3D> list, double maxDist)
        {
            // A non-positive maxDist would divide by zero or loop without end, so only a scaled
            // copy of the input is returned.
            if (maxDist <= 0)
            {
                return Geometry.scale(list, 1);
            }

            if (list == null)
            {
                return list;
            }

            List<EVector3D> returnlist = new List<EVector3D>();

            if (list.Count == 0)
            {
                return returnlist;
            }

            returnlist.Add(list[0]);

            if (list.Count == 1)
            {
                return returnlist;
            }

            for (int i = 1; i < list.Count; i++)
            {
                // Stepping starts from the last emitted point. That point is always a copy of
                // list[i-1], so subdivision stays anchored on the original vertices.
                EVector3D startpoint = returnlist[returnlist.Count - 1];
                EVector3D endpoint = list[i];
                // This counts the sub-segments, not the inserted points. For example, distance 10
                // with maxDist 3 gives 4, adding points at 2.5, 5 and 7.5 plus the endpoint. A
                // zero-length segment gives 0, so a repeated vertex is dropped.
                int insertIntermediatePoints = (int)Math.Ceiling(startpoint.Distance(endpoint) / maxDist);
                for (int j = 1; j <= insertIntermediatePoints; j++)
                {
                    EVector3D inter = new EVector3D(endpoint);
                    // The last step copies the endpoint exactly instead of interpolating, so no
                    // rounding drift builds up at vertices.
                    if (j == insertIntermediatePoints)
                    {
                        returnlist.Add(inter);
                        break;
                    }
                    // The factor runs from 1/n up to (n-1)/n, giving evenly spaced points between
                    // start and end.
                    double factor = (double)j / (double)insertIntermediatePoints;
                    inter.Sub(startpoint);
                    inter.Multiply(factor);
                    inter.Add(startpoint);
                    returnlist.Add(inter);
                }
            }
            return returnlist;
        }

        /// <summary>
        /// Adds a new z-component to a collection of EVector2D
        /// </summary>
        /// <param name="v">Collection of EVector2D to which z should be added</param>
        /// <param name="z">Z-component to be added to the collection</param>
        /// <returns>The new collection</returns>
        public static IEnumerable<EVector3D> ConvertTo3D(this IEnumerable<EVector2D> v, double z)
        {
            return v.Select(p => new EVector3D(p.x, p.y, z));
        }

        /// <summary>
        /// Creates a new collection of 2-component points by ignoring the 3-component in an original collection
        /// </summary>
        /// <param name="v">The original collection</param>
        /// <returns>The new collection</returns>
        public static IEnumerable<EVector2D> ConvertTo2D(this IEnumerable<EVector3D> v)
        {
            return v.Select(p => new EVector2D(p));
        }

        /// <summary>
        /// Calculates the area of the triangle formed by three points in 2D cartesian space
        /// </summary>
        /// <param name="v">Collection of 3 points on which the area is calculated</param>
        /// <returns>Area</returns>
        public static double area(this IList<EVector3D> v)
        {
            return calcArea(v);
        }

        /// <summary>
        /// Converts a collection of collections of EVector3D to EVector2D 
        /// </summary>
        /// <param name="vv_m">Collection of collections of EVector3D</param>
        /// <returns>Collection of collections of EVector2D</returns>
        public static List<List<EVector2D>> convertTo2D(List<List<EVector3D>> vv_m)
        {
            // Each inner list is converted separately, so the ring structure (outer ring and
            // holes) is kept as it is.
            List<List<EVector2D>> vv_r = new List<List<EVector2D>>(vv_m.Count);
            foreach (List<EVector3D> v in vv_m)
            {
                vv_r.Add(Geometry.ConvertTo2D(v).ToList());
            }
            return vv_r;
        }

        /// <summary>
        /// Converts a collection of collections of EVector2D to collections of IntPoints (used by the Clippling algorithms)
        /// </summary>
        /// <param name="v">The collection of collections of EVector2D</param>
        /// <param name="scale">The scaling factor</param>
        /// <returns>A collection of collections of IntPoints</returns>
        static List<List<IntPoint>> convertToIntPoint(List<List<EVector2D>> v, double scale)
        {
            List<List<IntPoint>> vi = new List<List<IntPoint>>(v.Count);
            foreach (List<EVector2D> vc in v)
            {
                vi.Add(convertToIntPoint(vc, scale));
            }
            return vi;
        }

        /// <summary>
        /// Converts a collection of EVector2D to a collection of IntPoints (used by the Clippling algorithms)
        /// </summary>
        /// <param name="v">The collection of EVector2D</param>
        /// <param name="scale">The scaling factor</param>
        /// <returns>A collection of IntPoints</returns>
        static List<IntPoint> convertToIntPoint(List<EVector2D> v, double scale)
        {
            List<IntPoint> vi = new List<IntPoint>(v.Count);
            foreach (EVector2D p in v)
            {
                // The coordinates are rounded, not truncated, so negative values snap
                // symmetrically.
                vi.Add(new IntPoint((long)Math.Round(p.x * scale), (long)Math.Round(p.y * scale)));
            }
            return vi;
        }

        /// <summary>
        /// Creates a polyline in the XY-plane based on existing point and arc length and arc radius
        /// </summary>
        /// <param name="v">Collection of EVector3D</param>
        /// <param name="circleRadius">Radius of arc</param>
        /// <param name="optimalSegmentLength">The optimal seperation distance between the points creating the arc</param>
        public static List<EVector3D> insertArcs(List<EVector3D> v, double circleRadius, double optimalSegmentLength)
        {
            List<EVector3D> newlist = new List<EVector3D>();
            // The first and last input points are kept as they are. Every interior vertex is
            // replaced by its arc points, so v needs at least one point.
            newlist.Add(v[0]);
            double circumference = Geometry.TWOPI * circleRadius;
            // This is the angle one segment of optimalSegmentLength subtends on the circle, which
            // simplifies to optimalSegmentLength / circleRadius.
            double maxAngle = Geometry.TWOPI / (circumference / optimalSegmentLength);

            for (int i = 1; i <= v.Count - 2; i++)
            {
                // Each interior vertex gets a local 2D frame spanned by the corner and its two
                // neighbours. The fillet is built in that frame and mapped back to 3D.
                EPlaneCoordinateSystem c = new EPlaneCoordinateSystem(v[i], v[i - 1], v[i + 1]);

                // local points
                c.to2D(v[i]);
                EVector2D vi_l_b = c.to2D(v[i - 1]);
                EVector2D vi_l_bb = c.to2D(v[i + 1]);

                double angle = vi_l_b.angleRAD(vi_l_bb);

                // This is the distance from the corner to each tangent point, R / tan(θ/2). For
                // example, R = 10 at a 90 degree corner gives 10.
                double bb = circleRadius / Math.Tan(angle * 0.5);
                // The circle centre lies on the bisector at sqrt(bb² + R²) from the corner. In the
                // 90 degree case that is about 14.14. It is built on the x axis and then rotated
                // onto the bisector.
                EVector2D origo_of_circle = new EVector2D(Math.Sqrt(bb * bb + (circleRadius * circleRadius)), 0);

                origo_of_circle.rotateRAD(angle * 0.5);

                EVector2D start_of_circle = new EVector2D(bb, 0);
                start_of_circle.sub(origo_of_circle);

                // The swept angle of the fillet is π - θ. A 90 degree corner gets a 90 degree arc.
                angle = (Math.PI - angle * 0.5 - Geometry.HALFPI) * 2d;

                // The arc always gets at least 3 points, including both tangent points.
                int noof_points = (int)(angle / maxAngle + 2);

                if (noof_points < 3)
                {
                    noof_points = 3;
                }
                for (int j = 0; j < noof_points; j++)
                {
                    EVector2D cp = new EVector2D(start_of_circle);
                    double a2 = j * angle / (noof_points - 1);

                    cp.rotateRAD(-a2);
                    cp.add(origo_of_circle);

                    EVector3D b2 = c.to3D(cp);

                    newlist.Add(b2);
                }
            }
            newlist.Add(v[v.Count - 1]);
            return newlist;
        }

        /// <summary>
        /// Clip of a polygon area (list of EVector2D) using Boolean operations
        /// </summary>
        /// <param name="boundaryArea">Collection of collections of EVector2D representing the boundary area. Outer list is boundary and inner lists are holes</param>
        /// <param name="edgeArea">Collection of collections of EVector2D representing the area applied to create the clip. Outer list is boundary and inner lists are holes</param>
        /// <param name="clip">Clipinf type: Difference, Intersection, Xor or Union</param>
        /// <returns>Clipped area as Collection of collections of EVector2D</returns>
        public static List<List<EVector2D>> clipPolygon(List<List<EVector2D>> boundaryArea, List<List<EVector2D>> edgeArea, ClippingType clip)
        {
            // An unrecognised ClippingType falls back to intersection.
            ClipType ct = ClipperLib.ClipType.ctIntersection;
            if (clip == ClippingType.Difference)
            {
                ct = ClipperLib.ClipType.ctDifference;
            }
            if (clip == ClippingType.Intersection)
            {
                ct = ClipperLib.ClipType.ctIntersection;
            }
            if (clip == ClippingType.Union)
            {
                ct = ClipperLib.ClipType.ctUnion;
            }
            if (clip == ClippingType.Xor)
            {
                ct = ClipperLib.ClipType.ctXor;
            }

            List<List<IntPoint>> solution = new List<List<IntPoint>>();
            // Coordinates are multiplied by 1000 and rounded to integers for Clipper, so any
            // detail finer than 0.001 units is lost. The result is divided back by the same
            // factor.
            double scale = 1000;
            Clipper c = new Clipper(0);
            c.AddPaths(convertToIntPoint(boundaryArea, scale), PolyType.ptSubject, true);
            c.AddPaths(convertToIntPoint(edgeArea, scale), PolyType.ptClip, true);
            // Even-odd filling lets inner rings act as holes regardless of their winding
            // direction.
            c.Execute(ct, solution, PolyFillType.pftEvenOdd, PolyFillType.pftEvenOdd);

            List<List<EVector2D>> result = new List<List<EVector2D>>();
            foreach (List<IntPoint> v in solution)
            {
                List<EVector2D> r = new List<EVector2D>(v.Count);
                foreach (IntPoint p in v)
                {
                    r.Add(new EVector2D(p.X / scale, p.Y / scale));
                }
                result.Add(r);
            }
            return result;
        }

        /// <summary>
        /// Scales a collection of collections of EVector3D with a certain factor
        /// </summary>
        /// <param name="vv">The collection of collections of EVector3D</param>
        /// <param name="scale">The scaling factor</param>
        /// <returns>The new scaled collections</returns>
        public static List<List<EVector3D>> scale(List<List<EVector3D>> vv, double scale)
        {
            // Each inner list is scaled separately, and the outer structure is preserved.
            return vv.Select(k => Geometry.scale(k, scale)).ToList();
        }

        /// <summary>
        /// Finds the tile that includes a certain position
        /// </summary>
        /// <param name="e">Easting</param>
        /// <param name="n">Northing</param>
        /// <param name="cellSize">Cell size in cm</param>
        /// <param name="x">X index</param>
        /// <param name="y">Y index</param>
        public static void calculateMapCell(double e, double n,
            long cellSize, out int x, out int y)
        {
            // Floor, not a cast, so negative coordinates land in negative cells. For example, e =
            // -1 with cellSize 100 gives x = -1, while truncation would give 0.
            x = (int)Math.Floor(e / (double)cellSize);
            y = (int)Math.Floor(n / (double)cellSize);
        }

        /// <summary>
        /// Finds the tile that includes a certain position
        /// </summary>
        /// <param name="e">Easting</param>
        /// <param name="n">Northing</param>
        /// <param name="cellSize">Cell size in cm</param>
        /// <param name="x">X index</param>
        /// <param name="y">Y index</param>
        public static void calculateMapCell_(double e, double n,
            double cellSize, out int x, out int y)
        {
            // This is the same rule with a fractional cell size.
            x = (int)Math.Floor(e / cellSize);
            y = (int)Math.Floor(n / cellSize);
        }

        /// <summary>
        /// Find the cell in which the coordinate falls into
        /// </summary>
        /// <param name="e">Easting</param>
        /// <param name="n">Northing</param>
        /// <param name="cellSize">Cell size in meters</param>
        /// <param name="u">X index</param>
        /// <param name="v">Y index</param>
        public static void calculateMapCell(double e, double n,
            double cellSize, out double u, out double v)
        {
            // The fractional cell position is returned. The integer part is the cell index and the
            // fraction is the position inside the cell.
            u = e / (double)cellSize;
            v = n / (double)cellSize;
        }

        /// <summary>
        /// Find the resolution of a grid
        /// </summary>
        /// <param name="samplingDistance">Distance in cm</param>
        /// <param name="dbcellsize">Cell size in cm</param>
        public static int findSamplingLevel(int samplingDistance, int dbcellsize)
        {
            // Each doubling of the cell size lowers the level by one until the cell reaches the
            // sampling distance. For example, cell 25 with sampling 100 doubles to 50 and then
            // 100, giving level 30. If the cell already reaches the sampling distance, the result
            // is 32.
            int samplingLevel = 32;
            while (dbcellsize < samplingDistance)
            {
                dbcellsize = dbcellsize * 2;
                samplingLevel--;
            }
            return samplingLevel;
        }

        /// <summary>
        /// Compress a 2D ingeger point into a single long
        /// </summary>
        /// <param name="x">X component of point</param>
        /// <param name="y">Y componenet of point</param>
        /// <returns>Compressed tile reference</returns>
        public static long pack(int x, int y)
        {
            var x64 = (long)x;
            var y64 = (long)y;
            // x fills the high 32 bits. y is masked to its low 32 bits first, because a negative y
            // widened to long carries sign bits that would otherwise overwrite x. For example,
            // pack(1, -1) gives 0x00000001FFFFFFFF.
            long a = x64 << 32;
            y64 = y64 & 0xFFFFFFFF;
            // The result round-trips through unpack. The shift recovers x with its sign, and
            // casting the low word back to int restores a negative y: 0xFFFFFFFF becomes -1.
            return a | y64;
        }
        private static int[] unpack(Int64 xy)
        {
            int[] v = new int[2];
            v[0] = (int)(xy >> 32);
            v[1] = (int)((xy & 0xFFFFFFFF));
            return v;
        }

        /// <summary>
        /// Converts from compressed int to x and y
        /// </summary>
        public static void unpack(Int64 xy, out int x, out int y)
        {
            // The arithmetic shift keeps the sign of x. The unchecked narrowing cast of the low
            // word turns values above int.MaxValue back into negative y.
            x = (int)(xy >> 32);
            y = (int)(xy & 0xFFFFFFFF);
        }

        /// <summary>
        /// Examines which new tiles that bounds a number of other tiles
        /// </summary>
        /// <param name="tiles">Tile list</param>
        /// <param name="tilesize_cm">Cell size</param>
        /// <param name="newtilesize_cm">New tile size</param>
        /// <returns>Bounding tile list</returns>
        public static List<int[]> getBoundingTileset(List<int[]> tiles, int tilesize_cm, int newtilesize_cm)
        {
            List<Int64> newtiles = new List<Int64>();
            for (int i = 0; i < tiles.Count; i++)
            {
                int x = tiles[i][0];
                int y = tiles[i][1];
                int xmin = x * tilesize_cm;
                int ymin = y * tilesize_cm;

                int xi, yi;
                // Both the corner and the size are in cm. Floor keeps negative tile indices on the
                // correct side of zero.
                calculateMapCell(xmin, ymin, (long)newtilesize_cm, out xi, out yi);
                int xa, ya;

                // The last covered unit is xmin + tilesize_cm - 1, so a tile ending exactly on a
                // new-tile border does not also claim the next cell. For example, with tilesize
                // 100 and new size 250, tile 2 spans 200..299, which maps to new cells 0..1.
                calculateMapCell(xmin + tilesize_cm - 1, ymin + tilesize_cm - 1, (long)newtilesize_cm, out xa, out ya);

                for (int j = yi; j <= ya; j++)
                {
                    for (int k = xi; k <= xa; k++)
                    {
                        newtiles.Add(pack(k, j));
                    }
                }
            }

            // The tiles are deduplicated as packed longs because int[] instances compare by
            // reference, so Distinct on the arrays would keep duplicates.
            return newtiles.Distinct().Select(x => unpack(x)).ToList();
        }

        /// <summary>
        /// Determines if a polygoon is gridded with a certain tollerance: more than 50% of the points of the polygon must be inside the grid
        /// </summary>
        /// <param name="v">Polygon points</param>
        /// <param name="griddedCellSize">The grid cell size</param>
        public static bool isGridded(List<EVector3D> v, ref double griddedCellSize)
        {
            if (v.Count < 2)
            {
                return false;
            }
            // Coordinates are scaled by 10000 and rounded to integers, so neighbour lookups can
            // use exact equality in the binary search. The cell size is divided back at the end.
            double DECIMAL_ACCURACY = 10000;
            List<EVector3D> tmppoints = new List<EVector3D>();
            for (int i = 0; i < v.Count; i++)
            {
                double x = Math.Round(v[i].x * DECIMAL_ACCURACY);
                double y = Math.Round(v[i].y * DECIMAL_ACCURACY);
                double z = 0;
                tmppoints.Add(new EVector3D(x, y, z));
            }
            // From here on, v refers to the rounded copy, so the caller's list is neither sorted
            // nor altered.
            v = tmppoints;

            //Check if easting is gridded
            List<double> el = new List<double>(v.Count);
            for (int i = 0; i < v.Count; i++)
            {
                el.Add(v[i].x);
            }
            double cellsizeX = 0;
            if (!Geometry.isGridded(el, ref cellsizeX))
            {
                return false;
            }

            //Check if Northing is gridded
            List<double> nl = new List<double>(v.Count);
            for (int i = 0; i < v.Count; i++)
            {
                nl.Add(v[i].y);
            }
            double cellsizeY = 0;
            if (!Geometry.isGridded(nl, ref cellsizeY))
            {
                return false;
            }

            //Check that all points are aligned to that grid
            EVector3D.sortxyz sorter = new EVector3D.sortxyz();
            // BinarySearch in inGrid needs the list sorted with the same comparer it is given.
            v.Sort(sorter);
            int inthegrid = 0;
            for (int pc = 0; pc < v.Count; pc++)
            {
                if (inGrid(v[pc], cellsizeX, cellsizeY, v, sorter))
                {
                    inthegrid++;
                }
            }

            // More than 50% of the points must be confirmed to be placed in the grid
            griddedCellSize = Math.Min(cellsizeX, cellsizeY)/DECIMAL_ACCURACY;
            // Integer percentage with a strict greater-than. For example, 3 of 6 points gives 50,
            // which is rejected, while 4 of 6 gives 66, which is accepted.
            return (100 * inthegrid / v.Count) > 50;
        }
    /// <summary>
    /// A point counts as on the grid if at least one of its four axis neighbours, one cell step
    /// away, exists in the sorted set. An isolated point fails.
    /// </summary>
    private static bool inGrid(EVector3D p, double dx, double dy, List<EVector3D> allpoints, EVector3D.sortxyz comparer)
        {
            // One probe vector is reused for all four lookups. Only x and y are set, and z stays
            // at its default.
            EVector3D neib = new EVector3D();

            // Check left
            neib.x = p.x - dx;
            neib.y = p.y;
            if (allpoints.BinarySearch(neib, comparer) >= 0)
            {
                return true;
            }

            // Check right
            neib.x = p.x + dx;
            neib.y = p.y;
            if (allpoints.BinarySearch(neib, comparer) >= 0)
            {
                return true;
            }

            // Check up
            neib.x = p.x;
            neib.y = p.y - dy;
            if (allpoints.BinarySearch(neib, comparer) >= 0)
            {
                return true;
            }

            // Check down
            neib.x = p.x;
            neib.y = p.y + dy;
            if (allpoints.BinarySearch(neib, comparer) >= 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tests whether a collection of floating-point numbers are correctly gridded numbers (do not contain noise)
        /// </summary>
        /// <param name="v">The collectio of floating-point numbers</param>
        /// <param name="cellsize">The cell size</param>
        /// <returns>If the collection consists of correctly gridded numbers</returns>
        public static bool isGridded(List<double> v, ref double cellsize)
        {
            if (v == null)
            {
                return false;
            }

            if (v.Count < 2)
            {
                return false;
            }

            // This sorts the caller's list in place.
            v.Sort();
            double rsmall = 1e300;
            for (int i = 1; i < v.Count; i++)
            {
                double d2 = v[i] - v[i - 1];
                // Gaps under 1e-7 are treated as duplicate values and are not allowed to become
                // the grid step.
                if (d2 < 1e-7)
                {
                    continue;
                }
                if (d2 < rsmall)
                {
                    rsmall = d2;
                }
            }

            int countmatches = 0;
            for (int i = 1; i < v.Count; i++)
            {
                double distBetweenNodes = v[i] - v[i - 1];
                double err = Math.Abs(distBetweenNodes - rsmall);
                // A gap matches if it equals the smallest step within 1e-5 or is a multiple of it.
                // Any other gap rejects the whole set immediately.
                if (err < 1e-5)
                {
                    countmatches++;
                    continue;
                }
                if (isMultiple(rsmall, distBetweenNodes))
                {
                    countmatches++;
                    continue;
                }
                return false;
            }
            if (((double)countmatches / (double)(v.Count - 1)) < 0.75)
            {
                return false;
            }

            // The step is rounded to 6 decimals before it is reported.
            cellsize = Math.Round(rsmall, 6);

            return true;
        }

        /// <summary>
        /// Increases the bounding box between min and max with a certain factor in both directions, hence 0.5 increase the total distance by 50%
        /// </summary>
        /// <param name="min">Minimum bounding distance</param>
        /// <param name="max">Maximum bounding distance</param>
        /// <param name="factor">Translation scale factor</param>
        public static void inflate(ref int min, ref int max, double factor)
        {
            // The factor scales the whole span about its centre. For example, min 0, max 100 and
            // factor 1.5 give d = 150 and centre 50, so the result is -25..125.
            double d = (max - min) * factor;
            double km = ((double)min + max) / ((double)2);
            min = (int)Math.Round(km - 0.5 * d);
            max = (int)Math.Round(km + 0.5 * d);
        }

        /// <summary>
        /// Transform line to correctly fit reference points
        /// </summary>
        /// <param name="v">Polyline to be transformed</param>
        /// <param name="axis">The base on which the transformation is performed</param>
        /// <param name="calibrationPoints">Collection of the moving points on the given axis</param>
        /// <returns>Transformed polyline</returns>
        public static List<EVector3D> calibrateLine(List<EVector3D> v, List<EVector3D> axis, List<EVector3D> calibrationPoints)
        {
            if (v == null)
            {
                return v;
            }
            // Lines with fewer than two points, and empty calibration input, are returned as the
            // same instance, not as a copy.
            if (v.Count < 2)
            {
                return v;
            }
            if (calibrationPoints == null)
            {
                return v;
            }
            if (calibrationPoints.Count == 0)
            {
                return v;
            }

            // Each calibration point is expressed as a station along the axis plus an offset pair
            // (t, z). These are sorted by station so they can be interpolated.
            CurvedAxis ax = new CurvedAxis(axis, null);
            List<EVector3D> returner = new List<EVector3D>(v.Count);
            List<double> srefpoints = new List<double>(calibrationPoints.Count);
            double xfz, yfz, zfz;
            List<double[]> t_l_refPoints = new List<double[]>(calibrationPoints.Count);
            foreach (EVector3D p in calibrationPoints)
            {
                ax.xyz2stz(p, out xfz, out yfz, out zfz);
                t_l_refPoints.Add(new double[] { yfz, zfz });
                srefpoints.Add(xfz);
            }
            // The station list and the offset list are sorted together, keeping their indices
            // paired.
            Sort(t_l_refPoints, srefpoints);

            foreach (EVector3D p in v)
            {
                // translate t and z through shift of values
                CurvedAxis.AlongPoint r = ax.findNearestAlong(p, false);

                int gatepost;
                double diffalong;
                PointAlongLine(srefpoints, r.s, out gatepost, out diffalong);
                // The offsets are interpolated at the station of the nearest axis point.
                double[] result2Dpoint = PointAlongLine(t_l_refPoints, srefpoints, r.s, false);
                double tt = result2Dpoint[0];
                double zz = result2Dpoint[1];
                EVector3D shf = p;
                // Without a projection on the axis, the point is passed through unchanged.
                if (r.alongPoint != null && r.planeNormal != null)
                {
                    // A frame is built at the point from the axis plane normal, and the
                    // interpolated (t, z) is placed in that frame.
                    EPlaneCoordinateSystem cs = new EPlaneCoordinateSystem(p, r.planeNormal);
                    shf = cs.to3D(tt, zz);
                }

                returner.Add(shf);
            }

            return returner;
        }

        /// <summary>
        /// Removes consecutive doublets in a polyline
        /// </summary>
        /// <param name="v">Polyline for which to eliminate doublets</param>
        public static List<EVector3D> removeDoublets(IList<EVector3D> v)
        {
            if (v == null)
            {
                return null;
            }
            List<EVector3D> ret = new List<EVector3D>(v.Count);
            if (v.Count == 0)
            {
                return ret;
            }
            for (int i = 0; i < v.Count; i++)
            {
                // Only consecutive repeats are removed, and null entries are dropped. A value that
                // reappears later in the list is kept.
                if (shouldadd(v[i], ret))
                {
                    ret.Add(v[i]);
                }
            }

            return ret;
        }

        private static bool shouldadd(EVector3D p, List<EVector3D> k)
        {
            if (p == null)
            {
                return false;
            }
            if (k.Count == 0)
            {
                return true;
            }
            if (k.Last().equalTo(p))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Transforms lon/lat on a sphere with a given radius to an XYZ coordinate
        /// </summary>
        /// <param name="lon">lon in decimal format</param>
        /// <param name="lat">lat in decimal format</param>
        /// <param name="sphereRadius">Radius of sphere</param>
        /// <returns>XYZ coordinate</returns>
        public static EVector3D llr2xyz(double lon, double lat, double sphereRadius)
        {
            // The start vector (0,0,-1) is rotated first by lat about the X axis and then by lon
            // about the Y axis. The order matters, because rotations do not commute.
            EVector3D v = new EVector3D(0, 0, -1).rotate(lat, new EVector3D(1, 0, 0)).rotate(lon, new EVector3D(0, 1, 0));
            v.Scale(sphereRadius);
            return v;
        }


        /// <summary>
        /// Transforms sexagesimal format from (deg,min,sec) to degrees as a floating-point number
        /// </summary>
        /// <param name="deg">Degrees</param>
        /// <param name="min">Minutes</param>
        /// <param name="sec">Seconds</param>
        /// <returns>Converted value</returns>
        public static double toDegrees(double deg, double min, double sec)
        {
            // The sign comes from deg alone; min and sec are added to its magnitude. A negative
            // zero degree loses its sign.
            double d = Math.Abs(deg) + min / 60 + sec / 3600;
            if (deg < 0)
            {
                d *= -1;
            }
            return d;
        }

        /// <summary>
        /// Converts from Lat/Lon in sexagesimal format to decimal fomat
        /// </summary>
        /// <param name="dms">String containing the sexagesimal format: Lat: DDMM.MMM Lon: DDDMM.MMM</param>
        /// <returns>Value in decimal format</returns>
        public static double parseDMS(string dms)
        {
            // Hemisphere letters are read before the regex strips everything except digits, minus
            // signs and dots.
            bool southOrWest = dms != null && (dms.Contains("S") || dms.Contains("W"));
            dms = Regex.Replace(dms, @"[^-0-9\.]", " ");
            List<double> values = parseLine(dms, 1);
            if (values == null)
            {
                return Double.NaN;
            }
            if (values.Count == 0)
            {
                return Double.NaN;
            }
            double result = Math.Abs(values[0]);
            if (values.Count > 1)
            {
                result = result + (values[1] / 60);
            }

            if (values.Count > 2)
            {
                result = result + (values[2] / 3600);
            }

            // An explicit minus sign takes precedence. S or W only negates when the number itself
            // is positive.
            if (values[0] < 0)
            {
                result = result * -1;
            }
            else if (southOrWest)
            {
                result = result * -1;
            }
            return result;
        }

        /// <summary>
        /// Converts a value in sexagesimal format to decimal fomat: DDDMMSS.NNNNN to DDD.NNNNN
        /// </summary>
        /// <param name="sg">Angle in sexagesimal format</param>
        /// <returns>Angle in decimal format</returns>
        public static double sexagesimal2degrees(double sg)
        {
            bool isNeg = sg < 0;
            // The input is read as DDD.MMSSsss. For example, 12.3456 becomes 123456, which splits
            // into 56 seconds, 34 minutes and 12 degrees, giving about 12.582222.
            sg = Math.Abs(sg) * 10000;
            int sec01d = (int)Math.Floor(sg);
            // The fraction below 1/10000 degree-unit is kept as fractional seconds.
            double sec = sec01d % 100 + (sg - sec01d);
            sec01d = sec01d / 100;
            int min = (sec01d % 100);
            sec01d = sec01d / 100;
            double degrees = Geometry.toDegrees(sec01d, min, sec);
            // The parts are split from the absolute value, and the sign is reapplied once at the
            // end.
            if (isNeg)
            {
                degrees *= -1;
            }
            return degrees;
        }

        /// <summary>
        /// Converts a vector of values in sexagesimal format to decimal fomat: DDDMMSS.NNNNN.DDDMMSS.NNNNN to DDD.NNNNN.DDD.NNNNN
        /// </summary>
        /// <param name="ll_dms">Vector holding coordinate pair in sexagesimal format: (LON, LAT)</param>
        /// <returns>Coordinate pair in decimal format: (LON, LAT)</returns>
        public static EVector2D sexagesimal2degrees(EVector2D ll_dms)
        {
            double lon = Geometry.sexagesimal2degrees(ll_dms.x);
            double lat = Geometry.sexagesimal2degrees(ll_dms.y);
            return new EVector2D(lon, lat);
        }

        /// <summary>
        /// Convert from US survey feet to meters
        /// </summary>
        /// <param name="val">Value in feet</param>
        /// <returns>Value in meters</returns>
        public static double usSurveyFeet2meters(double val)
        {
            // 1200/3937 metres per survey foot, so 3937 ft is exactly 1200 m.
            return val * 1200d / 3937;
        }

        /// <summary>
        /// Calculates the width and height of a polygon along the principle orthoginal axes
        /// </summary>
        /// <param name="v">Polygon</param>
        /// <param name="w">Width</param>
        /// <param name="h">Height</param>
        /// <param name="heading">Heading of the rectangle corresponding to the width and height</param>
        /// <param name="center">Center position of the rectangle</param>
        public static bool getWidthAndHeightOfPolygon(IList<EVector3D> v, out double w, out double h, out double heading, out EVector3D center)
        {
            // Repeated points and a closing point that repeats the first are removed, so that
            // every edge has a non-zero direction.
            v = removeDoublets(v);
            if (v.isLoop())
            {
                v.RemoveAt(v.Count - 1);
            }
            w = 0;
            h = 0;
            heading = 0;
            center = null;
            if (v == null)
            {
                return false;
            }
            if (v.Count == 0)
            {
                return false;
            }
            if (v.Count == 1)
            {
                center = new EVector3D(v[0]);
                return true;
            }

            EVector3D fx = new EVector3D();
            w = double.MaxValue;
            h = double.MinValue;
            // Each polygon edge in turn serves as the base. All vertices are projected onto that
            // edge and onto its normal, and the base with the smallest normal extent wins.
            for (int r = 0; r < v.Count; r++)
            {
                //Scan base
                int istart = r;
                int iend = r + 1;
                if (iend == v.Count)
                {
                    // Wrapping to index 0 includes the closing edge.
                    iend = 0;
                }
                EVector3D a = (v[iend] - v[istart]).normalize();
                EVector3D n = a.hatcw();

                // local line width & height
                minmaxd widthn = new minmaxd();
                minmaxd heightn = new minmaxd();

                // cycle all vertexes
                for (int i = 0; i < v.Count; i++)
                {
                    fx.set(v[i]);
                    fx.Sub(v[istart]);
                    double d1 = n.dot(fx);
                    double d2 = a.dot(fx);
                    widthn.add(d1);
                    heightn.add(d2);
                }

                double localWidth = widthn.width;
                double localHeight = heightn.width;

                // if smaller; set as best width and height
                if (localWidth < w)
                {
                    w = localWidth;
                    h = localHeight;
                    heading = a.heading();
                    // The centre is the mid-point of both extents, measured from the start vertex
                    // of the winning base.
                    center = v[istart] + n * widthn.center + a * heightn.center;
                }
            }
            return true;
        }

        /// <summary>
        /// Finds the inner and outer tiles in a boundary. Inner tiles are those totally inside the polygon. Outer tiles are those crossed by the boundary line and must be clipped.
        /// </summary>
        /// <param name="boundary">The path as a polygon specifying the ground area</param>
        /// <param name="tileSize">heights_generictilesize</param>
        public static List<int[]> getTilesInBoundary(EPolygon2D boundary, double tileSize)
        {
            List<int[]> retval = new List<int[]>();
            // The same list is passed for both categories, so edge tiles and interior tiles end up
            // mixed together.
            getTilesInBoundary(boundary, tileSize, retval, retval);
            return retval;
        }

        /// <summary>
        /// Collects maps in a polygon boundary. 
        /// </summary>
        /// <param name="boundary">The boundary polygon area</param>
        /// <param name="tileSize">The config tilesize specifies what maps might exist for download.</param>
        /// <param name="tilesOnEdge">The tiles that are not totally inside the boundary polygon: append maps here that partly are outside the polygonarea.</param>
        /// <param name="tilesTotallyInsided">The tiles that are totally inside the polygon area: append maps here that are completely inside the polygon.</param>
        public static void getTilesInBoundary(EPolygon2D boundary, double tileSize, List<int[]> tilesOnEdge, List<int[]> tilesTotallyInsided)
        {
            EBoundingBox bb = boundary.getBoundingBox();
            double sz = tileSize;
            double xmin = Math.Floor(bb.xmin / tileSize);
            double ymin = Math.Floor(bb.ymin / tileSize);

            // The size doubles from tileSize until a square anchored at the snapped minimum corner
            // covers the box. Because it stays tileSize times a power of two, repeated halving in
            // collectMaps lands exactly on tileSize.
            while (true)
            {
                double xmax = xmin * tileSize + sz;
                double ymax = ymin * tileSize + sz;
                if (xmax > bb.xmax &&
                    ymax > bb.ymax)
                {
                    break;
                }
                sz = sz * 2;
            }
            collectMaps(boundary, xmin * tileSize, ymin * tileSize, sz, tileSize, tilesOnEdge, tilesTotallyInsided, false);
        }

        /// <summary>
        /// Gets the tiles in box.
        /// </summary>
        /// <returns>The tiles in box.</returns>
        /// <param name="bb">Bb.</param>
        /// <param name="tiles">Tiles.</param>
        /// <param name="tilesize">Tilesize.</param>
        public static List<int[]> getTilesInBox(EBoundingBox bb, List<int[]> tiles, long tilesize)
        {
            List<int[]> retv = new List<int[]>();
            foreach (int[] ti in tiles)
            {
                // The tile origin in the same unit as the box. tilesize is long, so large indices
                // do not overflow int here.
                double x0 = ti[0] * tilesize;
                double y0 = ti[1] * tilesize;
                double x1 = (ti[0] + 1) * tilesize;
                double y1 = (ti[1] + 1) * tilesize;
                // Tiles are half-open: a tile that only touches the box edge is excluded.
                if (bb.xmax <= x0)
                {
                    continue;
                }
                if (x1 <= bb.xmin)
                {
                    continue;
                }
                if (bb.ymax <= y0)
                {
                    continue;
                }
                if (y1 <= bb.ymin)
                {
                    continue;
                }
                retv.Add(ti);
            }
            return retv;
        }

        private static void collectMaps(EPolygon2D boundary, double xmin, double ymin, double sz, double tileSize, List<int[]> tilesOnEdge, List<int[]> tilesTotallyInside, bool parentInside)
        {
            // A leaf whose parent was fully inside is added without a clip test.
            if (sz == tileSize)
            {
                if (parentInside)
                {
                    // Dividing by tileSize and rounding recovers the integer tile index from the
                    // tile's origin.
                    int[] xyz = new int[]{
                        (int)Math.Round(xmin / tileSize),
                        (int)Math.Round(ymin / tileSize)
                    };
                    tilesTotallyInside.Add(xyz);
                    return;
                }
            }
            EBoundingBox bbtest = new EBoundingBox();
            bbtest.xmin = xmin;
            bbtest.ymin = ymin;
            bbtest.xmax = xmin + sz;
            bbtest.ymax = ymin + sz;

            EPolygon2D.ClipCodes clipCode = boundary.calculateClipCode(bbtest);
            // Boxes outside the polygon are pruned, along with every tile beneath them.
            if (clipCode == EPolygon2D.ClipCodes.BoxOusidePolygon)
            {
                return;
            }

            if (sz == tileSize)
            {
                int[] xyz = new int[]{
                    (int)Math.Round(xmin / tileSize),
                    (int)Math.Round(ymin / tileSize)
                };
                if (clipCode == EPolygon2D.ClipCodes.BoxIntersecting)
                {
                    tilesOnEdge.Add(xyz);
                    return;
                }
                if (clipCode == EPolygon2D.ClipCodes.BoxInsidePolygon)
                {
                    tilesTotallyInside.Add(xyz);
                    return;
                }

                // Any other clip code at leaf level is treated as an edge tile.
                tilesOnEdge.Add(xyz);
                return;
            }
            else
            {
                // The box is split into four quadrants. The parent's inside flag is passed down so
                // that inside leaves skip the clip test.
                double h = sz / ((double)2);
                collectMaps(boundary, xmin, ymin, h, tileSize, tilesOnEdge, tilesTotallyInside, clipCode == EPolygon2D.ClipCodes.BoxInsidePolygon);
                collectMaps(boundary, xmin + h, ymin, h, tileSize, tilesOnEdge, tilesTotallyInside, clipCode == EPolygon2D.ClipCodes.BoxInsidePolygon);
                collectMaps(boundary, xmin, ymin + h, h, tileSize, tilesOnEdge, tilesTotallyInside, clipCode == EPolygon2D.ClipCodes.BoxInsidePolygon);
                collectMaps(boundary, xmin + h, ymin + h, h, tileSize, tilesOnEdge, tilesTotallyInside, clipCode == EPolygon2D.ClipCodes.BoxInsidePolygon);
            }
        }


        /// <summary>
        /// Creates a Hamming window kernel. Perfect kernel when averaging data values/clouds. 
        /// </summary>
        /// <param name="factors">output: the corresponding weight factor for the coordinate in x-coords/y-coords with same index</param>
        /// <param name="xcoords">output: relative displacement x coordinates to neighborhood</param>
        /// <param name="ycoords">output: relative displacement y coordinates</param>
        /// <param name="cellsX">Input: Number of cells in x-direction</param>
        /// <param name="cellsY">Input: Number of cells in y direction (often same n as in x direction)</param>
        static public void CreateSmoothKernel(int cellsX, int cellsY,
            out double[] factors, out int[] xcoords, out int[] ycoords)
        {
            List<int> temp_xcoords = new List<int>();
            List<int> temp_ycoords = new List<int>();
            List<double> temp_factors = new List<double>();

            // This is the squared radius, compared against squared distances so that no square
            // root is needed for the test.
            int radiusManhatten = cellsX * cellsX;
            for (int ix = -cellsX; ix <= cellsX; ++ix)
            {
                for (int iy = -cellsY; iy <= cellsY; ++iy)
                {
                    // The y offset is rescaled into x cell units, so the support becomes an
                    // ellipse with semi-axes cellsX and cellsY.
                    double cy = (1.0 / cellsY) * (double)iy * (double)(cellsX);// Scale the N/S distance to reflect the X scaling
                    double manhattan_dist = ix * ix + cy * cy;
                    if (manhattan_dist <= radiusManhatten)
                    {
                        double dist = Math.Sqrt(manhattan_dist);
                        dist /= cellsX;
                        // The distance is normalised to 0..1 and shifted to 1..2, so the cosine
                        // runs over the falling half of the window. The centre gets 0.54 + 0.46 =
                        // 1.0, the rim gets 0.08, and halfway gets 0.54.
                        dist += 1;
                        const double pi = (double)Math.PI;
                        // Hamming window
                        double factor = 0.54 - 0.46 * Math.Cos(pi * dist);

                        temp_xcoords.Add(ix);
                        temp_ycoords.Add(iy);
                        temp_factors.Add(factor);
                    }
                }
            }

            xcoords = temp_xcoords.ToArray();
            ycoords = temp_ycoords.ToArray();
            factors = temp_factors.ToArray();
        }

        /// <summary>
        /// Use in conjunction with CreateSmoothKernel to save the kernel as a 3D model to drop in as example into a point cloud for viewing pleasure
        /// </summary>
        /// <param name="factor">weight factors</param>
        /// <param name="x">x coords</param>
        /// <param name="y">y coords</param>
        static public void saveKernelAsXyzSoYouCanDropBackAsPointCloudAndSee3DModelOfTheKernel(double[] factor, int[] x, int[] y)
        {
            double max = 0;
            for (int i = 0; i < factor.Length; i++)
            {
                if (max < factor[i])
                {
                    max = factor[i];
                }
            }
            // Heights are scaled so the largest weight maps to 100.
            double maxDepth = 100.0; // An odd 3D Model to better show off. 1 meter high
            
            // The output path is fixed.
            var debug_kernel = new StreamWriter("c:\\temp\\kernel.xyz");
            for (int i = 0; i < factor.Length; ++i)
            {
                debug_kernel.WriteLine(x[i].ToString() + " " + y[i].ToString() + " " + (maxDepth * factor[i] / max).ToString());
            }
            debug_kernel.Close();
        }

        /// <summary>
        /// Creates collection of vertical lines based on a line. The vertical lines continues from distane 0 to distance depth,
        ///  by placing line centers in all depths from 0 to depth with defined seperation distance
        /// </summary>
        /// <param name="line_m">Line on which the vertical lines should follow</param>
        /// <param name="widthOfLines_m">Width of the vertical lines</param>
        /// <param name="distanceBetweenLines_m">Seperation distance of the vertical lines following the base line</param>
        /// <returns>Collections of vertical lines</returns>
        public static List<List<EVector3D>> CreatePerpendicularLines(List<EVector3D> line_m, double widthOfLines_m, double distanceBetweenLines_m)
        {
            double lineLength_m = calculateLength(line_m, true);
            List<double> dal = calculateDal(line_m);
            List<EVector3D> normallist = CalculateNormalList(line_m);

            double halfLineWidth_m = widthOfLines_m * 0.5;
            List<List<EVector3D>> returner = new List<List<EVector3D>>();
            // Stations start at 0 and stop before the full length, so no line is placed at the end
            // point itself.
            for (double d = (double)0; d < lineLength_m; d += distanceBetweenLines_m)
            {
                double al = d;
                EVector3D line_startp = PointAlongLine(line_m, dal, al);
                EVector3D line_normal = PointAlongLine(normallist, dal, al);
                EVector3D line_p1 = line_startp + (line_normal * halfLineWidth_m);
                EVector3D line_p2 = line_startp - (line_normal * halfLineWidth_m);
                returner.Add(interpolatePolyline(new List<EVector3D>() { line_p1, line_p2 }, 1, true, false));
            }
            return returner;
        }

        /// <summary>
        /// Creates collection of vertical lines based on a line and corresponding average of center positions
        ///  The vertical lines are distributed like center positions from input
        /// </summary>
        /// <param name="line_m">Line on which the vertical lines should follow</param>
        /// <param name="widthOfLines_m">Width of the vertical lines</param>
        /// <param name="centerPositions_m">center position of all vertical lines</param>
        /// <returns>Collections of vertical lines</returns>
        public static List<List<EVector3D>> CreatePerpendicularLines(List<EVector3D> line_m, double widthOfLines_m, List<EVector3D> centerPositions_m)
        {
            List<double> dal = calculateDal(line_m);
            List<EVector3D> normallist = CalculateNormalList(line_m);

            double halfLineWidth_m = widthOfLines_m * 0.5;
            List<List<EVector3D>> returner = new List<List<EVector3D>>();
            List<double> dalAvg = calculateDal(centerPositions_m);
            for (int i = 0; i < centerPositions_m.Count; i++)
            {
                EVector3D line_startp = centerPositions_m[i];
                // The normal is looked up at the centre's station along the centre-point polyline,
                // and interpolated on the base line's stations.
                EVector3D line_normal = PointAlongLine(normallist, dal, dalAvg[i]);
                EVector3D line_p1 = line_startp + (line_normal * halfLineWidth_m);
                EVector3D line_p2 = line_startp - (line_normal * halfLineWidth_m);
                returner.Add(interpolatePolyline(new List<EVector3D>() { line_p1, line_p2 }, 1, true, false));
            }
            return returner;
        }

        /// <summary>
        /// This funcion is multirun ransac. It estimates the normal plane vector for each point in v by using RANSAC (Random sample and consensus). 
        /// This function uses multiple RANSAC iterations by rejecting inliers of previous inlier estimates.
        /// This technique is usually used to find multiple planes in a point cloud. The function can however also be interpreted as: 
        /// Split all data into n/numberOfNormals number of parts. For each of these clusters,
        /// find the most probable normal vector for that section. 
        /// In total, numberOfNormals containing info about most probable normal vector directions in point cloud will be returned.
        /// This function is best used when the order of the points in v is ordered along a polyline-like feature.
        /// </summary>
        public static List<EVector3D> calculateBestnNormalPlaneVectorsRansac(List<EVector3D> v, int numberOfNormals, bool useFilterPoles = true, double res = 4, int sampleNumber = 2000000)
        {
            // The direction histogram is sized from res. res 4 gives 1440 spherical by 720 polar
            // bins.
            int resolution_spherical_angle = (int)(res * 360);
            int resolution_polar_angle = (int)(res * 180);
            int numberOfIterations = sampleNumber;
            int[,] angleMatrix = getAngleMatrix(v, resolution_spherical_angle, resolution_polar_angle, numberOfIterations);

            int maxval = 0;
            int maxi = 0;
            int maxj = 0;
            for (int i = 0; i < resolution_spherical_angle; i++)
            {
                for (int j = 0; j < resolution_polar_angle; j++)
                {
                    if (angleMatrix[i, j] > maxval)
                    {
                        maxval = angleMatrix[i, j];
                        maxi = i;
                        maxj = j;
                    }
                }
            }

            List<int> maxis = new List<int>();
            maxis.Add(maxi);
            List<int> maxjs = new List<int>();
            maxjs.Add(maxj);

            // Each chosen bin is zeroed so that later passes pick a different direction.
            angleMatrix[maxi, maxj] = 0;

            for (int nd = 0; nd < numberOfNormals - 1; nd++)
            {
                if (useFilterPoles)
                {
                    for (int i = 0; i < resolution_spherical_angle; i++)
                    {
                        for (int j = 0; j < resolution_polar_angle; j++)
                        {
                            // Near the low and high polar bin indices, whole polar bands are
                            // cleared for every spherical index, so directions close to the poles
                            // are not picked again.
                            if (maxj > resolution_polar_angle - 10 || maxj < 10)
                            {
                                if (Math.Abs(j - maxj) < 10)
                                {
                                    angleMatrix[i, j] = 0;
                                }
                            }

                            // With the filter on, a window of ±14 bins around the last pick is
                            // cleared. With it off, only the single picked bin is removed, and a
                            // neighbouring bin may be chosen next.
                            if (Math.Abs(i - maxi) < 15 && Math.Abs(j - maxj) < 15)
                            {
                                angleMatrix[i, j] = 0;
                            }
                        }
                    }
                }

                // Only bins with a count above zero can be picked. If every bin is zero, the
                // previous maxi and maxj are reused.
                maxval = 0;

                for (int i = 0; i < resolution_spherical_angle; i++)
                {
                    for (int j = 0; j < resolution_polar_angle; j++)
                    {
                        if (angleMatrix[i, j] > maxval)
                        {
                            maxval = angleMatrix[i, j];
                            maxi = i;
                            maxj = j;
                        }
                    }
                }

                maxis.Add(maxi);
                maxjs.Add(maxj);

                angleMatrix[maxi, maxj] = 0;
            }

            // The normals are rebuilt from the chosen bin indices, in the order they were picked.
            double[,] normals = getNormalVectorsFromIndex(v, resolution_spherical_angle, resolution_polar_angle,
                numberOfIterations, maxis, maxjs);

            List<EVector3D> retval = new List<EVector3D>();
            for (int nd = 0; nd < maxis.Count; nd++)
            {
                retval.Add(new EVector3D(normals[0, nd], normals[1, nd], normals[2, nd]));
            }
            return retval;
        }

    }
}
