/*
 * Turns a distance or time into a position along a polyline stored as two parallel lists: points,
 * and ascending cumulative values. The search overload PointAlongLine(List<double>, t, out i0, out
 * frac) uses a binary search to find the segment index and the fraction within that segment. The
 * point overloads check their inputs and then blend the two segment ends, extrapolating from the
 * first or last segment when asked to. The other helpers fill invalid or NaN values by linear
 * interpolation in index, sort paired lists by their key, hash point lists, smooth spikes,
 * intersect rays or lines with spheres, and process integer depth grids in which int.MinValue
 * marks a missing cell. The search needs its value list sorted ascending, and the sort helpers put
 * paired lists into that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvetro.Common.MGeometry
{
    public static partial class Geometry
    {
        //******************************************************
        //return a point somewhere along a polyline defined by vp
        //vp = points
        //vt = cumulative distance
        //dt = 3d dist we are calculating
        public static T PointAlongLine<T>(List<T> vp, List<double> vt, double dt, double? NANInterpolate = null, bool allowExtrapolation = true)
        {
            // A single point is returned as it is, because the search would give i0 = 0 and vp[1]
            // does not exist.
            if (vp.Count == 1)
            {
                return vp[0];
            }

            int i0;
            double frac;
            // frac can fall below 0 or rise above 1 when dt lies outside vt, because the search
            // keeps the first or last segment and extrapolates from it.
            PointAlongLine(vt, dt, out i0, out frac);

            // Operations on T are bound at runtime. T must therefore support subtraction,
            // multiplication by a double and addition, and the NaN checks below need a value that
            // binds to double.IsNaN.
            dynamic p0 = vp[i0];
            dynamic p1 = vp[i0 + 1];

            // NANInterpolate is a threshold on the fraction: when one end is NaN and frac lies
            // close enough to the other end, that other end is returned. For example, with a
            // threshold of 0.3, p0 NaN and frac 0.8 > 0.7, p1 is returned. With frac 0.5 neither
            // test fires, and the blend below carries the NaN on.
            if (NANInterpolate.HasValue)
            {
                dynamic bCheckPointA = double.IsNaN(p0) && (frac > 1.0 - NANInterpolate.Value);
                dynamic bCheckPointB = double.IsNaN(p1) && (frac <= NANInterpolate.Value);

                if (bCheckPointA)
                {
                    return p1;
                }

                if (bCheckPointB)
                {
                    return p0;
                }
            }

            // With extrapolation off, only a frac above 1 (dt past the last value) is held at p1;
            // a negative frac before the first value still goes through the blend.
            if (!allowExtrapolation && frac > 1)
            {
                return p1;
            }

            // Linear blend from p0 towards p1: p0 = 10, p1 = 20 and frac = 0.25 give 12.5.
            dynamic result = (p1 - p0) * frac + vp[i0];
            return result;
        }


        /// <summary>
        /// Validates the lists and, when extrapolate is false, holds dt to the end points before
        /// handing over to the three-argument overload, which would otherwise extrapolate from the
        /// end segments.
        /// </summary>
        public static EVector3D PointAlongLine(List<EVector3D> vp, List<double> vt, double dt, bool extrapolate)
        {
            if (vp == null)
            {
                return null;
            }

            if (vt == null)
            {
                return null;
            }

            // The indices found in vt are used to address vp, so both lists must have the same
            // length.
            if (vp.Count != vt.Count)
            {
                return null;
            }

            if (vp.Count == 0)
            {
                return null;
            }

            if (vp.Count == 1)
            {
                return vp[0];
            }

            if (!extrapolate)
            {
                // The <= and >= tests return the exact end point, even when several vt entries
                // share the end value.
                if (dt <= vt[0])
                {
                    return vp[0];
                }

                if (dt >= vt[vt.Count - 1])
                {
                    return vp[vp.Count - 1];
                }
            }

            return PointAlongLine(vp, vt, dt);
        }

        //******************************************************
        //return a point somewhere along a polyline defined by vp
        //vp = points
        //vt = cumulative distance
        //dt = 3d dist we are calculating
        public static EVector3D PointAlongLine(List<EVector3D> vp, List<double> vt, double dt)
        {
            // Discards the segment index and fraction for callers that only need the point.
            int index = 0;
            double fraction = 0;
            return PointAlongLine(vp, vt, dt, ref index, ref fraction);
        }

        //******************************************************
        //return a point somewhere along a polyline defined by vp
        //vp = points
        //vt = cumulative distance
        //dt = 3d dist we are calculating
        public static EVector3D PointAlongLine(List<EVector3D> vp, List<double> vt, double dt, ref int index, ref double fraction)
        {
            // index and fraction are written only when the search runs; the early returns leave
            // the caller's values as they were passed in.
            if (vp == null)
            {
                return null;
            }

            if (vt == null)
            {
                return null;
            }

            if (vp.Count != vt.Count)
            {
                return null;
            }

            if (vp.Count == 0)
            {
                return null;
            }

            if (vp.Count == 1)
            {
                return vp[0];
            }

            // With at least two values, the search never returns an index above Count - 2, so
            // vp[index + 1] always exists.
            PointAlongLine(vt, dt, out index, out fraction);
            return interpolate(vp[index], vp[index + 1], fraction);
        }

        /// <summary>
        /// Blends each component separately: frac 0 gives p0, 1 gives p1, and values outside [0,1]
        /// extrapolate along the same line.
        /// </summary>
        public static EVector3D interpolate(EVector3D p0, EVector3D p1, double frac)
        {
            return new EVector3D(
                (p1.x - p0.x) * frac + p0.x,
                (p1.y - p0.y) * frac + p0.y,
                (p1.z - p0.z) * frac + p0.z
                );
        }

        /// <summary>
        /// Scalar form of the same blend: a = 2, b = 6 and frac = 0.5 give 4.
        /// </summary>
        public static double interpolate(double a, double b, double frac)
        {
            return (b - a) * frac + a;
        }


        //******************************************************
        //return a point somewhere along a polyline defined by vp
        //vv = points
        //index = float index
        public static EVector3D PointAlongLine(List<EVector3D> vv, double index)//maximum index is vv.Count - 1
        {
            // The whole part of index picks the segment and the fractional part gives the position
            // within it.
            if (vv == null || vv.Count == 0)
            {
                return null;
            }

            if (vv.Count == 1)
            {
                return vv[0];
            }

            if (index <= 0)
            {
                return vv[0];
            }

            if (index >= vv.Count - 1)
            {
                return vv[vv.Count - 1];
            }

            // Because index > 0 here, the cast truncates like a floor: index 2.25 gives i0 = 2 and
            // frac 0.25, a quarter of the way from vv[2] to vv[3].
            var i0 = (int)index;
            var frac = index - i0;
            if (i0 + 1 >= 0 && vv.Count > i0 + 1)
            {
                return interpolate(vv[i0], vv[i0 + 1], frac);
            }

            return null;
        }


        //******************************************************
        //return i0 and frac - where t lies between index i0 and i0+1
        //vt = a sorted array containing [t0,t1, t2 ... ]
        public static void PointAlongLine(List<double> vt, double t, out int i0, out double frac)
        {
            // Outputs: i0 = -1 for a null or empty list; otherwise i0 is a segment start and frac
            // is the position in that segment, which may lie outside [0,1].
            i0 = 0;
            frac = 0;

            if (vt == null || vt.Count == 0)
            {
                i0 = -1;
                return;
            }

            // A single value gives i0 = 0 and frac = 0, so callers must not read vt[i0 + 1] in
            // this case.
            if (vt.Count == 1)
            {
                i0 = 0;
                return;
            }

            // List.BinarySearch needs ascending order. It returns the index of some matching
            // element, which may be any of several duplicates, or else the bitwise complement of
            // the index of the next larger element.
            i0 = vt.BinarySearch(t);
            frac = 0;

            //===================================
            //if value is in array go back to first instance
            if (i0 >= 0)
            {
                // Walks back to the first of any equal values, so that the segment starts at the
                // earliest point with that value. For vt = [0,5,5,9] and t = 5, a match at 1 or 2
                // both end with i0 = 1 and frac 0.
                while (true)
                {
                    if (i0 == 0)
                    {
                        break;
                    }

                    var v = vt[i0 - 1];
                    if (v != t)
                    {
                        // An exact match on the last value has no segment after it, so it becomes
                        // the end of the last segment: vt = [0,4,8] with t = 8 gives i0 = 1 and
                        // frac = 1. If all values equal t, the walk reaches 0 first and i0 = 0
                        // with frac = 0.
                        if (i0 == vt.Count - 1)
                        {
                            i0 = vt.Count - 2;
                            frac = 1.0;
                        }

                        break;
                    }

                    i0--;
                }
                return;
            }

            // The complement gives the insertion index, the first element greater than t, so t
            // lies between vt[i1 - 1] and vt[i1].
            var i1 = ~i0;

            //===================================
            //if off the edge
            if (i1 == 0)
            {
                // For t before the start, the first segment is used with a negative fraction: vt =
                // [10,20] and t = 5 give i0 = 0 and frac = -0.5.
                i1++; //allows negative distances
            }
            if (i1 == vt.Count)
            {
                // For t past the end, the last segment is used with a fraction above 1: vt =
                // [0,10] and t = 15 give i0 = 0 and frac = 1.5.
                i1--; //allows distances > length
            }

            i0 = i1 - 1;

            var t0 = vt[i0];
            var t1 = vt[i1];

            //===================================
            //if values are equal
            if (Math.Abs(t1 - t0) <= double.Epsilon)
            {
                frac = 0;
                return;
            }

            // Example: vt = [0,10,30] and t = 20 make BinarySearch return ~2, so i0 = 1 and frac =
            // (20 - 10) / 20 = 0.5.
            frac = (t - t0) / (t1 - t0);
        }



        //******************************************************
        //Interpolate invalid values
        public static int InterpolateInvalid_z(List<EVector3D> v, double dInvalidValue = EVector3D.INVALID_Z_COORD)
        {
            // Lists with fewer than two entries are left unchanged and report 0 filled.
            if (v == null)
            {
                return 0;
            }
            if (v.Count < 2)
            {
                return 0;
            }

            int i = 0;
            int i1 = 0;
            int nFixed = 0;

            // For each run of invalid z values, i1 moves forward to the next valid non-null point
            // and i moves back to the previous non-null point. That earlier point is valid, or was
            // already filled by an earlier run. A run at the start takes the first valid z, a run
            // at the end takes the last valid z, and an inner run is interpolated by index.
            for (; i < v.Count; i++)
            {
                if (v[i] == null)
                {
                    continue;
                }

                // isInvalid treats both the marker value and NaN as invalid.
                if (isInvalid(v[i].z, dInvalidValue))
                {
                    //===================================
                    //invalid
                    i1 = i + 1;
                    for (; i1 < v.Count; i1++)
                    {
                        if (v[i1] == null)
                        {
                            continue;
                        }

                        if (!isInvalid(v[i1].z, dInvalidValue))
                        {
                            break;
                        }
                    }

                    // Steps back to the last non-null point before the run; i == -1 means the run
                    // starts the list.
                    i--;
                    while (i >= 0 && v[i] == null) i--;

                    if (i == -1)
                    {
                        //===================================
                        //InvalidAtStart
                        if (i1 < v.Count)
                        {
                            // Filled only when a valid point follows; if every z is invalid, the
                            // list is left unchanged.
                            for (int i2 = 0; i2 < i1; i2++)
                            {
                                if (v[i2] == null)
                                {
                                    continue;
                                }

                                // A leading run becomes flat at the first valid z.
                                v[i2].z = v[i1].z;
                                nFixed++;
                            }
                        }
                    }
                    else if (i1 == v.Count)
                    {
                        //===================================
                        //InvalidAtEnd
                        for (int i2 = i + 1; i2 < i1; i2++)
                        {
                            if (v[i2] == null)
                            {
                                continue;
                            }

                            // A trailing run becomes flat at the last valid z.
                            v[i2].z = v[i].z;
                            nFixed++;
                        }
                    }
                    else
                    {
                        double start = v[i].z, end = v[i1].z;

                        // The count covers every slot between the two valid ends, null entries
                        // included.
                        nFixed += i1 - i - 1;

                        for (int i2 = i + 1; i2 < i1; i2++)
                        {
                            if (v[i2] == null)
                            {
                                continue;
                            }

                            // The interpolation is by index, not by distance. With z = 10 at i = 2
                            // and z = 40 at i1 = 5, slot 3 gets 20 and slot 4 gets 30.
                            v[i2].z = (end - start) * (i2 - i) / (i1 - i) + start;
                        }
                    }

                    // i1 holds a valid point or equals Count, so the loop's i++ continues after
                    // it.
                    i = i1;
                }
            }
            return nFixed;
        }

        //******************************************************
        //Interpolate invalid values
        public static int InterpolateInvalid_z(IList<double> v, double dInvalidValue)
        {
            if (v == null)
            {
                return 0;
            }
            if (v.Count < 2)
            {
                return 0;
            }

            int i = 0;
            int i1 = 0;
            int nFixed = 0;

            for (; i < v.Count; i++)
            {
                // Same scan as the point version, without null handling, so i-- lands directly on
                // the previous value, which is valid or already filled.
                if (isInvalid(v[i], dInvalidValue))
                {
                    //===================================
                    //invalid
                    i1 = i + 1;
                    for (; i1 < v.Count; i1++)
                    {
                        if (!isInvalid(v[i1], dInvalidValue))
                        {
                            break;
                        }
                    }

                    i--;

                    if (i == -1)
                    {
                        //===================================
                        //InvalidAtStart
                        if (i1 < v.Count)
                        {
                            for (int i2 = 0; i2 < i1; i2++)
                            {
                                v[i2] = v[i1];
                                nFixed++;
                            }
                        }
                    }
                    else if (i1 == v.Count)
                    {
                        //===================================
                        //InvalidAtEnd
                        for (int i2 = i + 1; i2 < i1; i2++)
                        {
                            v[i2] = v[i];
                            nFixed++;
                        }
                    }
                    else
                    {
                        double start = v[i], end = v[i1];

                        nFixed += i1 - i - 1;

                        for (int i2 = i + 1; i2 < i1; i2++)
                        {
                            // Linear in index between v[i] and v[i1]: 0 at index 0 and 9 at index
                            // 3 give 3 and 6 in between.
                            v[i2] = (end - start) * (i2 - i) / (i1 - i) + start;
                        }
                    }

                    i = i1;
                }
            }
            return nFixed;
        }

        /// <summary>
        /// NaN never compares equal, so it is checked separately; a NaN marker is still caught by
        /// IsNaN.
        /// </summary>
        static bool isInvalid(double z, double invalidValue)
        {
            if (z == invalidValue)
            {
                return true;
            }

            if (double.IsNaN(z))
            {
                return true;
            }

            return false;
        }

        //******************************************************
        //Sort points paired with a double value
        public static void SortPoints<T>(List<T> vp, List<double> vt)
        {
            // Pairs each key with its item, sorts using ListItem's own comparison, and writes both
            // lists back in place. vp must have at least vt.Count entries.
            List<ListItem> list = new List<ListItem>();
            for (int i = 0; i < vt.Count; ++i)
            {
                ListItem item = new ListItem(vt[i], vp[i]);
                list.Add(item);
            }
            list.Sort();

            for (int i = 0; i < list.Count; ++i)
            {
                vt[i] = list[i].t;
                vp[i] = (T)list[i].p;
            }
        }

        /// <summary>
        /// With fewer than two keys there is nothing to reorder.
        /// </summary>
        public static void SortPoints(List<double> vp, List<double> vt)
        {
            if (vt.Count < 2)
            {
                return;
            }

            List<ListItem> list = new List<ListItem>();
            for (int i = 0; i < vt.Count; ++i)
            {
                ListItem item = new ListItem(vt[i], vp[i]);
                list.Add(item);
            }

            list.Sort();

            for (int i = 0; i < list.Count; ++i)
            {
                vt[i] = list[i].t;
                vp[i] = (double)list[i].p;
            }
        }

        /// <summary>
        /// Builds new lists and assigns them through ref, so the caller's variables end up pointing
        /// at new lists. OrderBy is stable, so equal keys keep their relative order.
        /// </summary>
        public static void Sort<T, T2>(ref List<T> vTime, ref List<T2> vList)
        {
            var blueSteel = new List<Tuple<T, T2>>();
            // A ref parameter cannot be captured in a lambda, so vList is read through a local.
            var list = vList;
            blueSteel.AddRange(vTime.Select((t1, i) => new Tuple<T, T2>(t1, list[i])));
            blueSteel = blueSteel.OrderBy(x => x.Item1).ToList();
            vTime = blueSteel.Select(x => x.Item1).ToList();
            vList = blueSteel.Select(x => x.Item2).ToList();
        }
        //******************************************************
        //Sort points paired with a time value
        //vp = positions of point along line(eg x,y,z)
        //vt = time values at points
        public static void Sort<T>(List<T> vp, List<double> vt)
        {
            // Same pairing and write-back as SortPoints, with the list capacity set in advance.
            List<ListItem> list = new List<ListItem>(vt.Count);
            for (int i = 0; i < vt.Count; ++i)
            {
                ListItem item = new ListItem(vt[i], vp[i]);
                list.Add(item);
            }

            list.Sort();

            for (int i = 0; i < list.Count; ++i)
            {
                vp[i] = (T)list[i].p;
                vt[i] = list[i].t;
            }
        }

        /// <summary>
        /// Starts from the constant 17 and adds the hash of each inner list; a null inner list adds
        /// 0.
        /// </summary>
        public static int calculateHash(IEnumerable<List<EVector3D>> vv)
        {
            if (vv == null)
            {
                return 0;
            }

            Hash h = new Hash();
            h.add(17);
            foreach (var v in vv)
            {
                h.add(calculateHash(v));
            }

            return h.val;
        }

        public static int calculateHash(IEnumerable<EVector3D> v)
        {
            if (v == null)
            {
                return 0;
            }

            Hash h = new Hash();
            h.add(17);

            foreach (var p in v)
            {
                if (p != null)
                {
                    h.add(p.x);
                    h.add(p.y);
                    h.add(p.z);
                }
                else
                {
                    // A null point adds the constant 17 in place of its three coordinates.
                    h.add(17);
                }
            }

            return h.val;
        }

        public static void swap(ref double a, ref double b)
        {
            double c = a;
            a = b;
            b = c;
        }

        public static int calculateHash(byte[] a)
        {
            if (a == null)
            {
                return 0;
            }

            // Seeded with the length. Each byte multiplies the running value by 397 and XORs in
            // the byte, and unchecked lets overflow wrap. For example, [1] gives 1*397 ^ 1 = 396.
            int i = a.Length;
            for (int j = 0; j < a.Length; j++)
            {
                var b = a[j];
                unchecked
                {
                    i = i * 397 ^ b;
                }
            }
            return i;
        }

        //******************************************************
        //Remove spike 
        public static void RemoveSpikes(List<EVector3D> Input)
        {
            // Output holds, for each interior point, its distance from the midpoint of its two
            // neighbours; the two ends get 0.
            List<double> Output = new List<double>();

            // Remove all points from consideration where we don't have a previous or next point to compare to i.e. 0 and len-1
            Output.Add(0);

            // Calculate the Average distance between consecutive points
            double DistanceSum = 0;


            for (int i = 1; i < Input.Count - 1; ++i)
            {
                var D = ((Input[i - 1] + Input[i + 1]) / 2.0).Distance(Input[i]); // interpolate a new point between the previous and next. And then measure the distance to the actual
                Output.Add(D);
                DistanceSum += D;
            }
            Output.Add(0);

            // The average divides by every entry, including the two zero ends. Deviations 1, 1 and
            // 10 on five points give 12 / 5 = 2.4.
            double TotalDistanceAverage = DistanceSum / (double)Output.Count;
            double StdDevSum = 0;

            // Remove the average distance from each element
            for (int i = 0; i < Output.Count; ++i)
            {
                // Each entry becomes its absolute difference from the mean, which feeds a
                // root-mean-square threshold. Continuing the example: 2.4, 1.4, 1.4, 7.6 and 2.4
                // give sqrt(73.2 / 5) ≈ 3.83.
                Output[i] = Math.Abs(Output[i] - TotalDistanceAverage);
                StdDevSum += Output[i] * Output[i];
            }

            // This is the standard deviation of the spike sizes.
            // It is the threshold for replacing a point.
            double StandardDeviationVariance = Math.Sqrt(StdDevSum / (double)Output.Count);

            // Only entries above the threshold are replaced; in the example, only the 7.6 point
            // is. Replacements happen in place from left to right, so a replaced point becomes the
            // left neighbour used for the next point's midpoint.
            for (int i = 1; i < Output.Count - 1; ++i)
            {
                if (Output[i] > StandardDeviationVariance)
                {
                    EVector3D Interpolate = (Input[i - 1] + Input[i + 1]) / 2.0;
                    Input[i] = Interpolate;
                }
            }
            return;
        }

        //******************************************************
        //Calculates the intersection between a ray and a sphere.
        //pos - the start of the ray
        //ray -  a vector indicating the orientation of the ray - needs to be a unit vector - use ray.unit() if the vector is not guaranteed to be a unit
        //center - the center of the sphere
        //radius - the radius of the sphere
        //cut0 - the first point of intersection
        //cut1 - the second point of intersection
        public static bool RaySphereIntersection(EVector3D pos, EVector3D ray, EVector3D center, double radius, out EVector3D cut0, out EVector3D cut1)
        {
            // dt is the projection of the centre onto the ray, which is the distance along it only
            // when ray is a unit vector.
            double dt = (center - pos).dot(ray);
            EVector3D a = pos + ray * dt;//closest pos on the line to the center

            double dist2 = center.SquaredDistance(a);//dist between the center and the line represented by pos,ray

            // The line misses when its nearest approach exceeds the radius; a tangent line gives
            // two equal points.
            if (dist2 > radius * radius)
            {
                cut0 = null; cut1 = null;
                return false;
            }

            double dist = Math.Sqrt(radius * radius - dist2);//find the distance along the line to the intersection between line and sphere

            // The line is treated as infinite, so both points may lie behind pos. Example: pos at
            // the origin, ray (1,0,0), centre (5,0,0) and radius 2 give cut0 (3,0,0) and cut1
            // (7,0,0).
            cut0 = a - ray * dist;
            cut1 = a + ray * dist;

            return true;
        }

        //******************************************************
        //Calculates the intersection between a line and a sphere.
        //from - start pos
        //to - end pos
        //center - the center of the sphere
        //radius - the radius of the sphere
        //intersection - the intersection between the line and sphere
        //fraction - 0 -> 1 along the line where the intersection occurred
        public static bool LineSphereIntersection(EVector3D from, EVector3D to, EVector3D center, double radius, out EVector3D intersection, out double fraction)
        {
            EVector3D diff = to - from;
            EVector3D ray = diff / diff.Length;
            double dt = (center - from).dot(ray);
            EVector3D a = from + ray * dt;//closest pos on the line to the center

            double dist2 = center.SquaredDistance(a);//dist between the center and the line represented by pos,ray

            if (dist2 > radius * radius)
            {
                intersection = null; fraction = double.NaN;
                return false;
            }

            double dist = Math.Sqrt(radius * radius - dist2);//find the distance along the line to the intersection between line and sphere
            // Only the far crossing dt + dist is returned, and the fraction can fall outside 0..1
            // when it lies beyond the segment. Example: from (0,0,0) to (10,0,0), centre (5,0,0)
            // and radius 2 give d = 7 and fraction 0.7.
            double d = dt + dist;

            intersection = from + ray * d;
            fraction = d / diff.Length;

            return true;
        }

        public static void DumpProfile(List<EVector2D> vPoints)
        {
            // Writes a fixed file path, replacing any earlier content, with one line per point as
            // x;0;0;y to two decimals in the invariant culture.
            var sw = new System.IO.StreamWriter(@"c:\temp\profile.lpa");
            for (int i = 0; i < vPoints.Count; i++)
            {
                var sLine = vPoints[i].x.ToString("F2", System.Globalization.CultureInfo.InvariantCulture) + ";0;0" +
                    ";" + vPoints[i].y.ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
                sw.WriteLine(sLine);
            }

            sw.Close();
        }

        /// <summary>
        /// Each output cell is the integer mean of the valid cells in its 3x3 block, ignoring cells
        /// outside the grid and int.MinValue cells. Division truncates, so 10 and 11 give 10. A
        /// missing cell with valid neighbours gets filled; the result is int.MinValue only when the
        /// whole block is missing. The grid is row-major, x + y*w.
        /// </summary>
        public static int[] SmoothMap(int[] source, int w, int h)
        {
            int[] result = new int[source.Length];

            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int total = 0;
                    int num = 0;
                    // Average the Depth of the 9 Neighbours
                    for (int v = y - 1; v <= y + 1; ++v)
                    {
                        for (int u = x - 1; u <= x + 1; ++u)
                        {
                            if (u >= 0 && u < w && v >= 0 && v < h)
                            {
                                var d = source[u + v * w];
                                if (d != int.MinValue)
                                {
                                    total += d;
                                    num++;
                                }
                            }
                        }
                    }

                    if (num > 0)
                    {
                        result[x + y * w] = total / num;
                    }
                    else
                    {
                        result[x + y * w] = int.MinValue;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// For each cell, builds a normal from the depth differences to the neighbours on either
        /// side. The angle to light from n.Angle is divided by 180 and scaled by nAngleMax, so an
        /// angle of 90 gives nAngleMax / 2.
        /// </summary>
        public static void CreateNormalMap(int nAngleMax, EVector3D light, int nCellSize_cm, int[] NormalMap, int[] DepthMap, int nWidth, int nHeight)
        {
            int index = 0;
            // One vector is reused for every cell; its fields are all overwritten before each
            // Angle call.
            EVector3D n = new EVector3D();
            // Generate Normal Map 

            for (int y = 0; y < nHeight; ++y)
            {
                for (int x = 0; x < nWidth; ++x)
                {
                    var d = DepthMap[x + y * nWidth];
                    var i = int.MinValue;
                    if (d != int.MinValue)
                    {
                        int dll = int.MinValue, dur = int.MinValue, dul = int.MinValue, dlr = int.MinValue;

                        if (x > 0) dll = DepthMap[x - 1 + y * nWidth];
                        if (x < nWidth - 1) dur = DepthMap[x + 1 + y * nWidth];
                        if (y > 0) dul = DepthMap[x + (y - 1) * nWidth];
                        if (y < nHeight - 1) dlr = DepthMap[x + (y + 1) * nWidth];

                        // A neighbour that is off the grid or missing takes the centre depth,
                        // which makes the difference one-sided at edges and holes.
                        if (dll == int.MinValue) dll = d;
                        if (dur == int.MinValue) dur = d;
                        if (dul == int.MinValue) dul = d;
                        if (dlr == int.MinValue) dlr = d;

                        n.x = dur - dll;
                        n.y = dlr - dul;
                        n.z = -2 * nCellSize_cm;//The 2 is to enhance appearance

                        var angle = n.Angle(light);
                        i = (int)((((double)nAngleMax) * angle) / 180.0);
                    }

                    // index runs in the same row-major order as x + y*nWidth, so NormalMap lines
                    // up with DepthMap; missing cells stay int.MinValue.
                    NormalMap[index++] = i;
                }
            }
            return;
        }
    }
}
