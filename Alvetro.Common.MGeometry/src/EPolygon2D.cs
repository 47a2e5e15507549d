using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Linq;

namespace Alvetro.Common.MGeometry
{
    /// <summary>
    /// Polygon is assumed to be CCW oriented, which means PolygonIsOrientedClockwise==false
    /// No crosscutting line segments - simple closed polygon with even-odd fill area ruls
    /// For a multipolygon there are severals loops in a polygon.
    /// Odd nr of xover -> inside, even nr of xover -> outside
    /// One typical use is to call polygon.pointInside(box) to decide if the polygon is within the bounding box of a box. se calculateClipCode(BoundingBox box).
    /// </summary>
    public class EPolygon2D
    {

        public string m_sName = "";
        public List<Line> lines = new List<Line>();
        private List<EVector2D> points = new List<EVector2D>();
        private EBoundingBox bb = new EBoundingBox();
        public EPolygon2D()
        { }

        public EPolygon2D(ERect r)
        {
            addLoop(new List<EVector2D>(r.m_Corners));
        }

        public EPolygon2D(EPolygon2D p)
        {
            bb = new EBoundingBox(p.bb);
            lines = new List<Line>();
            lines.AddRange(p.lines);
            points.AddRange(p.points);
        }
        public EPolygon2D(List<EVector2D> points)
        {
            addLoop(points);
        }
        public EPolygon2D(List<EVector3D> points)
        {
            addLoop(points);
        }
        public EPolygon2D(List<List<EVector3D>> points)
        {
            foreach (var loop in points)
                addLoop(loop);
        }
        public EPolygon2D(List<List<EVector2D>> points)
        {
            foreach (var loop in points)
                addLoop(loop);
        }
        public EPolygon2D(EBoundingBox bb)
        {
            AddBoundingBox(bb);
        }

        public void AddBoundingBox(EBoundingBox bb)
        {
            List<EVector2D> points = new List<EVector2D>();
            points.Add(new EVector2D(bb.xmin, bb.ymin));
            points.Add(new EVector2D(bb.xmax, bb.ymin));
            points.Add(new EVector2D(bb.xmax, bb.ymax));
            points.Add(new EVector2D(bb.xmin, bb.ymax));
            addLoop(points);
        }

        public EVector2D GetMidPoint()
        {
            Hashtable ht = new Hashtable();
            foreach (Line x in lines)
            {
                if (!ht.ContainsKey(x.A))
                    ht.Add(x.A, null);
                if (!ht.ContainsKey(x.B))
                    ht.Add(x.B, null);
            }
            EVector2D sum = new EVector2D();
            foreach (EVector2D p in ht.Keys)
                sum += p / ht.Keys.Count;
            return sum;
        }

        public double GetLongestDistanceFromCenterToBoundingBox()
        {
            var center = getBoundingBox().Center.to2D();
            var longest = 0.0;
            foreach (EVector2D p in points)
            {
                var lenthsqr = center.Distance(p);
                if (lenthsqr > longest)
                {
                    longest = lenthsqr;
                }
            }
            return longest;
        }
        #region Overrides
        public override int GetHashCode()
        {
            // Built on the list reference. Equals also needs the same EBoundingBox object (it
            // compares by reference), so only a polygon equals itself and the hash agrees.
            return lines.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            if (obj is EPolygon2D)
            {
                EPolygon2D p = obj as EPolygon2D;
                if (this.getBoundingBox().Equals(p.getBoundingBox()) &&
                lines.Count == p.lines.Count)
                {
                    for (int i = 0; i < lines.Count; i++)
                    {
                        if (!lines[i].Equals(p.lines[i]))
                            return false;
                    }
                    return true;
                }
            }
            return false;
        } 
        #endregion

        #region Methods

        public List<Line> GetLines()
        {
            // Returns the live list, so callers that edit it change this polygon without updating
            // points or the bounding box.
            return this.lines;
        }

        public List<EVector2D> getPoints()
        {
            return new List<EVector2D>(this.points);
        }

        public List<EVector2D> getPoints(bool asPolygonPoints)
        {
            if (asPolygonPoints)
            {
                var pts = getPoints();
                pts.Add(pts.First());
                return pts;
            }
            return new List<EVector2D>(points);
        }
        public void addLoop(List<EVector2D> points)
        {
            // Loops with fewer than three points are dropped silently, since they cannot enclose
            // any area.
            if (points.Count < 3)
                return;
            for (int i = 1; i < points.Count; i++)
            {
                lines.Add(new Line(points[i - 1], points[i]));
                bb.AddXY(points[i].x, points[i].y);
                this.points.Add(points[i]);
            }
            // The first point goes in last, so each loop's points are stored rotated by one
            // position relative to the input.
            this.points.Add(points[0]);  //just add first point in loop to close
            lines.Add(new Line(points[points.Count - 1], points[0]));
            bb.AddXY(points[0].x, points[0].y);
        }

        public void addLoop(List<EVector3D> points)
        {
            if (points == null)
                return;
            if (points.Count < 3)
                return;
            int i;
            // Only x and y are kept; z is dropped when each 3D point becomes a 2D vertex.
            EVector2D p1 = new EVector2D(points[0]), p0 = p1;
            this.points.Add(p1);
            for (i = 1; i < points.Count; i++)
            {
                EVector2D p2 = new EVector2D(points[i]);
                this.lines.Add(new Line(p0, p2));
                this.points.Add(p2);
                bb.AddXY(points[i].x, points[i].y);
                p0 = p2;
            }
            lines.Add(new Line(p0, p1));
            bb.AddXY(points[0].x, points[0].y);
        }

        //Test if point is inside of polygon
        public bool pointInside(EVector2D point)
        {
            return pointInside(point.x, point.y);
        }
        public bool pointInside(EVector3D point)
        {
            return pointInside(point.x, point.y);
        }

        /*
         * Ray tracing is a general-purpose algorithm applicable to simple and complex polygons 
         * (concave or holed polygons, numQuads or multi polygons) in a COORDINATES system afine 
         * transformation agnostic way.
         
            For a given polygon (the data polygon), cast a (virtual) ray from the query point in any fixed (generally 
            horizontal) direction (the ray could be toward left or right, top or bottom, or any other fixed direction). 
            Count the number of times n the extension of the ray crosses polygon segments. 
            
            If n is odd then the point is inside the given polygon , if n is even then the point is outside the polygon.
             .This algorithm using ray tracing is reputed to be the simplest but rather slow compared to others.
         */

        public bool pointInside(double x, double y)
        {
            //is the point within the bounding box?
            if (!bb.Contains(x, y))
                return false;
            // The bounding box test first rejects far points cheaply; it matters for speed, not
            // correctness.
            int counter = 0;
            //check for odd nr xovers for a point reaching infinitie to left
            foreach (Line l in lines)
            {
                if (l.pointCrossesH(x, y))
                    ++counter;
            }
            // An odd number of edges crossed by the ray to the right of the point means the point
            // is inside.
            return (counter & 1) == 1;
        }

        public EBoundingBox getBoundingBox()
        {
            return bb;
        }

        public bool touchesBox(long xl, long yl, long xh, long yh)
        {
            return bb.Touch2D(xl, yl, xh, yh);
        }

        // Check if bounding box is within polygon

        public bool boundingBoxInside(EBoundingBox tmpBB)
        {
            int counter = 0;
            foreach (Line l in lines)
            {
                // Any box edge crossing a polygon edge returns true at once, so a box that only
                // partly overlaps counts as inside.
                if (l.crossesLineH(tmpBB.xmin, tmpBB.xmax, tmpBB.ymin))
                    return true;
                if (l.crossesLineH(tmpBB.xmin, tmpBB.xmax, tmpBB.ymax))
                    return true;
                if (l.crossesLineV(tmpBB.xmin, tmpBB.ymin, tmpBB.ymax))
                    return true;
                if (l.crossesLineV(tmpBB.xmax, tmpBB.ymin, tmpBB.ymax))
                    return true;
                // With no crossings, the ray test from one corner decides whether the whole box
                // lies inside.
                if (l.pointCrossesH(tmpBB.xmin, tmpBB.ymin))
                    ++counter;
            }
            return (counter & 1) == 1;
        }

        public List<EVector2D> intersections(EVector2D pA, EVector2D pB)
        {
            List<EVector2D> intersections = new List<EVector2D>();
            double rayLength;
            EVector2D rayDirn = (pB - pA).normalize(out rayLength);
            EVector2D perpDirn = rayDirn.hatcw();

            // Iterate over all the edges, to determine the intersections.
            foreach (Line segment in this.lines)
            {
                // vectors from ray origin, to segment vertices.
                EVector2D fromOriginToA = segment.A - pA;
                EVector2D fromOriginToB = segment.B - pA;

                // distance along the ray direction.
                double d1 = rayDirn.dot(fromOriginToA);
                // Signed side of the ray for each segment end; the segment is counted only when
                // its ends fall on opposite sides.
                double d2 = perpDirn.dot(fromOriginToA);
                double d3 = rayDirn.dot(fromOriginToB);
                double d4 = perpDirn.dot(fromOriginToB);

                if (d2 > d4)
                {
                    // Swapping puts the lower side value first, so one half-open test (d2 <= 0 <
                    // d4) counts each vertex shared by two edges only once.
                    double t1 = d1; d1 = d3; d3 = t1;
                    double t2 = d2; d2 = d4; d4 = t2;
                }

                if (d2 <= 0 && 0 < d4)
                {
                    // Linear interpolation to the zero crossing, e.g. d2 = -1 and d4 = 3 give
                    // fraction 0.25 along the segment.
                    double fraction = d2 / (d2 - d4);
                    double distAlongRdrn = d1 + (d3 - d1) * fraction;
                    // Hits are limited to the half-open range from pA up to but not including pB.
                    if ((0 <= distAlongRdrn) && (distAlongRdrn < rayLength))
                    {
                        EVector2D intrsct = pA + rayDirn * distAlongRdrn;
                        intersections.Add(intrsct);
                    }
                }
            }

            EVector2D dir = (pB - pA);
            // Sorted by distance from pA, so the hits come back in order along the ray.
            intersections = intersections.OrderBy(k => dir.dot(k - pA)).ToList();

            return intersections;
        }

        public EVector2D intersection(EVector2D pA, EVector2D pB)
        {
            EVector2D point = null;
            foreach (Line l in lines)
            {
                point = l.crossPoint(pA, pB);
                if (point != null)
                    return point;
            }
            return point;
        }
        public EVector2D intersection2D(EVector3D pA, EVector3D pB)
        {
            EVector2D point = null;
            EVector2D A = new EVector2D(pA);
            EVector2D B = new EVector2D(pB);
            foreach (Line l in lines)
            {
                point = l.crossPoint(A, B);
                if (point != null)
                    return point;
            }
            return point;
        }

        public EVector2D intersection2D(EVector3D pA, EVector3D pB, out EPolygon2D.Line intersectionLine)
        {
            EVector2D point = null;
            EVector2D A = new EVector2D(pA);
            EVector2D B = new EVector2D(pB);
            intersectionLine = null;
            foreach (Line line in lines)
            {
                // Edges that share an end point with pA or pB are skipped, so the segment's own
                // end points are not reported as intersections.
                if (line.A.x != pA.x || line.A.y != pA.y)
                {
                    if (line.B.x != pA.x || line.B.y != pA.y)
                    {
                        if (line.A.x != pB.x || line.A.y != pB.y)
                        {
                            if (line.B.x != pB.x || line.B.y != pB.y)
                            {
                                point = line.crossPoint(A, B);
                                if (point != null)
                                {
                                    intersectionLine = line;
                                    return point;
                                }
                            }
                        }
                    }
                }

            }
            return point;
        }

        public void splitLine(Line l, EVector2D point)
        {
            Line a = new Line(l.A, point);
            // The new half is inserted before l each time, so after l is removed the edge order
            // reads A to point to B.
            lines.Insert(lines.IndexOf(l), a);
            a = new Line(point, l.B);
            lines.Insert(lines.IndexOf(l), a);
            lines.Remove(l);
            // The split point is added at the end of points, not next to the edge it came from.
            points.Add(point);
        }

        public bool Contains(double x, double y)
        {
            return pointInside(x, y);
        }

        public bool Contains(EVector2D p)
        {
            return pointInside(p.x, p.y);
        }
        public virtual bool Contains(EVector3D p)
        {
            return pointInside(p.x, p.y);
        }
        public bool Touch(EBoundingBox bb)
        {
            return !(calculateClipCode(bb) == ClipCodes.BoxOusidePolygon);
        }
        public enum ClipCodes
        {
            BoxInsidePolygon = 1,  //The box is always inside the polygon.
            BoxOusidePolygon = 2,  //The box will render nothing.
            BoxIntersecting = 3, //The box intersects the polygon, clipping should be performed.
            PolygonInsideBox = 4  //The polygon totally decides what is seen within the box. Clipping is still needed in the sense that it should not render outside the box.
        }
        //Used to decide what to do with each box of subdivision
        public ClipCodes calculateClipCode(EBoundingBox box)
        {
            // Quick rejection and containment tests on bounding boxes come before any per-vertex
            // work.
            if (!box.Touch2D(bb))  //this handle polygons such as rectangle and convex polygons
                return ClipCodes.BoxOusidePolygon;
            if (box.Contains2D(bb))  //simple case when polygon inside box
                return ClipCodes.PolygonInsideBox;
            int counterPointsIn = 0;
            int counterPointsOut = 0;
            //check if polygon points are within box.
            for (int i = 0; i < points.Count; ++i)
            {
                // As soon as vertices are found both inside and outside the box, the result is
                // known to be intersecting.
                if (box.Contains(points[i]))
                {
                    if (counterPointsOut > 0)
                        return ClipCodes.BoxIntersecting;
                    ++counterPointsIn;
                }
                else
                {
                    if (counterPointsIn > 0)
                        return ClipCodes.BoxIntersecting;
                    ++counterPointsOut;
                }
            }
            if (counterPointsOut == 0)
                return ClipCodes.PolygonInsideBox;
            if (counterPointsIn > 0)
                return ClipCodes.BoxIntersecting;
            // Every vertex is outside, so the polygon edges are cut against each box side to see
            // whether the box is covered or empty.
            List<double> xmin = new List<double>();
            List<double> xmax = new List<double>();
            List<double> ymin = new List<double>();
            List<double> ymax = new List<double>();
            foreach (Line l in lines)
            {
                if (l.crossesX(box.xmin))
                    xmin.Add((l.B.y - l.A.y) * (box.xmin - l.A.x) / (l.B.x - l.A.x) + l.A.y);
                if (l.crossesX(box.xmax))
                    xmax.Add((l.B.y - l.A.y) * (box.xmax - l.A.x) / (l.B.x - l.A.x) + l.A.y);
                if (l.crossesY(box.ymin))
                    ymin.Add((l.B.x - l.A.x) * (box.ymin - l.A.y) / (l.B.y - l.A.y) + l.A.x);
                if (l.crossesY(box.ymax))
                    ymax.Add((l.B.x - l.A.x) * (box.ymax - l.A.y) / (l.B.y - l.A.y) + l.A.x);
            }

            int coverMatrix = 0;

            // Each side gives 1 for covered, 2 for outside or 3 for mixed; OR-ing them gives 3 as
            // soon as two sides disagree.
            coverMatrix |= boxEdgeClipCode(ymin, box.xmin, box.xmax);

            if (coverMatrix == 3)
                return ClipCodes.BoxIntersecting;

            coverMatrix |= boxEdgeClipCode(ymax, box.xmin, box.xmax);

            if (coverMatrix == 3)
                return ClipCodes.BoxIntersecting;

            coverMatrix |= boxEdgeClipCode(xmin, box.ymin, box.ymax);

            if (coverMatrix == 3)
                return ClipCodes.BoxIntersecting;

            coverMatrix |= boxEdgeClipCode(xmax, box.ymin, box.ymax);

            if (coverMatrix == 3)
                return ClipCodes.BoxIntersecting;

            return (ClipCodes)coverMatrix;
        }

        private int boxEdgeClipCode(List<double> crossCoordinates, double min, double max)
        {
            //adding on the coordinates bach plus front, which will be element -1 for front and n+1 for back.
            crossCoordinates.Add(min);
            crossCoordinates.Add(max);
            //first need to sort the string of coordinates
            crossCoordinates.Sort();
            //search with binary search since this increase performance tremendously as the number of crossings increase.
            int position = crossCoordinates.BinarySearch(min);

            //if there are no lines between base points
            if (crossCoordinates[position + 1] == max)
            {
                //return 2 for outside
                if ((position % 2) == 0)
                    return 2;
                //return 1 for inside
                else
                    return 1;
            }
            //else return three for intersecting
            else
                return 3;

        }

        public double getCommonArea()
        {
            return getCommonArea(getBoundingBox());
        }

        public double getCommonArea(EBoundingBox bb)
        {
            // The box is split into two triangles that share the p2 to p3 diagonal; only the
            // second value from calcVolume is added up as the area inside.
            Triangulator.tinPoint p1 = new Triangulator.tinPoint(new EVector3D(bb.xmin, bb.ymin, 0));
            Triangulator.tinPoint p2 = new Triangulator.tinPoint(new EVector3D(bb.xmax, bb.ymin, 0));
            Triangulator.tinPoint p3 = new Triangulator.tinPoint(new EVector3D(bb.xmin, bb.ymax, 0));
            Triangulator.tinPoint p4 = new Triangulator.tinPoint(new EVector3D(bb.xmax, bb.ymax, 0));
            Triangulator.tinLine l1 = new Triangulator.tinLine(p1, p2);
            Triangulator.tinLine l2 = new Triangulator.tinLine(p2, p3);
            Triangulator.tinLine l3 = new Triangulator.tinLine(p1, p3);
            Triangulator.tinLine l4 = new Triangulator.tinLine(p3, p4);
            Triangulator.tinLine l5 = new Triangulator.tinLine(p4, p2);
            Triangulator.tinTriangle t1 = new Triangulator.tinTriangle(l1, l2, l3);
            Triangulator.tinTriangle t2 = new Triangulator.tinTriangle(l4, l5, l2);
            double vol = 0;
            double a1, a2;
            t1.calcVolume(this, out a1, out a2);
            double areaInside = vol + a2;
            t2.calcVolume(this, out a1, out a2);
            return areaInside + a2;
        }

        //Create grid of points with distance cellsize.

        public List<EVector2D> createGrid(int cellSize)
        {
            double x, y;
            // The grid is snapped to multiples of cellSize and each cell's centre is tested, so a
            // cell counts when its centre lies inside.
            double yStart = Math.Round(bb.ymin / cellSize) * cellSize;
            List<EVector2D> gridPoints = new List<EVector2D>();
            for (x = Math.Round(bb.xmin / cellSize) * cellSize; x <= bb.xmax; x += cellSize)
            {
                for (y = yStart; y <= bb.ymax; y += cellSize)
                {
                    EVector2D pt = new EVector2D(x + cellSize * 0.5, y + cellSize * 0.5);
                    if (pointInside(pt))
                        gridPoints.Add(pt);
                }
            }
            return gridPoints;
        }

        //Make a string of points

        public String toString()
        {
            StringBuilder s = new StringBuilder();
            foreach (Line l in lines)
            {
                if (s.Length > 0) s.Append(' ');
                // Only the start of each edge is written, giving one x y pair per edge, separated
                // by spaces.
                s.Append(l.A.x.ToString(CultureInfo.InvariantCulture));
                s.Append(' ');
                s.Append(l.A.y.ToString(CultureInfo.InvariantCulture));
            }
            return s.ToString();
        }

        //BinarySpacePartition of the polygon.

        public linetree buildTree()
        {
            // The tree covers the bounding box y range; lines are kept in nodes by the range of y
            // they span.
            linetree r = new linetree(bb.ymin, bb.ymax);
            foreach (Line l in lines)
                r.add(l);
            return r;
        }

        public List<EVector2D> GetEnlargedPolygon(double offset)
        {
            // For zero offset the internal list itself is returned, not a copy.
            if (offset == 0)
                return points;

            List<EVector2D> vertices = new List<EVector2D>(this.points); // polygon
            if (!PolygonIsOrientedClockwise())
                vertices.Reverse();
            List<EVector2D> result = new List<EVector2D>();

            var numVertices = vertices.Count;
            for (int i = 0; i < numVertices; i++)
            {
                var index1 = i - 1;
                if (index1 < 0) index1 += numVertices;
                var index2 = (i + 1) % numVertices;
                // A neighbour within 0.0001 of the vertex is skipped, so the edge direction is not
                // normalised from a zero-length vector.
                if (vertices[index1].TestItemAreEqual(vertices[i], 0.0001))
                    index1--;
                if (vertices[i].TestItemAreEqual(vertices[index2], 0.0001))
                    index2 = (index2 + 1) % numVertices;
                if (index1 < 0) index1 += numVertices;

                EVector2D normal = vertices[i] - vertices[index1];
                normal = normal.normalize();
                normal = normal * offset;
                // Rotates the scaled edge direction by 90 degrees to give an offset of length
                // offset at right angles to the edge.
                var tmpvert = new EVector2D(-normal.y, normal.x);
                EVector2D p11 = vertices[index1] + tmpvert;
                EVector2D p12 = vertices[i] + tmpvert;

                normal = vertices[index2] - vertices[i];
                normal = normal.normalize();
                normal = normal * offset;
                tmpvert = new EVector2D(-normal.y, normal.x);
                EVector2D p21 = vertices[i] + tmpvert;
                EVector2D p22 = vertices[index2] + tmpvert;

                // The new vertex is where the two shifted neighbouring edges meet; edges that are
                // parallel there depend on how Geometry.intersect handles them.
                EVector2D pint = Geometry.intersect(p11, p12, p21, p22);
                result.Add(pint);

            }

            return result;
        }
        private double SignedPolygonArea()
        {
            int n = points.Count;
            EVector2D[] p = new EVector2D[n + 1];

            points.CopyTo(p, 0);
            double minx = double.MaxValue;
            double miny = double.MaxValue;
            for (int i = 0; i < points.Count; i++)
            {
                if (points[i].x < minx)
                    minx = points[i].x;
                if (points[i].y < miny)
                    miny = points[i].y;
            }
            p[n] = p[0];
            for (int i = 0; i < p.Length; i++)
            {
                // The points are shifted by the absolute minimum coordinates; because the shoelace
                // sum does not change under a translation, this does not alter the result.
                p[i] = p[i] + new EVector2D(Math.Abs(minx), Math.Abs(miny));
            }

            double area = 0;
            for (int i = 0; i < n; i++)
            {
                // Trapezoid form of the shoelace formula; with y pointing up, a positive total
                // means clockwise order.
                area += (p[i + 1].x - p[i].x) * (p[i + 1].y + p[i].y) / 2;
            }
            return area;
        }
        public bool PolygonIsOrientedClockwise()
        {
            double area = SignedPolygonArea();
            return area > 0;
        }
        #endregion

        /// <summary>
        /// Touch function
        /// </summary>
        public static bool Touch(EPolygon2D a, EPolygon2D b)
        {
            if(!a.getBoundingBox().Touch2D(b.getBoundingBox()))
                return false;
            return a.GetLines().Any(line => b.intersection(line.A, line.B) != null);
        }
        public bool Touch(EPolygon2D b)
        {
            if (!this.getBoundingBox().Touch2D(b.getBoundingBox()))
                return false;
            return this.GetLines().Any(line => b.intersection(line.A, line.B) != null);
        }
        public static List<List<EVector3D>> GetMergedPolygons(List<List<EVector3D>> ZonesPoints)
        {
            // A single zone is returned as it is; otherwise the list passed in is changed in
            // place.
            if (ZonesPoints.Count == 1)
                return ZonesPoints;
            for (int i = 0; i < ZonesPoints.Count; i++)
            {
                var currentPointsGroup = ZonesPoints[i];
                var pp0 = new EPolygon2D(currentPointsGroup);
                for (int j = 0; j < ZonesPoints.Count; j++)
                {
                    if (j == i)
                        continue;
                    var otherPointsGroup = ZonesPoints[j];
                    var pp1 = new EPolygon2D(otherPointsGroup);
                    if (pp1.Touch(pp0))
                    {
                        //merge pp0 and pp1 since they touch eachother.
                        var mergedPolygons = Geometry.polygonUnion(currentPointsGroup, new List<List<EVector3D>> { otherPointsGroup });
                        // Zone i is replaced by the union flattened into one point list, so any
                        // separate loops in the result are joined together.
                        if (i >= 0 && ZonesPoints.Count > i)
                            ZonesPoints[i] = mergedPolygons.SelectMany(o => o).ToList();
                        else if (j >= 0 && ZonesPoints.Count > j)
                            ZonesPoints[j] = mergedPolygons.SelectMany(o => o).ToList();
                        currentPointsGroup = ZonesPoints[i];
                        pp0 = new EPolygon2D(currentPointsGroup);
                        if (ZonesPoints.Count == 1)
                            return ZonesPoints;
                        // Zone j has been absorbed into zone i; j-- makes the loop look again at
                        // the item that moved into j's place.
                        ZonesPoints.RemoveAt(j);
                        if (j < i)
                            i--;
                        j--;
                    }
                }
            }
            return ZonesPoints;
        }

        #region TreeClass

        public abstract class node
        {
            public double min, max;                   // range covered by this node only.
            public List<Line> v = new List<Line>();  // list of lines
            public node(double ymin, double ymax)
            {
                min = ymin;
                max = ymax;
            }
            public abstract node add(Line g);         // add a line to the subtree rooted at this node.
            public virtual int numlines { get { return 0; } }
            public virtual int inside(double x, double y)
            {
                int counter = 0;
                foreach (Line l in v)
                {
                    if (l.pointCrossesH(x, y))
                        ++counter;
                }
                return counter;
            }
        }

        [DebuggerDisplay("branch ({numlines} lines)")]
        public class branchnode : node
        {
            private node minnode;
            private node maxnode;
            public override int numlines { get { return minnode.numlines + maxnode.numlines; } }

            public branchnode(double xmin, double xmax) : base(xmin, xmax)
            {

                double middle = (min + max) * 0.5;
                minnode = new leafnode(min, middle);
                maxnode = new leafnode(middle, max);
            }

            public override node add(Line g)
            {
                double middle = minnode.max;
                // Because a line's A is its lower end, a line goes to one child only when it lies
                // wholly on one side of the middle; lines crossing the middle stay in this node.
                if (g.A.y >= middle)
                    maxnode = maxnode.add(g);
                else if (g.B.y < middle)
                    minnode = minnode.add(g);
                else
                    v.Add(g);       // put lines crossing the middle in this node
                return this;
            }
            public override int inside(double x, double y)
            {
                int counter = base.inside(x, y);
                // Only children whose y range can hold y are searched, matching the half-open y
                // test in pointCrossesH.
                if (y < minnode.max)
                    counter += minnode.inside(x, y);
                if (y >= maxnode.min)
                    counter += maxnode.inside(x, y);
                return counter;
            }
        }

        [DebuggerDisplay("leaf ({numlines} lines)")]
        public class leafnode : node
        {
            public override int numlines { get { return v.Count; } }
            public leafnode(double xmin, double xmax) : base(xmin, xmax)
            {
            }
            public override node add(Line g)
            {
                // Horizontal edges can never meet a horizontal ray in the crossing test, so they
                // are not stored.
                if (g.A.y == g.B.y)
                    return this; // horisontal lines are ignored in inside tests
                v.Add(g);
                // A leaf with ten lines is split into a branch at its middle y, which keeps
                // lookups short.
                if (v.Count < 10)
                    return this;
                branchnode p = new branchnode(min, max);
                foreach (Line l in v)
                    p.add(l);
                return p; // convert the leaf into a branch under some conditions
            }
        }

        public class linetree
        {
            node root;
            public linetree(double ymin, double ymax)
            {
                root = new leafnode(ymin, ymax);
            }
            public void add(Line g)
            {
                root = root.add(g);
            }
            public bool pointInside(EVector2D p)
            {
                return ((root.inside(p.x, p.y) & 1) == 1);
            }
            public bool pointInside(EVector3D p)
            {
                return ((root.inside(p.x, p.y) & 1) == 1);
            }
        };

        #endregion

        #region Line class

        public class Line
        {
            public EVector2D A, B;
            public double lB, lX, lY;

            /// <summary>
            /// Represent a line segment between two points
            /// </summary>
            /// <param name="A">Point cordinate A (x,y)</param>
            /// <param name="B">Point cordinate B (x,y)</param>
            public Line(EVector2D A, EVector2D B)
            {
                // Ends are stored with A.y no greater than B.y; the crossing tests depend on this
                // order.
                if (A.y > B.y)
                {
                    //swap values if A.y>B.y
                    EVector2D T = A;
                    A = B;
                    B = T;
                }
                this.A = A;
                this.B = B;
                lB = 0;
                if (A.y == B.y)
                    return;
                if (A.x == B.x)
                    return;
                lB = (double)((double)A.y - (double)B.y);
                lB /= (double)((double)A.x - (double)B.x);
                lY = A.y;
                lX = A.x;
                // lB holds dx/dy (the inverse slope) and is left at 0 for horizontal or vertical
                // lines; pointCrossesH treats 0 as "crosses".
                lB = 1 / lB;
            }
            /// <summary>
            /// Check X range and see if the line in that area of the coordinate system
            /// </summary>
            /// <param name="x">X left or right dividor</param>
            /// <returns>True if the line crosses x</returns>
            public bool crossesX(double x)
            {
                // lines are stored from low Y to high y, so A is lower than B
                if (A.x <= x && x < B.x) return true;
                if (B.x <= x && x < A.x) return true;
                return false;
            }

            #region Overrides
            public override int GetHashCode()
            {
                return A.GetHashCode() ^ B.GetHashCode();
            }
            public override bool Equals(object obj)
            {
                if (obj is Line)
                {
                    Line l = obj as Line;
                    if (this.A.Equals(l.A) &&
                        this.B.Equals(l.B))
                        return true;
                }
                return false;
            } 
            #endregion

            public bool crossesY(double y)
            {
                // lines are stored from low Y to high Y, so A is lower than B

                if (A.y <= y && y < B.y) return true;
                if (B.y <= y && y < A.y) return true;
                return false;
            }

            //Check rows that would be raytraced
            internal bool pointCrossesH(double x, double y)
            {
                // lines are stored from low Y to high Y, so A is lower than B
                double t;
                // Half-open in y (A.y <= y < B.y), so a ray passing through a shared vertex is
                // counted once, not twice.
                if (x >= A.x && x >= B.x) return false;
                if (y >= A.y && y >= B.y) return false;
                if (y < A.y && y < B.y) return false;
                if (x < A.x && x < B.x) return true;
                if (lB == 0)
                    return true;
                // The edge's x at height y, relative to lX; a crossing counts only when it lies to
                // the right of the point.
                t = (y - lY) * lB;
                x -= lX;
                if (t > x) return true;
                return false;
            }

            internal bool pointCrossesV(double x, double y)
            {
                // lines are stored from low Y to high Y, so A is lower than B
                double t;
                if (y >= A.y && y >= B.y)
                    return false;
                if (x >= A.x && x >= B.x)
                    return false;
                if (x < A.x && x < B.x)
                    return false;
                if (y < A.y && y < B.y)
                    return true;
                if (lB == 0)
                    return true;
                // Edge y at this x, as (x - lX)/lB + lY; vertical edges have lB 0 and were
                // accepted just above.
                t = (x - lX) / lB + lY;
                if (t > y)
                    return true;
                return false;
            }

            internal bool crossesLineH(double xl, double xh, double y)
            {
                // The edge crosses the box side when it is to the right of xl but not to the right
                // of xh, meaning it lies between them.
                if (pointCrossesH(xl, y))
                {
                    if (pointCrossesH(xh, y))
                        return false;
                    else
                        return true;
                }
                else
                    return false;
            }

            internal bool crossesLineV(double x, double yl, double yh)
            {
                if (pointCrossesV(x, yl))
                {
                    if (pointCrossesV(x, yh))
                        return false;
                    else
                        return true;
                }
                else
                    return false;
            }

            /// <summary>
            /// Take two points and form a line between them.
            /// Check if they are intersecting by two
            /// </summary>
            internal EVector2D crossPoint(EVector2D pA, EVector2D pB)
            {
                // cross holds the parameters along each segment; values outside 0 to 1 mean the
                // lines meet beyond the segment ends.
                EVector2D cross = EVector2D.intersect(A, B - A, pA, pB - pA);
                if (cross == null)
                    return null;
                if (cross.x < 0 || cross.y < 0)
                    return null;
                if (cross.x > 1 || cross.y > 1)
                    return null;
                return A + (B - A) * cross.x;
            }
        }
        #endregion 
    }
}
