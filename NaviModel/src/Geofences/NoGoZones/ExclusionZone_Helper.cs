/*
 * Geometry for a pipe, meaning a polyline of centimetre points swept with a radius. It is treated
 * as consecutive finite cylinders joined by spheres at each interior vertex.
 * FindIntersectionPointsPipe multiplies the segment ends by 100 into the pipe's units and gathers
 * crossings with each cylinder and each interior joint sphere. It orders each cylinder step's
 * crossings from the segment start and divides the results back by 100. IsPointInsidePipe tests
 * the same union of shapes. Flat end caps count as walls only at the pipe's first base and last
 * top, while the joint spheres close the gaps between neighbouring cylinders.
 */
using Alvetro.Common.MGeometry;
using System;
using System.Collections.Generic;
using System.Linq;
using Vec3 = Alvetro.Common.MGeometry.EVector3D;

namespace NaviModel.GeoFences.NoGoZones
{
    public class ExclusionZone_Helper
    {
        public static IList<EVector3D> FindIntersectionPointsPipe(IList<EVector3D> pipe_cm,
            double radius_cm,
            EVector3D segmentStartPoint,
            EVector3D segmentEndPoint)
        {
            IList<EVector3D> currentCrossings = new List<EVector3D>();
            var intersectionPointsInOrder = new List<EVector3D>();
            for (int i = 0; i < pipe_cm.Count - 1; i++)
            {
                // Caps exist only at the open ends. For a 3-point pipe, cylinder 0 allows its base
                // and cylinder 1 allows its top, and the sphere at point 1 joins them.
                bool allowBase = i == 0;
                bool allowTop = i == pipe_cm.Count - 2;
                var cylinder_cm = new List<EVector3D> { pipe_cm[i], pipe_cm[i + 1] };
                var intersections = new List<EVector3D>();

                intersections.AddRange(NoGoZones.ExclusionZone_Helper.FindLineCylinderIntersections(cylinder_cm, radius_cm,
                    new List<EVector3D> { segmentStartPoint*100, segmentEndPoint*100 }, allowBase, allowTop));

                // Spheres are added only at interior vertices, i.e. the top of every cylinder
                // except the last.
                if (!allowTop)
                {

                    intersections.AddRange(NoGoZones.ExclusionZone_Helper.FindLineSphereIntersections(pipe_cm[i + 1], radius_cm,
                        new List<EVector3D> { segmentStartPoint*100, segmentEndPoint*100 }));

                }

                // Sorting happens within one cylinder step, so the combined list follows pipe
                // order first and segment order only inside each step.
                intersectionPointsInOrder.AddRange(SortPointsOnPolyline(intersections, new List<EVector3D> { segmentStartPoint * 100, segmentEndPoint * 100 }));

            }

            if (intersectionPointsInOrder.Any())
            {
                foreach (var eVector3D in intersectionPointsInOrder)
                {
                    currentCrossings.Add(eVector3D/100);
                }
            }

            return currentCrossings;
        }

        /// <summary>
        /// Returns true at the first cylinder or joint sphere that contains the point; a pipe of
        /// fewer than two points never loops and gives false. includeEdge decides whether points on
        /// a surface count.
        /// </summary>
        public static bool IsPointInsidePipe(Vec3 point_cm, IList<Vec3> pipe_cm, double radius_cm, bool includeEdge = false)
        {
            for (int i = 0; i < pipe_cm.Count - 1; i++)
            {
                bool allowBase = i == 0;
                bool allowTop = i == pipe_cm.Count - 2;
                var cylinder_cm = new List<Vec3> { pipe_cm[i], pipe_cm[i + 1] };
                if (!allowTop && NoGoZones.ExclusionZone_Helper.IsPointInsideSphere(point_cm, pipe_cm[i + 1], radius_cm,includeEdge))
                {
                    return true;
                }
                if (NoGoZones.ExclusionZone_Helper.IsPointInsideCylinder(point_cm, cylinder_cm, radius_cm, allowBase, allowTop,includeEdge))
                {
                    return true;
                }
            }

            return false;
        }

        public static IList<Vec3> FindLineCylinderIntersections(IList<Vec3> pipe_cm, double radius_cm, IList<Vec3> lineSegment, bool intersectWithBase, bool intersectWithTop)
        {
            IList<Vec3> intersections = new List<Vec3>();

            Vec3 cylinderDirection = (pipe_cm[1] - pipe_cm[0]) / (pipe_cm[1] - pipe_cm[0]).Length;
            Vec3 CA = (lineSegment[0] - pipe_cm[0]);
            Vec3 AB = lineSegment[1] - lineSegment[0];
            // CA and AB are split into parts along the axis and perpendicular to it. The
            // perpendicular distance at parameter t is the length of CA_part + t·AB_part, and
            // setting its square equal to the squared radius gives a·t² + b·t + c = 0.
            double t_CA = CA.dot(cylinderDirection);
            double t_AB = AB.dot(cylinderDirection);
            Vec3 CA_part = CA - cylinderDirection * t_CA;
            Vec3 AB_part = AB - cylinderDirection * t_AB;

            double a = AB_part.dot(AB_part);
            double b = 2 * CA_part.dot(AB_part);
            double c = CA_part.dot(CA_part) - radius_cm * radius_cm;
            double discriminant = b * b - 4 * a * c;
            // a is zero when AB has no perpendicular part, so the segment runs parallel to the
            // axis and never crosses the side wall. Endpoints lying inside the cylinder, edges
            // included, are reported instead.
            if (a == 0)
            {
                if (IsPointInsideCylinder(lineSegment[0], pipe_cm.ToList(), radius_cm, true, true, true))
                {
                    intersections.Add(lineSegment[0]);
                }
                if (IsPointInsideCylinder(lineSegment[1], pipe_cm.ToList(), radius_cm,true, true, true))
                {
                    intersections.Add(new Vec3(lineSegment[1]));
                }
            }
            else if (a != 0 && discriminant >= 0)
            {
 
                double sqrtDiscriminant = Math.Sqrt(discriminant);
                // Example: CA_part (-300,0,0), AB_part (600,0,0), radius 100 gives a=360000,
                // b=-360000, c=80000 and discriminant 1.44e10. That yields t1=1/3 and t2=2/3, at
                // perpendicular offsets -100 and +100.
                double t1 = (-b - sqrtDiscriminant) / (2 * a);
                double t2 = (-b + sqrtDiscriminant) / (2 * a);

                var tList = new List<double>();
                // Check if t is within the line segment bounds
                if(t1 >= 0 && t1 <= 1) tList.Add(t1); 

                // Check if t is within the line segment bounds
                if(t2 >= 0 && t2 <= 1) tList.Add(t2);

                foreach (var t in tList)
                {
                                    
                    Vec3 p = lineSegment[0] + AB * t;
                    double projectionScale = (p - pipe_cm[0]).dot(cylinderDirection);

                    // Check if the projection is within the finite cylinder height
                    if (projectionScale >= 0 && projectionScale <= (pipe_cm[1] - pipe_cm[0]).Length)
                    {
                        intersections.Add(new Vec3(p));
                    }
                }

            }

            if (intersectWithBase || intersectWithTop)
            {
                var ps = new List<Vec3>();
                if (intersectWithBase)
                {
                    ps.Add(pipe_cm[0]);  //Base
                }

                if (intersectWithTop)
                {
                    ps.Add(pipe_cm[1]); //Top
                }

                foreach (var p in ps)
                {
                    // tB is where the segment reaches the cap plane, taken from its axial travel
                    // t_AB. Example: start 50 cm before the base with 200 cm axial travel gives tB
                    // = 50/200 = 0.25.
                    double tB = (p - lineSegment[0]).dot(cylinderDirection) / t_AB;
                    if (tB >= 0 && tB <= 1)
                    {
                        Vec3 intersectPoint = lineSegment[0] + AB * tB;
                        // The plane hit counts only inside the cap disc, tested with squared
                        // distances to avoid a square root.
                        if ((intersectPoint - p).dot(intersectPoint - p) <= (radius_cm * radius_cm))
                        {
                            intersections.Add(new Vec3(intersectPoint));
                        }
                    }
                }
            }

            return intersections;
        }
        /// <summary>
        /// The same quadratic as the cylinder, using full vectors from the sphere centre, with
        /// roots limited to the segment's t range of [0,1].
        /// </summary>
        public static IList<Vec3> FindLineSphereIntersections(Vec3 sphereCenter, double radius_cm, IList<Vec3> lineSegment)
        {
            IList<Vec3> intersections = new List<Vec3>();

            Vec3 CA = lineSegment[0] - sphereCenter;
            Vec3 AB = lineSegment[1] - lineSegment[0];
            double a = AB.dot(AB);
            double b = 2 * CA.dot(AB);
            double c = CA.dot(CA) - radius_cm * radius_cm;

            double discriminant = b * b - 4 * a * c;

            if (discriminant >= 0)
            {
                // At least one intersection occurs
                double sqrtDiscriminant = Math.Sqrt(discriminant);
                double t1 = (-b - sqrtDiscriminant) / (2 * a);
                double t2 = (-b + sqrtDiscriminant) / (2 * a);

                // Check if intersection points are within the line segment bounds
                var tList = new List<double>();
                if (t1 >= 0 && t1 <= 1) tList.Add(t1);

                if (t2 >= 0 && t2 <= 1) tList.Add(t2);

                foreach (var t in tList)
                {

                    Vec3 intersectionPoint = lineSegment[0] + AB * t;
                        intersections.Add(new Vec3(intersectionPoint));
                    }
            }

                return intersections;
        }

        /// <summary>
        /// Each point's key is the path length along the polyline up to it, counted at the first
        /// segment that contains it. A point on no segment gets the whole polyline length and so
        /// sorts last.
        /// </summary>
        private static IList<Vec3> SortPointsOnPolyline(IList<Vec3> points, IList<Vec3> polyline)
        {
            Dictionary<Vec3, double> pointDistances = new Dictionary<Vec3, double>();

            foreach (var point in points)
            {
                double distance = 0;
                for (int i = 0; i < polyline.Count - 1; i++)
                {
                    var segmentStart = polyline[i];
                    var segmentEnd = polyline[i + 1];

                    if (IsPointOnSegment(segmentStart, segmentEnd, point))
                    {
                        distance += (point - segmentStart).Length;
                        break;
                    }
                    else
                    {
                        distance += (segmentEnd - segmentStart).Length;
                    }
                }

                pointDistances[point] = distance;
            }

            return points.OrderBy(point => pointDistances[point]).ToList();
        }
        /// <summary>
        /// A point is on the segment when both cross products are near zero (collinear) and its
        /// distances to the ends sum to the segment length (between them). All checks use the
        /// tolerance 1e-5 in the inputs' units.
        /// </summary>
        private static bool IsPointOnSegment(Vec3 segmentStart, Vec3 segmentEnd, Vec3 point)
        {
            double segmentLength = (segmentEnd - segmentStart).Length;
            double distToStart = (point - segmentStart).Length;
            double distToEnd = (point - segmentEnd).Length;
            double crossProductStart = (point - segmentStart).cross(segmentEnd - segmentStart).Length;
            double crossProductEnd = (point - segmentEnd).cross(segmentEnd - segmentStart).Length;

            // Tolerance for floating-point comparisons
            const double epsilon = 1e-5;

            return Math.Abs(segmentLength - (distToStart + distToEnd)) < epsilon &&
                   Math.Abs(crossProductStart) < epsilon &&
                   Math.Abs(crossProductEnd) < epsilon;
        }



        
        /// <summary>
        /// Uses a 0.01 tolerance along the axis and on the radius. With radius 100 and distance
        /// 99.995, the strict test fails because it needs &lt; 99.99, while the edge test passes
        /// because it needs &lt; 100.01.
        /// </summary>
        private static bool IsPointInsideCylinder(Vec3 point, List<Vec3> pipe_cm, double radius_cm, bool allowBase, bool allowTop, bool includeEdge = false)
        {
            // Calculate cylinder direction vector
            Vec3 cylinderDirection = (pipe_cm[1] - pipe_cm[0]) / (pipe_cm[1] - pipe_cm[0]).Length;

            // Check if the point's projection is within the finite segment bounds
            var t = (point - pipe_cm[0]).dot(cylinderDirection);
            var scale = (pipe_cm[1] - pipe_cm[0]).Length;
            if (t < -0.01 || t > scale + 0.01)
            {
                return false;
            }
            var proj = pipe_cm[0] + (cylinderDirection * t);

            var segmentDistance = (point - proj).Length;

            // Calculate distance from point to segment
            var isInside = segmentDistance < radius_cm - 0.01;
            var isOnEdgeOrInside = segmentDistance < radius_cm + 0.01;
            // Check distance from top and base of cylinder


            if ((allowBase && ((t < 0.01 && t > -0.01))) || (allowTop && ((t < scale + 0.01 && t > scale - 0.01))))
            {
                if (!includeEdge)
                {
                    return false;
                }
            }

            if (includeEdge)
            {
                return isOnEdgeOrInside;
            }

            return isInside;
        }
        /// <summary>
        /// Compares squared distance with the squared radius, widened or narrowed by 0.00001
        /// depending on whether edges count.
        /// </summary>
        private static bool IsPointInsideSphere(Vec3 point, Vec3 sphereCenter, double radius_cm, bool includeEdge = false)
        {
            if (includeEdge)
            {
                if ((point - sphereCenter).dot((point - sphereCenter)) < (radius_cm * radius_cm + 0.00001))
                {
                    return true;
                }

                return false;
            }
            if ((point - sphereCenter).dot((point - sphereCenter)) < (radius_cm * radius_cm - 0.00001))
            {
                return true;
            }

            return false;
        }
    }
}
