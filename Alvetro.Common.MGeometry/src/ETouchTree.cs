/*
 * Builds a bounding-volume tree over an indexed list of located points and answers spatial queries
 * against it: nearest point to a position or ray, nearest spot along the polyline the points form,
 * and index ranges inside a cone, cylinder or other volume. The root node covers every index and
 * keeps its bounds in centimetres, while point locations are multiplied by 100 times the
 * resolution before being compared with them. Nearest queries first call collectCandidates, which
 * descends the tree and keeps only leaves that may hold the closest point, then scan those leaves'
 * index ranges. Volume queries return merged IndexRange lists, and the cone and cylinder classes
 * adapt Geometry tests to ITouchVolume.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvetro.Common.MGeometry
{
    public class ETouchTree<T> where T : iLocation
    {
        /// <summary>
        /// Null when the tree was built from a null list; Touch, Touchs, GetBoundingBox and
        /// collectCandidates then return empty results, while UpdateBounds, ExpandBounds,
        /// GetRange2D and TouchVolume require it to be set.
        /// </summary>
        ETouchNode<T> m_Root;

        // The points of the dataset in corresponding indexes to the tree
        public List<T> m_vPoints;

        // Resolution of the dataset that these points are related to
        private double m_dResolution_m;

        /// <summary>
        /// The list is kept by reference, so indexes returned by queries point into it; the root
        /// covers indexes 0 to Count and its bounds are computed only here, so UpdateBounds must be
        /// called again after points move.
        /// </summary>
        public ETouchTree(List<T> v, double dResolution_m)
        {
            m_vPoints = v;
            m_dResolution_m = dResolution_m;

            if (v == null)
                return;

            // Tell the root that it's responsible for the bounding volumes of all the points.
            m_Root = new ETouchNode<T>(m_vPoints, dResolution_m, 0, m_vPoints.Count);

            m_Root.UpdateBounds();
        }

        public EBoundingBox GetBoundingBox()
        {
            if (m_Root == null)
                return null;
            return m_Root.bb_cm;
        }

        /// <summary>
        /// Maps the indexes from Touchs back to the stored items, in the order the nodes reported
        /// them.
        /// </summary>
        public List<T> TouchObjects(EVector3D pos, EVector3D ray, double dRadius)
        {
            var res = Touchs(pos, ray, dRadius);
            if (res.Count >= 0)
            {
                return res.Select(i => m_vPoints [i]).ToList();
            }
            else
            {
                return new List<T>();
            }
        }

        /// <summary>
        /// Returns default(T) when Touch reports -1.
        /// </summary>
        public T TouchObject(EVector3D pos, EVector3D ray, double dRadius)
        {
            var res = Touch(pos, ray, dRadius);
            if (res >= 0)
            {
                return m_vPoints [res];
            }
            else
            {
                return default(T);
            }
        }


        // pos in cm
        // ray in m
        // Return -1 if no zone is under the 3d cm position
        public int Touch(EVector3D pos, EVector3D ray, double dRadius)
        {
            if (m_Root == null)
                return -1;

            var candidates = new List<int>();
            m_Root.Touch(pos, ray, dRadius, candidates);

            if (candidates.Count == 0)
                return -1;

            // Picks, among the indexes the root reported, the one whose location scaled to
            // centimetres has the smallest squared distance to pos; out-of-range indexes are
            // skipped and the strict comparison keeps the earlier of equally close candidates. The
            // ray and radius only affect which candidates are reported.
            int nIndex = -1;
            double nearestDistance = 1e300;
            for (int i = 0; i < candidates.Count; i++)
            {
                int index = candidates [i];
                if (index < 0 || index >= m_vPoints.Count)
                    continue;

                // Example: at a resolution of 0.5 m, a stored location (2,0,0) becomes (100,0,0)
                // cm before the comparison.
                double dist = pos.SquaredDistance(m_vPoints [index].GetLocation() * (100.0 * m_dResolution_m));

                if (dist < nearestDistance)
                {
                    nearestDistance = dist;
                    nIndex = index;
                }
            }

            return nIndex;
        }

        /// <summary>
        /// Unlike Touch, returns every reported index without picking one; an empty list means no
        /// hit or no root.
        /// </summary>
        public List<int> Touchs(EVector3D pos, EVector3D ray, double dRadius)
        {
            if (m_Root == null)
                return new List<int>();

            var candidates = new List<int>();
            m_Root.Touch(pos, ray, dRadius, candidates);
            return candidates;
        }

        public void UpdateBounds()
        {
            m_Root.UpdateBounds();
        }

        /// <summary>
        /// Grows the caller's box in place by the root's centimetre bounds.
        /// </summary>
        public void ExpandBounds(EBoundingBox bb_cm)
        {
            bb_cm.Add(m_Root.bb_cm);
        }

        /// <summary>
        /// Returns the nearest point index and sets index to whichever neighbour in the list
        /// (previous or next) lies closer to it. Because both neighbours are needed, index stays -1
        /// when the nearest point is the first or last one, or when no point was found.
        /// </summary>
        public int FindNearestTwoPoint(EVector3D pos_cm, EVector3D ray, out int index)
        {
            index = -1;
            int nearestindex = FindNearestPoint(pos_cm, ray);

            // Find second nearest
            if (nearestindex > 0 && nearestindex < m_vPoints.Count - 1)
            {
                EVector3D pos = m_vPoints [nearestindex].GetLocation();
                EVector3D p0 = m_vPoints [nearestindex - 1].GetLocation();
                EVector3D p1 = m_vPoints [nearestindex + 1].GetLocation();

                if (pos.Distance(p0) <= pos.Distance(p1))
                    index = nearestindex - 1;
                else
                    index = nearestindex + 1;
            }
            return nearestindex;
        }

        /// <summary>
        /// Treats consecutive points as a polyline and reports the closest spot as a segment start
        /// index plus a fraction toward the next point. Without a ray, distances are measured to
        /// pos; with a ray they are measured to the line through pos along ray; horizontalDistance
        /// ignores z. Vertices are tested first, so a vertex can win when no projection falls
        /// inside a segment; segments are then tested within their 0..1 span.
        /// </summary>
        public void FindNearestAlong(EVector3D pos_cm, EVector3D ray, out int index, out double fraction, bool horizontalDistance = false)
        {
            index = -1;
            fraction = 0.0;           

            if (m_vPoints == null)
                return;
            if (m_vPoints.Count == 0)
                return;
            if (m_vPoints.Count == 1)
            {
                index = 0;
                return;
            }

            var candidates = collectCandidates(pos_cm, ray, horizontalDistance);

            double best_sd = 1e300;
            // The candidate search works in centimetres, but the distances below use the raw
            // stored locations, so pos is converted back; for example, 150 cm at a resolution of
            // 0.5 m gives 3.
            EVector3D pos = pos_cm / (m_dResolution_m * 100.0);

            // We need to save the range of indexes in the candidate nodes - for the case where
            // the query-point is past the beginning or end of the tracks.
            int testrange_min = int.MaxValue;
            int testrange_max = int.MinValue;

            foreach (ETouchNode<T> n in candidates)
            {
                int i0 = n.m_nBeg;
                int i1 = n.m_nBeg + n.m_nNum;

                // A leaf's range is clipped to the list length.
                if (i1 > m_vPoints.Count)
                    i1 = m_vPoints.Count;

                // First find points close to line. Even if line passes fully over nodes, at least check corners, 
                // for the case where the point is past the line
                for (int i = i0; i < i1; i++)
                {
                    double sd = 0.0;
                    if (ray == null)
                    {
                        sd = horizontalDistance ? m_vPoints [i].GetLocation().squaredHorizontalDistance(pos) : m_vPoints [i].GetLocation().SquaredDistance(pos);
                    } else
                    {
                        sd = horizontalDistance ? m_vPoints [i].GetLocation().SquaredHorizontalDistanceToLine(pos, ray) : m_vPoints [i].GetLocation().SquaredDistanceToLine(pos, ray);
                    }

                    // At index 0 only a strictly smaller distance wins; at later indexes a tie
                    // replaces the earlier pick.
                    if (i == 0 ? sd < best_sd : sd <= best_sd)
                    {
                        best_sd = sd;
                        index = i;
                        fraction = 0.0;
                    }
                }

                // Find segments close to line.
                i1 = i1 - 1;

                // Only segments whose two ends both lie in this node's range are tested.
                for (int i = i0; i < i1; i++)
                {
                    // Zero-length segments have no direction for a fraction, so they are skipped
                    // and are not counted in the test range either.
                    if (m_vPoints [i].GetLocation().equalTo(m_vPoints [i + 1].GetLocation()))
                        continue;

                    // Records the lowest and highest tested segment start across all candidate
                    // nodes.
                    if (i < testrange_min)
                        testrange_min = i;
                    if (i > testrange_max)
                        testrange_max = i;

                    double s, sd;
                    getSegmentFractionAndSquaredDistance(pos, ray, i, out s, out sd, horizontalDistance);

                    // A segment replaces the best only when its closest spot lies within it and is
                    // strictly closer, so an equally close vertex found earlier keeps fraction 0.
                    if (0.0 <= s && s <= 1.0 && sd < best_sd)
                    {
                        best_sd = sd;
                        index = i;
                        fraction = s;
                    }
                }
            }

            // If the point ended up past the beginning or end of the track, we need to handle it. (Otherwise it will be clamped to the beginning or end)
            if (testrange_min == int.MaxValue)
            {
                // Reached when no candidate node had a segment of nonzero length.
                index = 0;
                fraction = 0.0;
            } else if (index == testrange_min && fraction == 0.0)
            {
                // The best was the vertex that starts the lowest tested segment, so the unclamped
                // fraction on that segment is used instead; it is negative (for example -0.25)
                // when the query lies before the start.
                index = testrange_min;
                double _1;
                getSegmentFractionAndSquaredDistance(pos, ray, testrange_min, out fraction, out _1, horizontalDistance);
            } else if (index == m_vPoints.Count - 1 && fraction == 0.0)
            {
                // The best was the last point, so the answer is re-expressed on the highest tested
                // segment, which gives a fraction above 1 when the query lies past the end.
                index = testrange_max;
                double _1;
                getSegmentFractionAndSquaredDistance(pos, ray, testrange_max, out fraction, out _1, horizontalDistance);
            }
        }

        /// <summary>
        /// Computes the fraction s along the segment from index to index+1, and the squared
        /// distance d, either to pos or to the line pos + t·ray; index+1 must be a valid index.
        /// With horizontalDistance, every z is zeroed first so only x and y count.
        /// </summary>
        void getSegmentFractionAndSquaredDistance(EVector3D pos, EVector3D ray, int index, out double s, out double d, bool horizontalDistance = false)
        {
            EVector3D p0;
            EVector3D p1;

            var point = m_vPoints [index];
            p0 = point.GetLocation(); 
            point = m_vPoints [index + 1];
            p1 = point.GetLocation();

            if (horizontalDistance)
            {
                p0 = new EVector3D(p0.x, p0.y, 0.0);
                p1 = new EVector3D(p1.x, p1.y, 0.0);
                pos = new EVector3D(pos.x, pos.y, 0.0);
            }

            // d keeps this value when the line intersection returns null points, so such a segment
            // cannot beat a real distance.
            s = 1e300;
            d = 1e300;

            if (ray == null)
            {
                EVector3D v = p1 - p0;
                // s serves as the parameter of the foot point wc = p0 + s·v: 0 at p0, 1 at p1, and
                // outside 0..1 beyond the ends.
                s = v.project(pos - p0);
                EVector3D wc;
                wc = v * s + p0;

                d = wc.SquaredDistance(pos);

            } else
            {
                EVector3D intersectionA, intersectionB;
                double t;
                // Find closest point between line and line
                Geometry.CalculateLineLineIntersection(p0, p1, pos, pos + ray, out intersectionA, out intersectionB, out s, out t);
                if (intersectionA != null && intersectionB != null)
                    d = intersectionA.SquaredDistance(intersectionB);
            }
        }

        /// <summary>
        /// Scans every point in the surviving leaves, in centimetres, and returns the index with
        /// the smallest squared distance to pos_cm, or to the line through pos_cm along ray.
        /// Returns -1 when there is no root or no candidate; the strict comparison keeps the first
        /// of equally close points.
        /// </summary>
        public int FindNearestPoint(EVector3D pos_cm, EVector3D ray = null)
        {
            var candidates = collectCandidates(pos_cm, ray);
            if (candidates.Count == 0)
                return -1;

            int nIndex = -1;

            double best_sd = 1e300;
            double meterstocm = 100.0 * m_dResolution_m;

            foreach (ETouchNode<T> n in candidates)
            {
                int first = n.m_nBeg;
                int end = first + n.m_nNum;
                for (int i = first; i < end; i++)
                {
                    double sd;
                    if (ray == null)
                    {
                        sd = (m_vPoints [i].GetLocation() * meterstocm).SquaredDistance(pos_cm);
                    } else
                    {
                        sd = (m_vPoints [i].GetLocation() * meterstocm).SquaredDistanceToLine(pos_cm, ray);
                    }

                    if (sd < best_sd)
                    {
                        best_sd = sd;
                        nIndex = i;
                    }
                }
            }
            return nIndex;
        }

        /// <summary>
        /// Descends the tree one level at a time. Each node gets a distance interval [dNear, dFar]
        /// from its box, and closestFar holds the smallest dFar seen so far, which is an upper
        /// bound on the best distance; any node whose dNear exceeds it is dropped. Example: for
        /// children with intervals [2,6] and [7,9], closestFar becomes 6 and the second child is
        /// pruned. Leaves are collected and then filtered again, because closestFar may have shrunk
        /// after they were added.
        /// </summary>
        List<ETouchNode<T>> collectCandidates(EVector3D pos_cm, EVector3D ray, bool horizontalDistance = false)
        {
            if (pos_cm == null || m_Root == null)
                return new List<ETouchNode<T>>();

            var stack = new List<Candidate>();
            var nextStack = new List<Candidate>();
            var candidates = new List<Candidate>();

            Candidate candidate = new Candidate(m_Root, pos_cm, ray, horizontalDistance);
            stack.Add(candidate);

            double closestFar = candidate.dFar;
            while (true)
            {
                foreach (Candidate is0 in stack)
                {
                    if (is0.node.m_aChildren == null)
                    {
                        candidates.Add(is0);
                        continue;
                    }

                    ETouchNode<T>[] nodes = is0.node.m_aChildren;
                    for (int i = 0; i < nodes.Length; i++)
                    {
                        ETouchNode<T> node = nodes [i];
                        candidate = new Candidate(node, pos_cm, ray, horizontalDistance);

                        if (candidate.dNear > closestFar)
                        {
                            continue;
                        }

                        nextStack.Add(candidate);
                        if (candidate.dFar < closestFar)
                            closestFar = candidate.dFar;
                    }
                }

                if (nextStack.Count == 0)
                    break;

                stack = nextStack;
                nextStack = new List<Candidate>();
            }

            var reallyCanditates = new List<ETouchNode<T>>();
            foreach (Candidate c in candidates)
            {
                if (c.dNear <= closestFar)
                {
                    reallyCanditates.Add(c.node);
                }
            }
            return reallyCanditates;
        }

        /// <summary>
        /// Resets the range to inverted sentinels so that the root's ExpandRange2D can widen it;
        /// the returned bool comes from that call.
        /// </summary>
        public bool GetRange2D(EBoundingBox bb, ref int nRangeBeg, ref int nRangeEnd)
        {
            nRangeBeg = int.MaxValue;
            nRangeEnd = int.MinValue;
            return m_Root.ExpandRange2D(bb, ref nRangeBeg, ref nRangeEnd);
        }

        /// <summary>
        /// opening is passed unchanged to the cone tests, and points are tested with zero radius.
        /// </summary>
        public List<IndexRange> TouchCone(EVector3D raystart, EVector3D raydirection, double opening)
        {
            return TouchVolume(new ConeVolume(raystart, raydirection, opening), 0.0);
        }

        public List<IndexRange> TouchCylinder(EVector3D raystart, EVector3D raydir, double cylinder_radius_cm, double point_radius_cm)
        {
            return TouchVolume(new CylinderVolume(raystart, raydir, cylinder_radius_cm), point_radius_cm);
        }

        /// <summary>
        /// The root splits its ranges into ones it reports as intersecting and ones that need a
        /// per-point check. The latter are filtered point by point, and both lists are merged into
        /// sorted ranges that neither overlap nor touch.
        /// </summary>
        public List<IndexRange> TouchVolume(ITouchVolume volume, double point_radius_cm = 0.0)
        {
            // First touch nodes against volumes bounding box
            List<IndexRange> intersecting = new List<IndexRange>();
            List<IndexRange> potential = new List<IndexRange>();
            m_Root.TouchVolume(point_radius_cm, volume, intersecting, potential);

            // Then Touch each point against box
            var pointtest = toucheachpoint(potential, volume, point_radius_cm);
            // Combine
            intersecting.AddRange(pointtest);
            return IndexRange.mergeRanges(intersecting);
        }

        /// <summary>
        /// Collects ranges of the indexes whose points pass the volume test. With a positive
        /// radius, each point becomes a cube with sides of 2·radius and is dropped when the volume
        /// returns clip code 2 for it; otherwise the point itself must lie inside. Consecutive
        /// passing indexes extend the current range.
        /// </summary>
        List<IndexRange> toucheachpoint(List<IndexRange> intersecting, ITouchVolume volume, double point_radius_cm)
        {
            double meterstocm = 100.0 * m_dResolution_m;
            List<IndexRange> pointtest = new List<IndexRange>();
            EBoundingBox bb = new EBoundingBox();
            // With a start of -100, the first add fails for any nonnegative index, so the first
            // hit always opens a new range.
            IndexRange removablerange = new IndexRange(-100);
            foreach (IndexRange r in intersecting)
            {           
                int _end = r.i0 + r.num;
                for (int i = r.i0; i < _end; i++)
                {
                    EVector3D p = m_vPoints [i].GetLocation() * meterstocm;
                    if (point_radius_cm > 0)
                    {
                        bb.xmin = p.x - point_radius_cm;
                        bb.xmax = p.x + point_radius_cm;
                        bb.ymin = p.y - point_radius_cm;
                        bb.ymax = p.y + point_radius_cm;
                        bb.zmin = p.z - point_radius_cm;
                        bb.zmax = p.z + point_radius_cm;

                        if (volume.calculateClipCodeToBox(bb) == 2)
                            continue;
                    } else
                    {
                        if (!volume.pointinside(p))
                            continue;
                    }

                    // add fails when i is neither inside nor adjacent to the current range (for
                    // example current 4..6 and i = 9); a new range is then started, and the
                    // previous one stays in the list.
                    if (!removablerange.add(i))
                    {
                        removablerange = new IndexRange(i);
                        pointtest.Add(removablerange);
                    }
                }
            }

            return IndexRange.mergeRanges(pointtest);
        }

        /// <summary>
        /// Bounds the distance from the query to anything in a node's box: the distance to the box
        /// centre, minus and plus half the box diagonal. dNear can be negative when the query lies
        /// within that reach.
        /// </summary>
        class Candidate
        {
            public ETouchNode<T> node;
            public double dNear;
            public double dFar;

            public Candidate(ETouchNode<T> tn, EVector3D p_cm, EVector3D r, bool horizontalDistance = false)
            {
                node = tn;
                var c = tn.bb_cm.Center;
                var d = tn.bb_cm.Diagonal() * 0.5;

                double distance;

                if (r == null)
                {
                    distance = horizontalDistance ? c.horizontalDistance(p_cm) : c.Distance(p_cm);
                } else
                {
                    distance = horizontalDistance ? c.HorizontalDistanceToLine(p_cm, r) : c.DistanceToLine(p_cm, r);
                }

                dNear = distance - d;
                dFar = distance + d;
            }
        }
    }

    /// <summary>
    /// An ETouchTree over plain points.
    /// </summary>
    public class ETouchTree : ETouchTree<EVector3D>
    {
        public ETouchTree(List<EVector3D> v, double dResolution_m) : base(v, dResolution_m)
        {
        }
    }

    /// <summary>
    /// A contiguous run of indexes from i0 to i1 inclusive, where num counts them; i1 is derived,
    /// so changing i0 or num moves it.
    /// </summary>
    public class IndexRange
    {
        public IndexRange(int i0, int num)
        {
            this.i0 = i0;
            this.num = num;
        }

        public IndexRange(int i0)
        {
            this.i0 = i0;
            this.num = 1;
        }

        public int i0 = -10;
        public int num;
        public int i1 { get { return i0 + num - 1; } }

        /// <summary>
        /// Grows the range by one at either end, or accepts an index already inside it. Example:
        /// for 3..4, add(5) gives 3..5, add(2) gives 2..5, and add(7) returns false with no change.
        /// </summary>
        public bool add(int i)
        {
            if (i == i1 + 1)
            {
                num++;
                return true;
            } 
            if (i0 <= i && i <= i1)
            {
                return true;
            } 
            if (i == i0 - 1)
            {
                i0 = i; 
                num++;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sorts by start and folds each overlapping or adjacent range into the earlier one, which
        /// is modified in place; for example, 0..2, 3..5 and 8..8 become 0..5 and 8..8. A list with
        /// zero or one range is returned as the same object.
        /// </summary>
        public static List<IndexRange> mergeRanges(List<IndexRange> v)
        {
            if (v.Count <= 1)
                return v;

            var ordered = v.OrderBy((IndexRange k) => k.i0).ToList();
            List<IndexRange> newlist = new List<IndexRange>();

            newlist.Add(ordered [0]);
            for (int i = 1; i < ordered.Count; i++)
            {
                IndexRange last = newlist.Last();
                IndexRange next = ordered [i];

                if (next.i0 - last.i1 > 1)
                {
                    newlist.Add(next);
                } else
                {
                    int i0 = Math.Min(last.i0, next.i0);
                    int i1 = Math.Max(last.i1, next.i1);
                    last.i0 = i0;
                    last.num = i1 - i0 + 1;
                }
            }
            return newlist;
        }

        /// <summary>
        /// Expands the ranges into a sorted list of indexes; overlapping ranges produce duplicate
        /// entries.
        /// </summary>
        public static List<int> getAllIndices(List<IndexRange> ranges)
        {
            List<int> v = new List<int>();
            foreach (IndexRange r in ranges)
            {
                for (int k = 0; k < r.num; k++)
                {
                    int i = r.i0 + k;
                    v.Add(i);
                }
            }
            v.Sort();
           
            return v;
        }
    }

    /// <summary>
    /// Adapts a cone given by its start, direction and opening to ITouchVolume by forwarding both
    /// tests to Geometry.
    /// </summary>
    public class ConeVolume : ITouchVolume
    {
        EVector3D raystart;
        EVector3D raydirection;
        double opening;

        public ConeVolume(EVector3D raystart, EVector3D raydirection, double opening)
        {
            this.raystart = raystart;
            this.raydirection = raydirection;
            this.opening = opening;
        }

        public int calculateClipCodeToBox(EBoundingBox bb)
        {
            return Geometry.CalculateClipCodeBoxToCone(bb, raystart, raydirection, opening);
        }

        public bool pointinside(EVector3D p)
        {
            return Geometry.CalculatePointInsideCone(p, raystart, raydirection, opening);
        }
    }

    /// <summary>
    /// Adapts a cylinder around the ray to ITouchVolume; the point test passes 0.0 as its last
    /// argument.
    /// </summary>
    public class CylinderVolume : ITouchVolume
    {
        EVector3D raystart;
        EVector3D raydirection;
        double radius;

        public CylinderVolume(EVector3D raystart, EVector3D raydirection, double radius)
        {
            this.raystart = raystart;
            this.raydirection = raydirection;
            this.radius = radius;
        }

        public int calculateClipCodeToBox(EBoundingBox bb)
        {
            return Geometry.CalculateClipCodeBoxToCylinder(bb, raystart, raydirection, radius);
        }

        public bool pointinside(EVector3D p)
        {
            return Geometry.CalculatePointInsideCylinder(p, raystart, raydirection, radius, 0.0);
        }
    }
}
