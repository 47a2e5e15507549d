/*
 * Builds four candidate paths from the end of segment p0-p1 to the start of segment p2-p3. Each
 * candidate is a list of points sampled every few degrees along arcs of the given radius, and the
 * straight part between two arcs is the gap from one arc's last point to the next arc's first. LL
 * and RR use two arcs turning the same way. LR and RL turn opposite ways through drawLeftRight and
 * drawRightLeft and may come back empty. getShortestPath picks the shortest non-empty list by
 * Geometry.calculateLength.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvetro.Common.MGeometry
{
    /// <summary>
    /// Class for calculating the shortest path from two points p0 and p1 
    /// with direction p1-p0, to points p2 and p3 with direction p3-p2
    /// by using paths with arcs and lines.
    /// The arcs have a radius of the input parameter radius.
    /// </summary>
    public class ShortestPath
    {
        /// <summary>
        /// One entry per candidate, in the order LL, LR, RL, RR, filled by the constructor.
        /// </summary>
        public List<List<EVector2D>> potentialPaths = new List<List<EVector2D>>();

        public ShortestPath(EVector2D p0, EVector2D p1, EVector2D p2, EVector2D p3, double radius)
        {
            //Generate 4 potential paths
            potentialPaths.Add(LL(p0, p1, p2, p3, radius));
            potentialPaths.Add(LR(p0, p1, p2, p3, radius));
            potentialPaths.Add(RL(p0, p1, p2, p3, radius));
            potentialPaths.Add(RR(p0, p1, p2, p3, radius));
        }

        /// <summary>
        /// Linear scan keeping the first of equal-length paths. An empty candidate is passed over.
        /// </summary>
        public List<EVector2D> getShortestPath()
        {
            // Aggregate keeps a unless b is strictly shorter, so ties go to the earlier candidate.
            // If every candidate is empty, Aggregate throws InvalidOperationException.
            return potentialPaths.Where(p => p.Any()).Aggregate((a, b) => Geometry.calculateLength(a) < Geometry.calculateLength(b) ? a : b);
        }

        /// <summary>
        /// Centers are offset by radius along hatcw of each direction, and both arcs use
        /// leftDirection false. The arc angles are taken from hat() of the heading vectors and of
        /// the center-to-center vector.
        /// </summary>
        private static List<EVector2D> RR(EVector2D p0, EVector2D p1, EVector2D p2, EVector2D p3, double radius)
        {
            List<EVector2D> path = new List<EVector2D>();

            var unitVectorA = (p1 - p0).normalize().hatcw();
            var unitVectorB = (p3 - p2).normalize().hatcw();

            EVector2D centerA = p1 + ((p1 - p0).normalize() * radius).hatcw();
            EVector2D centerB = p2 + ((p3 - p2).normalize() * radius).hatcw();

            double initialAngle = (p1 - p0).hat().anglexDEG();
            double midAngle = (centerB - centerA).hat().anglexDEG();
            drawArc(centerA, radius, initialAngle, midAngle, false, path);

            double initialAngle2 = (centerB - centerA).hat().anglexDEG();
            double midAngle2 = (p3 - p2).hat().anglexDEG();
            drawArc(centerB, radius, initialAngle2, midAngle2, false, path);
            return path;
        }

        /// <summary>
        /// Centers are placed at p1 and p2 minus radius times hatcw of the unit direction. Angles
        /// are taken from hatcw of the heading vectors, and both arcs use leftDirection true.
        /// </summary>
        private static List<EVector2D> LL(EVector2D p0, EVector2D p1, EVector2D p2, EVector2D p3, double radius)
        {
            List<EVector2D> path = new List<EVector2D>();

            var unitVectorA = (p1 - p0).normalize().hatcw();
            var unitVectorB = (p3 - p2).normalize().hatcw();

            EVector2D centerA = p1 - unitVectorA * radius;
            EVector2D centerB = p2 - unitVectorB * radius;

            double initialAngle = (p1 - p0).hatcw().anglexDEG();
            double midAngle = (centerB - centerA).hatcw().anglexDEG();
            drawArc(centerA, radius, initialAngle, midAngle, true, path);

            double initialAngle2 = (centerB - centerA).hatcw().anglexDEG();
            double midAngle2 = (p3 - p2).hatcw().anglexDEG();
            drawArc(centerB, radius, initialAngle2, midAngle2, true, path);

            return path;
        }

        /// <summary>
        /// Centers lie on opposite sides: A at p1 minus the offset and B at p2 plus it. If they are
        /// at least 2*radius apart, drawLeftRight draws the crossing tangent directly. Otherwise
        /// lineB runs through B's center parallel to p2-p3, and its crossings with the 2*radius
        /// circle around centerA are centers where the circles just touch. Only crossings lying
        /// behind p2 are used; if there are none, the path stays empty.
        /// </summary>
        private static List<EVector2D> LR(EVector2D p0, EVector2D p1, EVector2D p2, EVector2D p3, double radius)
        {
            List<EVector2D> path = new List<EVector2D>();

            var unitVectorA = (p1 - p0).normalize().hatcw();
            var unitVectorB = (p3 - p2).normalize().hatcw();

            EVector2D centerA = p1 - unitVectorA * radius;
            EVector2D centerB = p2 + unitVectorB * radius;

            // Check intervening circle
            if (centerA.Distance(centerB) >= radius * 2)
            {
                // If circles didnt intersect, continue
                drawLeftRight(p0, p1, p2, p3, radius, path);
            }
            else
            {
                //Ray B
                ELine2D lineB = new ELine2D(p2 + unitVectorB * radius, p3 + unitVectorB * radius);

                //Intervening circle
                ECircle2D islandC = new ECircle2D(centerA, radius * 2);

                //Solutions:
                EVector2D sol1 = null;
                EVector2D sol2 = null;

                if (islandC.Intersect(lineB, ref sol1, ref sol2) > 0)
                {
                    // A crossing behind p2 gives newP2 on the extension of p3-p2 before p2. The
                    // arcs end there, and p2 is appended so the path rejoins the original start.
                    if ((p3 - p2).dot(sol1 - p2) < 0)
                    {
                        EVector2D newP2 = sol1 - unitVectorB * radius;

                        drawLeftRight(p0, p1, newP2, p3, radius, path);
                        path.Add(p2);
                    }

                    // This is checked separately from sol1, so when both crossings lie behind p2,
                    // both sets of arcs go into the same path.
                    if ((p3 - p2).dot(sol2 - p2) < 0)
                    {
                        EVector2D newP2 = sol2 - unitVectorB * radius;

                        drawLeftRight(p0, p1, newP2, p3, radius, path);
                        path.Add(p2);
                    }
                }


            }

            return path;
        }

        /// <summary>
        /// Mirror of LR with the sides swapped: A at p1 plus the offset, B at p2 minus it, lineB on
        /// B's side and newP2 = sol + offset.
        /// </summary>
        private static List<EVector2D> RL(EVector2D p0, EVector2D p1, EVector2D p2, EVector2D p3, double radius)
        {
            List<EVector2D> path = new List<EVector2D>();

            var unitVectorA = (p1 - p0).normalize().hatcw();
            var unitVectorB = (p3 - p2).normalize().hatcw();

            EVector2D centerA = p1 + unitVectorA * radius;
            EVector2D centerB = p2 - unitVectorB * radius;

            // Check intervening circle
            if (centerA.Distance(centerB) >= radius * 2)
            {
                // If circles didnt intersect, continue
                drawRightLeft(p0, p1, p2, p3, radius, path);
            }
            else
            {
                //Ray B
                ELine2D lineB = new ELine2D(p2 - unitVectorB * radius, p3 - unitVectorB * radius);

                //Intervening circle
                ECircle2D islandC = new ECircle2D(centerA, radius * 2);

                //Solutions:
                EVector2D sol1 = null;
                EVector2D sol2 = null;

                // sol1 and sol2 are read only when Intersect reports a positive count.
                if (islandC.Intersect(lineB, ref sol1, ref sol2) > 0)
                {
                    if ((p3 - p2).dot(sol1 - p2) < 0)
                    {
                        EVector2D newP2 = sol1 + unitVectorB * radius;

                        drawRightLeft(p0, p1, newP2, p3, radius, path);
                        path.Add(p2);
                    }

                    if ((p3 - p2).dot(sol2 - p2) < 0)
                    {
                        EVector2D newP2 = sol2 + unitVectorB * radius;

                        drawRightLeft(p0, p1, newP2, p3, radius, path);
                        path.Add(p2);
                    }
                }


            }

            return path;
        }

        /// <summary>
        /// The crossing tangent touches circle A at angle abc + acos(radius / half the center
        /// distance) and touches circle B 180 degrees further on. Example: centers 4*radius apart
        /// give acos(0.5) = 60 degrees. Circles closer than 2*radius have the ratio clamped to 1,
        /// which gives an angle of 0.
        /// </summary>
        private static void drawRightLeft(EVector2D p0, EVector2D p1, EVector2D p2, EVector2D p3, double radius, List<EVector2D> path)
        {
            var unitvectorA = (p1 - p0).normalize().hatcw();
            var unitvectorB = (p3 - p2).normalize().hatcw();

            EVector2D centerA = p1 + unitvectorA * radius;
            EVector2D centerB = p2 - unitvectorB * radius;

            double distCenter = centerA.Distance(centerB) / 2.0;
            double rightAngle = radius / distCenter;
            if (rightAngle > 1.0) rightAngle = 1;
            double mergeAngle = Math.Acos(rightAngle) * 180.0 / Math.PI;

            double abc = (centerB - centerA).anglexDEG();
            double initialAngle = (p1 - centerA).anglexDEG();
            double midAngle = abc + mergeAngle;
            double mergeAngle2 = midAngle + 180;
            double finalAngle = (p2 - centerB).anglexDEG();

            drawArc(centerA, radius, initialAngle, midAngle, false, path);
            drawArc(centerB, radius, mergeAngle2, finalAngle, true, path);
        }

        /// <summary>
        /// Same as drawRightLeft, but the tangent angle is subtracted and the arc directions are
        /// swapped.
        /// </summary>
        private static void drawLeftRight(EVector2D p0, EVector2D p1, EVector2D p2, EVector2D p3, double radius, List<EVector2D> path)
        {
            var unitvectorA = (p1 - p0).normalize().hatcw();
            var unitvectorB = (p3 - p2).normalize().hatcw();

            EVector2D centerA = p1 - unitvectorA * radius;
            EVector2D centerB = p2 + unitvectorB * radius;

            double distCenter = centerA.Distance(centerB) / 2.0;
            double rightAngle = radius / distCenter;
            if (rightAngle > 1.0) rightAngle = 1;
            double mergeAngle = Math.Acos(rightAngle) * 180.0 / Math.PI;

            double abc = (centerB - centerA).anglexDEG();
            double initialAngle = (p1 - centerA).anglexDEG();
            double midAngle = abc - mergeAngle;
            double mergeAngle2 = midAngle + 180;
            double finalAngle = (p2 - centerB).anglexDEG();

            drawArc(centerA, radius, initialAngle, midAngle, true, path);
            drawArc(centerB, radius, mergeAngle2, finalAngle, false, path);
        }

        /// <summary>
        /// Shifts abeg by whole turns so the sweep is under 360 degrees. With leftDirection, abeg
        /// ends within one turn below aend and the angles increase; otherwise it ends within one
        /// turn above aend and they decrease. Equal angles give a zero sweep of repeated points.
        /// </summary>
        private static void drawArc(EVector2D center, double radius, double abeg, double aend, bool leftDirection, List<EVector2D> path)
        {

            if (leftDirection)
            {
                while (aend > abeg) { abeg += 360; }
                while (aend < abeg) { abeg -= 360; }
            }
            else
            {
                while (abeg > aend) { abeg -= 360; }
                while (abeg < aend) { abeg += 360; }
            }

            // Uses about one point per 5 degrees and at least 3, the first at abeg and the last at
            // aend. A 90-degree sweep gives 18 points spaced 90/17 degrees apart.
            int np = (int)Math.Round(Math.Abs(aend - abeg) / 5.0);
            if (np < 3) np = 3;

            for (int i = 0; i < np; i++)
            {
                double angle = i * (aend - abeg) / (np - 1) + abeg;
                // Each point is the center plus (radius, 0) turned by the angle.
                EVector2D point = new EVector2D(radius, 0);
                point.rotateDEG(angle);
                path.Add(center + point);
            }
        }
    }
}
