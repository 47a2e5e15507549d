/*
 * Finds the stretches of a route polyline that run inside exclusion zones and returns them as
 * illegal polylines. CalculateIllegalPolylines runs a fixed pipeline. It collects every crossing
 * of each route segment with each collidable and drops crossings that lie inside any zone. It
 * orders the rest by distance along the route, then shifts each crossing a small offset out of its
 * zone, pruning pairs that collapse. ProduceIllegalPolylines then pairs the remaining crossings
 * into route stretches, adding opening and closing stretches when the route starts or ends inside
 * a zone. Each IntersectionPoint carries the segment it lies on, and every segment lookup compares
 * those stored endpoints rather than positions.
 */
using Alvetro.Common.MGeometry;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Linq;
using NaviModel.GeoFences.NoGoZones;

namespace NaviModel.MissionPlan.GeoFenceManagement.IntersectionAlgorithm
{
    public class SimpleBruteForceAlgorithm : IIntersectionAlgorithm
    {
        /// <summary>
        /// The route overload reads the route's point list and runs the same pipeline as the list
        /// overload.
        /// </summary>
        public IList<IStatefulPolyline> CalculateStatefulPolylines(IList<ICollidableObject> collidables, IRoute route)
        {
            IList<EVector3D> routePoints = route.GetRoutePoints();
            return CalculateIllegalPolylines(collidables, routePoints);
        }
        public IList<IStatefulPolyline> CalculateStatefulPolylines(IList<ICollidableObject> collidables, IList<EVector3D> routePoints)
        {
            return CalculateIllegalPolylines(collidables, routePoints);
        }
        /// <summary>
        /// Step order matters: inside crossings are removed before sorting, and sorting puts the
        /// crossings in route order so the move step can alternate entry and exit flags. The zones
        /// actually hit by the route are what the move step and polyline building test against.
        /// </summary>
        public static IList<IStatefulPolyline> CalculateIllegalPolylines(IList<ICollidableObject> exclusionZones, IList<EVector3D> routePoints)
        {
            IList<IntersectionPoint> intersectionPoints = new List<IntersectionPoint>();
            IList<ICollidableObject> collidableObjects = new List<ICollidableObject>();

            intersectionPoints = FindAllRouteIntersectionPoints(routePoints, exclusionZones, out collidableObjects);
            intersectionPoints = RemoveInsidePoints(intersectionPoints, exclusionZones);
            intersectionPoints = SortPointsOnPolyline(intersectionPoints, routePoints).ToList();
            intersectionPoints = MovePointsAppartFromExclusionZone(intersectionPoints, routePoints, collidableObjects);

            // With no crossings the hit list is empty, so every zone is passed on;
            // ProduceIllegalPolylines then returns nothing when neither route end is inside a
            // zone, and the whole route when both are.
            if (!intersectionPoints.Any())
            {
                // all path is in the exclusion zone
                collidableObjects = exclusionZones.ToList();
            }

            return ProduceIllegalPolylines(intersectionPoints, routePoints, collidableObjects);
        }

        /// <summary>
        /// Each consecutive pair of route points forms a segment that is tested against every
        /// collidable, so a route with fewer than two points yields no crossings. The duplicate
        /// check resets per segment. A crossing exactly at a shared vertex can therefore be
        /// reported twice, once for each segment it touches.
        /// </summary>
        private static IList<IntersectionPoint> FindAllRouteIntersectionPoints(IList<EVector3D> routePoints, IList<ICollidableObject> collidables, out IList<ICollidableObject> collidedObjects)
        {

            List<IntersectionPoint> intersectionPoints = new List<IntersectionPoint>();
            collidedObjects = new List<ICollidableObject>();

            for (int i = 0; i < routePoints.Count - 1; i++)
            {
                EVector3D start = routePoints[i];
                EVector3D end = routePoints[i + 1];

                // No two objects intersect with the same point, so a list of objects lessens iterations
                List<EVector3D> uniquePointsOnLine = new List<EVector3D>();
                foreach (ICollidableObject collidable in collidables)
                {
                    IList<EVector3D> intersectingPoints = collidable.FindIntersectionPoints(start, end);
                    IList<EVector3D> tempIntersectingPoints = new List<EVector3D>();
                    foreach (EVector3D intersection in intersectingPoints)
                    {
                        // Contains relies on EVector3D equality. An object joins collidedObjects
                        // only when it contributes a point not already found on this segment.
                        if(!uniquePointsOnLine.Contains(intersection))
                        {
                            tempIntersectingPoints.Add(intersection);
                            if(!collidedObjects.Contains(collidable))
                            {
                                // all objects that are in collision with the route (the object with intersection point)
                                collidedObjects.Add(collidable);
                            }
                        }
                    }

                    if (tempIntersectingPoints.Any())
                    {
                        uniquePointsOnLine.AddRange(tempIntersectingPoints);
                    }
                }

                if (uniquePointsOnLine.Any())
                {
                    foreach (EVector3D point in uniquePointsOnLine)
                    {
                        // set intersection points and the segment on which the intersection point is found
                        intersectionPoints.Add(new IntersectionPoint(point, start, end));
                    }
                }
            }

            return intersectionPoints;
        }

        /// <summary>
        /// Drops crossings that any zone reports as inside. Unlike the later tests, this call
        /// passes no edge flag. The removal loop runs after the scan so the indexed loop is not
        /// disturbed. The list passed in is modified and returned.
        /// </summary>
        private static IList<IntersectionPoint> RemoveInsidePoints(IList<IntersectionPoint> intersectionPoints, IList<ICollidableObject> collidables)
        {
            // Since the entire path can be contained in multiple exclusion zones, we have to check which points are inside
            // any of the exclusion zones.

            IList<IntersectionPoint> pointsInside = new List<IntersectionPoint>();

            for (int j = 0; j < intersectionPoints.Count; j++)
            {
                bool isInside = false;
                foreach (ICollidableObject exclusionZone in collidables)
                {
                    // Coordinates are multiplied by 100 before every inside test in this class;
                    // the cast turns the IntersectionPoint into an EVector3D for that.
                    isInside = exclusionZone.IsPointInside((EVector3D)intersectionPoints[j]*100);
                    if (isInside)
                    {
                        break;
                    }
                }
                if (isInside)
                {
                    pointsInside.Add(intersectionPoints[j]);
                }
            }

            foreach (IntersectionPoint insidePoint in pointsInside)
            {
                intersectionPoints.Remove(insidePoint);
            }

            return intersectionPoints;
        }

        /// <summary>
        /// Moves each crossing out of the zone by IllegalPointOffset_m and prunes crossings whose
        /// moves collide. Flags alternate along the sorted list, and the list passed in is rebuilt
        /// in place from the kept entries.
        /// </summary>
        private static IList<IntersectionPoint> MovePointsAppartFromExclusionZone(IList<IntersectionPoint> intersectionPoints, IList<EVector3D> routePoints, IList<ICollidableObject> exclusionZones)
        {
            // Divides all intersection points into legal and illegal ones. Moves legal points back towards the exclusion zone and illegal points towards the path.
            // These should not coincide with the points the are legal/illegal now. After this the illegal polylines can be created.

            bool isLegal = true;
            bool firstPointEqualsKeptPoint = false;
            // The first crossing becomes an exit when the route start is inside a zone (edges
            // included) or coincides with that crossing. Example: a start outside with four
            // crossings flags them legal, illegal, legal, illegal, that is entry, exit, entry,
            // exit.
            if (intersectionPoints.Any() && AreVectorsEqual(routePoints[0], intersectionPoints.First()))
            {
                firstPointEqualsKeptPoint = true;
            }
            if (IsPointInsideExclusionZones(routePoints[0], exclusionZones, true) || firstPointEqualsKeptPoint)
            {
                isLegal = false;
            }

            IList<bool> legalPoints = new List<bool>();

            for (int j = 0; j < intersectionPoints.Count; j++)
            {
                legalPoints.Add(isLegal);
                isLegal = !isLegal;
            }

            IList<IntersectionPoint> pointsToKeep = new List<IntersectionPoint>(intersectionPoints);
            for (int j = 0; j < intersectionPoints.Count; j++)
            {
                if (legalPoints[j])
                {
                    // If moving an entry back lands it in another zone, that entry is dropped.
                    IntersectionPoint movedPoint = MovePointBackwards(intersectionPoints[j], routePoints, IllegalPointOffset_m);
                    if (IsPointInsideExclusionZones(movedPoint, exclusionZones, true))
                    {
                        pointsToKeep[j] = null;
                    }
                    else if (j > 0)
                    {
                        // LinePointDistanceOnPolyline gives the position of its second argument
                        // minus that of its first. A positive value means the previous exit now
                        // lies beyond this moved entry, because the outside gap was shorter than
                        // the offsets. Both are dropped, so the stretches on either side fall into
                        // one pair.
                        if (LinePointDistanceOnPolyline(movedPoint, intersectionPoints[j - 1], routePoints) > 0)
                        {
                            pointsToKeep[j] = null;
                            pointsToKeep[j - 1] = null;
                        }
                        else
                        {
                            // Writing the moved point back lets the next iteration compare against
                            // the shifted position, not the original crossing.
                            intersectionPoints[j] = movedPoint;
                            pointsToKeep[j] = movedPoint;
                        }
                    }
                    else
                    {
                        intersectionPoints[j] = movedPoint;
                        pointsToKeep[j] = movedPoint;
                    }
                }
                else
                {
                    IntersectionPoint movedPoint = MovePointForward(intersectionPoints[j], routePoints, IllegalPointOffset_m);
                    // An exit pushed forward into a zone is dropped.
                    if (IsPointInsideExclusionZones(movedPoint, exclusionZones, true))
                    {
                        pointsToKeep[j] = null;

                        // if this point is in the exclusion zone, the next point must be considered legal
                        for (int k = j; k < legalPoints.Count; k++)
                        {
                            // Flipping starts at j, so every later crossing swaps kind; the flag
                            // at j+1, previously legal, becomes illegal.
                            legalPoints[k] = !legalPoints[k];
                        }
                    }
                    else if (j < intersectionPoints.Count - 1)
                    {
                        // Two equal consecutive crossings, such as one vertex reported for both of
                        // its segments, are collapsed into the moved point.
                        if (AreVectorsEqual(intersectionPoints[j], intersectionPoints[j + 1]))
                        {
                            // if there are 2 adjacent points (moved back and forward), remove the later one, as it gets created later on
                            pointsToKeep[j] = movedPoint;
                            pointsToKeep[j + 1] = null;
                            j++;

                            // we skip an entry, but the legal points list needs to be changed
                            for (int k = j; k < legalPoints.Count; k++)
                            {
                                // The flip starts at the skipped index, so the crossings after the
                                // pair keep alternating as if the pair were a single point.
                                legalPoints[k] = !legalPoints[k];
                            }
                        }
                        else if (LinePointDistanceOnPolyline(movedPoint, intersectionPoints[j + 1], routePoints) < 0)
                        {
                            // this point overlaps with next point so both should be removed as they are legal
                            pointsToKeep[j] = null;
                            pointsToKeep[j + 1] = null;

                            // This skips the crossing already removed. Flags are not flipped
                            // because an exit and an entry disappear together, which keeps the
                            // alternation.
                            j++;
                        }
                        else
                        {
                            intersectionPoints[j] = movedPoint;
                            pointsToKeep[j] = movedPoint;
                        }
                    }
                    else
                    {
                        intersectionPoints[j] = movedPoint;
                        pointsToKeep[j] = movedPoint;
                    }
                }
            }

            // Rebuilds the caller's list from the non-null entries, so the same list object comes
            // back shortened.
            intersectionPoints.Clear();
            foreach (IntersectionPoint p in pointsToKeep)
            {
                if (p != null)
                {
                    intersectionPoints.Add(p);
                }
            }

            return intersectionPoints;
        }

        /// <summary>
        /// Turns sorted, moved crossings into illegal polylines. A route end counts as excluded
        /// when it lies inside a zone (edges included) or equals the first or last crossing, which
        /// is then consumed as that end. Example: four crossings with both ends outside give pairs
        /// 0–1 and 2–3. With an excluded start and three crossings, crossing 0 closes the opening
        /// stretch and the loop pairs 1–2.
        /// </summary>
        private static IList<IStatefulPolyline> ProduceIllegalPolylines(IList<IntersectionPoint> intersectionPoints, IList<EVector3D> routePoints, IList<ICollidableObject> collidables)
        {
            IList<IStatefulPolyline> illegalPolylines = new List<IStatefulPolyline>();

            bool firstPointExcluded = false, lastPointExcluded = false;
            if (IsPointInsideExclusionZones(routePoints.First(), collidables, true)) firstPointExcluded = true;

            if (IsPointInsideExclusionZones(routePoints.Last(), collidables, true)) lastPointExcluded = true;

            if (intersectionPoints.Any())
            {
                if (AreVectorsEqual(intersectionPoints.First(), routePoints.First()))
                {
                    firstPointExcluded = true;
                    intersectionPoints.RemoveAt(0);
                }

                if (intersectionPoints.Any() && AreVectorsEqual(intersectionPoints.Last(), routePoints.Last()))
                {
                    lastPointExcluded = true;
                    intersectionPoints.RemoveAt(intersectionPoints.Count - 1);
                }
            }


            // Both ends are excluded and at most one crossing is left, so the whole route is
            // returned as one polyline marked with MakeIresolvable.
            if (firstPointExcluded && lastPointExcluded && intersectionPoints.Count <= 1)
            {
                //  All points are in the exclusion zone
                IllegalPolyline polyline = new IllegalPolyline(routePoints);
                polyline.MakeIresolvable();
                illegalPolylines.Add(polyline);
                return illegalPolylines;
            }

            int start = 0;
            int end = intersectionPoints.Count - 1;

            if (firstPointExcluded)
            {
                // The start is inside but no crossing is left to close the stretch, so the empty
                // list is returned.
                if (!intersectionPoints.Any()) return illegalPolylines;
                // The route start is tagged with segment 0 so FindSegmentIndex can place it;
                // routePoints[1] needs at least two route points.
                IList<EVector3D> firstPolyline = CreatePolylineBetweenPoints(new IntersectionPoint(routePoints.First(), routePoints[0], routePoints[1]), intersectionPoints.First(), routePoints);
                start = 1;
                IllegalPolyline polyline = new IllegalPolyline(firstPolyline);
                polyline.MakeBeginingPolyline();
                illegalPolylines.Add(polyline);
            }

            if (lastPointExcluded)
            {
                if (!intersectionPoints.Any()) return illegalPolylines;
                var secondLast = routePoints[routePoints.Count - 2];
                // The route end is tagged with the last segment, second-last to last point, for
                // the same lookup; end is lowered so the loop skips the crossing this stretch
                // consumed.
                IList<EVector3D> lastPolyline = CreatePolylineBetweenPoints(intersectionPoints.Last(), new IntersectionPoint(routePoints.Last(), secondLast, routePoints.Last()), routePoints);
                end = intersectionPoints.Count - 2;
                IllegalPolyline polyline = new IllegalPolyline(lastPolyline);
                polyline.MakeFinalPolyline();
                illegalPolylines.Add(polyline);
            }

            // Runs while j < end, so j+1 stays in range; an odd leftover crossing is not paired.
            for (int j = start; j < end; j += 2)
            {
                IList<EVector3D> polylinePoints = CreatePolylineBetweenPoints(intersectionPoints[j], intersectionPoints[j + 1], routePoints);
                IllegalPolyline polyline = new IllegalPolyline(polylinePoints);
                illegalPolylines.Add(polyline);
            }
            return illegalPolylines;
        }

        /// <summary>
        /// Copies the route vertices between the two points' stored segments, with the points
        /// themselves at both ends. Example: a start on segment 1 and an end on segment 3 give
        /// start, route[2], route[3], end. Both points on the same segment give just start and end.
        /// A start on segment 3 and an end on segment 1 give start, route[2], route[1], end. A
        /// point whose segment is not on the route throws ArgumentException.
        /// </summary>
        public static IList<EVector3D> CreatePolylineBetweenPoints(IntersectionPoint startPoint, IntersectionPoint endPoint, IList<EVector3D> routePoints)
        {
            IList<EVector3D> segmentPoints = new List<EVector3D>();

            int startIndex = FindSegmentIndex(routePoints, startPoint);
            int endIndex = FindSegmentIndex(routePoints, endPoint);

            if (startIndex == -1 || endIndex == -1)
            {
                throw new ArgumentException("One or both points are not on the polyline.");
            }

            // Start from the first point
            segmentPoints.Add(startPoint);

            // Determine the direction to traverse
            if (startIndex <= endIndex)
            {
                // Move forward along the route
                for (int i = startIndex + 1; i <= endIndex; i++)
                {
                    segmentPoints.Add(routePoints[i]);
                }
            }
            else
            {
                // Move backward along the route
                for (int i = startIndex - 1; i >= endIndex; i--)
                {
                    segmentPoints.Add(routePoints[i]);
                }
            }

            // Add the last point
            segmentPoints.Add(endPoint);

            return segmentPoints;
        }


        /// <summary>
        /// Each point's rank is the full length of the segments before its stored segment plus its
        /// distance from that segment's start. Example: with segment lengths 5 and 3, a point 1
        /// past the second segment's start ranks at 6. A point whose segment is absent ranks at the
        /// full route length. OrderBy is stable, so equal ranks keep their input order.
        /// </summary>
        public static IList<IntersectionPoint> SortPointsOnPolyline(IList<IntersectionPoint> points, IList<EVector3D> polyline)
        {
            var pointDistances = new Dictionary<IntersectionPoint, double>();
            foreach (var point in points)
            {
                // Calculate the distance along the route to this point
                double totalDistance = 0;
                for (int i = 0; i < polyline.Count - 1; i++)
                {
                    EVector3D start = polyline[i];
                    EVector3D end = polyline[i + 1];

                    // Check if the point is on the current segment
                    if (IsPointOnSegment(start, end, point))
                    {
                        totalDistance += (point - start).Length;
                        break; // We found the segment containing the point
                    }
                    else
                    {
                        totalDistance += (end - start).Length;
                    }
                }
                // The dictionary is keyed by IntersectionPoint, so that type's equality decides
                // whether two points share an entry.
                pointDistances[point] = totalDistance;
            }

            var sortedPoints = points.OrderBy(point => pointDistances[point]).ToList();

            return sortedPoints;
        }


        /// <summary>
        /// Returns true as soon as any zone contains the point scaled by 100; an empty zone list
        /// gives false.
        /// </summary>
        private static bool IsPointInsideExclusionZones(EVector3D point, IList<ICollidableObject> exclusionZones, bool includeEdge = false)
        {
            bool isInside = false;

            foreach (ICollidableObject exclusionZone in exclusionZones)
            {
                isInside = exclusionZone.IsPointInside(point*100, includeEdge);
                if (isInside)
                {
                    break;
                }
            }
            return isInside;
        }

        /// <summary>
        /// Gives the signed arc-length difference, point2's position minus point1's, with each
        /// point placed through its stored segment. Example: with segment lengths 4 and 6, point1 1
        /// into segment 0 and point2 2 into segment 1 give (4+2)-1 = 5; swapping the points gives
        /// -5. Throws for fewer than two route points or for a point off the route.
        /// </summary>
        private static double LinePointDistanceOnPolyline(IntersectionPoint point1, IntersectionPoint point2, IList<EVector3D> routePoints)
        {

            if (routePoints == null || routePoints.Count < 2)
                throw new ArgumentException("Polyline must contain at least two points.");

            double cumulativeDistance = 0.0;
            bool firstPointFound = false;
            bool secondPointFound = false;

            double distanceToFirstPoint = 0.0;
            double distanceToSecondPoint = 0.0;

            for (int i = 0; i < routePoints.Count - 1; i++)
            {
                EVector3D segmentStart = routePoints[i];
                EVector3D segmentEnd = routePoints[i + 1];
                double segmentLength = (segmentStart - segmentEnd).Length;

                if (!firstPointFound && IsPointOnSegment(segmentStart, segmentEnd, point1))
                {
                    firstPointFound = true;
                    distanceToFirstPoint = cumulativeDistance + (segmentStart - point1).Length;
                }

                if (!secondPointFound && IsPointOnSegment(segmentStart, segmentEnd, point2))
                {
                    secondPointFound = true;
                    distanceToSecondPoint = cumulativeDistance + (segmentStart - point2).Length;
                }

                if (firstPointFound && secondPointFound)
                    break;

                cumulativeDistance += segmentLength;
            }

            // A second point sitting exactly at the route start has distance 0 and is still
            // accepted.
            if (!firstPointFound || !secondPointFound)
                throw new ArgumentException("Both points must lie on the polyline.");

            // Return the difference in cumulative distances
            return distanceToSecondPoint - distanceToFirstPoint;
        }

        /// <summary>
        /// This is the distance both move methods walk along the route, passed in as their offset
        /// argument.
        /// </summary>
        private static double IllegalPointOffset_m = 0.15;
        /// <summary>
        /// Walks the offset back along the route, crossing vertices as needed, and tags each result
        /// with the segment it lies on. Example with 0.15: a point 0.1 past its segment start
        /// reaches that start with 0.05 left, then moves 0.05 back along the previous segment.
        /// Reaching the route start stops the walk there, on segment 0. A point whose segment is
        /// not on the route comes back unchanged.
        /// </summary>
        public static IntersectionPoint MovePointBackwards(IntersectionPoint intersectionPoint, IList<EVector3D> routePoints, double offset_cm)
        {
            int segmentIndex = FindSegmentIndex(routePoints, intersectionPoint);
            double remainingOffset = offset_cm; // cm to move back
            IntersectionPoint current = intersectionPoint;

            while (remainingOffset > 0 && segmentIndex >= 0)
            {
                EVector3D start = routePoints[segmentIndex];
                EVector3D end = routePoints[segmentIndex + 1];
                EVector3D segmentVector = end - start;

                double segmentLength = segmentVector.Length;

                if (remainingOffset <= (current - start).Length)
                {
                    // Move within the current segment
                    segmentVector /= segmentLength; // Normalize the vector
                    current = new IntersectionPoint(current - segmentVector * remainingOffset, start, end);
                    remainingOffset = 0;
                }
                else
                {
                    // Move to the start of the current segment
                    remainingOffset -= (current - start).Length;
                    current = new IntersectionPoint(start, start, end);
                    segmentIndex--;
                }
            }

            return current;
        }

        /// <summary>
        /// Mirrors MovePointBackwards toward the route end. If the offset runs past the last
        /// vertex, the point stops there, tagged with the last segment.
        /// </summary>
        public static IntersectionPoint MovePointForward(IntersectionPoint intersectionPoint, IList<EVector3D> routePoints, double offset_cm)
        {
            int segmentIndex = FindSegmentIndex(routePoints, intersectionPoint);
            double remainingOffset = offset_cm; // cm to move forward
            IntersectionPoint current = intersectionPoint;

            while (remainingOffset > 0 && segmentIndex < routePoints.Count - 1)
            {
                EVector3D start = routePoints[segmentIndex];
                EVector3D end = routePoints[segmentIndex + 1];
                EVector3D segmentVector = end - start;
                double segmentLength = segmentVector.Length;

                if (remainingOffset <= (end - current).Length)
                {
                    // Move within the current segment
                    segmentVector /= segmentLength; // Normalize the vector
                    current = new IntersectionPoint(current + segmentVector * remainingOffset, start, end);
                    remainingOffset = 0;
                }
                else
                {
                    // Move to the end of the current segment
                    remainingOffset -= (end - current).Length;
                    current = new IntersectionPoint(end, start, end);
                    segmentIndex++;
                }
            }

            return current;
        }

        /// <summary>
        /// Returns the first segment whose endpoints match the point's stored segment, or -1. A
        /// route that repeats the same pair of vertices resolves to its first occurrence.
        /// </summary>
        private static int FindSegmentIndex(IList<EVector3D> polyline, IntersectionPoint point)
        {
            for (int i = 0; i < polyline.Count - 1; i++)
            {
                if (IsPointOnSegment(polyline[i], polyline[i + 1], point))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Compares the stored segment endpoints with ==, not the point's position. A point lying
        /// on the line but tagged with another segment therefore does not match.
        /// </summary>
        private static bool IsPointOnSegment(EVector3D segmentStart, EVector3D segmentEnd, IntersectionPoint point)
        {
            return segmentStart == point.GetSegmentContainingThePoint()[0] && segmentEnd == point.GetSegmentContainingThePoint()[1];
        }

        private static bool IsDoubleEqual(double a, double b)
        {
            return Math.Abs(a - b) < 0.00001;
        }

        /// <summary>
        /// Each axis must be within the 0.00001 absolute tolerance; for example, (1, 2, 0) and
        /// (1.000005, 2, 0) count as equal.
        /// </summary>
        private static bool AreVectorsEqual(EVector3D a, EVector3D b)
        {
            return IsDoubleEqual(a.X, b.X) && IsDoubleEqual(a.Y, b.Y) && IsDoubleEqual(a.Z, b.Z);
        }

    }
}
