/*
 * Reroutes straight survey lines around avoid or exclusion zones and rounds their turns. For a
 * lawn-mower pattern, PrepareSecantPointsForLawnMowerPattern produces secant points in pairs and
 * the zones are merged. GetReRoutedPathsAroundExclusionZones then turns each pair into one path
 * that detours around every zone it meets, and softens that path. ReruteLineAroundAvoidZonesAPath
 * either joins these paths or keeps them split, and writes the turn count and end KP back into the
 * settings. Smoothing is iterative averaging: any point bent more than the turn radius allows is
 * replaced by the centroid of itself and its neighbours, until none exceed the limit or the pass
 * limit is reached. Further helpers choose a skirting route, build soft corners through
 * ShortestPath, centre a cross-profile and cluster points by k-means.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static System.Math;
using System.Diagnostics;
using System.Data;

namespace Alvetro.Common.MGeometry
{
    public static partial class Geometry
    {
        /// <summary>
        /// This function finds the shortest path to skirt around an avoidzone.
        /// </summary>
        /// <param name="intersectionsList">The points where we intersect avoidzone.</param>
        /// <param name="boundary">The avoidzone.</param>
        /// <param name="entryPoint">The point we entry the avoidzone.</param>
        /// <param name="expandedAvoidZone">  The points we discuss to skirt around.</param>
        /// <returns>The shortest path to skirt around the avoidzone.</returns>
        public static List<EVector2D> SkirtingAroundAvoidzone(List<EVector2D> intersectionsList, EPolygon2D boundary, EVector2D entryPoint, EPolygon2D expandedAvoidZone)
        {
            // Both intersections anchor the two candidate routes. First and Last throw on an empty
            // list, so at least one intersection is required; with a single one, both anchors are
            // the same point.
            EVector2D firstIntersection = intersectionsList.First();
            EVector2D lastIntersection = intersectionsList.Last();

            List<EVector2D> avoidZoneA = new List<EVector2D>();
            List<EVector2D> avoidZoneB = new List<EVector2D>();

            foreach (EVector2D vector in expandedAvoidZone.getPoints())
            {
                // The sign of the 2D cross product of (vertex − first) and (last − first) tells
                // which side of the chord through the two intersections a vertex lies on. Example:
                // first (0,0), last (10,0) and vertex (5,2) give 5·0 − 2·10 = −20, so the vertex
                // goes to B; vertex (5,−2) gives +20 and goes to A.
                double value = (vector.x - firstIntersection.x) * (lastIntersection.y - firstIntersection.y) - (vector.y - firstIntersection.y) * (lastIntersection.x - firstIntersection.x);

                if (value > 0)
                {
                    avoidZoneA.Add(vector);
                }
                else if(value < 0)
                {
                    avoidZoneB.Add(vector);
                }
                else if (value == 0)
                {
                    // A vertex exactly on the chord line is put into both halves, so either route
                    // may pass through it.
                    avoidZoneA.Add(vector);
                    avoidZoneB.Add(vector);
                }
            }

            #region If entrypoint is not closest to first element in list then reverse the order.
            // Each half keeps the polygon's vertex order. It is reversed when
            // IsFirstElementCloserToPoint returns false for the entry point, and only then are the
            // two intersections attached as the fixed start and end.
            if (!IsFirstElementCloserToPoint(entryPoint, avoidZoneA))
            {
                avoidZoneA.Reverse();
            }
            avoidZoneA.Insert(0, firstIntersection);
            avoidZoneA.Add(lastIntersection);
            
            if (!IsFirstElementCloserToPoint(entryPoint, avoidZoneB))
            {
                avoidZoneB.Reverse();
            }
            avoidZoneB.Insert(0, firstIntersection);
            avoidZoneB.Add(lastIntersection);
            #endregion
            // Distinct drops repeated points, such as a vertex that coincides with an
            // intersection, using EVector2D's own equality, so the walk below never builds a
            // segment from a point to itself.
            List<EVector2D> routeA = avoidZoneA.Distinct().ToList(); //A= Boundary points between the intersections list.
            List<EVector2D> routeB = avoidZoneB.Distinct().ToList(); //B = Boundary points between the intersections list.

            #region we have two possible routes around the avoidzone, we need to find the points traveling the boundary start at an intersection.
            // Walks route A from its second point. The first point outside the boundary is
            // replaced by the crossing of the boundary with the segment from its predecessor,
            // everything after it is dropped, and all of route B is appended. This runs before B
            // is clipped, so A receives the unclipped B, while the loop below appends the already
            // clipped A to B.
            for (int i = 1; i < routeA.Count; i++)
            {
                if (!boundary.Contains(routeA[i])) //outside of survey area
                {
                    EVector2D interSectionPoint = boundary.intersection(routeA[i], routeA[i - 1]);
                    routeA[i] = interSectionPoint;
                    routeA.RemoveRange(i + 1, routeA.Count - i - 1);
                    routeA.AddRange(routeB);
                    break;
                }
            }

            for (int i = 1; i < routeB.Count; i++)
            {
                if (!boundary.Contains(routeB[i])) //outside of survey area
                {
                    EVector2D interSectionPoint = boundary.intersection(routeB[i], routeB[i - 1]);
                    routeB[i] = interSectionPoint;
                    routeB.RemoveRange(i + 1, routeB.Count - i - 1);
                    routeB.AddRange(routeA);
                    break;
                }
            }
            #endregion

            //Compare the length of the two routes to find the one that is shortest.
            // The lengths are measured along the clipped routes as the sum of real segment
            // distances. Example: segments of length 3 and 4 score 7.
            double ALength = calculateLength(routeA);
            // Ties keep route A, because route B is returned only when A is strictly longer.
            double BLength = calculateLength(routeB);
            
            //Return route with shortest length.
            return (ALength > BLength) ? routeB : routeA;
        }

        /// <summary>
        /// This function add softturns to two straight lines.
        /// </summary>
        /// <param name="vectorLines">The lines that We add turns to.</param>
        /// <param name="turnRadius">The softturns radius.</param>
        /// <returns>Same route with softturns.</returns>
        public static List<EVector2D> AddSoftTurnsToCornerBetweenTwoLines(List<EVector2D> vectorLines, double turnRadius)
        {
            // Builds each rounded corner from the two segments that meet at it. Every segment gets
            // a pair of points set in from its ends, consecutive pairs are fed to ShortestPath,
            // and the original first and last points close the route.
            List<EVector2D> correctScdPoints = new List<EVector2D>();      //The final points returned.

            //Take all corners and for each corner, make a new soft turn and add it to SoftTurn.
            List<EVector2D> interSectionPointList = new List<EVector2D>();
            
            // The turn radius is padded by 1%, so a radius of 10 gives 10.1.
            var turnRadiusPlusBit = turnRadius + turnRadius * 0.01;
            
            #region Getting two new points on each line for each turn.
            // One pass per segment: n input points give n−1 segments and 2(n−1) stored points, two
            // per segment.
            for (int i = 0; i < vectorLines.Count - 1; i++)
            {
                EVector2D firstPoint, secondPoint;
                //Getting the first two points.
                firstPoint = vectorLines[i];
                secondPoint = vectorLines[i + 1];
                
                //Find distance between first and second point.
                var distance = Math.Abs(firstPoint.Distance(secondPoint));

                //Find two points that fit between the first and second point, equal the radius (plus a little bit).
                EVector2D newFirstPoint = AddPointOnLine(firstPoint, secondPoint, turnRadiusPlusBit);
                // Per the comment above, the two calls place one point 10.1 (for radius 10) in
                // from each end, the first near firstPoint and the second near secondPoint.
                EVector2D newSecondPoint = AddPointOnLine(secondPoint, firstPoint, turnRadiusPlusBit);
                
                //We get the distance between the two new points (is = 2*(turnRadius plus a little bit) ).
                double newDistance = Math.Abs(newFirstPoint.Distance(newSecondPoint));
                
                #region If turnradius is bigger than distance between points, we update 'first' and 'second' points and make new newFirst and newSecond points.
                // On a segment shorter than twice the padded radius, the inset points overshoot
                // each other, so a close pair is rebuilt around the middle. Example with radius 10
                // on a segment 15 long: the inset points sit 10.1 and 4.9 from the start, 5.2
                // apart. The new points lie 2.548 and 2.652 from the first toward the second, that
                // is 7.552 and 7.448 from the start, around the midpoint 7.5.
                if (distance < 2 * turnRadiusPlusBit)
                {
                    firstPoint = newFirstPoint;
                    secondPoint = newSecondPoint;

                    newFirstPoint = AddPointOnLine(firstPoint, secondPoint, newDistance / 2 - newDistance * 0.01);
                    newSecondPoint = AddPointOnLine(firstPoint, secondPoint, newDistance / 2 + newDistance * 0.01);
                }
                #endregion
                
                #region We find which point is closest to our varible lastElement (which is last element in newISPList) and we swap placement so it is put in the correct order. Smallest to Biggest.
                // From the second segment on, the pair is swapped when IsFirstElementCloserToPoint
                // returns false against the last stored point, so the stored list stays in travel
                // order across each corner.
                if (interSectionPointList.Count > 0)
                {
                    var lastElement = interSectionPointList.Last();

                    List<EVector2D> unsortedPoints = new List<EVector2D>() { newFirstPoint, newSecondPoint };

                    if (!IsFirstElementCloserToPoint(lastElement, unsortedPoints))
                    {
                        var newTempPoint = newFirstPoint;
                        newFirstPoint = newSecondPoint;
                        newSecondPoint = newTempPoint;
                    }
                }
                #endregion
                
                //Now that we have position all the points correctly we add them to a newIScList.
                interSectionPointList.Add(newFirstPoint);
                interSectionPointList.Add(newSecondPoint);
            }
            #endregion
            
            //Now that we have all the new points, we add our SoftTurn the soft turn between every two points in newISPList. 
            for (int i = 2; i < interSectionPointList.Count - 1; i += 2)
            {
                // i starts at 2 and steps by two, so each pass takes the previous segment's pair
                // (i−2, i−1) and the current pair (i, i+1), one corner per pass. With 3 input
                // points there are 4 stored points and a single pass at i = 2; with 2 input points
                // there is no corner.
                EVector2D firstVector = new EVector2D(interSectionPointList[i - 2]);
                EVector2D secondVector = new EVector2D(interSectionPointList[i - 1]);
                EVector2D thirdVector = new EVector2D(interSectionPointList[i]);
                EVector2D fourthVector = new EVector2D(interSectionPointList[i + 1]);
                
                // ShortestPath receives copies of the four points and the unpadded radius, and
                // each point it returns is copied again into the result.
                ShortestPath test = new ShortestPath(firstVector, secondVector, thirdVector, fourthVector, turnRadius);

                var mySelect = test.getShortestPath().Select(x => new EVector2D(x));

                correctScdPoints.AddRange(mySelect);
            }

            #region Adding the original start and end point parsed, to the list of SoftTurn, so we get a full route.
            // The route's own endpoints are placed at the front and back, so the result is the
            // start, the corner paths in order, and then the end.
            correctScdPoints.Insert(0, vectorLines[0]);
            correctScdPoints.Add(vectorLines[vectorLines.Count - 1]);
            #endregion

            return correctScdPoints;
        }

        /// <summary>
        /// Reruting starts start on a line pass through an avoidzone.
        /// </summary>
        /// <param name="runLine">The line that pass through an avoidzone.</param>
        /// <param name="avoidzones">The list of avoidzone contains points.</param>
        /// <param name="turnRadius">The turnradius.</param>
        /// <param name="smooth">The sommothing number.</param>
        /// <returns>The rerouted runLine.</returns>
        public static List<EVector3D> ReruteLineAroundAvoidZonesAPath(List<EVector3D> runLine, List<List<EVector3D>> avoidzones, double turnRadius, int smooth = 40)
        {
            Stopwatch newTestWatch = new Stopwatch();
            newTestWatch.Start();

            #region Convert all the avoizones to polygon bundled in the same polygon.
            // The vertices of all avoid zones are poured into one polygon in list order, so
            // several zones are handled as a single outline.
            EPolygon2D bundledAVPoly = new EPolygon2D(avoidzones.SelectMany(pp => pp.Select(o => o)).ToList());
            #endregion

            #region Convert runline to 2D vector at start and end point.
            // Only the first and last run-line points form the chord tested against the zones; the
            // intermediate points matter only in the loop below.
            EVector2D runLineStartPoint = new EVector2D(runLine.First());
            EVector2D runLineEndPoint = new EVector2D(runLine.Last());
            #endregion

            #region We dedicate how far we are going to expend the polygon.
            List<EVector3D> newSurveyPath = new List<EVector3D>();
            EPathFinderAStar2D pathFinder = new EPathFinderAStar2D();
            
            //Expanded polygons
            var AVPolyNear = new EPolygon2D(bundledAVPoly.GetEnlargedPolygon(turnRadius + 100));
            // AVPolyNear, grown by the turn radius plus 100, decides when the run line counts as
            // near a zone and is handed to the path finder. The outline itself is replaced by a
            // copy grown by 200, which serves as the path finder's obstacle and as the shape for
            // the segment test in the loop. AVPolyNear is built before this reassignment, so it
            // grows from the original outline.
            bundledAVPoly = new EPolygon2D(bundledAVPoly.GetEnlargedPolygon(200));
            #endregion


            #region Exit if runline is not intersecting near avoidzone
            //If we didnt intersect anything this should be an empty list.
            List<EVector2D> intersectionsAVNear = AVPolyNear.intersections(runLineStartPoint, runLineEndPoint);
            
            //Exit, no need to reroute
            if (intersectionsAVNear.Count <= 0)
            {
                // When the start-to-end chord does not cross the grown zone, the run line is
                // returned unchanged, even if intermediate points lie inside.
                return runLine;
            }
            #endregion


            #region Getting the first two intersections points from the avoidzone and making sure they are sorted from closest to first element given.
            // Intersections are ordered from the run-line start, so intersAV1st is the entry and
            // intersAV2nd the exit of the first crossing.
            if (!IsFirstElementCloserToPoint(runLineStartPoint, intersectionsAVNear))
            {
                intersectionsAVNear.Reverse();
            }

            EVector2D intersAV1st = intersectionsAVNear.First();
            // Both start at the first intersection, so with only one intersection the detour runs
            // from that point to itself.
            EVector2D intersAV2nd = intersectionsAVNear.First();

            if(intersectionsAVNear.Count>1)
            {
                intersAV2nd = intersectionsAVNear[1];
            }
            #endregion


            #region For each point intersect with avioisonze, and if runpath needs to reroute around the first intersection point.
            // intersecting stays true while consecutive run-line points lie inside AVPolyNear;
            // inside points after the first are skipped because the detour replaces them. Every
            // detour in this loop uses the same two chord intersections, whichever point triggered
            // it.
            bool intersecting = false;

            for (int i = 0; i < runLine.Count; i++)
            {
                EVector3D runLineIteration = runLine[i];

                if (AVPolyNear.Contains(runLineIteration) && !intersecting)
                {
                    // The entry point is added only when something precedes it in the new path.
                    if (newSurveyPath.Any())
                    {
                        newSurveyPath.Add(new EVector3D(intersAV1st));
                    }

                    intersecting = true;
                    
                    // RunPathFinder gets AVPolyNear and the 200-grown obstacle. A null result adds
                    // nothing; a found path is smoothed with the smooth count (default 40) before
                    // it is appended.
                    List<EVector3D> Reruting = pathFinder.RunPathFinder(new EVector3D(intersAV1st), new EVector3D(intersAV2nd), AVPolyNear, new List<EPolygon2D>() { bundledAVPoly });
                    
                    if (Reruting != null)
                    {
                        Reruting = Geometry.smooth(Reruting, smooth);
                        newSurveyPath.AddRange(Reruting);
                    }
                }
                else if (!AVPolyNear.Contains(runLineIteration))
                {
                    // In this branch the point is already outside, and & evaluates both operands,
                    // so only intersecting decides between leaving a zone and plain travel
                    // outside.
                    if (!AVPolyNear.Contains(runLineIteration) & intersecting)
                    {
                        // The path can still be empty here only if entering produced no detour. In
                        // that case the first intersection is the only point added, and the
                        // current point is not added.
                        if (!newSurveyPath.Any())
                        {
                            newSurveyPath.Add(new EVector3D(intersAV1st));
                        }
                        else
                        {
                            // Leaving closes the detour with the exit intersection, followed by
                            // the first point outside.
                            newSurveyPath.Add(new EVector3D(intersAV2nd));
                            newSurveyPath.Add(new EVector3D(runLineIteration));
                        }
                        
                        intersecting = false;
                    }
                    else
                    {
                        // Outside points are kept. If the next point is also outside but the
                        // straight step between them crosses the 200-grown outline, a detour is
                        // inserted between them, even though neither point lies inside AVPolyNear.
                        newSurveyPath.Add(new EVector3D(runLineIteration));

                        if (i < runLine.Count - 1)
                        {
                            EVector3D nextPoint = runLine[i + 1];
                            if (!AVPolyNear.Contains(nextPoint) && LinePassesThroughBoundary(new EVector2D(runLineIteration), new EVector2D(nextPoint), bundledAVPoly))
                            {
                                newSurveyPath.Add(new EVector3D(intersAV1st));

                                List<EVector3D> Reruting = pathFinder.RunPathFinder(new EVector3D(intersAV1st), new EVector3D(intersAV2nd), AVPolyNear, new List<EPolygon2D>() { bundledAVPoly });
                                
                                if (Reruting != null)
                                {
                                    Reruting = Geometry.smooth(Reruting, smooth);
                                    newSurveyPath.AddRange(Reruting);
                                }
                            }
                        }
                    }

                }
            }
            #endregion

            newTestWatch.Stop();

            // Falls back to the input when no point was collected, for example when every point
            // lies inside and no detour was found.
            return newSurveyPath.Any() ? newSurveyPath : runLine;
        }

        /// <summary>
        /// Returns true if line passes through boundary.
        /// </summary>
        /// <param name="p0_cm">line start point.</param>
        /// <param name="p1_cm">line end point.</param>
        /// <param name="boundary">Boundary we ar collecting to.</param>
        /// <returns></returns>
        public static bool LinePassesThroughBoundary(EVector2D p0_cm, EVector2D p1_cm, EPolygon2D boundary)
        {
            // Runs the cheap tests first: overlap of bounding boxes, then the sidedness check
            // against the box corners, then against the real vertices, and only then the exact
            // intersection.
            EBoundingBox lineBox = new EBoundingBox();
            lineBox.Add(p0_cm);
            lineBox.Add(p1_cm);

            //If line is not touching withing boundaryBox returns.
            if (!boundary.Touch(lineBox)) {return false;}

            // If all four corners of the polygon's bounding box lie on one side of the infinite
            // line through the two points, the whole box lies on that side, so the segment cannot
            // reach the polygon.
            List<EVector2D> boundaryV = boundary.getBoundingBox().Get2DCorners().ToList();

            //Returns false if the line is outsite boundaryBox to one side.
            if (LineToOneSideOfBoundary(p0_cm, p1_cm, boundaryV)) { return false;}

            List<EVector2D> boundaryV2 = boundary.getPoints();

            //Returns false if the line is outsite exact points to one side.
            if (LineToOneSideOfBoundary(p0_cm, p1_cm, boundaryV2)){ return false;}

            // The final answer rests on whether boundary.intersection returns a point for this
            // segment.
            return boundary.intersection(p0_cm, p1_cm) != null;
        }

        /// <summary>
        /// Returns true if the points are all ouside and 
        /// on one line with exact boundary.
        /// </summary>
        /// <param name="p0_cm">Start point in 2D.</param>
        /// <param name="p1_cm">End point in 2D.</param>
        /// <param name="boundary">A list of points.</param>
        /// <returns></returns>
        private static bool LineToOneSideOfBoundary(EVector2D p0_cm, EVector2D p1_cm, List<EVector2D> boundary)
        {
            // Projects each vertex onto the line's normal (hat() is the perpendicular). If all
            // projections share a sign, the polygon lies entirely on one side of the line, so the
            // segment cannot cross it.
            EVector2D normHat = (p1_cm - p0_cm).hat();
            
            // Starts at zero; the i != 0 guard below keeps the first vertex from being compared
            // with it.
            double previousResult = 0;
            
            for (int i = 0; i < boundary.Count; i++)
            {
                EVector2D bc = boundary[i];

                double result = normHat.dot(bc - p0_cm);
                // Only a strictly negative product marks two consecutive vertices on opposite
                // sides. A vertex on the line gives 0, never triggers, and becomes previousResult,
                // so the next vertex is compared with zero. Example: for the line from (0,0) to
                // (10,0), vertices at y = 2 and y = 5 share a sign and pass, while a vertex at y =
                // −1 flips the sign and returns false. An empty or single-vertex list returns
                // true.
                if (i != 0 && result * previousResult < 0) { return false; } //Not all on one line with exact boundary
                
                previousResult = result;
            }

            return true;
        }

        /// <summary>
        /// Find  intersection points.
        /// </summary>
        /// <param name="line">List of two points.</param>
        /// <param name="avoidZone"> List of points of a avoidzone.</param>
        /// <returns>A list of intersection points.</returns>
        private static List<EVector2D> FindIntersectionPoints(List<EVector2D> line, List<EVector2D> avoidZone)
        {
            // Only the first and last entries of line are used, as the segment ends.
            EPolygon2D test = new EPolygon2D(avoidZone);
            var intersections = test.intersections(line.First(), line.Last());
            return intersections;
        }

        /// <summary>
        /// Softens the corners of a route  to fit the given turnradius
        /// </summary>
        /// <param name="fullRoute">the original route to soften</param>
        /// <param name="turnradius">the softturning profile</param>
        /// <param name="maxIterations">max iterations before abort</param>
        /// <param name="dia">diagnostics</param>
        /// <returns>route with corners smoothed out</returns>
        public static List<EVector2D> SoftenToAcceptableTurnRadius(List<EVector2D> fullRoute, double turnradius, int maxIterations, SoftenDiagnostics dia = null)
        {
            // Lifts the route to z = 0, resamples it at a tenth of the radius (radius 50 gives
            // spacing 5) and smooths the resampled list. Because rev and thisrev are both 0, the
            // revision check never aborts.
            List<EVector3D> _3DLists = ConvertTo3D(fullRoute, 0).ToList();
            TurnRadiusProvider t = new TurnRadiusProvider() { Radius = turnradius };
            int rev = 0;
            List<EVector3D> newline = interpolatePolyline(_3DLists, t.Radius * 0.1, true, false);

            SoftenToAcceptableTurnRadius(newline, t, ref rev, 0, maxIterations, dia);

            fullRoute = ConvertTo2D(newline).ToList();
            return fullRoute;
        }

        /// <summary>
        /// Smoothes sharp 90 degree corners as a path
        /// with an acceptable turn radius needs connections divided enough to do so (MinPointsBetweenDropPoints >1)
        /// </summary>
        /// <param name="fullRoute">The 2D points to smoothen</param>
        /// <param name="turnradius">The minimum acceptable turn radius</param>
        /// <param name="maxIterations">times before giving up, for safety</param>
        /// <param name="dia">A diagnostics tool</param>
        /// <returns>A 2D point path with no corners</returns>
        public static List<EVector3D> SoftenToAcceptableTurnRadius(List<EVector3D> fullRoute, double turnradius, int maxIterations, SoftenDiagnostics dia = null)
        {
            // Same pipeline as the 2D overload but without dimension changes: the list returned by
            // interpolatePolyline is smoothed and returned in place of fullRoute.
            TurnRadiusProvider t = new TurnRadiusProvider() { Radius = turnradius };
            int rev = 0;
            List<EVector3D> newline = interpolatePolyline(fullRoute, t.Radius * 0.1, true, false);

            SoftenToAcceptableTurnRadius(newline, t, ref rev, 0, maxIterations, dia);

            return newline;
        }

        /// <summary>
        /// this method is used similar as graphs with the Savitzky-Golay filter
        /// with will move the points in the route so it follows the given softturnprofile
        /// </summary>
        /// <param name="uu">the reference for the route to reform</param>
        /// <param name="turnRadius">the profile in which the turns must stay inside</param>
        /// <param name="currentRev">see thisrev</param>
        /// <param name="thisrev">a request to stop any running instances with lower revision count</param>
        /// <param name="maxIterations">the number of times to call itself to re-do the turns - reducing this makes it less exact but faster. Set to 0 to just get a diagnostic tool</param>
        /// <param name="dia">a diagnostic tool to get metrics without editing the route</param>
        /// <returns>if this iteration has been aborted</returns>
        public static bool SoftenToAcceptableTurnRadius(List<EVector3D> uu, ITurnRadiusProvider turnRadius,
                                                        ref int currentRev, int thisrev,
                                                        int maxIterations = 300,
                                                        SoftenDiagnostics dia = null)
        {
            // For a loop, the last point is removed during the work so the closing point is not
            // treated as a separate vertex, and makeLoop is called at the end.
            bool isLoop = uu.isLoop();
            if (isLoop)
            {
                uu.RemoveAt(uu.Count - 1);
            }

            if (dia == null)
            {
                dia = new SoftenDiagnostics();
            }

            // bendingList holds each point's current bending. maxbendingList holds the limit that
            // radius2bending derives from the turn radius at that position, so the limit can vary
            // along the route.
            List<double> bendingList = new List<double>(uu.Count);
            List<double> maxbendingList = new List<double>(uu.Count);
            bool[] needsRecalculation = new bool[uu.Count];

            // FetchList supplies each index's previous and next neighbour and is created with the
            // loop flag.
            FetchList fl = FetchList.create(uu.Count, isLoop);

            for (int i = 0; i < uu.Count; i++)
            {
                double bending = 0;

                // Where getNeighbors returns false, the bending stays 0.
                if (fl.getNeighbors(i, out int prev, out int thePoint, out int next))
                {
                    bending = getBending(uu[prev], uu[thePoint], uu[next]);
                }

                bendingList.Add(bending);
                maxbendingList.Add(radius2bending(turnRadius.getTurnRadiusAt(uu[i])));
            }

            List<SmoothedPoint> newPoints = new List<SmoothedPoint>();

            // repetitions runs from 0 to maxIterations inclusive, so there are up to maxIterations
            // + 1 passes. The loop ends early when a pass finds no point over its limit.
            for (int repetitions = 0; repetitions <= maxIterations; repetitions++)
            {
                dia.registerIteration(uu, isLoop);

                // A caller that changes currentRev (passed by ref) stops this run at the start of
                // the next pass with false. The route keeps whatever the earlier passes changed.
                if (currentRev != thisrev)
                {
                    return false;
                }

                for (int i = 0; i < bendingList.Count; i++)
                {
                    // All points over their limit are collected before any is moved, so one pass
                    // reads only positions left by the previous pass.
                    if (bendingList[i] > maxbendingList[i])
                    {
                        SmoothedPoint newPoint = new SmoothedPoint();
                        newPoint.i = i;

                        newPoints.Add(newPoint);
                    }
                }

                foreach (SmoothedPoint p in newPoints)
                {
                    if (fl.getNeighbors(p.i, out int prev, out int thePoint, out int next))
                    {
                        EVector3D prev_c = uu[prev];
                        EVector3D this_c = uu[thePoint];
                        EVector3D next_c = uu[next];

                        // The replacement is the centroid of the point and its two neighbours,
                        // computed from uu before any point of this pass is written. Example:
                        // (0,0), (5,5), (10,0) moves the middle point to (5, 1.667) and flattens
                        // the corner.
                        p.p = new EVector3D()
                        {
                            x = (prev_c.x + this_c.x + next_c.x) / 3,
                            y = (prev_c.y + this_c.y + next_c.y) / 3,
                            z = (prev_c.z + this_c.z + next_c.z) / 3
                        };

                        // Moving a point changes the bending at it and at both neighbours, so all
                        // three are flagged.
                        needsRecalculation[prev] = true;
                        needsRecalculation[thePoint] = true;
                        needsRecalculation[next] = true;
                    }
                }

                for (int i = 0; i < newPoints.Count; i++)
                {
                    int j = newPoints[i].i;
                    uu[j] = newPoints[i].p;
                    // The limit is refreshed at the moved point because the turn radius is looked
                    // up by position.
                    maxbendingList[j] = radius2bending(turnRadius.getTurnRadiusAt(uu[j]));
                }

                // Only flagged entries are recomputed, from the positions after all writes of this
                // pass, and their flags are cleared for the next pass.
                for (int i = 0; i < needsRecalculation.Length; i++)
                {
                    if (needsRecalculation[i])
                    {
                        double bestbending = 0;

                        if (fl.getNeighbors(i, out int prev, out int thePoint, out int next))
                        {
                            bestbending = getBending(uu[prev], uu[thePoint], uu[next]);
                        }

                        bendingList[i] = bestbending;
                        needsRecalculation[i] = false;
                    }
                }
                
                // No point was over its limit in this pass, so nothing moved and further passes
                // would change nothing.
                if (newPoints.Count == 0)
                {
                    break;
                }

                newPoints.Clear();
            }

            if (isLoop)
            {
                uu.makeLoop();
            }

            // true means the run was not aborted, whether or not every point reached its limit.
            return true;
        }

        /// <summary>
        /// Make a copy at needed locations, of exclusion zones to ensure smoothing is possible outside of the exclusion zone.
        /// Then use that information to generate the rute around the exclusion zone
        /// </summary>
        /// <param name="surveyAreaBoundary"></param>
        /// <param name="secantPoints"></param>
        /// <param name="exclusionZones"></param>
        /// <param name="lmSettings"></param>
        /// <returns></returns>
        public static List<EVector2D> ReruteLineAroundAvoidZonesAPath(List<EVector2D> surveyAreaBoundary, List<EVector2D> secantPoints, List<List<EVector3D>> exclusionZones, LawnMowerLineSettings lmSettings)
        {
            // Fewer than two secant points cannot form a line pair and are returned as given.
            if (secantPoints.Count <= 1)
            {
                return secantPoints;
            }
            // lawnMoverPatternSplit holds one rerouted, already softened path per secant pair;
            // outPut joins them into a single route.
            List<List<EVector2D>> lawnMoverPatternSplit = GetReRoutedPathsAroundExclusionZones(surveyAreaBoundary, secantPoints, exclusionZones, lmSettings.turnRadius);
            var outPut = lawnMoverPatternSplit.SelectMany(o => o).ToList();

            // With a positive radius and no split, the joined route is softened once more as a
            // whole, including the joins between consecutive paths.
            if (lmSettings.turnRadius > 0 && !lmSettings.split)
            {
                outPut = SoftenToAcceptableTurnRadius(outPut, lmSettings.turnRadius, 250, null);
            }

            double endKP = 0;
            if (lmSettings.split)
            {
                foreach (List<EVector2D> path in lawnMoverPatternSplit)
                {
                    // Length is scaled by 0.001. In split mode endKP is taken from the longest
                    // single path, so paths of 1200 and 3400 give 3.4.
                    double endKPNew = calculateLength(path) * 0.001;
                    if (endKPNew > endKP)
                    {
                        endKP = endKPNew;
                    }
                }

            }
            else
            {
                // Otherwise endKP is taken from the whole joined route, so a route 2500 long gives
                // 2.5.
                endKP = calculateLength(outPut) * 0.001;
            }
            // Half the path count, rounded away from zero: 5 paths give 2.5 and so 3 turns, and 4
            // paths give 2. Both values are written into lmSettings.
            lmSettings.TotalTurns = (int)Round((double)lawnMoverPatternSplit.Count * 0.5, MidpointRounding.AwayFromZero);
            lmSettings.endKP = endKP;
            return outPut;
        }

        /// <summary>
        /// Each consecutive secant pair (0,1), (2,3), … is one straight line, and every exclusion
        /// zone it meets adds a detour. The detours are ordered by distance from the line start,
        /// framed by the line's ends and softened with 250 iterations, giving one path per line. A
        /// trailing odd point is ignored. secantPoints can be overwritten and secantI advanced when
        /// a line ends inside a zone.
        /// </summary>
        private static List<List<EVector2D>> GetReRoutedPathsAroundExclusionZones(List<EVector2D> surveyAreaBoundary, List<EVector2D> secantPoints, List<List<EVector3D>> exclusionZones, double turnRadius)
        {
            EPathfinding2D pathfinding2D = new EPathfinding2D();

            List<List<EVector2D>> linesReRuted = new List<List<EVector2D>>();
            for (int secantI = 0; secantI < secantPoints.Count - 1; secantI += 2)
            {
                EVector2D startPoint = secantPoints[secantI];
                EVector2D endPoint = secantPoints[secantI + 1];

                List<List<EVector2D>> temp = new List<List<EVector2D>>();
                // hasStart and hasEnd record whether this line's start or end lies inside a zone.
                // Once set, they hold for the remaining zones of the line and keep that end out of
                // the assembled path.
                bool hasStart = false;
                bool hasEnd = false;
                foreach (List<EVector3D> exs in exclusionZones)
                {
                    List<EVector2D> exRoute = new List<EVector2D>();
                    List<EVector2D> exs3 = exs.ConvertTo2D().ToList();
                    // Repeated intersection points, and points whose Length is NaN, are discarded
                    // before counting.
                    var intersectionsSecantVerzone = Geometry.FindIntersectionPoints(new List<EVector2D>() { startPoint, endPoint }, exs3);
                    intersectionsSecantVerzone = intersectionsSecantVerzone.Distinct().ToList();
                    intersectionsSecantVerzone = intersectionsSecantVerzone.Where((EVector2D o) => !double.IsNaN(o.Length)).ToList();
                    if (intersectionsSecantVerzone.Count > 0)
                    {
                        // A single crossing is handled as one end lying inside the zone. The start
                        // is tested first, so hasEnd is set only when the start is outside.
                        if (intersectionsSecantVerzone.Count == 1)
                        {
                            EPolygon2D poly2 = new EPolygon2D(exs3);

                            if (poly2.pointInside(startPoint))
                            {
                                hasStart = true;
                            }
                            else if (poly2.pointInside(endPoint))
                            {
                                hasEnd = true;
                            }

                            exRoute.Add(intersectionsSecantVerzone[0]);

                            // False only when secantI is 0 and no complete pair follows. When only
                            // the start is inside, the detour stays the lone crossing point.
                            if (secantI != 0 || secantI + 2 < secantPoints.Count - 1)
                            {
                                EVector2D intersectionPoint = null;
                                if (hasEnd)
                                {
                                    // When the line ends inside the zone, the route continues
                                    // toward the next line, which starts at secantI + 2 and may
                                    // also begin inside the zone.
                                    int i = secantI + 2;

                                    if(i >= 0 && secantPoints.Count > i)
                                    {

                                        EVector2D startRay = secantPoints[i];

                                        if (poly2.pointInside(startRay))
                                        {
                                            // Skips forward over every secant point inside the
                                            // zone and advances secantI with i, so the outer loop
                                            // does not revisit the lines taken up by the zone.
                                            while (poly2.pointInside(secantPoints[i]))
                                            {
                                                i++;
                                                secantI++;
                                                if(i>= secantPoints.Count)
                                                {
                                                    break;
                                                }                                            
                                            }
                                            // Rounds secantI down to even so it still indexes a
                                            // pair start. For example, 4 advanced by 3 to 7
                                            // becomes 6, and the outer += 2 then resumes at 8.
                                            secantI -= secantI % 2;
                                            if (i >= 0 && secantPoints.Count > i)
                                            {
                                                startRay = secantPoints[i];
                                            }
                                        }


                                        // The exit point is the last crossing of the zone on the
                                        // segment from the point before startRay to startRay.
                                        intersectionPoint = FindIntersectionPoints(new List<EVector2D>() { secantPoints[i - 1], startRay }, exs3).LastOrDefault();
                                    }
                                    if (intersectionPoint != null)
                                    {
                                        // The point before startRay is overwritten in the caller's
                                        // secantPoints with the exit point. FindPathAroundObstical
                                        // then links the entry crossing to the exit within
                                        // surveyAreaBoundary, and a non-empty result replaces the
                                        // lone crossing point.
                                        secantPoints[i - 1] = intersectionPoint;
                                        var reRuteingAround = pathfinding2D.FindPathAroundObstical(new EVector3D(intersectionsSecantVerzone[0], 0), new EVector3D(intersectionPoint, 0), surveyAreaBoundary, exs);
                                        if (reRuteingAround?.Count > 0)
                                        {

                                            exRoute = reRuteingAround;
                                        }
                                    }
                                }
                            }
                        }
                        else if (intersectionsSecantVerzone.Count >= 2)
                        {

                            // With two or more crossings, they are ordered from the line start,
                            // and each consecutive pair is joined by a path around the zone,
                            // appended in order.
                            if (!IsFirstElementCloserToPoint(startPoint, intersectionsSecantVerzone))
                            {
                                intersectionsSecantVerzone.Reverse();
                            }

                            for (int o3 = 1; o3 < intersectionsSecantVerzone.Count; o3++)
                            {
                                // The zone's 3D vertices are matched to the polygon's 2D points by
                                // exact x and y, so each kept vertex keeps its own Z. A point
                                // matching several input vertices is added once per match.
                                EPolygon2D polu = new EPolygon2D(exs);
                                List<EVector3D> exs2 = new List<EVector3D>();
                                foreach (EVector2D v in polu.getPoints())
                                {
                                    foreach (EVector3D eV in exs)
                                    {
                                        if (v.x == eV.x && v.y == eV.y)
                                        {
                                            exs2.Add(new EVector3D(v, eV.Z));
                                        }
                                    }
                                }
                                var rerutingAround = pathfinding2D.FindPathAroundObstical(new EVector3D(intersectionsSecantVerzone[o3 - 1], 0), new EVector3D(intersectionsSecantVerzone[o3], 0), surveyAreaBoundary, exs2);
                                if (rerutingAround != null)
                                {
                                    exRoute.AddRange(rerutingAround);
                                }
                            }
                        }
                        // Each zone's detour is inserted into temp in order of the distance of its
                        // first point from the line start, so zones are visited in travel order.
                        // Example: with detours starting 10 and 40 away, a new one starting 25
                        // away goes in at index 1.
                        if (exRoute.Count != 0)
                        {
                            if (temp.Count == 0)
                            {
                                temp.Add(exRoute);
                            }
                            else
                            {
                                int idx = 0;
                                while (temp[idx][0].Distance(startPoint) < exRoute[0].Distance(startPoint))
                                {
                                    idx++;
                                    if (idx > temp.Count - 1)
                                    {
                                        break;
                                    }
                                }
                                temp.Insert(idx, exRoute);
                            }
                        }

                    }
                }

                // The line's start and end are kept only when no zone met by this line contains
                // them.
                List<EVector2D> ret = new List<EVector2D>();
                if (!hasStart)
                {
                    ret.Add(startPoint);
                }
                foreach (List<EVector2D> tt in temp)
                {
                    ret.AddRange(tt);
                }
                if (!hasEnd)
                {
                    ret.Add(endPoint);
                }

                // Each line is softened on its own here, before any lines are joined.
                ret = Geometry.SoftenToAcceptableTurnRadius(ret, turnRadius, 250);

                linesReRuted.Add(ret);
            }
            return linesReRuted;
        }

        /// <summary>
        /// Builds the secant points across the survey area, lifts the exclusion zones to z = 0,
        /// merges them with GetMergedPolygons and reroutes everything into one route. No secant
        /// points gives an empty route.
        /// </summary>
        public static List<EVector2D> MakeLawnMoverPattern(List<EVector2D> surveyAreaBoundary, List<List<EVector2D>> exclusionZones, LawnMowerLineSettings lmSettings, bool revertDirection = false)
        {
            var secantPoints = PrepareSecantPointsForLawnMowerPattern(surveyAreaBoundary, lmSettings, revertDirection);
            if (secantPoints.Count <= 0)
            {
                return new List<EVector2D>();
            }
            List<List<EVector3D>> list = new List<List<EVector3D>>();
            foreach (List<EVector2D> exs in exclusionZones)
            {
                list.Add(exs.ConvertTo3D(0).ToList());
            }
            List<List<EVector3D>> exclusionZones2 = EPolygon2D.GetMergedPolygons(list);
            return ReruteLineAroundAvoidZonesAPath(surveyAreaBoundary, secantPoints, exclusionZones2, lmSettings);
        }

        /// <summary>
        /// Same preparation as MakeLawnMoverPattern, but returns one path per secant line; a single
        /// secant point is returned as one path.
        /// </summary>
        public static List<List<EVector2D>> MakeLawnMoverPatternSplit(List<EVector2D> surveyAreaBoundary, List<List<EVector2D>> exclusionZones, LawnMowerLineSettings lmSettings, bool revertDirection = false)
        {
            var secantPoints = PrepareSecantPointsForLawnMowerPattern(surveyAreaBoundary, lmSettings, revertDirection);
            if (secantPoints.Count <= 0)
            {
                return new List<List<EVector2D>>();
            }

            List<List<EVector3D>> list = new List<List<EVector3D>>();
            foreach (List<EVector2D> exs in exclusionZones)
            {
                list.Add(exs.ConvertTo3D(0).ToList());
            }
            List<List<EVector3D>> exclusionZones2 = EPolygon2D.GetMergedPolygons(list);

            if (secantPoints.Count <= 1)
            {
                return new List<List<EVector2D>>{ secantPoints };
            }
            return GetReRoutedPathsAroundExclusionZones(surveyAreaBoundary, secantPoints, exclusionZones2, lmSettings.turnRadius);
        }

        /// <summary>
        /// The base line passes through the centre of the boundary's bounding box at direction_deg,
        /// with a length of twice the longest centre-to-box distance. Its first two points, swapped
        /// when revertDirection is set, go to CreateSecantLinesOnLine together with the settings.
        /// </summary>
        private static List<EVector2D> PrepareSecantPointsForLawnMowerPattern(List<EVector2D> surveyAreaBoundary, LawnMowerLineSettings lmSettings, bool revertDirection)
        {
            EPolygon2D poly = new EPolygon2D(surveyAreaBoundary);
            EVector2D centerOfBoundaryBox = poly.getBoundingBox().Center.to2D();
            var boDiagonal = poly.GetLongestDistanceFromCenterToBoundingBox() * 2;
            List<EVector2D> points = CreateStraightSecantLines(centerOfBoundaryBox, lmSettings.direction_deg, surveyAreaBoundary, boDiagonal, true);
            if (points == null)
            {
                return new List<EVector2D>();
            }
            EVector2D first = points[0];
            EVector2D last = points[1];

            if (revertDirection)
            {
                first = points[1];
                last = points[0];
            }
            List<EVector2D> baseLine = CreateSecantLinesOnLine(first, last, surveyAreaBoundary, lmSettings);
            if (baseLine.Count <= 0)
            {
                return new List<EVector2D>();
            }

            return baseLine;
        }

        /// <summary>
        /// Appends arc points made by rotating arm with rotateDEG by equal fractions of angle about
        /// center, with z interpolated linearly from z0 to z1. loops is the number of steps plus
        /// one, so angle 90 with step 10 gives 10 points at 0, 10, …, 90. includeFirst and
        /// includeLast can drop the two end points.
        /// </summary>
        private static void addCurve(EVector2D center, EVector2D arm, double angle, double step, double z0, double z1, List<EVector3D> target, bool includeFirst, bool includeLast)
        {
            int loops = (int)Math.Round(Math.Abs(angle / step)) + 1;

            for (int i = 0; i < loops; i++)
            {
                if (i == 0 && !includeFirst)
                {
                    continue;
                }

                if (i == loops - 1 && !includeLast)
                {
                    continue;
                }

                double a2 = i * angle / (loops - 1);
                EVector2D v2 = new EVector2D(arm);
                v2.rotateDEG(a2);

                EVector2D newPos = center + v2;
                double z = i * (z1 - z0) / (loops - 1) + z0;

                EVector3D e = new EVector3D(newPos, z);

                target.Add(e);
            }
        }

        /// <summary>
        /// Creates a full path from any cross-profile, assuming it starts and ends in NegativeInfinity
        /// </summary>
        /// <param name="profile">the cross-profile</param>
        /// <returns>cross-profile with added center</returns>
        public static List<EVector2D> createCrossProfileWithCenter(List<EVector2D> profile)
        {
            // The profile list itself is modified and returned. A point at x = 0 with the centre
            // height is added, the points are sorted by x, and only the first point of each run
            // with equal x is kept.
            double centerz = getCenterZ(profile);
            profile.Add(new EVector2D(0, centerz));
            profile.Sort(new EVector2D.xSorter());

            for (int i = 0; i < profile.Count; i++)
            {
                if (i != 0 && profile[i].x == profile[i - 1].x)
                {
                    // i-- re-examines the same index after a removal, so runs of three or more
                    // equal x values are fully collapsed.
                    profile.RemoveAt(i--);
                }
            }

            return profile;
        }
        private static double getCenterZ(List<EVector2D> v)
        {
           // The y values and x positions of the profile are passed to PointAlongLine, with 0 as
           // the position asked for.
           List<double> points1D = new List<double>(v.Count);
            List<double> directions1D = new List<double>(v.Count);

            foreach (EVector2D p in v)
            {
                EVector3D p2 = (EVector3D)p;
                points1D.Add(p2.y);
                directions1D.Add(p2.x);
            }

            return PointAlongLine(points1D, directions1D, 0, null, true);
        }

        private static List<EVector3D> calculateInitialMeans(List<EVector3D> v, int k)
        {
            // The k starting centres are spread at equal angles on the ellipse inscribed in the
            // points' bounding box, at z = 0. Example: k = 4 puts them at the midpoints of the
            // right, top, left and bottom edges of the box.
            EBoundingBox b = new EBoundingBox();
            b.Add(v);

            List<EVector3D> centers = new List<EVector3D>(k);

            for (int i = 0; i < k; i++)
            {
                double angle = i * 2 * Math.PI / k;
                double x = .5 * b.dx * Math.Cos(angle) + b.cx;
                double y = .5 * b.dy * Math.Sin(angle) + b.cy;

                EVector3D e = new EVector3D(x, y, 0);
                centers.Add(e);
            }

            return centers;
        }

        /// <summary>
        /// Algorithm that separates different points into different clusters using heuristics
        /// </summary>
        /// <param name="v">the cloud of points to separate</param>
        /// <param name="k">the number of clusters to generate</param>
        /// <returns>the central points of each cluster</returns>
        public static List<EVector3D> kmeans(List<EVector3D> v, int k)
        {
            // Runs at most 50 passes. Each pass assigns every point to its nearest centre by
            // squared distance and moves each centre to the mean of its group; the run stops when
            // no centre changed.
            List<EVector3D> means = calculateInitialMeans(v, k);

            const int maxIterations = 50;

            for (int i = 0; i < maxIterations; i++)
            {
                int[] c = new int[k];

                List<EVector3D> groups = new List<EVector3D>(k);
                for (int j = 0; j < k; j++)
                {
                    groups.Add(new EVector3D());
                }

                // Ties go to the lower-index centre, because only a strictly smaller distance
                // replaces the current best. groups[closest] collects the sum that is divided by
                // the count to give the mean.
                for (int j = 0; j < v.Count; j++)
                {
                    double dist = 1e+300;
                    int closest = 0;

                    for (int l = 0; l < k; l++)
                    {
                        double d = v[j].SquaredDistance(means[l]);
                        if (d < dist)
                        {
                            dist = d;
                            closest = l;
                        }
                    }

                    groups[closest].Add(v[j]);
                    c[closest]++;
                }

                int sames = 0;

                for (int j = 0; j < k; j++)
                {
                    // A centre that gets no points keeps its position.
                    EVector3D newMean = c[j] > 0 ? groups[j] / c[j] : means[j];

                    // Convergence checks every centre with equalTo. With an empty input, every
                    // centre keeps its place and the loop stops after the first pass.
                    if (newMean.equalTo(means[j]))
                    {
                        sames++;
                    }

                    means[j] = newMean;

                }

                if (sames == k)
                {
                    // all clusters have stopped changing, no point in doing any more additional calculations
                    break;
                }
            }

            return means;
        }
    }
}
