/*
 * Builds lawn mower survey paths inside a boundary and also holds many standalone planar geometry
 * helpers. For the pattern, PrepareSecantPointsForLawnMowerPattern draws a center line through the
 * boundary's bounding-box center and places perpendicular secants along it every lineDistance.
 * SortSecantList flattens those secants into one back-and-forth list of endpoint pairs.
 * GetReRoutedPathsAroundExclusionZones then detours each pair around the merged exclusion zones
 * with EPathfinding2D and softens its turns. That flat endpoint list passes between these steps
 * and is rewritten in place during rerouting. The other methods cover image rotation, angle text
 * parsing, quadtree tiling, polygon sizing, slope fitting, file loading and label formatting.
 */
using Alvetro.Common.MGeometry;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Alvetro.Utils
{
    public static partial class LocalGeometry
    {
        //==========================================================================================================
        // LAWN MOWER1
        //==========================================================================================================

        /// <summary>
        /// Creates lawn mower survey lines inside the boundary, rerouted around the exclusion zones.
        /// </summary>
        /// <param name="revertDirection">Set to true if you want to make secantpoints in inverted angle</param>
        public static List<List<EVector2D>> MakeLawnMoverPatternSplit(List<EVector2D> surveyAreaBoundary, List<List<EVector2D>> exclusionZones, Geometry.LawnMowerLineSettings lmSettings, bool revertDirection = false)
        {
            // The result is a flat list read in pairs: points 0 and 1 are the ends of the first
            // line, points 2 and 3 the ends of the second, and so on. It comes back empty when the
            // center line misses the boundary or no parallel line fits.
            List<EVector2D> secantpoints = PrepareSecantPointsForLawnMowerPattern(surveyAreaBoundary, lmSettings, revertDirection);
            if (secantpoints.Count <= 0)
            {
                return new List<List<EVector2D>>();
            }

            #region Prepare Exclusion and overlap zones
            // GetMergedPolygons takes 3D rings, so each zone is lifted to z = 0 first. Its output
            // is the zone list that every line is tested against.
            List<List<EVector3D>> exclusionsAndOverlaps = new List<List<EVector3D>>();
            foreach (var item in exclusionZones)
            {
                exclusionsAndOverlaps.Add(Geometry.ConvertTo3D(item, 0).ToList());
            }

            var mergedZones = EPolygon2D.GetMergedPolygons(exclusionsAndOverlaps);
            #endregion

            // No need to create lawn mower pattern if only one pair of points
            if (secantpoints.Count <= 1)
            {
                // Exactly one point remains here. It cannot form a pair, so it is returned as a
                // one-point path and is not rerouted.
                return new List<List<EVector2D>>(){ secantpoints };
            }
            else
            {
                // Create secant paths from points
                return GetReRoutedPathsAroundExclusionZones(surveyAreaBoundary, secantpoints, mergedZones, lmSettings.turnRadius);
            }
        }

        /// <summary>
        /// Walks the flat point list two points at a time and turns each pair into one path. Each
        /// zone is tested on its own. No crossing only records whether an endpoint lies inside. One
        /// crossing means the line ends inside the zone and may be carried across the following
        /// lines until it exits. Two or more crossings are bridged pairwise by the pathfinder.
        /// Detours are ordered by distance from the line start, endpoints inside a zone are left
        /// out, and the joined path is softened to the turn radius.
        /// </summary>
        private static List<List<EVector2D>> GetReRoutedPathsAroundExclusionZones(List<EVector2D> surveyAreaBoundary, List<EVector2D> secantPoints, List<List<EVector3D>> exclusionZones, double turnRadius)
        {
            // One pathfinder instance serves every line and every zone.
            EPathfinding2D epf = new EPathfinding2D();

            List<List<EVector2D>> newsecantPoints = new List<List<EVector2D>>();
            // j advances by two to address pairs, so an odd trailing point never forms a pair. The
            // body can also raise j, which skips lines that lie inside a zone.
            for (int j = 0; j < secantPoints.Count - 1; j += 2)
            {
                var start = secantPoints[j];
                var end = secantPoints[j + 1];

                // Collects this line's detours, kept sorted by how far their first point is from
                // start.
                List<List<EVector2D>> tmpRerouted = new List<List<EVector2D>>();

                // Flags to keep track of which points are inside an exclusion zone
                bool startInside = false;
                // Once a flag is set for any zone, it stays set for the rest of this pair and
                // drops that endpoint from the output.
                bool endInside = false;

                for (int i = 0; i < exclusionZones.Count; i++)
                {
                    List<EVector2D> returnPath = new List<EVector2D>();

                    List<EVector3D> ezItem = exclusionZones[i];
                    // The 2D copy is used for the crossing and containment tests. The 3D ring
                    // ezItem is what the pathfinder receives.
                    List<EVector2D> exclusionZonepoints = Geometry.ConvertTo2D(ezItem).ToList();

                    // Only the segment from start to end is tested. Distinct removes repeated
                    // crossings (by EVector2D equality), and the NaN filter drops points whose
                    // Length is NaN, so the branches below count only real crossings.
                    var avoidzoneIntersectionPointCollection = FindIntersectionPoints(new List<EVector2D> { start, end }, exclusionZonepoints);
                    avoidzoneIntersectionPointCollection = avoidzoneIntersectionPointCollection.Distinct().ToList();
                    // Remove NaN
                    avoidzoneIntersectionPointCollection = avoidzoneIntersectionPointCollection.Where(o => !Double.IsNaN(o.Length)).ToList();

                    if (avoidzoneIntersectionPointCollection.Count <= 0)
                    {
                        // Check if secant boundary is inside overlap zone
                        EPolygon2D avoidZonePolygon = new EPolygon2D(exclusionZonepoints);
                        // With no crossing, the segment lies either wholly inside or wholly
                        // outside the zone. end is tested only when start is outside, and nothing
                        // is detoured for this zone.
                        if (avoidZonePolygon.pointInside(start))
                        {
                            startInside = true;
                        }
                        else if (avoidZonePolygon.pointInside(end))
                        {
                            endInside = true;
                        }
                        continue;
                    }
                    else if (avoidzoneIntersectionPointCollection.Count == 1)
                    {
                        //Path Crosses Boundary Once
                        EPolygon2D avoidZonePolygon = new EPolygon2D(exclusionZonepoints);
                        // A single crossing means one endpoint lies inside the zone, and that
                        // endpoint is flagged.
                        if (avoidZonePolygon.pointInside(start))
                        {
                            startInside = true;
                        }
                        else if (avoidZonePolygon.pointInside(end))
                        {
                            endInside = true;
                        }

                        // The crossing is the detour's first point. If the look-ahead below finds
                        // no exit, it stays the whole detour.
                        returnPath.Add(avoidzoneIntersectionPointCollection[0]);

                        // This is false only when j is 0 and the list holds at most three points,
                        // that is, a single line. For example, Count 2 gives 0 != 0 false and 2 <
                        // 1 false, so the lone crossing is kept.
                        if (j != 0 || j + 2 < secantPoints.Count - 1)
                        {
                            EVector2D otherEnd = null;
                            // Only an inside end is followed onward, because the back-and-forth
                            // path continues from end into the next line.
                            if (endInside)
                            {
                                // j + 2 is the first point of the next line.
                                int lookAhead = j + 2;           // check next
                                if (lookAhead >= 0 && secantPoints.Count > lookAhead)
                                {
                                    var endlookAhead = secantPoints[lookAhead];
                                    if (avoidZonePolygon.pointInside(endlookAhead) == true)
                                    {
                                        // Each following point that lies inside the zone moves
                                        // lookAhead and the outer j forward together, so the outer
                                        // loop later skips those lines. If the list runs out,
                                        // lookAhead ends equal to Count.
                                        while (avoidZonePolygon.pointInside(secantPoints[lookAhead]) == true)
                                        {
                                            lookAhead++;
                                            j++;
                                            if (lookAhead >= secantPoints.Count)
                                            {
                                                break;
                                            }
                                        }
                                        // Rounds j down to an even number so that the outer j += 2
                                        // lands on the start of a pair. Example: j = 0, with
                                        // points 2 and 3 inside and point 4 outside, leaves
                                        // lookAhead at 4 and j at 2, so the next outer pass
                                        // handles points 4 and 5.
                                        j -= j % 2;
                                        if (lookAhead >= 0 && secantPoints.Count > lookAhead)
                                        {
                                            endlookAhead = secantPoints[lookAhead];
                                        }
                                    }

                                    // The exit is searched for on the segment from the last inside
                                    // point to the first outside one. The last returned crossing
                                    // is taken, or null when there is none.
                                    otherEnd = FindIntersectionPoints(new List<EVector2D> { secantPoints[lookAhead - 1], endlookAhead }, exclusionZonepoints).LastOrDefault();
                                }

                                if (otherEnd != null)
                                {
                                    // The exit replaces the last inside point in the shared list
                                    // itself, so any later read of that index sees the exit point.
                                    secantPoints[lookAhead - 1] = otherEnd;
                                    // The detour from the entry crossing to the exit replaces
                                    // returnPath only when the pathfinder yields points.
                                    // nextPath?.Count > 0 is false for null.
                                    var nextPath = epf.FindPathAroundObstical(new EVector3D(avoidzoneIntersectionPointCollection[0], 0), new EVector3D(otherEnd, 0), surveyAreaBoundary, ezItem);
                                    if (nextPath?.Count > 0)
                                    {
                                        returnPath = nextPath;
                                    }
                                }
                            }
                        }
                    }
                    else if (avoidzoneIntersectionPointCollection.Count >= 2)
                    {
                        //Path Crosses Boundary more than once (NOT CONVEX)

                        // Sort intersections to closest to start point
                        if (!IsFirstElementCloserToPoint(start, avoidzoneIntersectionPointCollection))
                            avoidzoneIntersectionPointCollection.Reverse();

                        // Get best path for secant boundary crosses CONNECTED ONLY
                        for (int k = 1; k < avoidzoneIntersectionPointCollection.Count; k++)
                        {
                            // Re- Write exclustioncone item to reroute the overlap cone to use the actual vector coords instead of the intersection
                            EPolygon2D temp = new EPolygon2D(ezItem);
                            // Rebuilds the zone in EPolygon2D's point order, taking z from each
                            // ezItem point with the same x and y. A point that matches several
                            // ezItem points is added once per match.
                            List<EVector3D> overlapv3D = new List<EVector3D>();
                            foreach (var item in temp.getPoints())
                            {
                                foreach (var overlapItem in ezItem)
                                {
                                    if (item.x == overlapItem.x && item.y == overlapItem.y)
                                    {
                                        overlapv3D.Add(new EVector3D(item, overlapItem.Z));
                                    }
                                }
                            }

                            // The crossing list was reversed when its last crossing lay nearer
                            // start than its first. Every consecutive pair of crossings is then
                            // bridged by the pathfinder, and all bridges are appended in order.
                            var nextPath = epf.FindPathAroundObstical(new EVector3D(avoidzoneIntersectionPointCollection[k - 1], 0), new EVector3D(avoidzoneIntersectionPointCollection[k], 0), surveyAreaBoundary, overlapv3D);

                            // A null result adds nothing, so returnPath can stay empty.
                            if (nextPath != null)
                            {
                                returnPath.AddRange(nextPath);
                            }
                        }
                    }

                    if (returnPath.Count != 0)
                    {
                        if (tmpRerouted.Count == 0)
                        {
                            tmpRerouted.Add(returnPath);
                        }
                        else
                        {
                            // Insertion keeps tmpRerouted in ascending order of distance from
                            // start to each detour's first point. Example: existing distances 10
                            // and 40 and a new one of 25 stop index at 1, giving 10, 25, 40.
                            int index = 0;
                            while ((tmpRerouted[index][0].Distance(start)) < (returnPath[0].Distance(start)))
                            {// add at index
                                index++;
                                if (index > (tmpRerouted.Count - 1))
                                {
                                    break;
                                }
                            }
                            tmpRerouted.Insert(index, returnPath);
                        }
                    }
                }


                // The line is rebuilt as start, then each detour in order, then end. An endpoint
                // flagged as inside a zone is left out.
                var output = new List<EVector2D>();
                if (!startInside)
                {
                    output.Add(start);
                }

                foreach (var soemthing in tmpRerouted)
                {
                    output.AddRange(soemthing);
                }

                if (!endInside)
                {
                    output.Add(end);
                }

                // Reshapes the joined path for turnRadius. The 250 is passed unchanged to
                // SoftenToAcceptableTurnRadius.
                output = Geometry.SoftenToAcceptableTurnRadius(output, turnRadius, 250);


                newsecantPoints.Add(output);
            }

            return newsecantPoints;
        }

        /// <summary>
        /// Produces the flat endpoint list from the boundary and the settings. The center line
        /// comes from CreateStraightSecantLines with goOutsideBoundary set and surveyAreaWidth
        /// (twice the largest center-to-box distance) as its extension. It therefore reaches that
        /// far past the boundary on both sides, and secant positions along it begin before the
        /// boundary and continue past it.
        /// </summary>
        private static List<EVector2D> PrepareSecantPointsForLawnMowerPattern(
            List<EVector2D> surveyAreaBoundary,
            Geometry.LawnMowerLineSettings lmSettings,
            bool revertDirection
        )
        {
            EPolygon2D polygon = new EPolygon2D(surveyAreaBoundary);

            // Find center of the survey area
            EVector2D areaCenter = polygon.getBoundingBox().Center.to2D();
            // Have secants go through "the whole" survey area width
            double surveyAreaWidth = polygon.GetLongestDistanceFromCenterToBoundingBox() * 2;

            // Find first line through center, exactly by chosen direction
            var Start_End_Points = CreateStraightSecantLines(areaCenter, lmSettings.direction_deg, surveyAreaBoundary, surveyAreaWidth, true);
            if (Start_End_Points == null)
            {
                return new List<EVector2D>();
            }

            EVector2D PointOnLineOne = Start_End_Points[0];
            EVector2D PointOnLineTwo = Start_End_Points[1];
            // Swapping the ends makes the secants count off from the other end of the center line,
            // which reverses the order in which the area is swept.
            if (revertDirection)
            {
                PointOnLineOne = Start_End_Points[1];
                PointOnLineTwo = Start_End_Points[0];
            }
            // Set up secant first-end points on this first line
            var allpoints = CreateSecantLinesOnLine(PointOnLineOne, PointOnLineTwo, surveyAreaBoundary, lmSettings);
            if (allpoints.Count > 0)
            {
                return allpoints;
            }
            else
            {
                return new List<EVector2D>();
            }
        }

        /// <summary>
        /// Only the first and last points of line are used; any points between them are ignored.
        /// </summary>
        private static List<EVector2D> FindIntersectionPoints(List<EVector2D> line, List<EVector2D> avoidZone)
        {
            EPolygon2D avoidZonePolygon = new EPolygon2D(avoidZone);
            return avoidZonePolygon.intersections(line.First(), line.Last());
        }

        /// <summary>
        /// Places numLines secants perpendicular to the A-B line, one every lineDistance starting
        /// from A. Only the secants that hit the boundary are passed to SortSecantList.
        /// </summary>
        private static List<EVector2D> CreateSecantLinesOnLine(EVector2D linePointA, EVector2D linePointB, List<EVector2D> surveyAreaBoundary, Geometry.LawnMowerLineSettings lmSettings)
        {
            List<List<EVector2D>> allSecants = new List<List<EVector2D>>();

            // Example: A and B 1000 apart with lineDistance 30 give floor(33.3) = 33 secants, at
            // 30, 60, ..., 990 from A. None sits at A itself, because i starts at 1.
            var numLines = (int)Math.Floor(linePointA.Distance(linePointB) / lmSettings.lineDistance);
            for (int i = 1; i <= numLines; i++)
            {
                // Find a point on line with correct distance from centerLine
                var point = AddPointOnLine(linePointA, linePointB, lmSettings.lineDistance * i);

                // Create parallel lines
                // Adding 90 to have lines go perpendicular to "center" line that divides survey area in two
                double directionPerpendicularToCenterLine = lmSettings.direction_deg + 90;
                // When turnInsideBoundary is false, only the outermost crossings are kept and
                // pushed turnRadius beyond the boundary, which gives exactly two points. When it
                // is true, every boundary crossing is returned, so a concave boundary can give
                // four or more points. Secants that miss the boundary return null and are dropped.
                var start_end_points = CreateStraightSecantLines(point, directionPerpendicularToCenterLine, surveyAreaBoundary, lmSettings.turnRadius, !lmSettings.turnInsideBoundary);

                if (start_end_points != null)
                {
                    allSecants.Add(start_end_points);
                }
            }

            var SortedSecants = SortSecantList(allSecants);
            return SortedSecants;
        }

        /// <summary>
        /// Flattens the secant lists into one endpoint list, alternating direction line by line for
        /// a back-and-forth path. Secants with 4 or more points are split by a concave boundary
        /// into several pieces. Their pieces are held per column and emitted only when the next
        /// simple 2-point secant comes along, so a concave lobe is swept fully before the path
        /// continues. Pieces still held after the last simple secant are emitted at the end.
        /// </summary>
        private static List<EVector2D> SortSecantList(List<List<EVector2D>> secants)
        {
            // newList is the output. disconnectedIntersections holds split secants as columns,
            // with column k gathering the k-th piece of each consecutive split secant.
            // reverseSortingDirection flips after every pair, so consecutive pieces run in
            // opposite directions.
            List<EVector2D> newList = new List<EVector2D>();
            List<List<EVector2D>> disconnectedIntersections = new List<List<EVector2D>>();

            // MAKES IT SO A MATRIX DIAGONAL SORT IS APPLIED TO THE LIST
            bool reverseSortingDirection = false;
            foreach (var item in secants)
            {
                // A secant with exactly three points matches neither branch and is not emitted.
                if (item.Count <= 2)
                {
                    List<EVector2D> ConnectedMergeList = new List<EVector2D>();
                    if (disconnectedIntersections.Count != 0)
                    {
                        for (int k = 0; k < disconnectedIntersections.Count; k++)
                        {
                            // Columns after the first are reversed, both their pieces and the
                            // endpoints within them. The direction flag is then reset from whether
                            // column 0's last point is nearer item[0] than item[1].
                            if (k > 0)
                            {
                                disconnectedIntersections[k].Reverse();
                                reverseSortingDirection = IsFirstElementCloserToPoint(disconnectedIntersections[0].LastOrDefault(), new List<EVector2D>() { item[0], item[1] });
                            }
                            // Each pair is swapped when the flag is set, and then the flag
                            // toggles, so the column zigzags piece by piece.
                            for (int j = 0; j < disconnectedIntersections[k].Count - 1; j += 2)
                            {
                                if (reverseSortingDirection)
                                {
                                    // Swap
                                    var tmpObject = disconnectedIntersections[k][j];
                                    disconnectedIntersections[k][j] = disconnectedIntersections[k][j + 1];
                                    disconnectedIntersections[k][j + 1] = tmpObject;
                                }

                                reverseSortingDirection = !reverseSortingDirection;
                            }
                            foreach (var item2 in disconnectedIntersections[k])
                            {
                                ConnectedMergeList.Add(item2);
                            }
                        }

                        // Do this so the other sorting order goes the same way
                        reverseSortingDirection = IsFirstElementCloserToPoint(ConnectedMergeList.LastOrDefault(), new List<EVector2D>() { item[1], item[0] });
                    }
                    // When held pieces were merged, the flag was just set to true if their last
                    // point is nearer item[1]. The swap then starts this secant at its end nearest
                    // those pieces. Otherwise the flag carries over from the previous secant.
                    for (int j = 0; j < item.Count - 1; j += 2)
                    {
                        if (reverseSortingDirection)
                        {
                            // Swap
                            var tmpObject = item[j];
                            item[j] = item[j + 1];
                            item[j + 1] = tmpObject;
                        }
                        reverseSortingDirection = !reverseSortingDirection;
                    }

                    // Held pieces go first, then the simple secant. The columns are cleared
                    // afterwards, ready for the next split run.
                    item.InsertRange(0, ConnectedMergeList);

                    foreach (var subitem in item)
                    {
                        newList.Add(subitem);
                    }

                    disconnectedIntersections = new List<List<EVector2D>>();
                }
                else if (item.Count >= 4)
                {
                    // Example: a 4-point secant opens columns 0 and 1 with pieces (p0,p1) and
                    // (p2,p3). A following 6-point secant appends its pieces to columns 0 and 1
                    // and opens column 2.
                    var tmpInt = 0;
                    for (int i = 0; i < item.Count; i += 2)
                    {
                        if (tmpInt >= disconnectedIntersections.Count)
                        {
                            disconnectedIntersections.Add(new List<EVector2D>() { item[i], item[i + 1] });
                        }
                        else
                        {
                            disconnectedIntersections[tmpInt].Add(item[i]);
                            disconnectedIntersections[tmpInt].Add(item[i + 1]);
                        }
                        tmpInt++;
                    }
                }
            }

            // Columns still held after the last simple secant are emitted with the running
            // alternation. They do not get the reversal given to later columns above.
            for (int k = 0; k < disconnectedIntersections.Count; k++)
            {
                for (int j = 0; j < disconnectedIntersections[k].Count - 1; j += 2)
                {
                    if (reverseSortingDirection)
                    {
                        // Swap
                        var tmpObject = disconnectedIntersections[k][j];
                        disconnectedIntersections[k][j] = disconnectedIntersections[k][j + 1];
                        disconnectedIntersections[k][j + 1] = tmpObject;
                    }
                    reverseSortingDirection = !reverseSortingDirection;
                }
                newList.AddRange(disconnectedIntersections[k]);
            }

            return newList;
        }

        /// <summary>
        /// Intersects the boundary with a line through insideBoxPoint at direction_deg, where 0
        /// points along +x and 90 along +y. It returns null when there is no crossing. Otherwise it
        /// returns all crossings sorted from the +direction side, or, with goOutsideBoundary, only
        /// the two outermost crossings moved turnRadius farther out.
        /// </summary>
        public static List<EVector2D> CreateStraightSecantLines(EVector2D insideBoxPoint, double direction_deg, List<EVector2D> boundary, double turnRadius, bool goOutsideBoundary = false)
        {
            EPolygon2D polygon = new EPolygon2D(boundary);

            // Extending by the bounding-box diagonal in both directions puts both ends at or
            // beyond the box edge whenever insideBoxPoint lies in the box. Every boundary crossing
            // on the line is then found.
            var diagonal = polygon.getBoundingBox().Diagonal();
            double direction_rad = direction_deg * (Math.PI / 180);

            // Find X/Y coords of a point outside boundingbox in a direction
            double secantExtendedEndX = insideBoxPoint.x + (diagonal) * Math.Cos(direction_rad);
            double secantExtendedEndY = insideBoxPoint.y + (diagonal) * Math.Sin(direction_rad);
            EVector2D secAExtendedEnd = new EVector2D(secantExtendedEndX, secantExtendedEndY);

            // Find X/Y coords of a point outside boundingbox at opposite direction
            double secantExtendedOtherEndX = insideBoxPoint.x - (diagonal) * Math.Cos(direction_rad);
            double secantExtendedOtherEndY = insideBoxPoint.y - (diagonal) * Math.Sin(direction_rad);
            EVector2D secAExtendedOtherEnd = new EVector2D(secantExtendedOtherEndX, secantExtendedOtherEndY);

            // Create line between the two outside boundingbox points
            var startEndCollection = polygon.intersections(secAExtendedEnd, secAExtendedOtherEnd);

            // No crossing gives null. The sort below puts the crossing farthest toward +direction
            // first and the one farthest toward -direction last.
            if (startEndCollection.Count <= 0 || startEndCollection.Any().Equals(null))
            {
                return null;
            }

            // Find closest intersection to secantExtendedEnd, order by shortest distance
            startEndCollection = startEndCollection.OrderBy(x => x.Distance(secAExtendedEnd)).ToList();

            // Add turnRadius so secants start outside surveyboundary
            if (goOutsideBoundary)
            {
                //Method for outside boundary
                var newendX = startEndCollection.Last().x - (turnRadius) * Math.Cos(direction_rad);
                var newendY = startEndCollection.Last().y - (turnRadius) * Math.Sin(direction_rad);
                EVector2D newend = new EVector2D(newendX, newendY);

                var newstartX = startEndCollection.First().x + (turnRadius) * Math.Cos(direction_rad);
                var newstartY = startEndCollection.First().y + (turnRadius) * Math.Sin(direction_rad);
                EVector2D newstart = new EVector2D(newstartX, newstartY);

                // Example: direction 0, center (0,0), crossings at x = 80 and x = -50, turnRadius
                // 10. First (80) moves to 90 and Last (-50) moves to -60, and {90, -60} is
                // returned. Any crossings between them are dropped.
                startEndCollection = new List<EVector2D>() { newstart, newend };
            }

            return startEndCollection;
        }

        /// <summary>
        /// Linear interpolation from vecA toward vecB by distance, not by ratio. Example: A (0,0),
        /// B (10,0) and distance 4 give ratio 0.4 and the point (4,0). Distances beyond the A-B
        /// length go past B, and equal A and B divide by zero.
        /// </summary>
        public static EVector2D AddPointOnLine(EVector2D vecA, EVector2D vecB, double distanceFromVecA)
        {
            var distanceAB = vecA.Distance(vecB);
            var ratio = distanceFromVecA / distanceAB;

            var newX = vecA.x + ratio * (vecB.x - vecA.x);
            var newY = vecA.y + ratio * (vecB.y - vecA.y);

            return new EVector2D(newX, newY);
        }

        /// <summary>
        /// Returns a path that avoids the avoidzone, using the boundary ,for a line through the intersectionlist.
        /// </summary>
        public static List<EVector2D> SkirtingAroundAvoidzone(List<EVector2D> intersectionsList, EPolygon2D boundary, EVector2D entryPoint, EPolygon2D expandedAvoidZone)
        {
            // Builds two candidate routes from A to B, one through the zone's vertices on each
            // side of A-B. Each route is trimmed where it leaves boundary, and the shorter route
            // is returned.
            EVector2D A = intersectionsList.First();
            EVector2D B = intersectionsList.Last();

            List<EVector2D> pointsLeftSide = new List<EVector2D>();
            List<EVector2D> pointsRightSide = new List<EVector2D>();

            foreach (var p in expandedAvoidZone.getPoints())
            {
                // if |AP AB| > 0 then P is on the left side
                // if |AP AB| < 0 then P is on the right side
                // if |AP AB| == 0 then P is on the line

                double d = (p.x - A.x) * (B.y - A.y) - (p.y - A.y) * (B.x - A.x);
                // d is the sign of the 2D cross product of AP and AB. Example: A (0,0), B (0,10)
                // and P (5,0) give d = 5·10 − 0·0 = 50, so P goes to pointsLeftSide. Vertices
                // exactly on the line go to both lists.
                if (d > 0)
                {
                    pointsLeftSide.Add(p);
                }
                else if (d < 0)
                {
                    pointsRightSide.Add(p);
                }
                else if (d == 0)
                {// is p vertice on the AB line?
                    pointsLeftSide.Add(p);
                    pointsRightSide.Add(p);
                }
            }
            // Sort going for shortest path
            if (!IsFirstElementCloserToPoint(entryPoint, pointsLeftSide))
                pointsLeftSide.Reverse();
            // Only the ends of each side list are compared with entryPoint, and the list is
            // reversed if its last vertex is nearer. A and B are then added as the route ends.
            // Each side needs at least one vertex, because an empty list makes First() throw.
            pointsLeftSide.Insert(0, A);
            pointsLeftSide.Add(B);

            if (!IsFirstElementCloserToPoint(entryPoint, pointsRightSide))
                pointsRightSide.Reverse();
            pointsRightSide.Insert(0, A);
            pointsRightSide.Add(B);


            // Distinct removes repeated points, such as a vertex that equals A or B.
            List<EVector2D> overlapPathA = pointsLeftSide.Distinct().ToList();
            List<EVector2D> overlapPathB = pointsRightSide.Distinct().ToList();

            //lastly changeit so the the point outside the boundary is being moved to be exactly the boundary point.
            for (int i = 1; i < overlapPathA.Count; i++)
            {
                // The first vertex after A that boundary.Contains rejects is moved onto the
                // boundary crossing of its incoming segment. Everything after it is dropped, and
                // the other route is appended. Path A is trimmed first and so receives path B
                // untrimmed. Path B then receives path A with that addition.
                if (!boundary.Contains(overlapPathA[i]))
                {
                    var newBoundaryIntersection = boundary.intersection(overlapPathA[i], overlapPathA[i - 1]);
                    overlapPathA[i] = newBoundaryIntersection;
                    overlapPathA.RemoveRange(i + 1, overlapPathA.Count - i - 1);
                    overlapPathA.AddRange(overlapPathB);
                    break;
                }
            }
            for (int i = 1; i < overlapPathB.Count; i++)
            {
                if (!boundary.Contains(overlapPathB[i]))
                {
                    var newBoundaryIntersection = boundary.intersection(overlapPathB[i], overlapPathB[i - 1]);
                    overlapPathB[i] = newBoundaryIntersection;
                    overlapPathB.RemoveRange(i + 1, overlapPathB.Count - i - 1);
                    overlapPathB.AddRange(overlapPathA);
                    break;
                }
            }

            //measure the length of path A and B and chose the best one
            // The trimmed paths are measured by their true lengths. Ties go to path A.
            double ALength = Geometry.calculateLength(overlapPathA);
            double BLength = Geometry.calculateLength(overlapPathB);

            if (ALength <= BLength)
            {
                return overlapPathA;
            }
            else
            {
                return overlapPathB;
            }
        }

        /// <summary>
        /// Compares squared distances, which order the same as distances but need no square root.
        /// Ties, including a one-element list, return false. An empty list makes First() throw.
        /// </summary>
        private static bool IsFirstElementCloserToPoint(EVector2D point, List<EVector2D> pointList)
        {
            double distancetoFirst = point.SquaredDistance(pointList.First());
            double distancetoLast = point.SquaredDistance(pointList.Last());

            return distancetoFirst < distancetoLast ? true : false;
        }

        public static void swap(ref int a, ref int b)
        {
            int v = a; a = b; b = v;
        }

        /// <summary>
        /// The overlap of two boxes uses the larger minima and the smaller maxima. Example: x
        /// ranges [0,10] and [5,20] give [5,10]. For boxes that do not overlap, a minimum comes out
        /// above its maximum.
        /// </summary>
        public static EBoundingBox calculateIntersection(EBoundingBox b0, EBoundingBox b1)
        {
            EBoundingBox n = new EBoundingBox();
            n.xmin = Math.Max(b0.xmin, b1.xmin);
            n.ymin = Math.Max(b0.ymin, b1.ymin);
            n.xmax = Math.Min(b0.xmax, b1.xmax);
            n.ymax = Math.Min(b0.ymax, b1.ymax);
            return n;
        }

        public static bool PolygonIsValid(EPolygon2D p)
        {
            return true;
        }

        /// <summary>
        /// Angle in degrees 
        /// </summary>
        public static void RotateImage(int[] source, int[] destination, int resx, int resy, double angle_deg)
        {
            // Rotates by inverse mapping: every destination pixel looks up the source pixel under
            // it, chosen by floor. Pixels that map outside the source are set to 0. Both arrays
            // must hold exactly resx × resy values.
            if ((resx * resy) != source.Length)
            {
                throw new Exception("Unexpected array size");
            }

            if ((resx * resy) != destination.Length)
            {
                throw new Exception("Unexpected array size");
            }

            EVector2D center = new EVector2D(resx * 0.5, resy * 0.5);       // center of image known to be at resx/2,resy/2
            // This is the offset from the image center to the center of pixel (0,0), where pixel i
            // spans [i, i+1). Rotating it together with the unit steps dx and dy gives the source
            // position of each destination pixel.
            EVector2D dir = new EVector2D(-(resx - 1) * 0.5, -(resy - 1) * 0.5);
            EVector2D dx = new EVector2D(1, 0);
            EVector2D dy = new EVector2D(0, 1);

            dir.rotateDEG(angle_deg);
            dx.rotateDEG(angle_deg);
            dy.rotateDEG(angle_deg);


            // Example: angle 0 gives start (0.5, 0.5), so pixel x of a row samples 0.5 + x and
            // floors to x, which is an exact copy.
            EVector2D start = center + dir;

            // Rows run in parallel, and each writes only its own slice starting at resx·y. Each
            // row reads anywhere in source, so source and destination must be separate arrays.
            Parallel.For(0, resy, y =>
            {
                var masterIndex = (resx * y);
                var sx = start.x + y * dy.x;
                var sy = start.y + y * dy.y;

                for (int x = 0; x < resx; x++)
                {
                    var ix = (int)Math.Floor(sx);
                    var iy = (int)Math.Floor(sy);

                    if (0 <= ix && ix < resx && 0 <= iy && iy < resy)
                    {
                        destination[masterIndex] = source[ix + iy * resx];
                    }
                    else
                    {
                        destination[masterIndex] = 0;
                    }
                    sx += dx.x;
                    sy += dx.y;
                    masterIndex++;
                }
            });
        }


        public static double parseDegreesMinutesSeconds_deg(String deg_min_sec)
        {
            // Extracts up to three numbers (degrees, minutes, seconds) from free text and returns
            // signed decimal degrees. It returns NaN when no value is found.
            double sign = 1;
            StringBuilder s = new StringBuilder();
            // Commas become decimal points, so they cannot separate values. W or S in either case
            // make the result negative and act as separators. Digits, '.' and '-' are kept, and
            // any other run of characters collapses into one space. Example: 12°30'0"W becomes "12
            // 30 0" with sign −1, giving −Geometry.toDegrees(12, 30, 0).
            foreach (var c in deg_min_sec)
            {
                if (c == ',')
                {
                    s.Append('.');
                }
                else if (c == 'W' || c == 'S' || c == 'w' || c == 's')
                {
                    sign = -1;
                    s.Append(' ');
                }
                else if ('0' <= c && c <= '9' || c == '.' || c == '-')
                {
                    s.Append(c);
                }
                else
                {
                    if (s.Length > 0 && s[s.Length - 1] != ' ')
                        s.Append(' ');
                }
            }
            double[] dms = new double[3];
            // n is used as the count of parsed values, and only 1, 2 or 3 yield a result.
            int n = Geometry.parseLine(s.ToString().Trim(), dms, 1.0);
            if(dms.Length != 0)
            {
                // Only the degrees are normalized, into [-180, 180), before minutes and seconds
                // are combined.
                dms[0] = normalizeAngleToRange180(dms[0]);
            }
            if (n == 3)
                return sign * Geometry.toDegrees(dms[0], dms[1], dms[2]);
            if (n == 2)
                return sign * Geometry.toDegrees(dms[0], dms[1], 0.0);
            if (n == 1)
                return sign * dms[0];
            return Double.NaN;
        }

        /// <summary>
        /// Normalize an angle [degrees] to the range [-180,+180]
        /// </summary>
        public static double normalizeAngleToRange180(double a)
        {
            // Removes whole turns by the nearest multiple of 360, and the loops then settle on
            // [-180, 180), so 180 itself becomes -180. Example: 190 gives Round(0.53) = 1 and then
            // -170. For 180, .NET's default to-even rounding gives Round(0.5) = 0, so the value
            // stays 180 and the loop turns it into -180.
            int times360 = (int)Math.Round(a / 360);
            double angle = a - (times360 * 360);

            while (angle >= 180) angle -= 360;
            while (angle < -180) angle += 360;
            return angle;
        }

        /// <summary>
        /// Given a boundary and a minimum tilesize, collect all tiles needed to inscribe the boundary.
        /// Any tiles on the edge will have a size of mintilesize
        /// </summary>
        public static void getTilesInBoundary(EPolygon2D boundary, double mintilesize, out List<EBoundingBox> onedge, out List<EBoundingBox> inside)
        {
            // inside receives boxes that lie wholly in the boundary, at whatever quadtree size
            // they were found. onedge receives only mintilesize boxes that still straddle the
            // boundary.
            onedge = new List<EBoundingBox>();
            inside = new List<EBoundingBox>();

            EBoundingBox root = calculateRootBox(boundary, mintilesize);
            collectTiles(boundary, root, mintilesize, onedge, inside);
        }

        /// <summary>
        /// return a new boundingbox that contains the target boundingbox ,the box will be quadratic and have dimensions that are powers-of-two
        /// </summary>
        private static EBoundingBox calculateRootBox(EPolygon2D boundary, double mintilesize)
        {
            // The box starts at the origin point and is only inflated, so tile positions depend on
            // mintilesize and not on where boundary lies. mintilesize must be positive, or the box
            // never grows and the loop never ends.
            EBoundingBox target = boundary.getBoundingBox();

            EBoundingBox bb = new EBoundingBox();
            bb.Add(0, 0, 0);
            bb.Inflate(mintilesize);
            while (true)
            {
                if (bb.Contains2D(target)) break;
                // Each pass inflates by half the current width, which the summary's powers-of-two
                // sizing relies on. The loop ends once Contains2D accepts the boundary's bounding
                // box.
                bb.Inflate(bb.dx * 0.5);
            }

            return bb;
        }

        private static void collectTiles(EPolygon2D boundary, EBoundingBox bb, double mintilesize, List<EBoundingBox> onedge, List<EBoundingBox> inside)
        {
            // Quadtree descent. A box wholly outside is dropped, a box wholly inside is kept at
            // its current size, and a box on the edge is split into four until it reaches
            // mintilesize.
            var c = boundary.calculateClipCode(bb);
            if (c == EPolygon2D.ClipCodes.BoxOusidePolygon)
            {
                // no overlap whatsoever
            }
            else
            {
                if (c == EPolygon2D.ClipCodes.BoxInsidePolygon)
                {
                    // bb is completely within the boundary
                    inside.Add(bb);
                }
                else
                {
                    // The exact equality works because halving a binary floating-point width is
                    // exact. Repeated splits of a root sized as the summary describes therefore
                    // land precisely on mintilesize.
                    if (bb.dx == mintilesize)
                    {
                        // bb could not be split up because it is too small (min-tilesize, or cannot be a perfect potwersof2 box)
                        onedge.Add(bb);
                    }
                    else
                    {
                        // recursively split bb into subtiles
                        collectTiles(boundary, bb.getquad(0), mintilesize, onedge, inside);
                        collectTiles(boundary, bb.getquad(1), mintilesize, onedge, inside);
                        collectTiles(boundary, bb.getquad(2), mintilesize, onedge, inside);
                        collectTiles(boundary, bb.getquad(3), mintilesize, onedge, inside);
                    }
                }
            }
        }
        public static EBoundingBox getquad(this EBoundingBox bb, int quadindex)
        {
            // Returns quadrant quadindex of a square box. Bit 0 selects the upper x half and bit 1
            // the upper y half, and higher bits are ignored. The copy is shrunk by a quarter
            // width, then moved a quarter width down-left plus half a width per selected bit.
            // Example on [0,8]×[0,8]: quadrant 3 becomes [4,8]×[4,8] and quadrant 0 becomes
            // [0,4]×[0,4].
            EBoundingBox b = new EBoundingBox(bb);

            double offset4 = bb.dx / 4;
            double halfsize = bb.dx / 2;

            // calculate new position of quadindex:th BoundingBox
            double dx = (quadindex & 0x1) * halfsize;
            double dy = ((quadindex >> 1) & 0x1) * halfsize;

            b.Inflate(-offset4);
            b.Move(-offset4 + dx, -offset4 + dy, 0); //starts at lower left corner
            return b;
        }

        /// <summary>
        /// Calculate hash for the polygon. Note: It is theoretically
        /// possible that different vertices can yield the same hash value, but it is unlikely.
        /// </summary>
        public static int getHash(this EPolygon2D p)
        {
            // A null polygon hashes to 0. Otherwise both endpoints of every edge are fed to Hash
            // in edge order.
            if (p == null)
                return 0;

            Hash h;
            h = new Hash();
            foreach (var l in p.lines)
            {
                h.add(l.A.x);
                h.add(l.A.y);
                h.add(l.B.x);
                h.add(l.B.y);
            }

            return h.val;
        }

        public static int suggestUTM_Zone(double longitude_deg)
        {
            // The int cast truncates toward zero, and 31 + lon/6 is at least 1 across the
            // normalized range, so it acts as a floor. Example: 10° gives 32.67 and then 32, -3°
            // gives 30.5 and then 30, and 180° normalizes to -180 and gives 1.
            double lon = normalizeAngleToRange180(longitude_deg);
            return (int)(31 + ((lon) / 6.0));
        }

        public static List<List<DBScanClustering.Point>> GetClusters(IList<EVector3D> points, double circleRadius, int minPts)
        {
            return DBScanClustering.GetClusters(points, circleRadius, minPts);
        }

        public static bool GetSlopeFromSamples(EVector2D pos_cm, double ignoreWidth, EVector2D refDir, ref double slope, ref double direction, List<EVector3D> samples)
        {
            // Fits a least-squares plane through the samples. slope is the plane's tilt from
            // (0,0,1), and direction is the signed angle from refDir to the flipped horizontal
            // normal. Returns false, leaving slope and direction untouched, when fewer than three
            // samples exist before or after the strip filter.
            if (samples == null || samples.Count < 3)
            {
                return false;
            }

            if (refDir == null)
            {
                // A null refDir falls back to (0,1), so direction is then measured from +y.
                refDir = new EVector2D(0, 1);
            }

            // Ignore points that are within 0.5 * ignoreWidth at the direction (perpendicular to refDir)
            if (ignoreWidth > 0)
            {
                // hat() gives the perpendicular of refDir. The lateral distance is measured along
                // it, so samples in a strip of width ignoreWidth centred on pos_cm along refDir
                // are dropped. If fewer than three samples remain, false is returned.
                var perpendicularDirection = new EVector2D(refDir).hat();
                perpendicularDirection.normalize(1);

                List<EVector3D> remainingSamples = new List<EVector3D>();
                foreach (var sample in samples)
                {
                    // the dot pruduct of lateral is the amount we need to go "lateral" length to reach the sample.
                    // we skip samples that are within 0.5 * ignoreWidth
                    var lateral = Math.Abs(perpendicularDirection.dot(new EVector2D(sample) - pos_cm));
                    // A sample exactly at half the width is kept. With ignoreWidth 100, a lateral
                    // distance of 50 stays and 49.9 is dropped.
                    bool outsideWorkArea = !(lateral < ignoreWidth * 0.5);
                    if (outsideWorkArea)
                        remainingSamples.Add(sample);
                }
                samples = remainingSamples;
                if (samples.Count < 3)
                {
                    return false;
                }
            }

            // Plane-fit all remaining samples
            var fit = new EPlane(samples, EPlane.FitMethod.LeastSquare);
            var downVector = new EVector3D(0, 0, 1);
            // slope is measured from (0,0,1) to the fitted normal as EPlane stores it, so its
            // value depends on which way that normal points.
            slope = downVector.Angle(fit.m_N);
            // Slope is in the range [0..180]

            // Slope direction is the 2d direction of the horizontal normal on the fitted plane
            // Flipping the normal, since we want to know where the slope is going, not the normal itself.
            var dir = new EVector2D(-fit.m_N.x, -fit.m_N.y);
            direction = refDir.angleSigned(dir);

            return true;
        }

        public static List<List<EVector3D>> polygonDifference(List<EVector3D> b, List<EVector3D> a)
        {
            return ClipperBridge.polygonDifference(b, a);
        }

        public static List<List<EVector3D>> polygonDifference(List<List<EVector3D>> b, List<List<EVector3D>> a)
        {
            return ClipperBridge.polygonDifference(b, a);
        }

        public static List<EVector3D> LoadDigitizedLine(String fn)
        {
            // Reads one 3D point per text line. It returns an empty list when EFile.readTextFile
            // gives null.
            List<EVector3D> ret = new List<EVector3D>();
            StreamReader fs = EFile.readTextFile(fn, true);
            if (fs == null)
                return ret;

            double[] xyz = new double[3];
            double inputscalefactor = 1.0;

            while (true)
            {
                String line = fs.ReadLine();
                if (line == null)
                    break;

                // Header lines look like #key=value. Lines with other than exactly one '=' are
                // skipped, the key is lower-cased, and only #unit is acted on.
                if (line.StartsWith("#"))
                {
                    String[] s = line.Split('=');
                    if (s.Length != 2)
                        continue;
                    String t = s[0].ToLower();
                    String u = s[1];

                    // The factor from EUtil.convert(1, u, "m") is passed to parseLine for every
                    // later point, so a #unit line affects only the points read after it.
                    if (t == "#unit")
                    {
                        // #unit=m
                        // #unit=mm
                        // #unit=cm
                        inputscalefactor = EUtil.convert(1, u, "m");
                    }
                    continue;
                }

                // Lines that do not parse into exactly three values are ignored.
                if (Geometry.parseLine(line, xyz, inputscalefactor) == 3)
                {
                    ret.Add(new EVector3D(xyz));
                }
            }

            fs.Close();
            return ret;
        }

        public static List<EVector3D> joinlines(List<List<EVector3D>> vv)
        {
            JoinLines ee = new JoinLines(new DefaultLineCollection(vv));
            return ee.compute();
        }

        // EXTENSIONS
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        public static void Add(this List<EVector2D> v, double x, double y)
        {
            v.Add(new EVector2D(x, y));
        }

        [SuppressMessage("ReSharper", "InconsistentNaming")]
        public static void Add(this List<EVector3D> v, double x, double y, double z)
        {
            v.Add(new EVector3D(x, y, z));
        }

        public static bool getWidthAndHeightOfPolygon(IList<EVector3D> v, out double w, out double h, out double heading, out EVector3D center)
        {
            // Measures an oriented box around the points. Its axis h_dir runs between the two
            // points farthest apart horizontally: h is the extent along that axis, w is the extent
            // across it, and center is the box center. Returns false for null input or when no two
            // points differ horizontally.
            w = 0;
            h = 0;
            heading = 0;
            center = null;

            if (v == null)
            {
                return false;
            }

            /*
             Idea: Pick the 'largest' edge (w), and a vector (h) perpendicular to it,
             then measure the width of the polygon along both those directions.
             */

            // Pick the 'largest' edge
            double squaredMaxDist = 0;
            EVector3D a = null;
            EVector3D b = null;

            // All pairs are compared, which is O(n²). Squared horizontal distances avoid square
            // roots and ignore z.
            for (int i = 0; i < v.Count; i++)
            {
                for (int j = i + 1; j < v.Count; j++)
                {
                    var sqDist = v[i].squaredHorizontalDistance(v[j]);
                    if (sqDist > squaredMaxDist)
                    {
                        a = v[i];
                        b = v[j];
                        squaredMaxDist = sqDist;
                    }
                }
            }

            if (squaredMaxDist == 0)
            {
                return false;
            }

            // The pair is ordered so that h_dir never points toward −y. When the two y values are
            // equal, the pair is simply swapped.
            if (a.y >= b.y)
            {
                var tmp = a;
                a = b;
                b = tmp;
            }

            // h is the direction from a to b
            EVector3D h_dir = (b - a).normalize();
            // w direction is perpendicular to h
            EVector3D w_dir = h_dir.hatcw();

            // Get width along both directions
            EBoundingBox bb = new EBoundingBox();
            for (int i = 0; i < v.Count; i++)
            {
                // Each point is expressed in the (w_dir, h_dir) frame with a as origin, and the
                // bounding box of those coordinates gives both extents.
                double wp = w_dir.dot(v[i] - a);
                double hp = h_dir.dot(v[i] - a);

                bb.Add(wp, hp, 0);
            }

            w = bb.dx;
            h = bb.dy;
            heading = h_dir.heading();

            // Calculate center
            var u = (bb.xmin + bb.xmax) * 0.5;
            var d = (bb.ymin + bb.ymax) * 0.5;
            // The frame midpoint is mapped back to world coordinates through a and the two axes.
            center = a + w_dir * u + h_dir * d;

            return true;
        }

        public static bool getWidthAndHeightOfPolygonTryEveryEdge(IList<EVector3D> v, out double w, out double h, out double heading, out EVector3D center)
        {
            // Finds the narrowest oriented box whose sides run along one of the polygon's edges.
            // Each edge direction and its perpendicular are tried, and the edge giving the
            // smallest width across it wins. Example: an axis-aligned 10 by 4 rectangle gives w 4
            // and h 10 from a long edge. Doublets and a closing duplicate point are removed first.
            v = Geometry.removeDoublets(v);
            if (v.isLoop())
                v.RemoveAt(v.Count - 1);

            w = 0;
            h = 0;
            heading = 0;
            center = null;

            if (v == null || v.Count == 0)
            {
                return false;
            }
            // A single point yields only center, with w, h and heading left at 0.
            if (v.Count == 1)
            {
                center = new EVector3D(v[0]);
                return true;
            }

            var delta = new EVector3D();
            var pp = new EVector3D();
            minmaxd wminmax;
            minmaxd hminmax;

            // w starts at MaxValue, so the first edge sets it. h is updated together with w and
            // keeps the value from the winning edge.
            w = double.MaxValue;
            h = double.MinValue;
            for (int i = 0; i < v.Count; i++)
            {
                var ix0 = i;
                var ix1 = i + 1;
                // The index wraps so that the closing edge, from the last point back to the first,
                // is also tried.
                if (ix1 == v.Count) ix1 = 0;

                delta.set(v[ix1]);
                delta.Sub(v[ix0]);
                // z is zeroed before normalizing, so edges are compared in plan view. delta and pp
                // are scratch vectors reused across all iterations.
                delta.z = 0;
                delta.normalize(1);

                var normal = delta.hatcw();

                wminmax = new minmaxd();
                hminmax = new minmaxd();

                for (int j = 0; j < v.Count; j++)
                {
                    pp.set(v[j]);
                    pp.Sub(v[ix0]);

                    var px = normal.dot(pp);
                    var py = delta.dot(pp);

                    wminmax.add(px);
                    hminmax.add(py);
                }

                var this_w = wminmax.width;
                var this_h = hminmax.width;

                if (this_w < w)
                {
                    w = this_w;
                    h = this_h;
                    heading = delta.heading();
                    center = v[ix0] + normal * wminmax.center + delta * hminmax.center;
                }
            }
            return true;
        }

        /// <summary>
        /// Test if the boundingbox Bb is 'touched' by the given circle.
        /// </summary>
        /// <see cref="https://stackoverflow.com/questions/401847/circle-rectangle-collision-detection-intersection"/>
        public static bool boxTouchCircle(EBoundingBox m_bb, EVector3D targetENZ_cm, double r)
        {
            // Tests a circle against an axis-aligned box in x and y only; the center's z is
            // ignored. The first four tests reject circles whose bounding square misses the box.
            if (targetENZ_cm.x + r < m_bb.xmin)
            {
                return false;
            }
            if (targetENZ_cm.y + r < m_bb.ymin)
            {
                return false;
            }
            if (m_bb.xmax < targetENZ_cm.x - r)
            {
                return false;
            }
            if (m_bb.ymax < targetENZ_cm.y - r)
            {
                return false;
            }

            bool odd_xx = (m_bb.xmin <= targetENZ_cm.x && targetENZ_cm.x <= m_bb.xmax);
            bool odd_yy = (m_bb.ymin <= targetENZ_cm.y && targetENZ_cm.y <= m_bb.ymax);

            // Once those tests pass, a center inside the box's x range (or y range) means the
            // circle reaches the box across a straight side, so a touch is reported.
            if (odd_xx)
            {
                if (m_bb.ymin < targetENZ_cm.y + r)
                {
                    return true;
                }
                if (m_bb.ymax > targetENZ_cm.y - r)
                {
                    return true;
                }
            }
            if (odd_yy)
            {
                if (m_bb.xmin < targetENZ_cm.x + r)
                {
                    return true;
                }
                if (m_bb.xmax > targetENZ_cm.x - r)
                {
                    return true;
                }
            }

            // Otherwise the center lies diagonally off a corner, and that corner is compared with
            // r². Example: box [0,10]² with center (13,13) and r 5 gives 9 + 9 = 18 < 25, a touch.
            // Center (14,14) gives 32, no touch. A corner exactly r away also counts as no touch.
            double rsq = r * r;

            double xx = double.NaN;
            double yy = double.NaN;
            if (m_bb.xmin > targetENZ_cm.x)
                xx = m_bb.xmin;
            if (m_bb.xmax < targetENZ_cm.x)
                xx = m_bb.xmax;
            if (m_bb.ymin > targetENZ_cm.y)
                yy = m_bb.ymin;
            if (m_bb.ymax < targetENZ_cm.y)
                yy = m_bb.ymax;
            if (!double.IsNaN(xx) && !double.IsNaN(yy))
            {
                var dx = xx - targetENZ_cm.x;
                var dy = yy - targetENZ_cm.y;
                var odd = dx * dx + dy * dy < rsq;
                return odd;
            }

            return false;
        }

        public static bool areSame<T>(T[] a, T[] b)
        {
            // Compares elements with Equals in order. Two null arrays count as the same, and one
            // null array does not.
            if (a == null && b == null)
                return true;
            if (a == null)
                return false;
            if (b == null)
                return false;
            if (a.Length != b.Length)
                return false;
            for (var i = 0; i < a.Length; i++)
            {
                if (!a[i].Equals(b[i]))
                    return false;
            }
            return true;
        }

        public static List<String> calcLabels(double from, double to, int numLabels)
        {
            // Returns numLabels evenly spaced values from from to to, inclusive, all sharing one
            // decimal count large enough for both the step and the start value. Example: 0 to 1
            // with 5 labels has step 0.25, which needs 2 decimals, giving 0.00, 0.25, 0.50, 0.75,
            // 1.00 in the current culture's format. A negative numLabels makes the capacity
            // constructor throw before the check below.
            List<String> ret = new List<String>(numLabels);

            if (numLabels < 2)
            {
                ret.Add(from.ToString());
                return ret;
            }

            int gap = numLabels - 1;    // gaps are between labels
            int aDigits = calcNumDecimals((to - from) / gap);
            int bDigits = calcNumDecimals(from);
            int digits = Math.Max(aDigits, bDigits);

            for (int i = 0; i < numLabels; i++)
            {
                double val = i * (to - from) / gap + from;
                String s = val.ToString("F" + digits.ToString());
                ret.Add(s);
            }

            return ret;
        }

        public static int calcNumDecimals(double d)
        {
            // Finds how many decimals show |d| with two significant digits, then drops trailing
            // zeros. Example: 0.05 first rounds to 10 or more at 3 decimals, and "0.050" loses one
            // zero, giving 2. Values that already round to 10 or more give 0. So do values too
            // small to reach 10 within ten steps, including 0.
            int digits = 0;
            int power10 = 1;
            for (int i = 0; i < 10; i++)
            {
                if (Math.Round(Math.Abs(d) * power10) >= 10)
                {
                    if (digits == 0)
                        return 0;
                    // we have digits decimal places, but check how many are zeroes
                    String a = d.ToString("F" + digits.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                    String b = a.TrimEnd('0');
                    int threshold = a.Length - b.Length;
                    return digits - threshold;
                }
                power10 = power10 * 10;
                digits++;
            }
            return 0;
        }

        public static bool isApprox(this double a, double val, double acceptable_error)
        {
            // The tolerance is inclusive: a difference exactly equal to acceptable_error counts as
            // approximate.
            return Math.Abs(a - val) <= acceptable_error;
        }

        public static double SquaredDistance(this EVector3D k, EVector3D p, bool horizontal)
        {
            // A null on either side gives NaN instead of an exception. horizontal leaves z out of
            // the sum.
            if (k == null || p == null)
                return double.NaN;

            double dx = k.x - p.x;
            double dy = k.y - p.y;
            double ret = dx * dx + dy * dy;
            if (!horizontal)
            {
                double dz = k.z - p.z;
                ret += dz * dz;
            }

            return ret;
        }

        public static List<EVector3D> remove_doublets(IList<EVector3D> vvv, double equaldistance, bool horizontal)
        {
            // Builds a new list, skipping nulls and any point closer than equaldistance to the
            // last one kept. It then trims points off the end while the last two are closer than
            // that. Distances are compared squared, against equaldistance squared. A null list
            // gives null.
            if (vvv == null)
                return null;

            double eps = equaldistance * equaldistance;
            List<EVector3D> vv = new List<EVector3D>(vvv.Count);

            // by definition we add the first point
            for (int i = 0; i < vvv.Count; i++)
            {
                var _vv_i = vvv[i];
                if (_vv_i == null)
                    continue;
                EVector3D v = new EVector3D(_vv_i);
                if (vv.Count == 0 || i == (vv.Count - 1) || vv.Last().SquaredDistance(v, horizontal) >= eps)
                {
                    vv.Add(v);
                }
            }

            // Check result, and possibly remove remaining doublets
            while (true)
            {
                // Trimming stops once fewer than three points remain.
                if (vv.Count < 3)
                    break; // polygon is completely collapsed
                double squared_dist = squared_horizontal_distance_between_two_last(vv, equaldistance, horizontal);
                if (squared_dist >= eps)
                    break;  // we're good. No more doublets
                // remove last
                vv.RemoveAt(vv.Count - 1);
            }
            return vv;
        }

        private static double squared_horizontal_distance_between_two_last(List<EVector3D> m, double equaldistance, bool horizontal)
        {
            EVector3D a = m[m.Count - 2];
            EVector3D b = m[m.Count - 1];
            return a.SquaredDistance(b, horizontal);
        }

        public static string extractNumericDigits(String s)
        {
            // Maps each character to exactly one output character, so positions line up with the
            // input. isDigit characters, '.' and '-' are kept, ',' becomes '.', and anything else
            // becomes a space. Example: "12,5 kg" gives "12.5" followed by three spaces.
            StringBuilder sb = new StringBuilder();
            foreach (char c in s)
            {
                if (c.isDigit())
                {
                    sb.Append(c);
                    continue;
                }
                if (c == ',')
                {
                    sb.Append('.');
                    continue;
                }
                if (c == '.')
                {
                    sb.Append('.');
                    continue;
                }
                if (c == '-')
                {
                    sb.Append('-');
                    continue;
                }
                sb.Append(' ');
            }
            return sb.ToString();
        }

        public static int month2quarter(int month)
        {
            // Integer division: months 1 to 3 give 1, months 4 to 6 give 2, and month 12 gives 4.
            return ((month + 2) / 3);
        }

        public static String formatHash(int v)
        {
            // Writes the value as six base-62 digits, least significant first, after
            // reinterpreting it as unsigned so negative values also map. 62^6 exceeds 2^32, so
            // distinct values give distinct strings. Example: 0 gives "AAAAAA" and 63 gives
            // "BBAAAA".
            String s = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            uint n = (uint)s.Length;
            StringBuilder ret = new StringBuilder();
            var t = (uint)v;
            for (var i = 0; i < 6; i++)
            {
                uint u = t % n;
                t = t / n;
                ret.Append(s[(int)u]);
            }
            return ret.ToString();
        }

        internal static double toHeading(double m)
        {
            // Maps an angle in degrees into [0, 360); values already in range are returned as
            // given. Example: −30 gives 330 and 725 gives 5.
            if (0 <= m && m < 360)
            {
                return m;
            }
            double times360 = Math.Round(m / 360);
            var angle_deg = m - (times360 * 360);

            while (angle_deg >= 360) angle_deg -= 360;
            while (angle_deg < 0) angle_deg += 360;
            return angle_deg;
        }

        /// <summary>
        /// create a polygon centered at (x,y) with width sizex and height sizey
        /// </summary>
        public static List<EVector3D> makeBox(double x, double y, double sizex, double sizey)
        {
            // Returns four corners at z = 0 in the order (−x,−y), (+x,−y), (+x,+y), (−x,+y)
            // relative to the center. The first corner is not repeated to close the ring. taper is
            // half of sizex.
            List<EVector3D> ret = new List<EVector3D>();
            double taper = sizex * 0.5;
            double hs = sizey * 0.5;

            ret.Add(new EVector3D(x - taper, y - hs, 0));
            ret.Add(new EVector3D(x + taper, y - hs, 0));
            ret.Add(new EVector3D(x + taper, y + hs, 0));
            ret.Add(new EVector3D(x - taper, y + hs, 0));
            return ret;
        }
    }
}
