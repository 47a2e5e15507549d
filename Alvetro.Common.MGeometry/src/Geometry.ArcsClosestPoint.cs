/*
 * Polyline, point-cloud and arc helpers for the shared Geometry class. join glues two polylines
 * whose endpoints meet and drops the repeated points. getWidthAndLengthOfPointCloud measures a
 * cloud in a frame aligned to its least-squares line. calculateArcWithCorrectTotalLength bisects a
 * radial scale until the chord length matches the arc length. Closest3DPointOn3DPolyline projects
 * a point onto every segment and keeps the best one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Alvetro.Common.MGeometry
{
    public static partial class Geometry
    {


        /// <summary>
        /// Returns false and leaves `a` unchanged when no endpoint of `a` matches an endpoint of
        /// `b`. For a = [P,Q] and b = [Q,R], `a` becomes [P,Q,Q,R] and then [P,Q,R].
        /// </summary>
        private static bool join(List<EVector3D> a, List<EVector3D> b)
        {
            if (!flipandappend(a, b)) return false;
            removedoublets(a);
            return true;
        }

        private static void removedoublets(List<EVector3D> a)
        {
            // Stepping i back after RemoveAt checks the new neighbour again, so runs of three or
            // more equal points shrink to one.
            for (int i = 1; i < a.Count; i++)
                if (a[i].equalTo(a[i - 1]))
                    a.RemoveAt(i--);
        }

        /// <summary>
        /// Keeps the direction of `a` and reverses `b` only where needed so the shared endpoints
        /// touch. The four cases are tried in order and only the first match is applied. First and
        /// Last throw on an empty list.
        /// </summary>
        private static bool flipandappend(List<EVector3D> a, List<EVector3D> b)
        {
            if (a.First().equalTo(b.First()))
            {
                a.InsertRange(0, flip(b));
                return true;
            }

            if (a.First().equalTo(b.Last()))
            {
                a.InsertRange(0, b);
                return true;
            }

            if (a.Last().equalTo(b.First()))
            {
                a.AddRange(b);
                return true;
            }

            if (a.Last().equalTo(b.Last()))
            {
                a.AddRange(flip(b));
                return true;
            }

            return false;
        }

        private static List<EVector3D> flip(List<EVector3D> v)
        {
            var B = new List<EVector3D>(v.Count);

            for (int i = v.Count - 1; i >= 0; i--)
                B.Add(v[i]);

            return B;
        }

        public static void getWidthAndLengthOfPointCloud(List<EVector3D> uu, out double width, out double length)
        {
            width = 0;
            length = 0;
            if (uu == null) return;

            //Find distinct points only
            uu = uu.Distinct().ToList<EVector3D>();

            if (uu.Count < 2)
                return;

            //find orientation of point cloud
            var fit = FitLineLeastSquares(uu);
            // Item1 is the origin and Item2 the direction of the fitted line. The cloud is
            // projected onto this direction and onto xx.hat().
            var org = fit.Item1;
            var xx = fit.Item2;

            



            //x axis is direction line was fit to
            //y axis is z-axis crossproduct x-axis;
            var yy = xx.hat();

            EVector3D q = new EVector3D();
            EBoundingBox bb = new EBoundingBox();

            foreach (var pnt in uu)
            {
                q.set(pnt);
                q.Sub(org);
                var q1 = xx.dot(q);
                var q2 = yy.dot(q);

                // The box collects the projected coordinates, so dx and dy are extents in the
                // fitted frame and not in world axes.
                bb.Add(q1, q2);
            }

            var widthl = bb.dx;
            var heightl = bb.dy;

            width = Math.Min(widthl, heightl);
            length = Math.Max(widthl, heightl);
        }





        /// <summary>
        /// Builds n points along an arc of radius |R| swept by `angle` radians. The end points stay
        /// on the circle, and the inner points are scaled outward by a common factor t, bisected
        /// between 1 and 1.8 for up to 100 rounds. The search stops when the polyline length is
        /// within acceptableError of L * angle. For n = 3 and a 90-degree arc of radius 1, the
        /// unscaled chords sum to about 1.531 against a target of about 1.571, so t must exceed 1.
        /// If no round meets the tolerance, the points from the last tried t are returned.
        /// </summary>
        public static List<EVector2D> calculateArcWithCorrectTotalLength(int n, EVector2D R, double angle, double acceptableError)
        {
            double L = R.len();


            List<EVector2D> points = calculatePointsArcOnCircumferance(n, R, angle);
            List<EVector2D> workpoints = makeWorkInstances(points);



            int a = 0;
            int b = points.Count - 1;

            workpoints[a].set(points[a]);
            workpoints[b].set(points[b]);

            double targetLenth = L * angle;



            double min = 1;
            double max = 1.8;
            int count = 100;

            for (int i = 0; i < count; i++)
            {


                double t = (min + max) * 0.5;

                for (int ii = 1; ii < n - 1; ii++)
                {
                    workpoints[ii].set(points[ii]);
                    workpoints[ii].scale(t);
                }
                double q = calculateLength(workpoints);
                if (Math.Abs(q - targetLenth) < acceptableError)
                    break;

                // A polyline that is too short means t was too small, so the lower bound moves up,
                // and otherwise the upper bound moves down.
                if (q < targetLenth)
                    min = t;
                else
                    max = t;

            }



            return workpoints;
        }

        private static List<EVector2D> makeWorkInstances(List<EVector2D> q)
        {
            List<EVector2D> r = new List<EVector2D>(q.Count);
            for (int i = 0; i < q.Count; i++)
                r.Add(new EVector2D());
            return r;
        }

        /// <summary>
        /// Point i is R rotated by -i * angle / (n - 1), so the first point is R itself and the
        /// last is rotated by the full angle.
        /// </summary>
        private static List<EVector2D> calculatePointsArcOnCircumferance(int n, EVector2D R, double angle)
        {
            List<EVector2D> V = new List<EVector2D>();
            for (int i = 0; i < n; i++)
            {
                EVector2D u = new EVector2D(R);
                double delta = (i * angle) / (n - 1);
                u.rotateRAD(-delta);
                V.Add(u);
            }
            return V;
        }

        /// <summary>
        /// Parameters of the IBM hexadecimal float format: base-16 exponent with a bias of 64 and a
        /// 24-bit fraction.
        /// </summary>
        static readonly int _ibmBase = 16;
        static readonly byte _exponentBias = 64;

        static readonly int _threeByteShift = 0x1000000; // == 2^24



        /// <summary>
        /// Gets the closest point on a polyline to a given point.
        /// </summary>
        /// <param name="points">Reference to a polyline.</param>
        /// <param name="refPoint">Point of reference.</param>
        /// <returns>The closest point on polyline (x,y,z) as Double</returns>
        public static EVector3D Closest3DPointOn3DPolyline(EVector3D refPoint, List<EVector3D> points, out bool isOnLine, out List<EVector3D> line)
        {
            EVector3D closestPoint = new EVector3D();
            List<EVector3D> closestPointList = new List<EVector3D>();
            List<EVector3D> closestRefPointList = new List<EVector3D>();
            List<bool> isOnLineList = new List<bool>();
            List<List<EVector3D>> lineList = new List<List<EVector3D>>();

            isOnLine = false;
            line = new List<EVector3D>();

            if (points.Count < 2)
            {
                return closestPoint;
            }

            // For each segment, refPoint is projected onto the segment's infinite line with the
            // parameter dot = (ab·ap)/(ab·ab). When the projection lies outside the segment, the
            // endpoint nearer to the projection becomes the candidate used for ranking.
            for (int i = 1; i < points.Count; i++)
            {
                EVector3D a = points[i - 1];
                EVector3D b = points[i];
                EVector3D ab = b - a;
                EVector3D ap = refPoint - a;
                double dot = ab.dot(ap) / ab.dot(ab);
                ab.Multiply(dot);

                closestPoint = a + ab;
                closestPointList.Add(closestPoint);
                List<EVector3D> tmpLine = new List<EVector3D>();
                tmpLine.Add(a);
                tmpLine.Add(b);
                lineList.Add(tmpLine);
                bool isOnLineTemp = isUponLine(closestPoint, a, b);
                isOnLineList.Add(isOnLineTemp);
                if (isOnLineTemp)
                {
                    closestRefPointList.Add(closestPoint);
                }
                else
                {

                    if (closestPoint.Distance(a) <= closestPoint.Distance(b))
                    {
                        closestRefPointList.Add(a);
                    }
                    else
                    {
                        closestRefPointList.Add(b);
                    }
                }
            }


            // Segments are ranked by the distance from refPoint to each candidate, and a tie keeps
            // the earlier segment. The returned point is the unclamped projection of the chosen
            // segment, with isOnLine telling whether it lies between the endpoints.
            int iClosest = 0;
            double distance = refPoint.Distance(closestRefPointList[0]);
            for (int i = 1; i < closestRefPointList.Count; i++)
            {
                if (refPoint.Distance(closestRefPointList[i]) < distance)
                {
                    distance = refPoint.Distance(closestRefPointList[i]);
                    iClosest = i;
                }
            }

            closestPoint = closestPointList[iClosest];
            isOnLine = isOnLineList[iClosest];
            line = lineList[iClosest];
            return closestPoint;
        }

        /// <summary>
        /// Internal use only
        /// </summary>
        public static bool isUponLine(EVector3D refPoint, EVector3D a, EVector3D b)
        {
            var c = a.Distance(b);

            var distanceTolerance = 0.00000001;

            var d1 = refPoint.Distance(a);
            var d2 = refPoint.Distance(b);

            // A point lies on segment ab when its distances to a and b add up to |ab|, to within
            // 1e-8.
            if (Math.Abs(c - (d1 + d2)) <= distanceTolerance)
            {
                return true;
            }

            else { return false; }
        }

        public static EVector3D GetMidpointBetweenTwo3dPoints(EVector3D vec1, EVector3D vec2)
        {
            return new EVector3D(
                (vec1.X + vec2.X) / 2.0,
                (vec1.Y + vec2.Y) / 2.0,
                (vec1.Z + vec2.Z) / 2.0);
        }

        public static String getDigits(String s)
        {
            StringBuilder sb = new StringBuilder();
            // Keeps only the characters for which isDigit is true, in their original order.
            foreach (char c in s)
            {
                if (c.isDigit())
                    sb.Append(c);
            }
            return sb.ToString();
        }

    }
}
