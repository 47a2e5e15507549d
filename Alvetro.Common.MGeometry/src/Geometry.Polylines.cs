using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Globalization;

namespace Alvetro.Common.MGeometry
{
    /// <summary>
    /// Geometry operations and utilities
    /// </summary>
    public static partial class Geometry
    {
        #region private Geometry Methods
        
        /// <summary>
        /// Moving average over each point and its two neighbours, applied only on the axes selected
        /// in nAxisMask; deselected axes keep the input coordinate.
        /// </summary>
        private static List<EVector3D> doSmooth(List<EVector3D> v, int nAxisMask)
        {
            if ( v == null )
            {
                return null;
            }
            if (v.Count < 3)
            {
                // Fewer than three points cannot be averaged; a new list is returned so the caller
                // never shares the input list.
                List<EVector3D> n = new List<EVector3D>();
                n.AddRange(v);
                return n;
            }
            bool xAxis = (nAxisMask & (int)EAxis.X) != 0;
            bool yAxis = (nAxisMask & (int)EAxis.Y) != 0;
            bool zAxis = (nAxisMask & (int)EAxis.Z) != 0;
            List<EVector3D> av = new List<EVector3D>(v.Count);
            for (int i = 0; i < v.Count; i++)
            {
                // Pre-sized with nulls so the endpoints and the interior can be written by index
                // in any order.
                av.Add(null);
            }
            int first = 0;
            int last = v.Count - 1;
            // A polyline whose first and last points are equal is treated as closed: every point
            // is averaged, wrapping around the ends.
            bool isClosedPolygon = v[first].equalTo(v[last]);
            if (!isClosedPolygon)
            {
                // Open polyline: endpoints have only one neighbour, so they are copied unchanged
                // and the loop runs over the interior only.
                av[first] = v[first];
                av[last] = v[last];
                first++;
                last--;
            }
            EVector3D sumPoint = new EVector3D();
            for (int i = first; i <= last; i++)
            {
                sumPoint.set(0, 0, 0);
                for (int j = i - 1; j <= i + 1; j++)
                {
                    int index = j;
                    if (isClosedPolygon)
                    {
                        // handle modulo indexing
                        if (index < 0)
                        {
                            // The closing point duplicates the first one, so wrapping uses a
                            // period of Count-1. With 5 points (4 distinct), index -1 maps to 3,
                            // the last distinct point before the duplicate.
                            index += v.Count - 1;
                        }
                        if (index >= v.Count)
                        {
                            // Same period of Count-1 at the upper end: with 5 points, index 5 maps
                            // to 1, the point after the duplicated start.
                            index -= v.Count - 1;
                        }
                    }
                    // The input list is read for every neighbour and never written, so each
                    // average uses original values and not already smoothed ones.
                    sumPoint.Add(v[index]);
                }
                EVector3D p = sumPoint / 3;
                if (!xAxis)
                {
                    // Axes outside the mask are restored from the original point.
                    p.x = v[i].x;
                }
                if (!yAxis)
                {
                    p.y = v[i].y;
                }
                if (!zAxis)
                {
                    p.z = v[i].z;
                }
                av[i] = p;
            }
            return av;
        }
        
        #endregion
        #region Geometry Methods


        /// <summary>
        /// Calculates the center and the radius of a best fit circle through a set of 3d points
        /// </summary>
        /// <param name="v">list of points, the altitude (Z) is ignored</param>
        /// <returns>Circle object</returns>
        public static Circle bestFitCircle(List<EVector3D> v)
        {
            return BestCircleFinder.bestFitCircleQ(v);
        }
        /// <summary>
        /// Smooth polyline
        /// </summary>
        /// <param name="v">vector of points forming a 3d polyline</param>
        /// <param name="r">blurring range; 0 will keep the polyline unchanged</param>
        /// <returns>smoothed polyline</returns>
        public static List<EVector3D> smooth(List<EVector3D> v, int r)
        {
            if (v == null) return null;
            // Too few points to smooth; a scaled copy (factor 1) is returned in place of the
            // input.
            if (v.Count < 3) return Geometry.scale(v, 1);
            List<EVector3D> lv = new List<EVector3D>(v.Count);
            // The kernel yields one output point per call, so exactly Count calls give a result as
            // long as the input.
            var sk = new SumKernel(v, r);
            for (int i = 0; i < v.Count; i++)
            {
                EVector3D p = sk.next();
                lv.Add(p);
            }
            return lv;
        }
        /// <summary>
        /// smooths a series of values
        /// </summary>
        /// <param name="v">series</param>
        /// <param name="r">kernel size for blurring; 0 will keep the series values nchanged</param>
        /// <returns>smoothed series</returns>
        public static List<double> smooth(List<double> v, int r)
        {
            // Running box filter: the window spans up to r values on each side and is cut short at
            // both ends, so edge outputs average fewer values. With r = 1 and [3, 6, 9], the
            // output is [4.5, 6, 7.5].
            List<double> vs = new List<double>(v.Count);
            double sum = 0.0;
            int c = 0;
            // w0 trails p by r+1 and a leads p by r. Every value is added once when a reaches it
            // and removed once when w0 reaches it, so each step costs O(1).
            int w0 = -r - r - 1;
            int p = -r;
            int a = 0;
            // The loop runs while the output position p is inside the series, so the result always
            // has v.Count entries.
            while (p < v.Count)
            {
                if (w0 >= 0)
                {
                    sum -= v[w0];
                    // c counts the values actually in the window, which is smaller near the ends;
                    // dividing by it keeps edge averages unbiased.
                    c -= 1;
                }
                if (a < v.Count)
                {
                    sum += v[a];
                    c += 1;
                }
                // For the first r steps p is negative; those steps only fill the window and
                // produce no output.
                if (p >= 0)
                {
                    double s = sum / c;
                    vs.Add(s);
                }
                w0 += 1;
                p += 1;
                a += 1;
            }
            return vs;
        }
        /// <summary>
        /// Interpolates along 3d polyline each d meters
        /// </summary>
        /// <param name="v">points</param>
        /// <param name="distance">target distance</param>
        /// <param name="keepOriginalPoints">true to keep original points (Added)</param>
        /// <param name="horizontal">distance calculated on XY plane</param>
        /// <returns>points along original line at distance d from previous point</returns>
        public static List<EVector3D> interpolatePolyline(List<EVector3D> v, double distance, bool keepOriginalPoints = false, bool horizontal = false)
        {
            if ( keepOriginalPoints )
            {
                return interpolatePolylineKeepOriginalPoints(v, distance, horizontal);
            }
            else
            {
                return interpolatePolylineSkipOriginal(v, distance, horizontal);
            }
        }
        /// <summary>
        /// Emits points that are exactly distance apart, measured as a straight line from the last
        /// emitted point and not along the polyline. Original vertices are kept only when they fall
        /// exactly at that distance.
        /// </summary>
        private static List<EVector3D> interpolatePolylineSkipOriginal(List<EVector3D> v, double distance, bool horizontal)
        {
            if (v == null) return null;
            if (v.Count == 0) return new List<EVector3D>();
            if (v.Count == 1) return new List<EVector3D>(v);
            List<EVector3D> list = new List<EVector3D>();
            // The first input point is always kept and is the anchor for the first distance
            // measurement.
            list.Add(v[0]);
            int i = 1;
            while (true)
            {
                double d = horizontal ? list.Last().horizontalDistance(v[i])
                    : list.Last().Distance(v[i]);
                // The next vertex is still inside the sphere around the last emitted point, so
                // move on to the following vertex. After the last vertex the loop ends and a
                // shorter remainder is dropped.
                if (d < distance)
                {
                    i++;
                    if (i == v.Count) break;
                }
                else if (d > distance)
                {
                    // The segment v[i-1]..v[i] crosses the sphere (or circle, in horizontal mode)
                    // of radius distance around the last emitted point; the crossing becomes the
                    // new point, and i stays the same so one segment can yield several points.
                    EVector3D intersection, p;
                    double param;
                    EVector3D lastOneAdded = list[list.Count - 1];
                    if (horizontal)
                    {
                        EVector3D l_start = new EVector3D(v[i - 1]);
                        EVector3D l_end = new EVector3D(v[i]);
                        EVector3D p_center = new EVector3D(lastOneAdded);
                        // z is flattened only to find the crossing parameter on the XY plane; the
                        // point added afterwards is taken from the 3D segment, so it keeps an
                        // interpolated altitude.
                        l_start.z = 0;
                        l_end.z = 0;
                        p_center.z = 0;
                        if (LineSphereIntersection(l_start, l_end, p_center, distance,
                                out intersection, out param))
                        {
                            // The parameter comes from the flattened segment and is applied to the
                            // 3D segment, so the new point keeps a linear altitude between v[i-1]
                            // and v[i].
                            p = new EVector3D(v[i]);
                            p.Sub(v[i - 1]);
                            p.Scale(param);
                            p.Add(v[i - 1]);
                            list.Add(p);
                        }
                    }
                    else
                    {
                        EVector3D origin = v[i - 1];
                        EVector3D dir = v[i] - v[i - 1];
                        // The ray starts at v[i-1] with unit direction, so the second intersection
                        // is the crossing ahead along the segment.
                        dir.normalize(1.0);
                        EVector3D intersection1, intersection2;
                        if (RaySphereIntersection(origin, dir, lastOneAdded, distance,
                            out intersection1, out intersection2))
                        {
                            list.Add(intersection2);
                        }
                    }
                }
                else
                {
                    // The vertex lies exactly at distance and is added itself. i is not advanced,
                    // so the next pass measures zero against it and steps on.
                    list.Add(new EVector3D(v[i]));
                }
            }
            return list;
        }
        /// <summary>
        /// Extends a polyline so that the distance between any two consecutive points
        /// is at most the given max value.
        /// </summary>
        /// <param name="v">polyline</param>
        /// <param name="maxDistance">larges distance between two consecutive points for a point to be accepted</param>
        /// <param name="horizontalDistance">measure distance on the XY plane, ignoring the altitude (z)</param>
        /// <returns>extended polyline</returns>
        public static List<EVector3D> interpolatePolylineKeepOriginalPoints(List<EVector3D> v,
            double maxDistance, bool horizontalDistance = false)
        {
            if (v == null) return null;
            if (v.Count == 0) return new List<EVector3D>();
            if (v.Count == 1) return new List<EVector3D>(v);
            // Every original point is kept; extra points are only inserted between them.
            List<EVector3D> list = new List<EVector3D>(v.Count);
            list.Add(new EVector3D(v[0]));
            // Distances are compared squared, so the square root is taken only for segments that
            // need splitting.
            double maxDistanceSqr = maxDistance * maxDistance;
            for (int i = 1; i < v.Count; i++)
            {
                EVector3D prev = list.Last();
                EVector3D next = new EVector3D(v[i]);
                double d = horizontalDistance ? prev.squaredHorizontalDistance(next) : prev.SquaredDistance(next);
                if (d > maxDistanceSqr)
                {
                    // Number of equal parts the segment is split into. A 25 m segment with
                    // maxDistance 10 gives ceil(2.5) = 3 parts, so two points are inserted at 1/3
                    // and 2/3, and each piece is about 8.33 m.
                    int n_intermediate = (int)Math.Ceiling(Math.Sqrt(d) / maxDistance);
                    for (int j = 1; j < n_intermediate; j++)
                    {
                        // Points are spread evenly from prev to next, and prev is the last point
                        // already in the list, so segments never overlap.
                        EVector3D p = (next - prev) * (double)j / (double)n_intermediate + prev;
                        list.Add(p);
                    }
                }
                list.Add(next);
            }
            return list;
        }
        /// <summary>
        /// Simplify a polyline so that consecutive points are added only if the
        /// distance between this point and the previous added one is larger than a 
        /// minimum.
        /// </summary>
        /// <param name="v">points</param>
        /// <param name="minDistance">minimum distance between consecutive points</param>
        /// <param name="indices">if not null is receives the indices in the original list</param>
        /// <returns>simplified polyline</returns>
        public static List<EVector2D> simplifyPolylineMinDistance(List<EVector2D> v,
            double minDistance, ref List<int> indices)
        {
            if (v == null) return null;
            if (v.Count == 0) return new List<EVector2D>();
            if (v.Count == 1) return new List<EVector2D>(v);
            List<EVector2D> list = new List<EVector2D>();
            list.Add(v[0]);
            if (indices != null) indices.Add(0);
            // Despite the name, this holds the squared minimum distance; it is compared with
            // squared distances.
            double minDistanceSqrt = minDistance * minDistance;
            int i = 1;
            while (i < v.Count)
            {
                EVector2D vp = v[i++];
                // Written as not-less-than so that a point exactly at minDistance is kept.
                if (!(list[list.Count - 1].SquaredDistance(vp) < minDistanceSqrt))
                {
                    list.Add(new EVector2D(vp));
                    // i was already advanced past vp, so i-1 is vp's index in the input.
                    if (indices != null) indices.Add(i - 1);
                }
            }
            // Makes sure the last input point always ends the result, even when it fell inside
            // minDistance of the last kept point.
            makeSureLastPointIsIncludedInTheResultingLine(v, indices, list);

            return list;
        }
        /// <summary>
        /// If only the first point survived, the last point is appended, so the result always has
        /// at least two points. Otherwise the last kept point is replaced by the true last point,
        /// and its index is changed to match.
        /// </summary>
        private static void makeSureLastPointIsIncludedInTheResultingLine(List<EVector2D> v, List<int> indices,
            List<EVector2D> newList)
        {
            EVector2D lastPoint = new EVector2D(v[v.Count - 1]);
            if (newList.Count == 1)
            {
                newList.Add(lastPoint);
                if (indices != null)
                {
                    indices.Add(v.Count - 1);
                }
            }
            else
            {
                newList[newList.Count - 1] = lastPoint;
                if (indices != null)
                {
                    indices[newList.Count - 1] = v.Count - 1;
                }
            }
        }
        /// <summary>
        /// Calculates the direction vector (normalized) for a 2d polyline point.
        /// </summary>
        /// <typeparam name="T">ivec2d</typeparam>
        /// <param name="v">points</param>
        /// <param name="index">index</param>
        /// <returns>direction vector for the point</returns>
        public static EVector2D getDirectionVector<T>(List<T> v, int index) where T : ivec2d
        {
            // Walks forward from index to the first point that differs in XY. If every later point
            // matches, it walks backward from the end instead. Returns null when all points
            // coincide in XY.
            if (v == null || v.Count < 2) return null;
            if (index < 0) index = 0;
            // index is clamped to the range [0, Count-2] so that index+1 is always a valid
            // position.
            if (index > v.Count - 2) index = v.Count - 2;
            int i = index;
            int j = index + 1;
            for (; j < v.Count; j++)
            {
                if (!equals2d(v[i], v[j])) break;
            }
            // No distinct point after index: direction is taken from the last point back to the
            // nearest earlier point that differs from it.
            if (j == v.Count)
            {
                j = v.Count - 1;
                while (i >= 0)
                {
                    if (!equals2d(v[i], v[j])) break;
                    i--;
                }
            }
            if (i < 0) return null;
            double iy, ix, jy, jx;
            v[i].get2dpos(out ix, out iy);
            v[j].get2dpos(out jx, out jy);
            EVector2D d = new EVector2D(jx - ix, jy - iy);
            d.normalize(1.0);
            return d;
        }
        /// <summary>
        /// Calculate bounding box to cone clipping code
        /// </summary>
        /// <param name="bb">bounding box</param>
        /// <param name="p0">cone start point</param>
        /// <param name="ray">cone axis direction</param>
        /// <param name="dOpening">(tangent of) 1/2 opening angle</param>
        /// <returns>clipping code</returns>
        public static int CalculateClipCodeBoxToCone(EBoundingBox bb,
            EVector3D p0, EVector3D ray, double dOpening)
        {
            EVector3D boxCenter = bb.Center;
            // Signed projection of the box centre onto the cone axis. This assumes ray has unit
            // length.
            double k = (boxCenter - p0) * ray;
            // The box is treated as its circumscribed sphere, so the codes are conservative: 2 is
            // outside, 1 is fully inside, 3 is partly inside.
            double boxRadius = (double)(bb.Diagonal() * 0.5f);
            // The whole sphere lies behind the cone apex.
            if (k < -boxRadius)
            {
                return 2;
            }
            double vz = 1.0;
            double vxy = dOpening;
            double hypotenuse = Math.Sqrt(vz * vz + vxy * vxy);
            double l = boxCenter.DistanceToLine(p0, ray);
            // Signed distance from the sphere centre to the cone surface. The centre is measured
            // along the surface normal, using the half-angle with tan = dOpening (cos =
            // 1/hypotenuse, sin = dOpening/hypotenuse).
            double b = (k + l * dOpening) * (vxy / hypotenuse);
            k = l * (hypotenuse / vz) - b;
            // Farther than the sphere radius outside the cone surface: the box is fully outside.
            if (k > boxRadius)
            {
                return 2;
            }
            // Farther than the sphere radius inside the cone surface: the box is fully inside.
            if (k < -boxRadius)
            {
                return 1;
            }
            return 3;
        }
        /// <summary>
        /// Calculate bounding box to cylinder clipping code
        /// </summary>
        /// <param name="bb">bounding box</param>
        /// <param name="raystart">a point in line</param>
        /// <param name="raydir">line direction</param>
        /// <param name="cylinder_radius">cylinder radius</param>
        /// <returns>clipping code</returns>
        public static int CalculateClipCodeBoxToCylinder(EBoundingBox bb,
            EVector3D raystart, EVector3D raydir, double cylinder_radius)
        {
            // As with the cone, the box is approximated by its circumscribed sphere, giving codes
            // 2 (outside), 1 (inside) and 3 (partial).
            double l = bb.Center.DistanceToLine(raystart, raydir);
            double boxDistance = (double)(bb.Diagonal() * 0.5f);
            if (l > cylinder_radius + boxDistance)
            {
                return 2;
            }
            if (cylinder_radius > l + boxDistance)
            {
                return 1;
            }
            return 3;
        }
        /// <summary>
        /// return true if the given point is inside the given cone
        /// </summary>
        /// <param name="point">point</param>
        /// <param name="raystart">cone start point</param>
        /// <param name="raydir">cone axys direction</param>
        /// <param name="dOpening">(tangent of) 1/2 opening angle</param>
        /// <returns>true if the point is inside the cone</returns>
        public static bool CalculatePointInsideCone(EVector3D point,
            EVector3D raystart, EVector3D raydir, double dOpening)
        {
            double d = raydir * (point - raystart);
            // Points at or behind the apex plane are outside, which also prevents dividing by zero
            // below.
            if (d <= 0.0)
            {
                return false;
            }
            //
            //		distance to pointAlongLine from the line whose origin is in ray_start and whose direction is ray_dir
            // Tangente dell' angolo d'apertura = ---------------------------
            //                             distanza della proiezione del punto lungo l'asse del cono
            return point.DistanceToLine(raystart, raydir) / d < dOpening;
        }
        /// <summary>
        /// return true if the given point is inside the given cylinder
        /// </summary>
        /// <param name="point">point</param>
        /// <param name="raystart">a point in the cylindar axis</param>
        /// <param name="raydir">cylinder axis direction</param>
        /// <param name="cylinder_radius">radius</param>
        /// <param name="point_radius"> point radius</param>
        /// <returns>true if the point is inside the cylinder</returns>
        public static bool CalculatePointInsideCylinder(EVector3D point, EVector3D raystart,
            EVector3D raydir, double cylinder_radius, double point_radius)
        {
            double distanceFromLine = point.DistanceToLine(raystart, raydir);
            double myRadius = (double)point_radius;
            // The point counts as a sphere of point_radius: it is inside as soon as it touches the
            // cylinder. Only the distance to the infinite axis is tested, with no end caps.
            return (distanceFromLine < cylinder_radius + myRadius);
        }
        private static bool equals2d(ivec2d a, ivec2d b)
        {
            a.get2dpos(out double ax, out double ay);
            b.get2dpos(out double bx, out double by);
            return ax == bx && ay == by;
        }
        /// <summary>
        /// heading() of a vector
        /// (also works with vectors whose z is not zero)
        /// </summary>
        /// <param name="r">vector</param>
        /// <returns>angle in degrees from x axis counterclockwise towards y</returns>
        public static double heading(ivec2d r)
        {
            r.get2dpos(out double x, out double y);
            // x and y are passed swapped, so the angle returned is measured from the y axis.
            EVector2D p = new EVector2D(y, x);
            return p.anglexDEG();
        }
        /// <summary>
        /// Gets a point between list[i0] and list[i0+1], for a dns sequence with decimals
        /// </summary>
        /// <param name="vt">list of numbers</param>
        /// <param name="i0">first index</param>
        /// <param name="frac">fractional part</param>
        /// <returns>interpolated value</returns>
        public static double pointAlongLine(List<double> vt, int i0, double frac)
        {
            if (vt == null) return -1;
            if (vt.Count == 0) return -1;
            // i0 must satisfy 0 <= i0 < Count-1; it is not checked. frac of 0 gives vt[i0] and 1
            // gives vt[i0+1].
            if (vt.Count == 1) return vt[0];
            double p0 = vt[i0];
            double v = vt[i0 + 1] - p0;
            double d = v * frac + p0;
            return d;
        }
        /// <summary>
        /// Merges two sorted lists of distances taking care of not creating duplicates
        /// </summary>
        /// <param name="va">List of distances</param>
        /// <param name="vb">List of distances</param>
        /// <returns>List of distances</returns>
        public static List<double> mergeSortedLists(List<double> va, List<double> vb)
        {
            List<double> vr = new List<double>(va.Count + vb.Count);

            // Sentinel larger than any expected distance, so the first value is always added.
            double d = 1.0E+299;
            int i = 0, j = 0;
            while (i < va.Count && j < vb.Count)
            {
                double vai = va[i];
                double vbj = vb[j];
                double ad;
                if (vai < vbj)
                {
                    ad = vai;
                    i++;
                }
                else if (vbj < vai)
                {
                    ad = vbj;
                    j++;
                }
                else
                {
                    // Equal heads are emitted once and both lists advance, which removes
                    // duplicates across the two lists.
                    ad = vai;
                    i++;
                    j++;
                }
                // Also skips repeated values inside a single list while both lists are still being
                // merged.
                if (ad != d)
                {
                    d = ad;
                    vr.Add(ad);
                }
            }
            if (i < va.Count)
            {
                // The leftover tail is copied as is, without the duplicate check.
                for (int k = i; k < va.Count; k++)
                {
                    vr.Add(va[k]);
                }
            }
            if (j < vb.Count)
            {
                for (int l = j; l < vb.Count; l++)
                {
                    vr.Add(vb[l]);
                }
            }
            return vr;
        }
        /// <summary>
        /// get a cube (as a bounding box) with a given center and side size
        /// </summary>
        /// <param name="x">(x) center</param>
        /// <param name="y">(y) center</param>
        /// <param name="z">(z) center</param>
        /// <param name="size">side size</param>
        public static EBoundingBox getBoxAt(double x, double y, double z, double size)
        {
            double hsz = size * 0.5;
            var bb = new EBoundingBox();
            bb.Add(-hsz, -hsz, -hsz);
            bb.Add(hsz, hsz, hsz);
            bb.Move(x, y, z);
            return bb;
        }

        /// <summary>
        /// For closed polylines (first point equals last) the index wraps around. Equal consecutive
        /// points are skipped to find the next distinct vertex; if none exists, null is returned.
        /// </summary>
        private static EVector2D getDirectionVector(List<EVector3D> v, int index)
        {
            if (v == null || v.Count < 2) return null;
            bool isClosedPol = v[0].equalTo(v[v.Count - 1]);
            // Two equal points: the polyline has no direction.
            if (v.Count == 2 & isClosedPol)
            {
                return null;
            }

            if (isClosedPol)
            {
                // Wraps with period Count-1, because the closing point duplicates the first one.
                index = indexModuloCircularArray(index, (v.Count - 1));
            }
            else
            {
                index = limit(index, 0, v.Count - 2);
            }
            int i0 = index;
            int i1 = index + 1;

            for (; ; )
            {
                if (!v[i0].equalTo(v[i1]))
                {
                    break;
                }
                i1++;
                if (i1 == v.Count)
                {
                    if (isClosedPol)
                    {
                        i1 = 0;
                    }
                    else
                    {
                        break;
                    }
                }
                // The search went all the way round a closed polyline without finding a distinct
                // point.
                if (i0 == i1) return null;
            }
            // Open polyline with no distinct point ahead: the direction is taken backward from the
            // last point.
            if (i1 == v.Count)
            {
                i1--;
                i0 = i1 - 1;
                for (; ; )
                {
                    if (!v[i0].equalTo(v[i1]))
                    {
                        break;
                    }
                    i0--;
                    if (i0 == -1)
                    {
                        if (isClosedPol)
                        {
                            i0 = v.Count - 1;
                        }
                        else break;
                    }
                }
            }

            if (i0 < 0) return null;

            EVector2D r = new EVector2D(v[i1]);
            r.x -= v[i0].x;
            r.y -= v[i0].y;
            r.normalize(1.0);
            return r;
        }
        /// <summary>
        /// compute a point which is parallel to an a vertex of an existing poylgon
        /// </summary>
        /// <param name="prev">the previous vertex of the existing polygon; can be null</param>
        /// <param name="cent">the current vertex of the existing polylogn (which is being offset)</param>
        /// <param name="next">the next vertes of the existing polygon; can be null</param>
        /// <param name="dol">the distance to offset</param>
        public static EVector2D getParallel(EVector2D prev, EVector2D cent, EVector2D next, double dol)
        {
            if (prev != null && next != null)
            {
                // Both adjacent edges are moved dol to their clockwise side, and their
                // intersection gives the offset vertex, which keeps both edges exactly parallel.
                EVector2D nrmprev = (cent - prev).hatcw().normalizeto(dol);
                EVector2D nrmnext = (next - cent).hatcw().normalizeto(dol);
                EVector2D isect = intersect(prev + nrmprev, cent + nrmprev, cent + nrmnext, next + nrmnext);
                if (isect != null) return isect; // hurray!
                // The offset edges are parallel (collinear vertex), so the average of the two
                // offset normals is used.
                return cent + (nrmnext + nrmprev) * 0.5;
            }
            else
            {
                // At an open end only one edge exists, so the vertex is moved along that edge's
                // normal.
                return cent + getNormal(prev, cent, next) * dol;
            }
        }
        /// <summary>
        /// get the normal vector for a shape in a given location
        /// </summary>
        /// <param name="prev">previous vertex (possibly null: extrapolate starting direction)</param>
        /// <param name="cent">current point</param>
        /// <param name="next">next vertex (possibly null: extrapolate ending direction)</param>
        /// <returns>normal vector (normalized)</returns>
        public static EVector2D getNormal(EVector2D prev, EVector2D cent, EVector2D next)
        {
            EVector2D predir = prev == null ? null : cent - prev;
            EVector2D nexdir = next == null ? null : next - cent;
            return getNormal(predir, nexdir);
        }
        /// <summary>
        /// gets the normal vector, given the start direction and the end direction
        /// </summary>
        /// <param name="predir">previous direction; can be null</param>
        /// <param name="nexdir">next direction; can ne null</param>
        public static EVector2D getNormal(EVector2D predir, EVector2D nexdir)
        {
            if (predir == null)
            {
                // A single direction gives its clockwise perpendicular; the other direction must
                // not be null as well.
                return new EVector2D(nexdir.y, -nexdir.x).normalize();
            }
            if (nexdir == null)
            {
                return new EVector2D(predir.y, -predir.x).normalize();
            }
            // The sum of the two directions bisects the turn, and its perpendicular is the vertex
            // normal. For this to bisect properly, both directions should have similar length.
            EVector2D r = new EVector2D(predir.x + nexdir.x, predir.y + nexdir.y);
            // The directions cancel out (the line doubles back); predir itself is returned as the
            // normal.
            if (Math.Abs(r.x) < 1e-12 && Math.Abs(r.y) < 1e-12)
            {
                // directions are opposite
                r.x = predir.x;
                r.y = predir.y;
                return r.normalize();
            }
            r.hatthiscw();
            return r.normalize();
        }
        /// <summary>
        /// calculates a normal vector at a polyline index
        /// </summary>
        /// <param name="line">points</param>
        /// <param name="i">index at which the normal must be calculated</param>
        /// <returns>normal vector, or null if it cannot be calculated</returns>
        public static EVector2D getNormal(List<EVector3D> line, int i)
        {
            // Directions of the incoming edge (i-1) and outgoing edge (i); either can be null at
            // the ends of an open line.
            EVector2D dirPre = getDirectionVector(line, i - 1);
            EVector2D dirNext = getDirectionVector(line, i);
            if (dirPre == null) return null;
            if (dirNext == null) return null;
            return getNormal(dirPre, dirNext);
        }
        /// <summary>
        /// calculate the heading (angle in degrees) at a polyline location
        /// </summary>
        /// <param name="line">points of the polyline</param>
        /// <param name="i">index at which the heading must be calculated</param>
        /// <returns>heading in degrees, or NaN if it cannot be calculated</returns>
        public static double getHeading(List<EVector3D> line, int i)
        {
            EVector2D norm = getNormal(line, i);
            if (norm == null) return double.NaN;
            // The normal is rotated back onto the line direction before the heading is read.
            return norm.hat().heading_deg();
        }
        /// <summary>
        /// Calculates the bending of a polyline at a given index
        /// </summary>
        /// <param name="v">points</param>
        /// <param name="i">index of the polygon: a positive integer number, but not first nor last point</param>
        /// <returns>bending in degrees</returns>
        public static double getBending(List<EVector3D> v, int i)
        {
            if (v == null) return 0;
            if (v.Count < 2) return 0;
            int f = 0;
            int e = v.Count - 1;
            // Endpoints get a null neighbour, which makes the bending 0.
            EVector3D p = i > f ? v[i - 1] : null;
            EVector3D n = i < e ? v[i + 1] : null;
            return getBending(p, v[i], n);
        }
        /// <summary>
        /// computes the bending at a vertex of a multisegmented line
        /// </summary>
        /// <param name="prev">previous vertex (can be null)</param>
        /// <param name="p">current vertex</param>
        /// <param name="next">next vertex (can be null)</param>
        /// <returns>bending (radius of the turn in a circle inscribed between the vertexes)</returns>
        public static double getBending(EVector3D prev, EVector3D p, EVector3D next)
        {
            if (prev == null) return 0;
            if (next == null) return 0;
            return getBending(p - prev, next - p);
        }
        private static double getBending(EVector3D dirprev, EVector3D dirnext)
        {
            double lp = dirprev.len();
            double ln = dirnext.len();            
            // Half the shorter adjacent segment is used as the tangent length of the inscribed
            // arc.
            double l = Math.Min(lp, ln) / 2;
            // An arc tangent to both segments at distance l from the vertex has radius tan(half of
            // the interior angle) * l. A 90° turn with l = 1 gives radius 1 and bending 180/pi ≈
            // 57.3.
            return radius2bending(Math.Tan((180 - dirprev.Angle(dirnext)) * 0.5 * DEG2RAD) * l);
        }
        /// <summary>
        /// convert bending radius to bending angle
        /// </summary>
        /// <param name="radius">radius of curvature of a circle inscribed between the polygon vertexes</param>
        /// <returns>bending</returns>
        public static double radius2bending(double radius)
        {
            // Degrees of turn per unit of arc length: radius 10 gives about 5.73.
            return 180.0 / (radius * Math.PI);
        }
        /// <summary>
        /// change z values (only lowering) according to a given turn radius.
        /// </summary>
        /// <param name="v">the points</param>
        /// <param name="turnRadius">turn radius</param>
        public static void SoftenToTurnradiusTop(List<EVector3D> v, double turnRadius)
        {
            // Distances along the line are taken as horizontal (true flag) and index the same
            // points as v.
            var dal = calculateDal(v, true);
            double[] adjust = new double[dal.Count];
            for (int a = 0; a < adjust.Length; a++)
            {
                adjust[a] = double.MaxValue;
            }
            // For each interior vertex i, the circle of turnRadius that rests on v[i] gives a
            // ceiling for every point within turnRadius horizontally. Each point keeps the lowest
            // ceiling it gets.
            for (int i = 1; i < v.Count - 1; i++)
            {
                int j = i;
                while (true)
                {
                    j--;
                    if (j < 0) break;
                    // calculate 2d distance from point i to point j
                    double dal2d = Math.Abs(dal[i] - dal[j]);
                    // Distance along the line only grows moving away from i, so the search can
                    // stop at the first point out of range.
                    if (dal2d > turnRadius) break;
                    // how far do vertical an horizontal segments meet?
                    double lhypo = Math.Sqrt(turnRadius * turnRadius - (dal2d * dal2d));
                    // Height of the bottom of the circle above the point: 0 at i itself, rising to
                    // turnRadius at the edge. With radius 10 and distance 6, lhypo = 8 and the
                    // ceiling is z_i + 2.
                    double exadj = v[i].z + turnRadius - lhypo;
                    if (exadj < adjust[j]) adjust[j] = exadj;
                }
                j = i;
                while (true)
                {
                    j++;
                    if (j >= dal.Count) break;
                    // calculate 2d distance from point i to point j
                    double dal2d = Math.Abs(dal[i] - dal[j]);
                    if (dal2d > turnRadius) break;
                    // how far do vertical an horizontal segments meet?
                    double lhypo = Math.Sqrt(turnRadius * turnRadius - (dal2d * dal2d));
                    double exadj = v[i].z + turnRadius - lhypo;
                    if (exadj < adjust[j]) adjust[j] = exadj;
                }


            }
            for (int i = 0; i < v.Count; i++)
            {
                // Points are only ever lowered, never raised.
                if (adjust[i] < v[i].z)
                {
                    v[i].z = adjust[i];
                }
            }
        }
        /// <summary>
        /// change z values (only lowering) in order to impose a maximum bending
        /// </summary>
        /// <param name="v">vector of points of a polygon</param>
        /// <param name="turnRadius">minimum radius of curvature of a circle inscribed between consecutive vertexes</param>
        public static void LiftToTurnRadius(List<EVector3D> v, double turnRadius)
        {
            // Same formula as radius2bending.
            double maxBending = 180.0 / (turnRadius * Math.PI);
            List<double> curvature = new List<double>(v.Count);
            for (int i = 0; i < v.Count; i++)
            {
                // Endpoints always have bending 0, so only interior points are adjusted, and the
                // i-1 and i+1 accesses below stay in range.
                curvature.Add(getBending(v, i));
            }
            int count = 0;
            List<SmoothedPoint> adjust = new List<SmoothedPoint>();
            // Repeats until a pass lowers nothing. Each adjustment only lowers a point toward the
            // mean of its neighbours, and points below that mean are never touched.
            while (true)
            {
                count++;
                for (int i = 0; i < curvature.Count; i++)
                {
                    if (curvature[i] > maxBending)
                    {
                        double averageZ = (v[i - 1].z + v[i].z + v[i + 1].z) / 3;
                        // Only peaks are lowered: a point already at or below the mean of its
                        // neighbours is left alone even when it bends too much.
                        if (averageZ < v[i].z)
                        {
                            SmoothedPoint sr = new SmoothedPoint();
                            sr.i = i;
                            sr.p = new EVector3D(v[i]);
                            sr.p.z = averageZ;
                            adjust.Add(sr);
                        }
                    }
                }
                if (adjust.Count == 0)
                {
                    break;
                }
                // All changes of a pass are applied together, so every average in that pass was
                // computed from the same state.
                for (int i = 0; i < adjust.Count; i++)
                {
                    var sm = adjust[i];
                    var index = sm.i;
                    v[index].z = sm.p.z;
                }
                for (int i = 0; i < adjust.Count; i++)
                {
                    int index = adjust[i].i;
                    // Lowering a point changes the bending at it and at both neighbours.
                    curvature[index - 1] = getBending(v, index - 1);
                    curvature[index] = getBending(v, index);
                    curvature[index + 1] = getBending(v, index + 1);
                }
                adjust.Clear();
            }
        }
        /// <summary>
        /// Calculate the intersection point between two 2d lines
        /// </summary>
        /// <param name="p1">start point of line 1</param>
        /// <param name="p2">end point of line 1</param>
        /// <param name="p3">start point of line 2</param>
        /// <param name="p4">end point of line 2</param>
        /// <returns>intersection point, or null if the lines are parallel</returns>
        public static EVector2D intersect(EVector2D p1, EVector2D p2, EVector2D p3, EVector2D p4)
        {
            double denom = (p4.x - p3.x) * (p1.y - p3.y) - (p4.y - p3.y) * (p1.x - p3.x);
            double numer = (p4.y - p3.y) * (p2.x - p1.x) - (p4.x - p3.x) * (p2.y - p1.y);
            // A zero value means the lines are parallel or coincide. The result is an intersection
            // of infinite lines and can lie outside both segments.
            if (numer == 0) return null;
            double ua = denom / numer;
            double x = p1.x + ua * (p2.x - p1.x);
            double y = p1.y + ua * (p2.y - p1.y);
            return new EVector2D(x, y);
        }
        /// <summary>
        /// Calculates the convex hull of a set of points on the XY plane.
        /// </summary>
        /// <param name="vPoints">points</param>
        /// <returns>convex hull</returns>
        public static List<EVector3D> GetConvexHull(List<EVector3D> vPoints)
        {
            return ConvexHull.GetConvexHull(vPoints);
        }

        /// <summary>
        /// reverse a list
        /// </summary>
        /// <typeparam name="T">element type</typeparam>
        /// <param name="list">list to reverse</param>
        /// <returns>a new list in reverse order</returns>
        public static List<T> reverse<T>(List<T> list)
        {
            if (list == null) return null;
            var t = new List<T>(list.Count);
            for (int i = list.Count - 1; i >= 0; i--)
            {
                t.Add(list[i]);
            }
            return t;
        }


        /// <summary>
        /// write microstation hgr file
        /// </summary>
        /// <param name="sImageFile">image file name. could be anything</param>
        /// <param name="lowerLeftX">lower left x in cm</param>
        /// <param name="lowerLeftY">lower left y in cm</param>
        /// <param name="cmPerPx_X">horizontal pixel size in cm</param>
        /// <param name="cmPerPx_Y">vertical pixel size in cm</param>
        /// <param name="imgHeight_px">image height in pixels</param>
        /// <param name="imgWidth_px">image width in pixels</param>
        /// <param name="dRotation">rotation</param>
        /// <param name="sImageOwner">image owner</param>
        public static void writeMicrostationHgrFile(string sImageFile,
            double lowerLeftX, double lowerLeftY,
            double cmPerPx_X, double cmPerPx_Y,
            int imgHeight_px, int imgWidth_px,
            double dRotation, string sImageOwner)
        {
            StreamWriter sr = new StreamWriter(Path.Combine(
                Path.GetDirectoryName(sImageFile),
                Path.GetFileNameWithoutExtension(sImageFile) +
                ".hgr"));
            // Centimetre inputs are stored in metres.
            double iLowerLeftX = (double)((double)lowerLeftX * 0.01);
            double iLowerLeftY = (double)((double)lowerLeftY * 0.01);
            double pixelSizeX = (double)((double)cmPerPx_X * 0.01);
            double pixelSizeY = (double)((double)cmPerPx_Y * 0.01);
            double imgHeight = (double)imgHeight_px;
            double imgWidth = (double)imgWidth_px;
            double rotation = (double)dRotation;
            double affinity = (double)0;
            double scanResX = (double)100;
            double scanResY = (double)100;

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("[ID]\r\n");
            sb.Append("File = HMRGeoReferenceFile\r\n");
            sb.Append("Version = 2.2\r\n");
            sb.Append("\r\n");
            sb.Append("[GeoRefSetting]\r\n");
            sb.Append("Origin_Lower_Left_X = " + iLowerLeftX.ToString("F2", System.Globalization.CultureInfo.InvariantCulture) + "\r\n");
            sb.Append("Origin_Lower_Left_Y = " + iLowerLeftY.ToString("F2", System.Globalization.CultureInfo.InvariantCulture) + "\r\n");
            sb.Append("Pixel_Size_X = " + pixelSizeX.ToString("F2", System.Globalization.CultureInfo.InvariantCulture) + "\r\n");
            sb.Append("Pixel_Size_Y = " + pixelSizeY.ToString("F2", System.Globalization.CultureInfo.InvariantCulture) + "\r\n");
            // The Image_Width key is written with the imgWidth value, and Image_Height with
            // imgHeight.
            sb.Append("Image_Width = " + imgWidth.ToString("F0", System.Globalization.CultureInfo.InvariantCulture) + "\r\n");
            sb.Append("Image_Height = " + imgHeight.ToString("F0", System.Globalization.CultureInfo.InvariantCulture) + "\r\n");
            sb.Append("Rotation = " + rotation.ToString("F2", System.Globalization.CultureInfo.InvariantCulture) + "\r\n");
            sb.Append("Affinity = " + affinity.ToString("F0", System.Globalization.CultureInfo.InvariantCulture) + "\r\n");
            sb.Append("\r\n");
            sb.Append("[ImageInfo]\r\n");
            sb.Append("Image_Owner = " + sImageOwner + "\r\n");
            sb.Append("Image_Description = " +
                "Created: " + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + "  Zscale:1" + "\r\n");
            sb.Append("Scanning_Res_X = " + scanResX.ToString("F0", System.Globalization.CultureInfo.InvariantCulture) + "\r\n");
            sb.Append("Scanning_Res_Y = " + scanResY.ToString("F0", System.Globalization.CultureInfo.InvariantCulture) + "\r\n");
            sr.WriteLine(sb.ToString());
            sr.Close();
        }
        /// <summary>
        /// Writes a worldfile for an image
        /// </summary>
        /// <param name="sImageFile">image file name</param>
        /// <param name="center_m">center point</param>
        /// <param name="rotation">rotation angle</param>
        /// <param name="pixelSize_cm">pixel size</param>
        /// <param name="w_px">width</param>
        /// <param name="h_px">height</param>
        /// <param name="xyScale">global xy scale factor</param>
        /// <returns>true on valid input; false if inputs are null</returns>
        public static bool writeWorldFile(string sImageFile,
            EVector2D center_m, double rotation, double pixelSize_cm,
            int w_px, int h_px, double xyScale = 1.0)
        {
            return writeWorldFile(sImageFile, center_m, rotation, new EVector2D(pixelSize_cm, pixelSize_cm), w_px, h_px, xyScale);
        }

        /// <summary>
        /// Writes a worldfile for an image
        /// </summary>
        /// <param name="sImageFile">image file name</param>
        /// <param name="center_m">center point</param>
        /// <param name="rotation">rotation angle</param>
        /// <param name="pixelSize_cm">pixel size</param>
        /// <param name="w_px">width</param>
        /// <param name="h_px">height</param>
        /// <param name="xyScale">global xy scale factor</param>
        /// <returns>true on valid input; false if inputs are null</returns>
        public static bool writeWorldFile(string sImageFile,
            EVector2D center_m, double rotation, EVector2D pixelSize_cm,
            int w_px, int h_px, double xyScale = 1.0)
        {
            if (pixelSize_cm == null) return false;
            if (sImageFile == null) return false;
            if (sImageFile == "") return false;
            try
            {
                string sWorldFile = getWorldFileName(sImageFile);
                EVector2D vx = new EVector2D(1.0, 0.0);
                // Unit x axis of the image, rotated by the given angle; the y axis is its
                // clockwise perpendicular, so image rows run downward.
                vx.rotateDEG(rotation);              // rotation relative to vertical
                EVector2D vy = vx.hatcw();
                double dx = pixelSize_cm.x * 0.01;       // meters per pixel
                double dy = pixelSize_cm.y * 0.01;       // meters per pixel
                vx.scale(dx);               // multiplies pixel size by orientation
                vy.scale(dy);               // multiplies pixel size by orientation
                // World files refer to the centre of the upper-left pixel: from the image centre,
                // move back half the image minus half a pixel along each axis. For w_px = 100 that
                // is 49.5 pixels.
                EVector2D pos = center_m - vx * (((double)w_px) * 0.5 - 0.5) - vy * (((double)h_px) * 0.5 - 0.5);
                // Rounding to 10 decimals removes floating-point noise in the written coordinates.
                pos.x = Math.Round(pos.x, 10); ;
                pos.y = Math.Round(pos.y, 10); ;
                // The scale is applied to both the pixel vectors and the origin, so the whole
                // transform scales about the world origin.
                double myvxX = vx.x * xyScale;
                double myvxY = vx.y * xyScale;
                double myvyX = vy.x * xyScale;
                double myvyY = vy.y * xyScale;
                double myPosX = pos.x * xyScale;
                double myPosY = pos.y * xyScale;
                StreamWriter sw = new StreamWriter(sWorldFile);
                sw.WriteLine(myvxX.ToString(CultureInfo.InvariantCulture));      //  0 A: pixel size in x direction
                sw.WriteLine(myvxY.ToString(CultureInfo.InvariantCulture));      //  1 D: rotation about y axis
                sw.WriteLine(myvyX.ToString(CultureInfo.InvariantCulture));      //  2 B: rotation about x axis
                sw.WriteLine(myvyY.ToString(CultureInfo.InvariantCulture));      //  3 E: pixel size in y direction
                sw.WriteLine(myPosX.ToString(CultureInfo.InvariantCulture));     //  4 C: x-coordinate of the center of the upper left pixel
                sw.WriteLine(myPosY.ToString(CultureInfo.InvariantCulture));     //  5 F: y-coordinate of the center of the upper left pixel
                //standard worldfile format:
                //1. A: pixel size in x direction
                //2. D: rotation about y axis
                //3. B: rotation about x axis
                //4. E: pixel size in y direction
                //5. C: x-coordinate of the center of the upper left pixel
                //6. F: y-coordinate of the center of the upper left pixel
                sw.Close();
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }
        /// <summary>
        /// Writes a world file to pair a GeoTiff file
        /// </summary>
        /// <param name="geotifffn">GoeTiff file name</param>
        /// <param name="rx">horizontal size of pixel in meters per pixel</param>
        /// <param name="ry">vertical size of pixel in meters per pixel</param>
        /// <param name="p0">position of the upper left pixel</param>
        public static void writeWorldFile(string geotifffn, EVector2D rx, EVector2D ry, EVector2D p0)
        {
            StreamWriter sw = new StreamWriter(getWorldFileName(geotifffn));
            sw.WriteLine(rx.x.ToString(CultureInfo.InvariantCulture));
            sw.WriteLine(rx.y.ToString(CultureInfo.InvariantCulture));
            sw.WriteLine(ry.x.ToString(CultureInfo.InvariantCulture));
            sw.WriteLine(ry.y.ToString(CultureInfo.InvariantCulture));
            sw.WriteLine(p0.x.ToString(CultureInfo.InvariantCulture));
            sw.WriteLine(p0.y.ToString(CultureInfo.InvariantCulture));
            sw.Close();
        }
        private static string getWorldFileName(string sImageFile)
        {
            string sExt = Path.GetExtension(sImageFile);
            string sEx = ".tfw";
            // Three-letter extensions follow the world file convention of first and last letter
            // plus 'w' (".tif" becomes ".tfw"); other extensions fall back to ".tfw".
            if (sExt.Length == 4)
            {
                sEx = sExt.Substring(0, 2);
                sEx += sExt[3];
                sEx += "w";
            }
            string sName = "";
            string sSub = Path.GetDirectoryName(sImageFile);
            sName = Path.GetFileNameWithoutExtension(sImageFile);
            string sWorldFile = Path.Combine(sSub, sName + sEx);
            return sWorldFile;
        }
        /// <summary>
        /// Reads the six world reference values from the world file paired to a tiff file
        /// </summary>
        /// <param name="tiffn">file name of the tiff file to which a worldfile is paired</param>
        /// <returns>the six world file values, or null if they cannot be read</returns>
        public static double[] tryGetWorldReferenceFromWorldFile(string tiffn)
        {
            if (tiffn == null) return null;
            string wfn = getWorldReferenceFileName(tiffn);
            if (wfn == null) return null;
            if (!File.Exists(wfn)) return null;
            double[] rf = new double[6];
            try
            {
                string[] lines = File.ReadAllLines(wfn);
                for (int a = 0; a < 6; a++)
                {
                    // Only the first six lines are read; fewer lines throw, which the catch turns
                    // into null.
                    if (!double.TryParse(lines[a], NumberStyles.Float, CultureInfo.InvariantCulture, out rf[a]))
                    {
                        return null;
                    }
                }
                return rf;
            }
            catch (Exception)
            {
            }
            return null;
        }
        private static string getWorldReferenceFileName(string fn)
        {
            if (fn.Length < 2) return null;
            // Uses the same naming rule as the writer, so "a.tif" becomes "a.tfw"; when that file
            // is missing, the older name ("a.tiff" gives "a.tifw", as WorldFileWriter writes it)
            // is used.
            string wfn = getWorldFileName(fn);
            if (File.Exists(wfn)) return wfn;
            return fn.Substring(0, fn.Length - 2) + fn[fn.Length - 1] + "w";
        }

        /// <summary>
        /// int.MinValue means no value: those arguments are left out of the average, and
        /// int.MinValue is returned when all four are missing. The division truncates toward zero.
        /// </summary>
        static public int avg(int a, int b, int c, int d)
        {
            int n = 0;
            int sum = 0;
            if (a != int.MinValue)
            {
                sum += a;
                n++;
            }
            if (b != int.MinValue)
            {
                sum += b;
                n++;
            }
            if (c != int.MinValue)
            {
                sum += c;
                n++;
            }
            if (d != int.MinValue)
            {
                sum += d;
                n++;
            }
            if (n == 0) return int.MinValue;
            return sum / n;
        }

        /// <summary>
        /// Calculate a number of 3d points which represent a random landscape
        /// inside a given polygon.
        /// </summary>
        /// <param name="polygon_cm">polygon</param>
        /// <param name="centerz_cm">the centere of the landscape in the z direction</param>
        /// <returns>three dimensional points in first and second order neighborhood</returns>
        public static eList<EVector3D> createRandomLandscape(EPolygon2D polygon_cm, double centerz_cm)
        {
            return createRandomLandscape(polygon_cm, centerz_cm, 1.0).points;
        }
        /// <summary>
        /// Calculate a number of 3d points which represent a random landscape
        /// inside a given polygon.
        /// </summary>
        /// <param name="polygon_cm">polygon</param>
        /// <param name="centerz_cm">the centere of the landscape in the z direction</param>
        /// <param name="zscale">scale factor applied to the z values</param>
        public static RandomLandscape createRandomLandscape(EPolygon2D polygon_cm, double centerz_cm, double zscale)
        {
            var eb = polygon_cm.getBoundingBox();
            // Aims for about 1000 cells across the longer side of the bounding box, rounded to a
            // tidy step size.
            int cellsider = 1000;
            double dg = Math.Max(eb.dx, eb.dy);
            double cellSize_cm = FindNiceStep((dg / cellsider), 1.0);
            var points = getTilesInBoundary(polygon_cm, cellSize_cm);
            int minPictileX = int.MaxValue;
            int maxPictileX = int.MinValue;
            int minPictileY = int.MaxValue;
            int maxPictileY = int.MinValue;
            for (int i = 0; i < points.Count; i++)
            {
                int tx = points[i][0];
                int ty = points[i][1];
                if (tx < minPictileX) minPictileX = tx;
                if (tx > maxPictileX) maxPictileX = tx;
                if (ty < minPictileY) minPictileY = ty;
                if (ty > maxPictileY) maxPictileY = ty;
            }
            int widht_px = maxPictileX - minPictileX + 1;
            int height_px = maxPictileY - minPictileY + 1;
            // The z range is set to plus or minus 1/25 of the larger extent around centerz_cm. A
            // 1000 cm polygon gives ±40 cm.
            int zlim_cm_0 = (int)(centerz_cm - dg / 25.0);
            int zlim_cm_1 = (int)(centerz_cm + dg / 25.0);

            // The map is square and sized to the larger tile extent, so every tile offset is
            // inside it.
            var map = generateRandomLandscape(Math.Max(widht_px, height_px));
            eList<EVector3D> pts = new eList<EVector3D>();
            for (int i = 0; i < points.Count; i++)
            {
                int tx = points[i][0];
                int ty = points[i][1];
                double x = tx * cellSize_cm;
                double y = ty * cellSize_cm;
                double z = map.getPixel(tx - minPictileX, ty - minPictileY);
                pts.Add(new EVector3D(x, y, z));
            }
            var bbPts = new EBoundingBox();
            bbPts.Add(pts);
            // Rescales the raw map heights onto the z range. A perfectly flat map has bbPts.dz of
            // 0, which would divide by zero.
            double dz = (zlim_cm_1 - zlim_cm_0) / bbPts.dz;
            // Despite its name, this is the middle of the raw heights, so values are centred on
            // midZ.
            double minz = bbPts.Center.z;
            double midZ = (zlim_cm_0 + zlim_cm_1) / 2;
            dz *= zscale;
            // Shifts each point from the tile corner to the tile centre.
            double xt = cellSize_cm * 0.5;
            for (int i = 0; i < pts.Count; i++)
            {
                var vi = pts[i];
                vi.z = (vi.z - minz) * dz + midZ;
                vi.x += xt;
                vi.y += xt;
            }
            return new RandomLandscape { cellSize_cm = cellSize_cm, points = pts };
        }
        #endregion

    }
}
