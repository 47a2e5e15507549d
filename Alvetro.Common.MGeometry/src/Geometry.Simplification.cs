/*
 * Helpers for sequences of 3D and 2D points: fitting a plane to a point cloud, an even-odd
 * point-in-polygon test in XY, several polyline simplifiers with a checker, XY normals along a
 * chain, sortedness tests, interpolation of numbers, angles, times and coordinate arrays, spike
 * smoothing, shuffling, and text export of points and bounding boxes. The plane fit samples random
 * triangles with pickRandomSet, aligns their normals using kmeans, trims outliers, then averages
 * what remains. The greedy simplifiers share skipNullAndEqual, which skips nulls and repeated
 * points, and AllPointsInsidePipe, which tests one candidate segment. checkSimplify uses
 * pointTouch to confirm that a simplified line still passes within the error of every original
 * point.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;

namespace Alvetro.Common.MGeometry
{
    public static partial class Geometry
    {
        /// <summary>
        /// Algorithm specialized for normal-like vector calculation - used for two-sided planes.
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public static EPlane calculateBestFitPlane(List<EVector3D> v)
        {
            // Estimates a plane from triangles sampled out of the points, and returns null for
            // null input or when no sampled triple forms a proper triangle.
            if (v == null) return null;
            List<EVector3D> normals = new List<EVector3D>(v.Count);
            List<EVector3D> centers = new List<EVector3D>(v.Count);
            // normals and centers are filled in parallel, so index i in both lists describes the
            // same sampled triangle.
            pickRandomSet(v, normals, centers);

            if (normals.Count == 0)
            {
                //failed, degradate
                return null;
            }
            // Only best[0] is used below, as the reference direction for orienting the sampled
            // normals.
            var best = kmeans(normals, 2);    // 2 clusters top (for two sides of plane)

            // Flipping each normal with a negative dot product against best[0] puts all of them on
            // one side, so opposite windings add up instead of cancelling in the sum ret. Scale
            // changes the vectors in place, and these same objects go into norms next.
            for (int i = 0; i < normals.Count; i++)
                if (normals[i].dot(best[0]) < 0) normals[i].Scale(-1.0);


            int n = normals.Count;
            EVector3D ret = new EVector3D();
            // Each Norm pairs a normal with its triangle's center, so a dropped normal also
            // removes its center from the final average.
            List<Norm> norms = new List<Norm>(normals.Count);
            for (int i = 0; i < n; i++)
            {
                norms.Add(new Norm(normals[i], centers[i]));
                ret.Add(normals[i]);
            }

            // m is the mean of the aligned unit normals and serves as the reference for judging
            // fit in each trimming round.
            EVector3D m = ret / n;
            // we will drop in several rounds least-well-fitting normals
            // and recalculate norm and center until good-fit test is passed
            NormComparer cmp = new NormComparer();
            int percentile = 5;
            // Each round keeps 95% of n, rounded down, e.g. 1000, then 950, then 902, then 856.
            // Rounds stop once fewer than 100 would remain, so 105 or fewer normals (105 gives 99)
            // are never trimmed.
            for (int it = 0; it < 31; it++) //max 30 rounds to not loose all points!
            {
                int newn = (100 - percentile) * n / 100;

                if (newn < 100)
                {
                    //too few, fail
                    break;
                }

                // Distances are recomputed against the current mean because m moves after every
                // round.
                for (int i = 0; i < n; i++) norms[i].squaredd = norms[i].normal.SquaredDistance(m);
                // Only the first n entries are sorted, since entries past n were dropped in
                // earlier rounds and must stay out.
                norms.Sort(0, n, cmp);
                // The entries the comparer places at positions newn..n-1 are subtracted from ret.
                // ret then stays equal to the sum of the kept normals without summing them again.
                for (int i = newn; i < n; i++)
                {
                    ret.Sub(norms[i].normal);
                }
                n = newn;
                m = ret / (double)n;
            }


            // ret is reused to sum the centers of the normals that survived trimming, and the
            // plane is built from their mean together with m.
            ret = new EVector3D();
            for (int i = 0; i < n; i++)
            {
                ret.Add(norms[i].center);
            }
            return new EPlane(ret / (double)n, m);

        }
        /// <summary>
        /// Rejects triangles with coincident vertices or with any interior angle under 10. The
        /// angles are treated as degrees, because the third one is taken as 180 minus the other
        /// two. Example: angles 30 and 145 leave 5 for the third, so the result is false.
        /// </summary>
        public static bool isProperTriangle(EVector3D a, EVector3D b, EVector3D c)
        {
            if (a.equalTo(b)) return false;
            if (a.equalTo(c)) return false;
            if (b.equalTo(c)) return false;
            double stdangle = 10;
            double ang = (b - a).Angle(c - a);
            if (ang < stdangle) return false;
            double ang2 = (a - b).Angle(c - b);
            if (ang2 < stdangle) return false;
            if (180 - ang - ang2 < stdangle) return false;
            return true;
        }
        /// <summary>
        /// Makes v.Count attempts to draw random index triples and keeps only proper triangles. The
        /// fixed seed makes repeated calls on the same list draw the same triples, so
        /// calculateBestFitPlane is repeatable. A triple that repeats an index is rejected by
        /// isProperTriangle.
        /// </summary>
        private static void pickRandomSet(List<EVector3D> v, List<EVector3D> normals, List<EVector3D> centers)
        {
            Random r = new Random(123456);
            for (int i = 0; i < v.Count; i++)
            {
                // The upper bound of Random.Next is exclusive, so v.Count lets every point of v
                // be picked; with fewer than 3 distinct points no proper triangle can form and
                // normals stays empty.
                int ri1 = r.Next(0, v.Count);
                int ri2 = r.Next(0, v.Count);
                int ri3 = r.Next(0, v.Count);

                EVector3D p1 = v[ri1];
                EVector3D p2 = v[ri2];
                EVector3D p3 = v[ri3];
                if (isProperTriangle(p1, p2, p3))
                {
                    // The normal's orientation follows the order of the drawn vertices, which is
                    // why the caller re-orients all normals afterwards.
                    EVector3D normref = ((p2 - p1).cross(p3 - p1)).normalize();
                    normals.Add(normref);
                    // The center is the centroid of the three picked points.
                    centers.Add((v[ri1] + v[ri2] + v[ri3]) / 3.0);
                }
            }
        }

        /// <summary>
        /// Even-odd test in XY, with z ignored: it counts the polygon edges crossed by a ray from
        /// (x,y) toward +x, and an odd count means inside. For the square (0,0),(1,0),(1,1),(0,1)
        /// and the point (0.5,0.5), only the edge at x=1 is crossed, so the result is true. An
        /// empty list gives false.
        /// </summary>
        public static bool pointInside(double x, double y, List<EVector3D> points)
        {
            int c = 0; int i, j;
            for (i = 0; i < points.Count; i++)
            {
                // For i=0, j wraps to the last vertex, so the closing edge is tested as well.
                j = i - 1; if (j < 0) j += points.Count;
                double x1, x2, y1, y2;
                // The endpoints are ordered by y so that the half-open test below treats every
                // edge the same way, whatever its direction.
                if (points[j].y < points[i].y)
                {
                    x1 = points[j].x; y1 = points[j].y;
                    x2 = points[i].x; y2 = points[i].y;
                }
                else
                {
                    x1 = points[i].x; y1 = points[i].y;
                    x2 = points[j].x; y2 = points[j].y;
                }
                // The half-open range y1 <= y < y2 counts a vertex shared by two edges once. y1 !=
                // y2 skips horizontal edges and avoids dividing by zero. The edge's x at height y
                // must lie strictly to the right of x.
                if ((y1 != y2) && (y1 <= y) && (y < y2) && ((x2 - x1) * (y - y1) / (y2 - y1) + x1 > x))
                    c++;
            }
            return (c & 1) == 1;
        }

        /// <summary>
        /// Simplify polyline - keep only true edge points.
        /// </summary>
        /// <param name="v"></param>
        /// <param name="maxerror">Maximum error in [m] - edge point will be moved toward line Pb-Pe if fits in this maxerror</param>
        /// <returns>The Douglas-Pecker line</returns>
        public static List<EVector3D> SimplifyPolylineDouglasPeucker(List<EVector3D> v, double maxerror)
        {
            //source vertex, input result edges, result edges
            List<EVector3D> ve = new List<EVector3D>();
            // First() throws on an empty list, and a single point gives that point twice. The
            // endpoints are added around the recursion, because dp_section appends only kept
            // interior points.
            ve.Add(v.First());
            // dp_section handles the left part first, then the split point, then the right part,
            // so ve comes out in source order.
            dp_section(v, ve, 0, v.Count - 1, maxerror);
            ve.Add(v.Last());
            return ve;
        }
        /// <summary>
        /// Finds the interior point between i0 and i1 farthest from the segment v[i0]–v[i1]. If its
        /// squared distance is below maxerror squared the whole stretch is dropped; otherwise the
        /// method splits there and recurses.
        /// </summary>
        private static void dp_section(List<EVector3D> v, List<EVector3D> vnew, int i0, int i1, double maxerror)
        {
            // With no index between i0 and i1 there is nothing to keep or drop.
            if (i1 - i0 <= 1) return;
            EVector3D pb = v[i0];
            EVector3D pe = v[i1];
            //a vector from beginning to end
            EVector3D pbe = pe - pb;
            int idx = -1;
            double max_distance = 0;
            int start_i = i0 + 1;
            int end_i = i1 - 1;
            // When both ends coincide there is no direction to measure against, so plain distance
            // to that point is used.
            if (pbe.isZero())
            {  //if pb == pe then simple distance
                for (int i = start_i; i <= end_i; i++)
                {
                    EVector3D pp = v[i];
                    double d = pb.SquaredDistance(pp);
                    if (d > max_distance) { max_distance = d; idx = i; }
                }
            }
            else
            {
                // The value returned by normalize is used as the length of pb→pe. From here pbe is
                // a unit vector, so dot below is the projection along the segment.
                double pbe_lenght = pbe.normalize(1.0);
                //check how far points are from the line
                for (int i = start_i; i <= end_i; i++)
                {
                    EVector3D pp = v[i];
                    //first check onto what side is the point
                    double dot = pbe.dot(pp - pb);
                    double d = 0;
                    // A point projecting before pb or beyond pe is measured to the nearer
                    // endpoint, so the distance is to the segment rather than to the infinite
                    // line.
                    if (dot < 0) d = pb.SquaredDistance(pp);
                    else if (dot > pbe_lenght) d = pe.SquaredDistance(pp);
                    else
                    {
                        //perpendicular from line to a point
                        d = (pp - pb).cross(pbe).normalize().cross(pbe).dot(pp - pb);
                        //simple distance of perpendicular
                        d = Math.Abs(d);
                        //to approximately compensate square
                        d *= d;
                    }
                    //take point with maximum value
                    if (d > max_distance) { max_distance = d; idx = i; }
                }
            }
            //if all are under maxerror
            if (max_distance < maxerror * maxerror) return;
            //now continue with sub-partitions
            dp_section(v, vnew, i0, idx, maxerror);
            // The split point is appended between the two recursions. Both halves share idx as an
            // endpoint, and endpoints are never appended by dp_section, so it appears once.
            vnew.Add(v[idx]);
            dp_section(v, vnew, idx, i1, maxerror);
        }
        /// <summary>
        /// Tells whether every non-null point strictly between i0 and i3 lies within maxr of the
        /// segment i0–i3. The tolerance extends maxr along the axis past both ends. Example: with
        /// maxr 0.5 and ends (0,0,0),(10,0,0), the point (5,0.4,0) passes (0.16 &lt;= 0.25), while
        /// (-0.6,0,0) fails because its projection is -0.6.
        /// </summary>
        private static bool AllPointsInsidePipe(double maxr, List<EVector3D> vSource, int i0, int i3)
        {
            double range2 = maxr * maxr;
            // When the ends are closer than maxr their direction is unreliable, so each interior
            // point must instead lie within maxr of both ends.
            if (vSource[i0].SquaredDistance(vSource[i3]) < range2)
            {  //if start and end are already closer than desired maximum error in pipe radius
                for (int j = i0 + 1; j < i3; j++)
                {
                    if (vSource[j] != null)
                    {  //any point inside has to be closer than desired maximum error in pipe radius 
                        if (vSource[j].SquaredDistance(vSource[i0]) > range2) return false;
                        if (vSource[j].SquaredDistance(vSource[i3]) > range2) return false;
                    }
                }
                return true;
            }
            EVector3D a = vSource[i3] - vSource[i0];
            a.normalize(1.0);
            // ForkIterator is built from the interior index range. Each index it yields is
            // checked, and the result depends only on whether any check fails.
            ForkIterator fiter = new ForkIterator(i0 + 1, i3 - 1);
            int i = 0;
            while (fiter.next(ref i))
                if (vSource[i] != null)
                {
                    //check first - all have to be closer than pipe radius from line (beg,end)
                    if (vSource[i].SquaredDistanceToLine(vSource[i0], a) > range2) return false;
                    // These two tests reject points that lie close to the infinite line but more
                    // than maxr before the start or beyond the end.
                    if (a.dot(vSource[i] - vSource[i0]) < -maxr) return false;
                    if (a.dot(vSource[i] - vSource[i3]) > maxr) return false;
                }
            //all pts are closer to line then 'maxerror'
            return true;
        }

        /// <summary>
        /// Simplify polyline or chain of points (with nullptrs as a cut) - keep only true edge points.
        /// </summary>
        /// <param name="vSource"></param>
        /// <param name="dRadius">[m] maximum error radius of pipe in which all points will lie</param>
        /// <returns></returns>
        public static List<EVector3D> SimplifyPolyline(List<EVector3D> vSource, double dRadius)
        {
            // Null input gives null; otherwise the whole list is simplified without colors.
            if (vSource == null) return null;
            return SimplifyPolyline(vSource, dRadius, 0, vSource.Count - 1);
        }
        public static List<EVector3D> SimplifyPolylineImproved(List<EVector3D> vSource, double dRadius)
        {
            if (vSource == null) return null;
            List<int> dummyint = null;
            // No colors are passed, so dummyint only satisfies the ref parameter and stays null.
            return SimplifyPolylineImproved(vSource, dRadius, 0, vSource.Count - 1, null, ref dummyint);
        }
        /// <summary>
        /// Simplifies only iFirst..iLast without colors, and hands a local null list to the ref
        /// parameter.
        /// </summary>
        public static List<EVector3D> SimplifyPolyline(List<EVector3D> vSource, double dRadius, int iFirst, int iLast)
        {
            List<int> dummyint = null;
            return SimplifyPolyline(vSource, dRadius, iFirst, iLast, null, ref dummyint);
        }
        /// <summary>
        /// Greedily simplifies iFirst..iLast. From the current kept point it looks for a far index
        /// whose pipe of radius dRadius holds every non-null point in between, keeps that index and
        /// continues from it. When aColors is given, vSimpleColors receives the color of each
        /// output point, in the same order.
        /// </summary>
        public static List<EVector3D> SimplifyPolyline(List<EVector3D> vSource, double dRadius,
                    int iFirst, int iLast, int[] aColors, ref List<int> vSimpleColors)
        {
            if (vSource == null) return null;
            // Only these two bounds are checked; if iLast < iFirst the result is an empty list.
            if (iFirst < 0) throw new Exception("simplifypolyline error 5 (iFirst>=0)");
            if (iLast >= vSource.Count) throw new Exception("simplifypolyline error 4 (iLast<vSource.Count)");
            List<EVector3D> t = new List<EVector3D>();
            if (aColors != null)
            {
                if (aColors.Length != vSource.Count) throw new Exception("simplifypolyline error 3 (aColors.Length==vSource.Count)");
                // vSimpleColors is replaced by a new list, and anything the caller passed in is
                // discarded.
                vSimpleColors = new List<int>();
            }
            // The count test looks at the whole list, not the range. For a zero radius or at most
            // two points, every non-null point in the range is output, including repeats.
            if ((dRadius == 0) || (vSource.Count <= 2))
            {  //copy the sequence - without change
                for (int i = iFirst; i <= iLast; i++)
                    if (vSource[i] != null)
                    {
                        t.Add(new EVector3D(vSource[i]));
                        if (aColors != null) vSimpleColors.Add(aColors[i]);
                    }
                return t;
            }
            int i0 = iFirst; ;
            while (true)
            {
                // Nulls and points equal to the last output point are skipped before i0 is kept,
                // so no two consecutive output points are equal.
                skipNullAndEqual(vSource, ref i0, t);
                // A range that ends in nulls or repeats finishes here.
                if (i0 > iLast) break; ;
                t.Add(new EVector3D(vSource[i0]));
                if (aColors != null) vSimpleColors.Add(aColors[i0]);
                if (i0 == iLast) break;
                // The search starts with the far end of the range and then halves toward i0. For
                // i0=0 and iLast=10 it tries 10, 5, then 2. The first end that passes is taken,
                // and a longer end past a failed one is never retried.
                int i3 = iLast;
                bool bFound = false;
                do
                {
                    if (AllPointsInsidePipe(dRadius, vSource, i0, i3))
                    {
                        i0 = i3;
                        bFound = true;
                        break;
                    }
                    i3 = ((i3 - i0) / 2) + i0; //mid index
                } while (i3 != i0);
                if (bFound) continue;
                // If every tried end failed, i3 has come back to i0, so the very next index is
                // kept.
                i0 = i3 + 1;
            }
            // Checks that colors and points stayed one-to-one.
            if (aColors != null)
            {
                if (vSimpleColors == null) throw new Exception("simplifypolyline error 2 (vSimpleColors!=null)");
                if (t.Count != vSimpleColors.Count) throw new Exception("simplifypolyline error 1 (t.Count=" + t.Count.ToString() +
                                                                         " vSimpleColors.Count=" + vSimpleColors.Count.ToString());
            }
            return t;
        }
        /// <summary>
        /// Uses the same greedy search, but it grows a passing end step by step and then picks the
        /// next kept point with a straight-line test in XY instead of taking the end directly.
        /// </summary>
        public static List<EVector3D> SimplifyPolylineImproved(List<EVector3D> vSource, double dRadius,
                    int iFirst, int iLast, int[] aColors, ref List<int> vSimpleColors)
        {
            if (vSource == null) return null;
            if (iFirst < 0) throw new Exception("simplifypolyline error 5 (iFirst>=0)");
            if (iLast >= vSource.Count) throw new Exception("simplifypolyline error 4 (iLast<vSource.Count)");
            List<EVector3D> t = new List<EVector3D>();
            if (aColors != null)
            {
                if (aColors.Length != vSource.Count) throw new Exception("simplifypolyline error 3 (aColors.Length==vSource.Count)");
                vSimpleColors = new List<int>();
            }
            if ((dRadius == 0) || (vSource.Count <= 2))
            {  //copy the sequence - without change
                for (int i = iFirst; i <= iLast; i++)
                    if (vSource[i] != null)
                    {
                        t.Add(new EVector3D(vSource[i]));
                        if (aColors != null) vSimpleColors.Add(aColors[i]);
                    }
                return t;
            }
            int i0 = iFirst; ;
            while (true)
            {
                skipNullAndEqual(vSource, ref i0, t);
                if (i0 > iLast) break; ;
                t.Add(new EVector3D(vSource[i0]));
                if (aColors != null) vSimpleColors.Add(aColors[i0]);
                if (i0 == iLast) break;
                int i3 = iLast;
                bool bFound = false;
                do
                {
                    if (AllPointsInsidePipe(dRadius, vSource, i0, i3))
                    {
                        // This leaves i3 at the first index whose pipe fails, or at iLast.
                        while (AllPointsInsidePipe(dRadius, vSource, i0, i3) && i3 < iLast)
                        {
                            i3++;
                        }
                        // avg is the mean of the non-null points from i0 to i3-1. vSource[i0] is
                        // non-null after skipNullAndEqual, so avgweights is at least 1.
                        EVector3D avg = new EVector3D();
                        int avgweights = 0;
                        for (int i = i0; i < i3; i++)
                        {
                            if (vSource[i] == null) continue;
                            avg += vSource[i]; avgweights++;
                        }
                        avg /= avgweights;
                        double y0 = vSource[i0].y;
                        double y1 = avg.y;
                        double x0 = vSource[i0].x;
                        double x1 = avg.x;

                        // yanka, xanka and gama are the coefficients a, b, c of the XY line a·x +
                        // b·y + c = 0 through vSource[i0] and avg. Substituting (x0,y0) gives x0y0
                        // − x0y1 + x1y0 − x0y0 + x0y1 − x1y0 = 0. z plays no part.
                        double yanka = (y0 - y1);
                        double xanka = (x1 - x0);
                        double gama = (x0 * y1 - x1 * y0);

                        // Scanning down from i3, the first non-null point within dRadius/20 of
                        // that line (0.05 for a radius of 1) becomes the next kept point. If no
                        // point qualifies, i3 is used.
                        int iminimum = i3;
                        for (int i = i3; i > i0; i--)
                        {
                            if (vSource[i] != null && Math.Abs(yanka * vSource[i].x + xanka * vSource[i].y + gama) / Math.Sqrt(Math.Pow(yanka, 2) + Math.Pow(xanka, 2)) <= dRadius / 20)
                            {
                                iminimum = i;
                                break;
                            }
                        }
                        i0 = iminimum;
                        bFound = true;
                        break;
                    }
                    i3 = ((i3 - i0) / 2) + i0; //mid index
                } while (i3 != i0);
                if (bFound) continue;
                i0 = i3 + 1;
            }
            if (aColors != null)
            {
                if (vSimpleColors == null) throw new Exception("simplifypolyline error 2 (vSimpleColors!=null)");
                if (t.Count != vSimpleColors.Count) throw new Exception("simplifypolyline error 1 (t.Count=" + t.Count.ToString() +
                                                                         " vSimpleColors.Count=" + vSimpleColors.Count.ToString());
            }
            return t;
        }
        /// <summary>
        /// Moves i0 past nulls and past points equalTo the last point already in t, and leaves t
        /// unchanged. It stops at vSource.Count rather than at a caller's range end, so each caller
        /// compares i0 with its own last index.
        /// </summary>
        private static void skipNullAndEqual(List<EVector3D> vSource, ref int i0, List<EVector3D> t)
        {
            while (true)
                if (i0 < vSource.Count) // there are some left - skip equal and nulls
                    if (vSource[i0] == null) ++i0; //remove them as well
                    else if (t.Count > 0)
                    {
                        if (vSource[i0].equalTo(t[t.Count - 1])) { ++i0; continue; }
                        return;
                    }
                    else return;
                else return;
        }
        /// <summary>
        /// The 2D variant compares with == where the 3D one calls equalTo.
        /// </summary>
        private static void skipNullAndEqual(IList<EVector2D> vSource, ref int i0, List<EVector2D> t)
        {
            while (true)
            {
                if (i0 < vSource.Count) // there are some left - skip equal and nulls
                {
                    if (vSource[i0] == null) ++i0; //remove them as well
                    else if (t.Count > 0)
                    {
                        if (vSource[i0] == t[t.Count - 1]) { ++i0; continue; }
                        return;
                    }
                    else return;
                }
                else return;
            }
        }

        /// <summary>
        /// Returns true only if the simplified line starts at originalLine[i0], ends at
        /// originalLine[i1], has no two consecutive equalTo points, and passes within maxerror plus
        /// 1% of every original point in i0..i1. The touch check runs only when the earlier checks
        /// passed. Debugger breaks happen only when a debugger is attached.
        /// </summary>
        public static bool checkSimplify(List<EVector3D> originalLine, List<EVector3D> simpleLine, double maxerror, int i0, int i1)
        {
            bool bOk = true;
            if (!originalLine[i0].equalTo(simpleLine[0])) bOk = false;
            if (!originalLine[i1].equalTo(simpleLine[simpleLine.Count - 1])) bOk = false;
            //no two consecutive points may be equal
            for (int i = 1; i < simpleLine.Count; i++)
            {
                if (simpleLine[i - 1].equalTo(simpleLine[i]))
                {
                    if (Debugger.IsAttached) Debugger.Break();
                    bOk = false;
                    break;
                }
            }
            if (bOk)
            {  //every original point has to touch the simplified line
                for (int i = i0; i <= i1; i++)
                {
                    // The 1% slack absorbs rounding differences between the simplifier's distance
                    // math and pointTouch's.
                    if (!pointTouch(originalLine[i], simpleLine, maxerror * 1.01))
                    {
                        if (Debugger.IsAttached) Debugger.Break();
                        bOk = false;
                        break;
                    }
                }
            }
            if (!bOk)
            {
                if (Debugger.IsAttached) Debugger.Break();
                return false;
            }
            return true;
        }
        /// <summary>
        /// True when p lies within maxr of the first vertex, or inside the pipe around some
        /// segment. That means within maxr of the segment's line, with a projection no more than
        /// maxr before pb or beyond pe. Later vertices need no separate test, because each pipe
        /// reaches maxr past both ends. An empty line gives false, and zero-length segments are
        /// skipped.
        /// </summary>
        public static bool pointTouch(EVector3D p, List<EVector3D> simple, double maxr)
        {
            if (simple.Count == 0) return false;
            if (simple[0].Distance(p) < maxr) return true;
            for (int i = 1; i < simple.Count; i++)
            {
                EVector3D pb = simple[i - 1];
                EVector3D pe = simple[i];
                if (pb.equalTo(pe)) continue;
                EVector3D a = pe - pb;
                a.normalize(1.0);
                if (p.SquaredDistanceToLine(pb, a) > maxr * maxr) continue;
                if (a.dot(p - pe) > maxr) continue;
                if (a.dot(p - pb) < -maxr) continue;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes a header line and then one "x y z" line per vertex with ten decimals. The
        /// invariant culture keeps the decimal separator a dot in every locale. An existing file at
        /// fn is overwritten.
        /// </summary>
        public static void saveAsDigitizedLine(IEnumerable<EVector3D> v, String fn)
        {
            CultureInfo ci = CultureInfo.InvariantCulture;
            StreamWriter file = new StreamWriter(fn);
            file.WriteLine("#unit=m");
            foreach (var vertex in v)
            {
                string sx = vertex.x.ToString("F10", ci);
                string sy = vertex.y.ToString("F10", ci);
                string sz = vertex.z.ToString("F10", ci);
                file.WriteLine(sx + " " + sy + " " + sz);
            }
            file.Close();
        }
        public static void saveBoundingBoxAsDigitizedLine(EBoundingBox bb, string fn, double resolution_m)
        {
            // The 17-point sequence starts and ends at corner 0 and visits each of the eight
            // corners at least twice, so the whole box can be written as one line. The sequence
            // goes through scale with resolution_m before it is written.
            EVector3D[] bb_corners = bb.GetCorners();
            saveAsDigitizedLine(scale(
                new List<EVector3D> {
                  bb_corners[0], bb_corners[1], bb_corners[4], bb_corners[5],
                  bb_corners[1], bb_corners[2], bb_corners[5], bb_corners[6],
                  bb_corners[2], bb_corners[3], bb_corners[6], bb_corners[7],
                  bb_corners[3], bb_corners[0], bb_corners[7], bb_corners[4],
                  bb_corners[0]
                },
                resolution_m), fn);
        }
        /// <summary>
        /// Each tile is turned into a box with fromTile at tilesize_cm and written to a fixed
        /// directory with a resolution of 0.01.
        /// </summary>
        public static void saveTilesAsDigitizedLines(IEnumerable<int[]> tiles, int tilesize_cm)
        {
            saveBoundingBoxesAsDigitizedLines(tiles.Select(k => EBoundingBox.fromTile(k, tilesize_cm, 0.0)), @"c:\temp", resolution_m: 0.01);
        }
        /// <summary>
        /// Files are named bb0.dig, bb1.dig and so on, in enumeration order, and joined to dir with
        /// a backslash, so dir should not end with one.
        /// </summary>
        public static void saveBoundingBoxesAsDigitizedLines(IEnumerable<EBoundingBox> vbb, string dir, double resolution_m)
        {
            int i = 0;
            foreach (var bb in vbb)
            {
                saveBoundingBoxAsDigitizedLine(bb, dir + "\\bb" + i.ToString() + ".dig", resolution_m);
                i++;
            }
        }

        /// <summary>
        /// The 2D counterpart covers the whole list without colors, using the same copy path for a
        /// zero error or at most two points, and the same halving search.
        /// </summary>
        public static List<EVector2D> SimplifyPolyline(IList<EVector2D> vSource, double maxError)
        {
            if (vSource == null) return null;
            List<EVector2D> t = new List<EVector2D>();
            int i0 = 0, i1 = vSource.Count - 1;
            if ((maxError == 0) || (vSource.Count <= 2))
            {  //copy the sequence - without change
                for (int j = 0; j < vSource.Count; j++)
                    if (vSource[j] != null) t.Add(new EVector2D(vSource[j]));
                return t;
            }
            int i = i0; ;
            while (true)
            {
                skipNullAndEqual(vSource, ref i, t);
                if (i > i1) break; ;
                t.Add(new EVector2D(vSource[i]));
                if (i == i1) break;
                int i3 = i1;
                bool bFound = false;
                do
                {
                    if (AllPointsInsidePipe(maxError, vSource, i, i3))
                    {
                        i = i3;
                        bFound = true;
                        break;
                    }
                    i3 = ((i3 - i) / 2) + i; //mid index
                } while (i3 != i);
                if (bFound) continue;
                i = i3 + 1;
            }
            return t;
        }
        /// <summary>
        /// Performs the same pipe test as the 3D version, but walks the interior indices in plain
        /// order.
        /// </summary>
        private static bool AllPointsInsidePipe(double maxr, IList<EVector2D> vSource, int i0, int i3)
        {
            double range2 = maxr * maxr;
            if (vSource[i0].SquaredDistance(vSource[i3]) < range2)
            {  //if start and end are already closer than desired maximum error in pipe radius
                for (int i = i0 + 1; i < i3; i++)
                {
                    if (vSource[i] != null)
                    {  //any point inside has to be closer than desired maximum error in pipe radius 
                        if (vSource[i].SquaredDistance(vSource[i0]) > range2) return false;
                        if (vSource[i].SquaredDistance(vSource[i3]) > range2) return false;
                    }
                }
                return true;
            }
            EVector2D a = vSource[i3] - vSource[i0];
            a.normalize(1.0);
            for (int i = i0 + 1; i < i3; i++)
                if (vSource[i] != null)
                {
                    //check first - all have to be closer than pipe radius from line (beg,end)
                    if (vSource[i].SquaredDistanceToLine(vSource[i0], a) > range2) return false;
                    if (a.dot(vSource[i] - vSource[i0]) < -maxr) return false;
                    if (a.dot(vSource[i] - vSource[i3]) > maxr) return false;
                }
            //all pts are closer to line then 'maxerror'
            return true;
        }


        /// <summary>
        /// Calculate smooth-normals for sequence of points.
        /// For each point the normal is calculated in the XY plane from the directions
        /// to the nearest previous and the nearest next non-null point that differs from it.
        /// </summary>
        /// <param name="v">Point sequence</param>
        /// <returns>Vector of smooth normals for input points, same size as in input</returns>
        public static List<EVector3D> CalculateNormalList(List<EVector3D> v)
        {
            if (v == null) return null;
            return CalculateNormalList(v, null, 0, v.Count - 1);
        }
        /// <summary>
        /// Fills vNormals[i] for each non-null point in iBeg..iEnd, clamping the range to the list.
        /// Entries of null points are left as they were, which is a zero vector when the list is
        /// created here. A supplied vNormals must reach index iEnd.
        /// </summary>
        public static List<EVector3D> CalculateNormalList(List<EVector3D> vSource, List<EVector3D> vNormals,
                          int iBeg, int iEnd)
        {
            if (vNormals == null)
            {
                vNormals = new List<EVector3D>(vSource.Count);
                for (int i = 0; i < vSource.Count; i++)
                    vNormals.Add(new EVector3D());
            }
            // i1 is scratch storage reused for both neighbor directions.
            EVector2D i1 = new EVector2D();
            if (iBeg < 0) iBeg = 0;
            if (iEnd >= vSource.Count) iEnd = vSource.Count - 1;
            for (int i = iBeg; i <= iEnd; i++)
            {
                EVector2D t = new EVector2D();
                EVector3D v01 = vSource[i];
                if (v01 != null)
                {
                    // The neighbor searches may run outside iBeg..iEnd, so points at the range's
                    // edges still use both neighbors. Nulls and points equal to v01 are skipped,
                    // and at the ends of the list only one direction contributes.
                    int j = i - 1;
                    for (; j >= 0; j--)
                        if ((vSource[j] != null) && (!vSource[j].equalTo(v01)))
                        { // node on line
                            EVector3D s = v01 - vSource[j];
                            i1.x = s.x;
                            i1.y = s.y;
                            i1.normalize(1.0);
                            t = t + i1;
                            break;
                        }
                    j = i + 1;
                    for (; j < vSource.Count; j++)
                        if ((vSource[j] != null) && (!vSource[j].equalTo(v01)))
                        {
                            EVector3D s = vSource[j] - v01;
                            i1.x = s.x;
                            i1.y = s.y;
                            i1.normalize(1.0);
                            t = t + i1;
                            break;
                        }
                    // The sum of the incoming and outgoing unit directions follows the bisector of
                    // the turn. After normalizing, hat() and negation produce the stored vector,
                    // with z set to 0.
                    t.normalize(1.0);
                    t = t.hat();
                    vNormals[i].@set(-t.x, -t.y, 0.0);
                }
            }
            return vNormals;
        }
        /// <summary>
        /// Null, empty and one-element lists count as sorted. Equal neighbors are allowed in both
        /// directions, so [1,1,2] is increasing and [2,1,1] is decreasing.
        /// </summary>
        public static bool IsSorted(List<double> v, bool bIncreasing)
        {
            if (v == null) return true;
            if (v.Count < 2) return true;
            bool bAllEquals = true;
            for (int i = 1; i < v.Count; i++)
            {
                if (v[0] != v[i]) bAllEquals = false;
                if (bIncreasing)
                {
                    if (v[i] < v[i - 1]) return false;
                }
                else
                {
                    if (v[i] > v[i - 1]) return false;
                }
            }
            return true;
        }
        public static bool IsSorted<T>(IEnumerable<T> list, bool bIncreasing)
        {
            // Elements are compared with Comparer<T>.Default. The sequence is enumerated once, and
            // an empty one counts as sorted.
            Comparison<T> comparison = new Comparison<T>(Comparer<T>.Default.Compare);
            using (IEnumerator<T> enumerator = list.GetEnumerator())
            {
                if (!enumerator.MoveNext())
                {
                    return true;
                }
                T x = enumerator.Current;
                while (enumerator.MoveNext())
                {
                    T y = enumerator.Current;
                    int comp = comparison(x, y);
                    if (bIncreasing)
                    {
                        if (comp > 0) return false;
                    }
                    else
                    {
                        if (comp <= 0) return false;
                    }
                    x = y;
                }
                return true;
            }
        }

        /// <summary>
        /// dTo is first moved within 180 of dFrom, so the interpolation takes the shorter way
        /// round. Example: from 350 to 10 at 0.5, dTo becomes 370 and the blend gives 360. Removing
        /// the overflow leaves 0.
        /// </summary>
        public static double InterpolateAngle(double dFrom_deg, double dTo_deg, double dFraction, bool bTruncateResult = true)
        {
            while ((dTo_deg - dFrom_deg) > 180.0) dTo_deg -= 360.0;
            while ((dTo_deg - dFrom_deg) < -180.0) dTo_deg += 360.0;
            double dAngleDeviation = (dTo_deg - dFrom_deg) * dFraction + dFrom_deg;
            // Subtracting the nearest multiple of 360 brings the value into [-180, 180].
            // Math.Round rounds halves to even, so 180 stays 180 and 540 becomes -180.
            double dOverflow = Math.Round(Math.Abs(dAngleDeviation) / 360.0) * 360.0;
            if (dAngleDeviation < 0.0)
                dAngleDeviation += dOverflow;
            else
                dAngleDeviation -= dOverflow;
            // With truncation the result is mapped into [0, 360).
            if (bTruncateResult)
            {
                while (dAngleDeviation >= 360) dAngleDeviation -= 360;
                while (dAngleDeviation < 0.0) dAngleDeviation += 360;
            }
            return dAngleDeviation;
        }
        public static double InterpolateValue(double dFrom, double dTo, double dFraction)
        {
            // A fraction of 0 gives dFrom and 1 gives dTo; values outside [0, 1] extrapolate.
            return dFrom + ((dTo - dFrom) * dFraction);
        }
        public static DateTime InterpolateDateTime(DateTime from, DateTime to, double dFraction)
        {
            // The blend works on ticks, and the cast to long drops any fraction of a tick. The new
            // DateTime has Unspecified kind, whatever the inputs were.
            return new DateTime((long)(from.Ticks + ((to.Ticks - from.Ticks) * dFraction)));
        }

        /// <summary>
        /// Moves points of vPoints in place and returns the indices of the moved points in the
        /// order they were moved; the same index may appear more than once. An xForward of 0 or
        /// less moves nothing.
        /// </summary>
        public static List<int> FixSpikes(List<EVector3D> vPoints, int xForward)
        {
            List<int> set_point_ids = new List<int>();
            int a = -1;
            int b = 0;
            int c = 1;
            int d = -1;
            EVector3D difba = new EVector3D();
            EVector3D difdb = new EVector3D();
            while (b + 1 < vPoints.Count)
            {
                d = -1;
                b++;
                a = b - 1;
                c = b + 1;
                // For each b from 1 up, c walks at most xForward points ahead. d records the first
                // c whose direction from b turns away from a→b.
                for (; (c - b <= xForward) && vPoints.Count > c; c++)
                {
                    difba = vPoints[b] - vPoints[a];
                    difdb = vPoints[c] - vPoints[b];
                    double angle = difdb.Angle(difba);
                    // Angles are in degrees, as in isProperTriangle. If the first c already
                    // continues the a→b direction there is no spike at b, so nothing changes.
                    if (angle < 20)
                    {
                        if (d == -1) break;
                        double novy_bod_x = (vPoints[b].x + vPoints[c].x) / 2;
                        double novy_bod_y = (vPoints[b].y + vPoints[c].y) / 2;
                        double novy_bod_z = (vPoints[b].z + vPoints[c].z) / 2;
                        // When a later c turns back under 20, d is moved to the midpoint of b and
                        // c. Points between d and c are left alone.
                        set_point_ids.Add(d);
                        vPoints[d].set(novy_bod_x, novy_bod_y, novy_bod_z);
                        break;
                    }
                    if (d == -1) d = c;
                }
            }
            return set_point_ids;
        }


        /// <summary>
        /// Shuffle array in place
        /// (standard random number generator is used)
        /// </summary>
        /// <typeparam name="T">Any type</typeparam>
        /// <param name="v">Array or any IList-like type</param>
        public static void shufflePoints<T>(IList<T> v)
        {
            // The Random is unseeded, so the order differs between runs. Each index is swapped
            // with one drawn by r.Next(lastidx).
            Random r = new Random();
            int lastidx = v.Count - 1;
            for (int i = 0; i < v.Count; i++)
            {
                int randomIndex = r.Next(lastidx);
                int currentIndex = i;
                var tempValue = v[currentIndex];
                var randomValue = v[randomIndex];
                v[randomIndex] = tempValue;
                v[currentIndex] = randomValue;
            }
        }

        /// <summary>
        /// Get point interpolated between points with parameter position
        /// </summary>
        /// <param name="vp">array of coordinates (with space for at least 2 double values => 2D</param>
        /// <param name="vt">array of time (double), just as "parameter" going from 0.0 to 1.0</param>
        /// <param name="t">double value from 0.0 to 1.0</param>
        /// <returns></returns>
        public static double[] PointAlongLine(List<double[]> vp, List<double> vt, double t, bool extrapolate)
        {
            // Null or empty input gives null, and a single point returns its own array.
            if (vp == null) return null;
            if (vp.Count == 0) return null;
            if (vp.Count == 1) return vp[0];
            // Without extrapolation, a t outside vt's first or last value returns that endpoint's
            // array itself. vt must be as long as vp.
            if (!extrapolate)
            {
                if (t <= vt[0]) return vp[0];
                if (t >= vt[vt.Count - 1]) return vp[vt.Count - 1];
            }
            int i;
            double f;
            // The overload supplies the segment start i and the fraction f, and each coordinate is
            // blended as v0 + (v1 − v0)·f. Example: v0=2, v1=6, f=0.25 gives 3. The dimension
            // comes from vp[0].Length, so every array needs at least that many values.
            PointAlongLine(vt, t, out i, out f);
            int num_elements = vp[0].Length;
            double[] result = new double[num_elements];
            for (int i1 = 0; i1 < num_elements; i1++)
            {
                double v1 = vp[i + 1][i1];
                double v0 = vp[i][i1];
                result[i1] = (v1 - v0) * f + v0;
            }
            return result;
        }
    }
}
