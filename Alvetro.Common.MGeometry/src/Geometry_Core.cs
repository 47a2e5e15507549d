/*
 * Collects static geometry helpers for a partial Geometry class: step and spacing rounding for
 * scales, polygon and circle area, a diamond-square height map, a light direction vector, offset
 * lines built from a 3D centre line and a cross-section profile, and lawnmower-style sweep lines
 * across a survey area. In the clipping and boundary-restriction code, line points are multiplied
 * by 100 before any test against an EPolygon2D boundary and scaled back by 0.01 or divided by 100
 * afterwards. createParallelLines produces ParallelLine objects that ClipParallelLinesToBoundary
 * can cut against a boundary. BoundaryRestrictedLine first trims a line to its inside part, then
 * moves both ends onto the boundary edge pulled inward by a buffer. CreateSecantLinesOnLine lays
 * evenly spaced sweep lines and SortSecantList chains their end points into one alternating path.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvetro.Common.MGeometry
{
    /// <summary>
    /// Purpose:
    /// Provides basic geometry functions 
    /// </summary>
    public static partial class Geometry
    {
        #region Private methods
        /// <summary>
        /// Builds a square height map by diamond-square subdivision. The side res grows from 3 by
        /// res*2-1 until it reaches minres, so it is always 2^k+1; for minres 10 it goes 3, 5, 9,
        /// 17. The four corners get random values in [0, res-1), then each pass halves the cell
        /// size hi, and the noise added to every new point is drawn from [-hi, hi), so the added
        /// detail shrinks with the cell size.
        /// </summary>
        private static QuadMap generateRandomLandscape(int minres)
        {
            int res = 3;
            while (res < minres)
            {
                res *= 2;
                res--;
            }
            QuadMap qm = new QuadMap();
            Random rand = new Random();
            // hi is both the index of the last row and column and the first cell size; for res 17
            // the corners sit at 0 and 16.
            int hi = res - 1;
            qm.setPixel(0, 0, rand.Next(0, hi));
            qm.setPixel(hi, 0, rand.Next(0, hi));
            qm.setPixel(hi, hi, rand.Next(0, hi));
            qm.setPixel(0, hi, rand.Next(0, hi));

            // Each pass runs the diamond step, then two square steps, then halves hi; the loop
            // ends after the pass with hi 2, by which point every integer position has been
            // written. For res 17 the passes use hi 16, 8, 4 and 2.
            for (; hi >= 2; hi /= 2)
            {
                int x, y, nl2, nl, n, r;
                int hl2 = hi / 2;
                // Diamond step: the centre of each hi-by-hi cell takes its four diagonal corners,
                // passed to avg, plus noise.
                for (y = hl2; y < res; y += hi)
                    for (x = hl2; x < res; x += hi)
                    {
                        nl2 = qm.getPixel(x - hl2, y - hl2);
                        nl = qm.getPixel(x + hl2, y - hl2);
                        r = qm.getPixel(x + hl2, y + hl2);
                        n = qm.getPixel(x - hl2, y + hl2);
                        qm.setPixel(x, y, avg(nl2, nl, r, n) + rand.Next(-hi, hi));
                    }
                // Square step for edge midpoints on rows that already hold corners (y a multiple
                // of hi, x offset by half a cell). On the outer edges one of the four neighbour
                // coordinates lies outside 0..res-1 and is still passed to qm.getPixel.
                for (y = 0; y < res; y += hi)
                    for (x = hl2; x < res; x += hi)
                    {
                        nl2 = qm.getPixel(x - hl2, y);
                        nl = qm.getPixel(x + hl2, y);
                        r = qm.getPixel(x, y - hl2);
                        n = qm.getPixel(x, y + hl2);
                        qm.setPixel(x, y, avg(nl2, nl, r, n) + rand.Next(-hi, hi));
                    }
                // Square step for the remaining midpoints, on the half-offset rows at x multiples
                // of hi; it reads values written by both earlier steps of this pass.
                for (y = hl2; y < res; y += hi)
                    for (x = 0; x < res; x += hi)
                    {
                        nl2 = qm.getPixel(x - hl2, y);
                        nl = qm.getPixel(x + hl2, y);
                        r = qm.getPixel(x, y - hl2);
                        n = qm.getPixel(x, y + hl2);
                        qm.setPixel(x, y, avg(nl2, nl, r, n) + rand.Next(-hi, hi));
                    }
            }

            return qm;
        }
        #endregion



        /// <summary>
        /// Turns a light elevation and azimuth in degrees into a direction vector. Azimuth is
        /// measured from +Y toward +X, and the z part is -sin(height), so a light above the horizon
        /// gives a vector pointing down. Example: azi 90 and height 45 give about (0.707, 0,
        /// -0.707). The squared parts add up to cos² times (sin² + cos²) plus sin², which is 1, so
        /// the result has unit length.
        /// </summary>
        public static EVector3D getLightVector(double height, double azi)
        {
            height = height * DEG2RAD;
            azi = azi * DEG2RAD;
            double cosinus_height = Math.Cos(-height);
            double sinus_height = Math.Sin(-height);
            double cosinus_azi = Math.Cos(azi);
            return new EVector3D(Math.Sin(azi) * cosinus_height, cosinus_azi * cosinus_height, sinus_height);
        }

        /// <summary>
        /// Accepts a step only if it is a finite, non-zero number whose magnitude is at most 1e200;
        /// FindNiceStep answers Double.MaxValue for anything else.
        /// </summary>
        private static bool validOptimalStep(double optimalStep)
        {
            if (Double.IsNaN(optimalStep))
                return false;

            if (Double.IsInfinity(optimalStep))
                return false;

            if (optimalStep > 1.0e200)
                return false;

            if (optimalStep < -1.0e200)
                return false;

            if (optimalStep == 0)
                return false;

            return true;
        }


        /* FindNiceStep
		 * Find out a step (off a scaled axis / (1,2,5,10,20,50 etc.))
		 * that you need to go to increase/decrease
		 * the scale with "nice steps"
		 * 
		 * Input: 
		 * - dOptimalStep: Desired step
		 * - nNumDecimals: Number of decimals of the nice step
		 * - unitScale:    if >1 -> optimalStep is lower than a unit)
		 * 
		 * Return:
		 * - double:    Double.MaxValue if the desired step is out of spec,
		 *              otherwise a nicer step that contains desired step
		 */
        public static double FindNiceStep(double dOptimalStep, out int nNumDecimals, double unitScale = 1.0)
        {
            // Check if value is out of spec
            if (!validOptimalStep(dOptimalStep))
            {
                // nNumDecimals is an out parameter, so it must be assigned on this early return as
                // well.
                nNumDecimals = 0;
                return Double.MaxValue;
            }


            // Find all decimals
            dOptimalStep *= unitScale;

            // The sign is kept apart so the search runs on the magnitude, and a negative request
            // gives a negative nice step.
            double dblsign = Math.Sign(dOptimalStep);
            dOptimalStep = Math.Abs(dOptimalStep);
            double dblSmallest = 1e-100;

            // Candidates are 1, 2 and 5 times a power of ten, starting from 1e-8 where the decimal
            // count is 8; every decade up lowers the decimal count by one.
            double[] dSteps = { 1, 2, 5 };
            double exp = 1e-8;
            nNumDecimals = 8;
            for (int nx = 0; nx < 100; nx++)
            {
                // Only the decade whose largest candidate, 5 times exp, covers the target is
                // searched, taking the first of 1, 2, 5 that does. Example: 0.03 stops at exp 0.01
                // with 2 decimals and returns 0.05; 350 stops at exp 100 and returns 500, its -2
                // decimals clamped to 0. Targets below 1e-8 return 1e-8 with 8 decimals.
                if (exp * dSteps[dSteps.Length - 1] >= dOptimalStep)
                {
                    for (int nx2 = 0; nx2 < dSteps.Length; nx2++)
                    {
                        dblSmallest = exp * dSteps[nx2];
                        if (dblSmallest >= dOptimalStep)
                        {
                            if (nNumDecimals < 0)
                                nNumDecimals = 0;

                            // Dividing by unitScale undoes the earlier multiplication, so the
                            // result is in the caller's units.
                            return dblSmallest * dblsign / unitScale;
                        }
                    }
                }
                exp *= 10;
                --nNumDecimals;
            }

            // Reached only when the target is larger than every candidate tried, the last being
            // 5e91.
            return 1;
        }

        /// <summary>
        /// Returns the z component of the 2D cross product of (x1, y1) and (x2, y2), the per-edge
        /// term of the shoelace sum.
        /// </summary>
        private static double getDeterminant(double x1, double y1, double x2, double y2)
        {
            return x1 * y2 - x2 * y1;
        }

        /// <summary>
        /// Computes the signed area of a polygon from the X and Y of its vertices with the shoelace
        /// formula; Z is ignored and the polygon is closed implicitly. Counter-clockwise order in a
        /// Y-up frame gives a positive result, clockwise a negative one. Null input or fewer than
        /// three vertices give 0. Example: (0,0), (1,0), (1,1), (0,1) sum edge terms 0, 0, 1, 1 for
        /// an area of 1.
        /// </summary>
        public static double calcArea(IList<EVector3D> v)
        {
            if (v == null) return 0;
            if (v.Count < 3) return 0;

            // The closing edge from the last vertex back to the first is added up front, so the
            // loop only needs consecutive pairs.
            double area = getDeterminant(v[v.Count - 1].X, v[v.Count - 1].Y, v[0].X, v[0].Y);
            for (int i = 1; i < v.Count; i++)
            {
                area += getDeterminant(v[i - 1].X, v[i - 1].Y, v[i].X, v[i].Y);
            }
            return area / 2.0;
        }

        /// <summary>
        /// Takes a diameter, not a radius; a diameter of 2 gives pi.
        /// </summary>
        public static double circleArea(double diameter)
        {
            double radius = diameter * 0.5;
            return Math.PI * radius * radius;
        }
        /// <summary>
        /// Chooses a grid spacing for the range dl..dh: spacemin is read as a fraction of the
        /// range, and the result is the largest of m, 2.5m and 5m that stays strictly below that
        /// share, m being a power of ten. Example: dl 0, dh 100, spacemin 0.07 make the target 7; m
        /// climbs 0.01, 0.1, 1, 10, drops back to 1, and 5 is returned.
        /// </summary>
        public static double PrettySpacing(double dl, double dh, double spacemin)
        {
            spacemin = (dh - dl) * spacemin;
            // Starting at 0.01 keeps m at 0.001 or more after the divide, so a target at or below
            // 0.01, including zero or a reversed range, gets 0.001, 0.0025 or 0.005.
            double m = 0.01;
            while (m < spacemin)
                m *= 10;
            m /= 10;
            if ((m * 5) < spacemin)
                return m * 5;
            if ((m * 2.5) < spacemin)
                return m * 2.5;
            return m;
        }

        /// <summary>
        /// Cuts every parallel line to the parts inside boundary, segment by segment, returning new
        /// ParallelLine objects that keep the source's distanceFromTheOriginal. One source line can
        /// split into several outputs, and lines with fewer than two points produce none. Points
        /// are scaled by 100 for the boundary tests and crossing search and divided by 100 for
        /// output. The crossings of a segment are taken in the order boundary.intersections returns
        /// them and read in pairs marking where an inside piece starts or ends.
        /// </summary>
        public static List<ParallelLine> ClipParallelLinesToBoundary(List<ParallelLine> parallelLines, EPolygon2D boundary)
        {

            List<ParallelLine> clippedParallel = new List<ParallelLine>();
            foreach (ParallelLine pl in parallelLines)
            {
                List<EVector3D> LineList = pl.points;
                if (LineList.Count >= 2)
                {
                    // The output line is added to the result before it is filled; the cases below
                    // keep appending to whichever line is current, so consecutive inside segments
                    // join into one output line.
                    ParallelLine newLine = new ParallelLine();
                    newLine.distanceFromTheOriginal = pl.distanceFromTheOriginal;
                    clippedParallel.Add(newLine);
                    for (int i = 0; i < LineList.Count; i++)
                    {
                        if (i + 1 < LineList.Count)
                        {
                            EVector3D startPoint_m = LineList[i] * 100.0;
                            EVector3D endPoint_m = LineList[i + 1] * 100.0;
                            List<EVector2D> ints_m = boundary.intersections(new EVector2D(startPoint_m), new EVector2D(endPoint_m));
                            bool containsStart = boundary.Contains(startPoint_m);
                            bool containsEnd = boundary.Contains(endPoint_m);


                            //case 1 - when both points outside of boundary
                            if (containsStart == false && containsEnd == false)
                            {
                                // Both ends outside: every pair of crossings is its own inside
                                // piece, and a fresh line is opened after each so separate pieces
                                // are never joined. With no crossings the segment adds nothing.
                                for (int j = 0; j < ints_m.Count; j += 2)
                                {
                                    EVector3D int1 = new EVector3D(ints_m[j]);
                                    EVector3D int2 = new EVector3D(ints_m[j + 1]);
                                    newLine.points.Add(int1 / 100.0);
                                    newLine.points.Add(int2 / 100.0);
                                    // dont stitch unconnected lines together where points are outside of boundary
                                    newLine = new ParallelLine();
                                    newLine.distanceFromTheOriginal = pl.distanceFromTheOriginal;
                                    clippedParallel.Add(newLine);
                                }
                                continue;
                            }

                            //case 2 - when start point outside of boundary and end point inside of boundary
                            if (containsStart == false && containsEnd == true)
                            {
                                // Start outside, end inside: with an odd crossing count the last
                                // crossing has no partner and is paired with the inside end point,
                                // and the line is then left open (j equals Count-1) so the next
                                // inside segment continues it.
                                for (int j = 0; j < ints_m.Count; j += 2)
                                {
                                    EVector3D int1 = new EVector3D(ints_m[j]);
                                    EVector3D int2;
                                    if (ints_m.Count > (j + 1))
                                        int2 = new EVector3D(ints_m[j + 1]);
                                    else
                                        int2 = endPoint_m;
                                    newLine.points.Add(int1 / 100.0);
                                    newLine.points.Add(int2 / 100.0);

                                    if (j != ints_m.Count - 1)
                                    {
                                        newLine = new ParallelLine();
                                        newLine.distanceFromTheOriginal = pl.distanceFromTheOriginal;
                                        clippedParallel.Add(newLine);
                                    }

                                }
                                continue;
                            }


                            //case 3 - when start point inside of boundary and end point outside of boundary
                            if (containsStart == true && containsEnd == false)
                            {
                                // Start inside, end outside: the first piece runs from the start
                                // point to the first crossing; each later pair is read as re-entry
                                // then exit, with beginingOfLine holding the re-entry point for
                                // the next piece.
                                EVector3D beginingOfLine = startPoint_m;
                                for (int j = 0; j < ints_m.Count; j += 2)
                                {
                                    EVector3D int1 = new EVector3D(ints_m[j]);
                                    newLine.points.Add(beginingOfLine / 100.0);
                                    newLine.points.Add(int1 / 100.0);

                                    if (ints_m.Count > (j + 1))
                                        beginingOfLine = new EVector3D(ints_m[j + 1]);

                                    // dont stitch unconnected lines together where points are outside of boundary
                                    newLine = new ParallelLine();
                                    newLine.distanceFromTheOriginal = pl.distanceFromTheOriginal;
                                    clippedParallel.Add(newLine);
                                }
                                continue;
                            }
                            //case 4 - both points inside of boundary & there could be intersections
                            if (containsStart == true && containsEnd == true)
                            {
                                // Fully inside with no crossings: both ends go onto the current
                                // line. Because every segment appends its own start, a vertex
                                // shared by two such segments appears twice in the output.
                                if (ints_m.Count == 0)
                                {
                                    newLine.points.Add(startPoint_m / 100.0);
                                    newLine.points.Add(endPoint_m / 100.0);
                                    continue;
                                }
                                // Both ends inside but the segment leaves and re-enters: pieces
                                // are built as in the previous case, then the stretch from the
                                // last crossing to the end point forms a final piece, left open
                                // for the next segment.
                                EVector3D beginingOfLine = startPoint_m;
                                for (int j = 0; j < ints_m.Count; j += 2)
                                {
                                    EVector3D int1 = new EVector3D(ints_m[j]);
                                    newLine.points.Add(beginingOfLine / 100.0);
                                    newLine.points.Add(int1 / 100.0);

                                    if (ints_m.Count > (j + 1))
                                        beginingOfLine = new EVector3D(ints_m[j + 1]);

                                    // dont stitch unconnected lines together where points are outside of boundary
                                    newLine = new ParallelLine();
                                    newLine.distanceFromTheOriginal = pl.distanceFromTheOriginal;
                                    clippedParallel.Add(newLine);
                                }
                                newLine.points.Add(new EVector3D(ints_m[ints_m.Count - 1]) / 100.0);
                                newLine.points.Add(endPoint_m / 100.0);
                                continue;
                            }
                        }
                    }
                    // Only the line that is current after the last segment is checked; it is
                    // dropped when nothing was added to it.
                    if (newLine.points.Count == 0)
                        clippedParallel.Remove(newLine);
                }
            }
            return clippedParallel;
        }

        /// <summary>
        /// Builds one offset line per profile entry alongside a 3D centre line v: the profile x is
        /// a sideways offset and the profile y a height added to the centre line's z at that
        /// vertex. The centre line is flattened to 2D and simplified first. At every remaining
        /// vertex the offsets are joined with mitre points or, when bulgeInterpolationStep_deg is
        /// positive and the turn reaches that many degrees, rounded on one side with addCurve arcs.
        /// Optional half-circle caps join symmetric profile pairs at both ends. Null input, or
        /// fewer than two vertices after simplification, returns null.
        /// </summary>
        public static List<ParallelLine> createParallelLines(List<EVector3D> v,
                                                             List<EVector2D> profile,
                                                             double bulgeInterpolationStep_deg,
                                                             bool addEndCurves,
                                                             bool simplify = true)
        {
            if (v == null) return null;


            if (profile == null) return null;
            if (bulgeInterpolationStep_deg < 0) bulgeInterpolationStep_deg = 0;
            List<EVector2D> v2 = ConvertTo2D(v).ToList();

            // Without simplification the tolerance is tiny, so almost every vertex is kept.
            double sim_dist = 1e-10;
            if (simplify)
            {
                double diff = 0;
                // The differences telescope to the profile's last x minus its first x, the overall
                // width; x values -2, 0, 2 give diff 4 and a tolerance of 2.4.
                for (int i = 1; i < profile.Count; i++)
                {
                    diff += (profile[i].x - profile[i - 1].x);
                }
                sim_dist = diff * 0.6;
            }

            var v2Indexes = new List<int>();
            // v2Indexes receives the original index of every kept vertex, which is how the heights
            // of v are recovered below.
            List<EVector2D> baseLine2d = simplifyPolylineMinDistance(v2, sim_dist, ref v2Indexes);
            if (baseLine2d.Count < 2)
                return null;

            List<double> baseLineMedianHeights = new List<double>(baseLine2d.Count);
            for (int i = 0; i < baseLine2d.Count; i++)
            {
                int correspondingOriginalIndex = v2Indexes[i];
                baseLineMedianHeights.Add(v[correspondingOriginalIndex].z);
            }

            // parallelLines2d[j] gathers the points for profile entry j; the order matches profile
            // so convertToParallelLines can pair them by index.
            List<List<EVector3D>> parallelLines2d = new List<List<EVector3D>>(profile.Count);
            for (int i = 0; i < profile.Count; i++)
            {
                parallelLines2d.Add(new List<EVector3D>());
            }

            for (int i = 0; i < baseLine2d.Count; i++)
            {
                // prev2d and next2d are the directions of the segments entering and leaving vertex
                // i; the vertex is skipped when either comes back null.
                EVector2D prev2d = getDirectionVector(baseLine2d, i - 1);
                EVector2D next2d = getDirectionVector(baseLine2d, i);
                if (prev2d == null) continue;
                if (next2d == null) continue;

                // nv2d is the direction along which the vertex's offset points are placed, while
                // prev_n2d and next_n2d are the perpendiculars of the incoming and outgoing
                // segments from hatcw.
                EVector2D nv2d = getNormal(prev2d, next2d);
                EVector2D prev_n2d = prev2d.hatcw();
                EVector2D next_n2d = next2d.hatcw();



                EVector2D newpoint2d;
                double medianHeight = baseLineMedianHeights[i];
                // angle is the turn between the two segments in degrees and decides between a
                // mitre join and a rounded one.
                double angle = prev2d.angleDEG(next2d);

                #region end curves
                if (addEndCurves && (i == 0))
                {
                    // Start cap: profile indices are paired from the outside in (with four
                    // entries, 0 with 3 and 1 with 2; the middle entry of an odd count is
                    // unpaired). Each pair is joined by a -180 degree arc around the midpoint of
                    // its two offset points, rising from the j1 height to the j0 height, and the
                    // arc is added to line j0.
                    for (int j0 = 0, j1 = profile.Count - 1; j1 > j0; j0++, j1--)
                    {
                        EVector2D pnt_start = baseLine2d[i] + prev_n2d * profile[j0].x;
                        EVector2D pnt_end = baseLine2d[i] + prev_n2d * profile[j1].x;

                        EVector2D pnt_center = (pnt_start + pnt_end) * 0.5;
                        EVector2D nv2d_v = pnt_end - pnt_center;
                        addCurve(pnt_center, nv2d_v, -180,
                            bulgeInterpolationStep_deg,
                            medianHeight + profile[j1].y, medianHeight + profile[j0].y, parallelLines2d[j0], false, false);
                    }
                }
                #endregion

                // Mitre join, used when bulging is off or the turn is smaller than the
                // interpolation step.
                if (bulgeInterpolationStep_deg == 0 ||
                   angle < bulgeInterpolationStep_deg)
                {
                    for (int j = 0; j < profile.Count; j++)
                    {
                        // On a straight run the two offset lines coincide and cannot be
                        // intersected, so the point is placed directly along nv2d.
                        if (angle < 0.000001)
                            newpoint2d = baseLine2d[i] + nv2d * profile[j].x;
                        else
                        {
                            // Otherwise the offset point is where the incoming offset line meets
                            // the outgoing one; a null intersection drops the point for that
                            // profile entry.
                            EVector2D pnt1 = baseLine2d[i] + prev_n2d * profile[j].x;
                            EVector2D pnt2 = baseLine2d[i] + next_n2d * profile[j].x;
                            newpoint2d = intersect(pnt1, pnt1 + prev2d, pnt2, pnt2 + next2d);
                        }

                        if (newpoint2d != null)
                            parallelLines2d[j].Add(new EVector3D(newpoint2d, medianHeight + profile[j].y));
                    }
                }
                else  
                if (prev_n2d.dot(next2d) < 0)
                {
                    // a left curve
                    for (int j = 0; j < profile.Count; j++)
                    {
                        // Left turn: entries with x <= 0 get one point where the incoming offset
                        // line meets the line through the vertex along nv2d; entries with x > 0
                        // get an arc of angle degrees from the incoming perpendicular, stepped by
                        // bulgeInterpolationStep_deg.
                        double h = medianHeight + profile[j].y;
                        if (profile[j].x <= 0)
                        {
                            EVector2D pnt1 = baseLine2d[i] + prev_n2d * profile[j].x;
                            newpoint2d = intersect(pnt1, pnt1 + prev2d, baseLine2d[i], baseLine2d[i] + nv2d);
                            if (newpoint2d != null)
                                parallelLines2d[j].Add(new EVector3D(newpoint2d, h));
                        }
                        else
                        {
                            EVector2D newVector = prev_n2d * profile[j].x;
                            addCurve(baseLine2d[i], newVector, angle, bulgeInterpolationStep_deg, h, h, parallelLines2d[j], true, true);
                        }
                    }
                }
                else
                {
                    // a right curve
                    for (int j = 0; j < profile.Count; j++)
                    {
                        // Right turn mirrors the left case: x >= 0 gets the single point and x < 0
                        // the arc, swept by -angle.
                        double h = medianHeight + profile[j].y;
                        if (profile[j].x >= 0)
                        {
                            EVector2D pnt1 = baseLine2d[i] + prev_n2d * profile[j].x;
                            newpoint2d = intersect(pnt1, pnt1 + prev2d, baseLine2d[i], baseLine2d[i] + nv2d);
                            if (newpoint2d != null)
                                parallelLines2d[j].Add(new EVector3D(newpoint2d, h));
                        }
                        else
                        {
                            EVector2D newVector = prev_n2d * profile[j].x;
                            addCurve(baseLine2d[i], newVector, -angle, bulgeInterpolationStep_deg, h, h, parallelLines2d[j], true, true);
                        }
                    }
                }

                #region end curves
                // End cap mirrors the start cap with a +180 degree sweep, but its arc points are
                // added to line j1 instead of j0.
                if (addEndCurves && (i == baseLine2d.Count - 1))
                {
                    for (int j0 = 0, j1 = profile.Count - 1; j1 > j0; j0++, j1--)
                    {
                        EVector2D pnt_start = baseLine2d[i] + prev_n2d * profile[j0].x;
                        EVector2D pnt_end = baseLine2d[i] + prev_n2d * profile[j1].x;

                        EVector2D pnt_center = (pnt_start + pnt_end) * 0.5;
                        EVector2D nv2d_v = pnt_end - pnt_center;
                        addCurve(pnt_center, nv2d_v, 180,
                            bulgeInterpolationStep_deg,
                            medianHeight + profile[j1].y, medianHeight + profile[j0].y, parallelLines2d[j1], false, false);
                    }

                }
                #endregion

            }

            #region convert to lines

            return convertToParallelLines(profile, parallelLines2d);
            #endregion
        }

        /// <summary>
        /// Pairs list i with profile entry i, using the profile x as distanceFromTheOriginal; the
        /// point lists are attached by reference, not copied.
        /// </summary>
        private static List<ParallelLine> convertToParallelLines(List<EVector2D> profile, List<List<EVector3D>> parallelLines)
        {
            List<ParallelLine> parallelLines_out = new List<ParallelLine>();
            for (int i = 0; i < profile.Count; i++)
            {
                ParallelLine newline = new ParallelLine();
                newline.points = parallelLines[i];
                newline.distanceFromTheOriginal = profile[i].x;
                parallelLines_out.Add(newline);
            }
            return parallelLines_out;
        }

        /// <summary>
        /// Trims line to its part inside boundary_cm, then moves both ends to buffered_m inside the
        /// boundary edge along the end segments. If the trimming leaves one point or none, an empty
        /// list is returned, so the end moves only run on two or more points.
        /// </summary>
        public static List<EVector3D> BoundaryRestrictedLine(List<EVector3D> line, EPolygon2D boundary_cm, double buffered_m)
        {
            List<EVector3D> parallelLine2 = new List<EVector3D>(line);
            parallelLine2 = MoveLineLimitsToWithinBoundary(line, boundary_cm, buffered_m);
            if (parallelLine2?.Count <= 1)
                return new List<EVector3D>();

            parallelLine2 = MoveLineLimitsToBoundaryBorder(parallelLine2, boundary_cm, buffered_m);

            return parallelLine2;
        }

        /// <summary>
        /// Extends the start first and then the end; both change line in place and that same list
        /// is returned.
        /// </summary>
        private static List<EVector3D> MoveLineLimitsToBoundaryBorder(List<EVector3D> line, EPolygon2D boundary_cm, double buffered_m)
        {
            ExtendStartOfLineToBoundary(boundary_cm, line, buffered_m);
            ExtendEndOfLineToBoundary(boundary_cm, line, buffered_m);
            return line;
        }

        /// <summary>
        /// Returns a copy of line trimmed to its run of inside points, each cut end replaced by the
        /// boundary crossing moved buffered_m inward. Points are scaled by 100 for Contains. If
        /// every point is inside, the copy comes back unchanged; if none is, the result is empty.
        /// When a leading point and the one after it are both outside but the segment between them
        /// passes through the boundary, only that crossing piece is returned, as two points.
        /// </summary>
        public static List<EVector3D> MoveLineLimitsToWithinBoundary(List<EVector3D> line, EPolygon2D boundary_cm, double buffered_m)
        {
            List<EVector3D> parallelLine = new List<EVector3D>(line);
            bool limitsWithinBoundary = true;
            foreach (EVector3D vector in parallelLine)
            {
                bool insideMachinery = boundary_cm.Contains(vector * 100);
                if (!insideMachinery)
                {
                    limitsWithinBoundary = false;
                    break;
                }
            }

            if (limitsWithinBoundary) return parallelLine;

            EVector3D oldStartPoint = null;
            // Leading outside points are removed one at a time; the last one removed stays in
            // oldStartPoint so the entry crossing can be found on the segment into the first
            // inside point.
            while (!boundary_cm.Contains(parallelLine.First() * 100) && parallelLine.Count > 1)
            {
                EVector3D nextPoint = parallelLine[1];
                if (!boundary_cm.Contains(nextPoint * 100) && RouteAToBPassesThroughBoundary(parallelLine[0], parallelLine[1], boundary_cm))
                {
                    // The line is rebuilt as just the outside start point so the helper can
                    // overwrite index 0 with the entry and append the exit.
                    parallelLine = new List<EVector3D> { parallelLine[0] };
                    UseBufferedEnterAndExitIntersectionsOfBoundary(boundary_cm, parallelLine, nextPoint, buffered_m, parallelLine[0], 0);
                    return parallelLine;
                }

                oldStartPoint = parallelLine.First();
                parallelLine.RemoveAt(0);
            }

            // The line is returned empty when no point of it is inside. oldStartPoint is null only
            // when the start was already inside, and then the start is kept as it is.
            if (!boundary_cm.Contains(parallelLine.First() * 100))
                return new List<EVector3D>();

            if (oldStartPoint != null)
            {
                // The dropped point is put back and, being outside, is replaced by the buffered
                // entry crossing between it and the first inside point.
                parallelLine.Insert(0, oldStartPoint);
                UseBufferedEntryIntersectionOfBoundary(boundary_cm, parallelLine, parallelLine[0], parallelLine[1], buffered_m);
            }


            EVector3D oldEndPoint = null;
            // Trailing outside points are removed the same way; oldEndPoint keeps the outside
            // point just past the last inside one.
            while (!boundary_cm.Contains(parallelLine.Last() * 100) && parallelLine.Count > 1)
            {
                oldEndPoint = parallelLine.Last();
                parallelLine.RemoveAt(parallelLine.Count - 1);
            }

            // oldEndPoint is null only when the end was already inside, and then the line is done.
            if (oldEndPoint == null)
                return parallelLine;


            // The outside end is re-added so the exit helper, seeing an outside last point,
            // replaces it with the crossing pulled buffered_m back toward the preceding inside
            // point.
            parallelLine.Add(oldEndPoint);
            UseBufferedExitIntersectionOfBoundary(boundary_cm, parallelLine, oldEndPoint, buffered_m, parallelLine[parallelLine.Count - 2]);
            return parallelLine;
        }


        /// <summary>
        /// Adds a point where the end segment, extended forward, crosses the boundary, pulled d_m
        /// back toward the inside. The extension length is the bounding-box diagonal scaled by 0.01
        /// into the line's units, enough to carry any point of the box at least to its edge. The
        /// extended end is only a local value; the list keeps its last point and gains the crossing
        /// after it. A line with fewer than two points is left as it is.
        /// </summary>
        private static void ExtendEndOfLineToBoundary(EPolygon2D boundary_cm, List<EVector3D> parallelLine, double d_m)
        {
            if (!parallelLine.Any()) return;
            EVector3D oldEndPoint = parallelLine.Last();
            int index = parallelLine.IndexOf(oldEndPoint);
            if (index - 1 < 0 || parallelLine.Count <= (index - 1)) return;
            EVector3D previousPoint = parallelLine[index - 1];
            EVector3D newDirection = GetPointAlongALine(boundary_cm.getBoundingBox().Diagonal() * 0.01, previousPoint, oldEndPoint);
            oldEndPoint = oldEndPoint + newDirection;

            UseBufferedExitIntersectionOfBoundary(boundary_cm, parallelLine, oldEndPoint, d_m, previousPoint);
        }

        /// <summary>
        /// Uses the second point as the direction reference, so line needs at least two points.
        /// </summary>
        private static void ExtendStartOfLineToBoundary(EPolygon2D boundary_cm, List<EVector3D> parallelLine, double d_m)
        {
            ExtendStartOfLineToBoundary(boundary_cm, parallelLine, parallelLine[1], d_m);
        }

        /// <summary>
        /// Pushes the first point outward, away from newPoint, then replaces it with the buffered
        /// entry crossing of the segment from that pushed point to newPoint, so the start lands d_m
        /// inside the boundary on the line of the first segment. If no crossing is found the pushed
        /// point stays in place.
        /// </summary>
        private static void ExtendStartOfLineToBoundary(EPolygon2D boundary_cm, List<EVector3D> parallelLine, EVector3D newPoint, double d_m)
        {
            MoveStartOfLineOutsideOfBoundary(boundary_cm, parallelLine, newPoint);
            UseBufferedEntryIntersectionOfBoundary(boundary_cm, parallelLine, parallelLine.First(), newPoint, d_m);
        }

        /// <summary>
        /// The push length is the bounding-box diagonal scaled by 0.01, taken along the direction
        /// from newPoint to the current start.
        /// </summary>
        private static void MoveStartOfLineOutsideOfBoundary(EPolygon2D boundary_cm, List<EVector3D> parallelLine, EVector3D newPoint)
        {
            EVector3D oldStartPoint = parallelLine.First();
            EVector3D newDirection = GetPointAlongALine(boundary_cm.getBoundingBox().Diagonal() * 0.01, newPoint, oldStartPoint);
            oldStartPoint = oldStartPoint + newDirection;
            parallelLine[0] = oldStartPoint;
        }


        /// <summary>
        /// Finds the crossing of prevPoint to newPoint with the boundary (scaled by 100 for the
        /// search, back by 0.01), gives it the mean z of the two points, and moves it d_m further
        /// along the prevPoint-to-crossing direction, inward when prevPoint is outside. If the
        /// line's first point is inside, the result is inserted in front unless a point within 1e-4
        /// of it is already in the list; otherwise it replaces the first point. With no crossing
        /// the list is unchanged.
        /// </summary>
        private static void UseBufferedEntryIntersectionOfBoundary(EPolygon2D boundary_cm, List<EVector3D> parallelLine, EVector3D prevPoint, EVector3D newPoint, double d_m)
        {
            EVector2D intersection2DEntry = boundary_cm.intersection2D(prevPoint * 100, newPoint * 100);
            if (intersection2DEntry == null)
                return;

            EVector3D intersectionEntry = new EVector3D(intersection2DEntry * 0.01, (prevPoint.z + newPoint.z) / 2);
            EVector3D newDirection = GetPointAlongALine(d_m, prevPoint, intersectionEntry);
            intersectionEntry = intersectionEntry + newDirection;

            if (boundary_cm.Contains(parallelLine[0] * 100))
            {
                var existingPoint = parallelLine?.FirstOrDefault(o => o.TestItemAreEqual(intersectionEntry, 1e-4));
                if (existingPoint == null)
                    parallelLine.Insert(0, intersectionEntry);
            }
            else
            {
                parallelLine[0] = intersectionEntry;
            }
        }

        /// <summary>
        /// Despite its name this returns an offset vector, not a position: the unit direction from
        /// prevPoint to nextPoint scaled by d_m, which callers add to or subtract from a point.
        /// Example: (0,0,0) to (3,4,0) with d_m 2 gives (1.2, 1.6, 0).
        /// </summary>
        public static EVector3D GetPointAlongALine(double d_m, EVector3D prevPoint, EVector3D nextPoint)
        {
            return (nextPoint - prevPoint).normalize() * d_m;
        }

        /// <summary>
        /// Counterpart of the entry helper for the far end: the crossing from PointInsideBoundary
        /// toward pointOutsideOfBoundary is pulled d_m back toward the inside point. If the list's
        /// last point is inside, the crossing is appended unless a point within 1e-5 already
        /// exists; otherwise it replaces the last point. No crossing leaves the list as it is.
        /// </summary>
        private static void UseBufferedExitIntersectionOfBoundary(EPolygon2D boundary_cm, List<EVector3D> parallelLine, EVector3D pointOutsideOfBoundary, double d_m, EVector3D PointInsideBoundary)
        {
            EVector3D intersectionExit = GetExitIntersectionOutOfBoundary(boundary_cm, pointOutsideOfBoundary, PointInsideBoundary);
            if (intersectionExit == null)
                return;
            EVector3D newDirection = GetPointAlongALine(d_m, PointInsideBoundary, intersectionExit);
            intersectionExit = intersectionExit - newDirection;
            if (boundary_cm.Contains(parallelLine.Last() * 100))
            {
                var existingPoint = parallelLine?.FirstOrDefault(o => o.TestItemAreEqual(intersectionExit, 0.00001));
                if (existingPoint == null)
                    parallelLine.Add(intersectionExit);
            }
            else
            {
                parallelLine[parallelLine.Count - 1] = intersectionExit;
            }
        }

        /// <summary>
        /// Returns the boundary crossing of the segment from the inside point to the outside point,
        /// converted back by 0.01 and given the mean of the two z values, or null when
        /// intersection2D finds none.
        /// </summary>
        public static EVector3D GetExitIntersectionOutOfBoundary(EPolygon2D boundary_cm, EVector3D pointOutsideOfBoundary, EVector3D PointInsideBoundary)
        {
            EVector3D intersectionExit = null;
            EVector2D intersection2DExit = boundary_cm.intersection2D(PointInsideBoundary * 100, pointOutsideOfBoundary * 100);
            if (intersection2DExit == null)
                return intersectionExit;
            intersectionExit = new EVector3D(intersection2DExit * 0.01, (PointInsideBoundary.z + pointOutsideOfBoundary.z) / 2);
            return intersectionExit;
        }

        /// <summary>
        /// For a segment whose ends are both outside: of all its crossings, the one nearest
        /// prevPoint becomes the entry and the one nearest newPoint the exit, each moved d_m toward
        /// the other. The entry overwrites parallelLine[prevIndex] and the exit is appended, both
        /// at prevPoint's height. Example: crossings at 2 and 8 along the segment with d_m 0.5 give
        /// points at 2.5 and 7.5. Fewer than two crossings leave the list unchanged.
        /// </summary>
        private static void UseBufferedEnterAndExitIntersectionsOfBoundary(EPolygon2D boundary_cm, List<EVector3D> parallelLine, EVector3D newPoint, double d_m, EVector3D prevPoint, int prevIndex)
        {
            var intersections = boundary_cm.intersections(new EVector2D(prevPoint * 100), new EVector2D(newPoint * 100));
            if (intersections.Count < 2)
                return;
            EVector2D startPoint = intersections[0];
            EVector2D endPoint = intersections[1];

            double minDistanceStart = double.MaxValue;
            double minDistanceEnd = double.MaxValue;
            foreach (var item in intersections)
            {
                double distanceStart = item.Distance(prevPoint * 100);
                if (distanceStart < minDistanceStart)
                {
                    minDistanceStart = distanceStart;
                    startPoint = item;
                }
                double distanceEnd = item.Distance(newPoint * 100);
                if (distanceEnd < minDistanceEnd)
                {
                    minDistanceEnd = distanceEnd;
                    endPoint = item;
                }
            }

            EVector3D intersectionEntry = new EVector3D(startPoint * 0.01, prevPoint.Z);
            EVector3D intersectionExit = new EVector3D(endPoint * 0.01, prevPoint.Z);
            EVector3D newDirection = GetPointAlongALine(d_m, intersectionEntry, intersectionExit);
            intersectionEntry = intersectionEntry + newDirection;
            intersectionExit = intersectionExit - newDirection;
            parallelLine[prevIndex] = intersectionEntry;
            parallelLine.Add(intersectionExit);
        }

        /// <summary>
        /// Tells whether the straight route between two points enters the boundary by densifying it
        /// with interpolatePolyline and testing every sample, scaled by 100, with Contains.
        /// </summary>
        public static bool RouteAToBPassesThroughBoundary(EVector3D pointA_m, EVector3D pointB_m, EPolygon2D boundary_cm)
        {
            List<EVector3D> line = new List<EVector3D>() { pointA_m, pointB_m };
            var interpolated = interpolatePolyline(line, 1, true, false).Select(o => o * 100)?.ToList();
            if (boundary_cm == null)
                return false;
            if (line == null)
                return false;
            if (!line.Any())
                return false;

            return interpolated.Any(boundary_cm.Contains);
        }

        /// <summary>
        /// Compares squared distances, which rank the same as distances; a tie returns false.
        /// </summary>
        private static bool IsFirstElementCloserToPoint(EVector2D point, List<EVector2D> pointList)
        {
            var distanceFirst = point.SquaredDistance(pointList.First());
            var distanceLast = point.SquaredDistance(pointList.Last());

            return distanceFirst < distanceLast;
        }

        /// <summary>
        /// Orders the crossing points of consecutive sweep lines into one path that changes
        /// direction line by line. Secants of at most two points are emitted at once; secants of
        /// four or more points, where the sweep line crosses the boundary several times, are split
        /// into pairs, and pair k of every such secant is gathered into piece k, one column of the
        /// area each. The next short secant emits the gathered pieces ahead of itself as a
        /// connecting run. The input lists are changed in place.
        /// </summary>
        private static List<EVector2D> SortSecantList(List<List<EVector2D>> secants)
        {
            List<EVector2D> secantList = new List<EVector2D>();
            List<List<EVector2D>> inSideOfPolygon = new List<List<EVector2D>>();
            // reverse carries across secants and flips after every pair, which makes the path
            // zigzag. Example: secants [a0, a1] and [b0, b1] with nothing gathered come out as a0,
            // a1, b1, b0.
            bool reverse = false;

            foreach (List<EVector2D> curve in secants)
            {
                if (curve.Count <= 2)
                {
                    List<EVector2D> connectingCurve = new List<EVector2D>();

                    if (inSideOfPolygon.Count != 0)
                    {
                        for (int j = 0; j < inSideOfPolygon.Count; j++)
                        {
                            // Every piece after the first is reversed so it runs back along its
                            // column, and reverse is reset from whether the first piece's last
                            // point lies nearer the current secant's first point.
                            if (j > 0)
                            {
                                inSideOfPolygon[j].Reverse();
                                reverse = IsFirstElementCloserToPoint(inSideOfPolygon[0].LastOrDefault(), new List<EVector2D> { curve[0], curve[1] });

                            }
                            for (int i = 0; i < inSideOfPolygon[j].Count - 1; i += 2)
                            {
                                if (reverse == true)
                                {
                                    EVector2D tempPoint = inSideOfPolygon[j][i];
                                    inSideOfPolygon[j][i] = inSideOfPolygon[j][i + 1];
                                    inSideOfPolygon[j][i + 1] = tempPoint;
                                }
                                reverse = !reverse;
                            }
                            foreach (EVector2D pnt in inSideOfPolygon[j])
                            {
                                connectingCurve.Add(pnt);
                            }
                        }
                        // After the connecting run, the secant is flipped when its second point is
                        // nearer the run's end, so the path carries on from the closer end.
                        reverse = IsFirstElementCloserToPoint(connectingCurve.LastOrDefault(), new List<EVector2D> { curve[1], curve[0] });
                    }

                    for (int i = 0; i < curve.Count - 1; i += 2)
                    {
                        if (reverse == true)
                        {
                            EVector2D tempPoint = curve[i];
                            curve[i] = curve[i + 1];
                            curve[i + 1] = tempPoint;
                        }
                        reverse = !reverse;
                    }

                    // The connecting run goes in front of the secant's own points, so the output
                    // holds the pieces first and this secant after them.
                    curve.InsertRange(0, connectingCurve);
                    foreach (EVector2D pnt in curve)
                    {
                        secantList.Add(pnt);
                    }
                    // The collected pieces are consumed once attached; a run of multi-crossing
                    // secants at the end of the list is emitted after the loop.
                    inSideOfPolygon = new List<List<EVector2D>>();
                    continue;
                }

                if (curve.Count >= 4)
                {
                    // count is the piece index: pair k of this secant is appended to piece k, and
                    // the piece is created when this is the first secant with that many pairs.
                    int count = 0;
                    for (int i = 0; i < curve.Count; i += 2)
                    {
                        if (count >= inSideOfPolygon.Count)
                        {
                            inSideOfPolygon.Add(new List<EVector2D> { curve[i], curve[i + 1] });
                        }
                        else
                        {
                            inSideOfPolygon[count].Add(curve[i]);
                            inSideOfPolygon[count].Add(curve[i + 1]);
                        }
                        count += 1;
                    }
                }
            }
            // Pieces still gathered at the end get only the pair-by-pair flipping, with no column
            // reversal or nearest-end check.
            foreach (List<EVector2D> piece in inSideOfPolygon)
            {
                for (int i = 0; i < piece.Count - 1; i += 2)
                {
                    if (reverse == true)
                    {
                        EVector2D tempPoint = piece[i];
                        piece[i] = piece[i + 1];
                        piece[i + 1] = tempPoint;
                    }
                    reverse = !reverse;
                }
                secantList.AddRange(piece);
            }
            return secantList;
        }

        private static List<EVector2D> CreateSecantLinesOnLine(EVector2D linePointA, EVector2D linePointB, List<EVector2D> surveyAreaBoundary, LawnMowerLineSettings lmSettings)
        {
            List<List<EVector2D>> secants = new List<List<EVector2D>>();
            int count = (int)Math.Floor(linePointA.Distance(linePointB) / lmSettings.lineDistance);
            for (int i = 1; i <= count; i++)
            {
                EVector2D pointOnSectionLine = AddPointOnLine(linePointA, linePointB, lmSettings.lineDistance * i);
                double secantLineDirection = lmSettings.direction_deg + 90;
                // When turns are not to stay inside the boundary, the sweep line is extended past
                // the boundary by turnRadius at each end.
                List<EVector2D> secant = CreateStraightSecantLines(pointOnSectionLine, secantLineDirection, surveyAreaBoundary, lmSettings.turnRadius, !lmSettings.turnInsideBoundary);
                if (secant != null)
                {
                    secants.Add(secant);
                }
            }

            return SortSecantList(secants);
        }

        /// <summary>
        /// Intersects a long probe line through insideBoxPoint, heading direction_deg, with the
        /// boundary polygon. The probe reaches one bounding-box diagonal each way, so when
        /// insideBoxPoint lies in the box it spans the whole polygon. Crossings are sorted by
        /// distance from the forward end aVec, giving them from the forward side to the back side.
        /// Returns null when there are none.
        /// </summary>
        private static List<EVector2D> CreateStraightSecantLines(EVector2D insideBoxPoint, double direction_deg, List<EVector2D> boundary, double turnRadius, bool goOutsideBoundary = false)
        {
            EPolygon2D surveyAreaPolygon = new EPolygon2D(boundary);
            double diameter = surveyAreaPolygon.getBoundingBox().Diagonal();
            double direction_rad = direction_deg * DEG2RAD;
            double x = insideBoxPoint.x + diameter * Math.Cos(direction_rad);
            double y = insideBoxPoint.y + diameter * Math.Sin(direction_rad);
            EVector2D aVec = new EVector2D(x, y);
            double xx = insideBoxPoint.x - diameter * Math.Cos(direction_rad);
            double yy = insideBoxPoint.y - diameter * Math.Sin(direction_rad);
            EVector2D bVec = new EVector2D(xx, yy);
            List<EVector2D> intersections = surveyAreaPolygon.intersections(aVec, bVec);
            if (intersections.Count <= 0 || intersections.Any().Equals(null))
            {
                return null;
            }
            List<EVector2D> insideOfPolygon = intersections.OrderBy(p => p.Distance(aVec)).ToList();
            // With goOutsideBoundary the inner crossings are dropped and two points remain: the
            // forward-most crossing pushed turnRadius further forward, then the rear-most pushed
            // turnRadius further back, keeping the forward-to-back order.
            if (goOutsideBoundary)
            {
                double xxx = insideOfPolygon.Last().x - turnRadius * Math.Cos(direction_rad);
                double yyy = insideOfPolygon.Last().y - turnRadius * Math.Sin(direction_rad);
                EVector2D outerStartPoint = new EVector2D(xxx, yyy);
                double xxxx = insideOfPolygon.First().x + turnRadius * Math.Cos(direction_rad);
                double yyyy = insideOfPolygon.First().y + turnRadius * Math.Sin(direction_rad);
                EVector2D outerEndPoint = new EVector2D(xxxx, yyyy);
                insideOfPolygon = new List<EVector2D> { outerEndPoint, outerStartPoint };
            }

            return insideOfPolygon;
        }

        /// <summary>
        /// Returns the point distanceFromVecA along the direction from vecA to vecB by scaling the
        /// coordinate differences by that distance over the segment length; distances beyond the
        /// length or below zero give points off the segment. Example: (0,0) to (10,0) with 3 gives
        /// (3,0).
        /// </summary>
        public static EVector2D AddPointOnLine(EVector2D vecA, EVector2D vecB, double distanceFromVecA)
        {
            var dist = vecA.Distance(vecB);
            var r = distanceFromVecA / dist;

            var newX = vecA.x + (r * (vecB.x - vecA.x));
            var newY = vecA.y + (r * (vecB.y - vecA.y));

            return new EVector2D(newX, newY);
        }
    }
}
