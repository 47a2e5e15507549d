/*
 * Self-checks for the paths that ShortestPathFactory builds. Each public method sets up an
 * arriving leg p0→p1 and a leaving leg p2→p3, asks for the shortest path, and compares its length,
 * and sometimes its endpoints, turn direction and point count, with values worked out from circle
 * geometry. Results are combined with &=, so every case still runs but a single failing case makes
 * the method return false.
 */
using Alvetro.Common.MGeometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvetro.Utils
{
    public class ShortestPathQuickTest
    {
        /// <summary>
        /// Sets up a U-turn whose exit leg lies 1 unit, twice the 0.5 radius, to the side of the
        /// entry leg and is shifted along it by offset_m. This is done for 21 shifts from -3.0 to
        /// 3.0 and 100 leg directions.
        /// </summary>
        public static bool testOffset360()
        {
            double a = Math.PI / 4.0;
            bool result = true;
            for (int i = -1; i <= 1; i += 2)
            {
                for (int j = -1; j <= 1; j += 2)
                {
                    for (int k = -10; k <= 10; k += 1)
                    {
                        for (int l = 0; l < 100; l += 1)
                        {
                            double offset_m = ((double)k) * 3.0 / 10.0;
                            EVector2D e12 = new EVector2D(360.0 * (double)l / 100.0);
                            EVector2D e12ortho = e12.hatcw();
                            EVector2D p0 = new EVector2D(0.0, 0.0);
                            EVector2D p1 = p0 + e12 * 1.0;
                            EVector2D p2 = p0 + e12ortho * 1.0 + e12 * (1 + offset_m);
                            EVector2D p3 = p0 + e12ortho * 1.0 + e12 * (0.0 + offset_m);
                            p0.scale(j, i);
                            p0.scale(j, i);
                            List<EVector2D> path = ShortestPathFactory.create(p0, p1, p2, p3, 0.5).getShortestPath();
                            double pathlen = Geometry.calculateLength(path);
                            // Two quarter circles of radius 0.5 are each π/4 long. So k = 3, an
                            // offset of 0.9, expects π/2 + 0.9 ≈ 2.471.
                            double expectedlen = a * 2.0 + Math.Abs(offset_m);
                            double relation = pathlen / expectedlen;
                            int turnCode = getTurnCode(path);
                            // Code 1 or 2 means every bend turns the same way. Code 3 would mean
                            // turns both ways, and 0 means the path has fewer than three points.
                            result &= turnCode == 1 || turnCode == 2;
                            // A chord polyline is never longer than the arcs it samples, so the
                            // ratio may not exceed 1.0. The lower bound allows a 0.1% shortfall.
                            result &= relation >= 0.999 && relation <= 1.0;
                            result &= p1.equalTo(path.First());
                            result &= path.Last().equalTo(p2);
                            result &= p1 != path.First();
                            result &= path.Last() != p2;
                            // drawArc samples every 5°, so a single 180° arc gives round(180/5)+1
                            // = 37 points, while two separate 90° arcs give 19 each, 38 in all.
                            if (k == 0)
                            {
                                result &= path.Count == 37;
                            }
                            else
                            {
                                result &= path.Count == 38;
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Sets bit 1 when any bend has a positive angle change from one segment to the next, and
        /// bit 2 for any other change. A change of exactly zero also sets bit 2, so collinear
        /// points count as the second kind.
        /// </summary>
        private static int getTurnCode(List<EVector2D>path)
        {
            int turnCode = 0;

            for (int i = 2; i < path.Count; i++)
            {

                EVector2D first = path[i] - path[i-1];
                double change = (path[i-1] - path[i-2]).angleDEG(first);
                if (change > 0.0)
                {
                    turnCode |= 1;
                }
                else
                {
                    turnCode |= 2;
                }
            }
            return turnCode;
        }

        /// <summary>
        /// Each case is a turn at radius 0.5, where l = π/4 is the length of a quarter circle. An
        /// exit one unit to the side needs a half circle (2l). An exit two units to the side needs
        /// two quarters joined by one straight unit (2l + 1).
        /// </summary>
        public static bool right()
        {
            bool result = true;
            double l = Math.PI / 4.0;
            result &= check(1, 1, 1, 2, 2, 2, 2, 1, l * 2.0);
            result &= check(1, 1, 1, 2, 3, 2, 3, 1, l + 1.0 + l);
            result &= check(2, 1, 2, 2, 1, 2, 1, 1, l * 2.0);
            result &= check(3, 1, 3, 2, 1, 2, 1, 1, l + 1.0 + l);
            result &= check(1, 1, 1, 2, 3, 2, 3, 3, l * 4);
            return result;
        }

        /// <summary>
        /// Runs the case for i and j each equal to -1 and 1, which gives four sign combinations
        /// applied to the coordinates. Only absolute length errors under 0.01 pass.
        /// </summary>
        private static bool check(double x0, double y0, double x1, double y1, double x2, double y2, double x3, double y3, double expectedlen)
        {
            bool result = true;
            for (int i = -1; i <= 1; i += 2)
            {
                for (int j = -1; j <= 1; j += 2)
                {
                    EVector2D p0 = new EVector2D(x0 * j, y0 * j);
                    EVector2D p1 = new EVector2D(x1 * j, y1 * i);
                    EVector2D p2 = new EVector2D(x2 * j, y2 * i);
                    EVector2D p3 = new EVector2D(x3 * j, y3 * i);
                    List<EVector2D> path = ShortestPathFactory.create(p0, p1, p2, p3, 0.5).getShortestPath();
                    double actual = Geometry.calculateLength(path);
                    double err = Math.Abs(actual - expectedlen);
                    result &= err < 0.01;
                }
            }
            return result;
        }


        /// <summary>
        /// A fixed case with coordinates in the hundreds of thousands and millions and a radius of
        /// 10. The path must be 31.6 long, within 0.1.
        /// </summary>
        public static bool someProblem_1()
        {
            EVector2D p0 = new EVector2D(559492.6889260276, 6209595.815197712);
            EVector2D p1 = new EVector2D(559492.0830413455, 6209596.599844675);
            EVector2D p2 = new EVector2D(559476.3724109075, 6209584.221872581);
            EVector2D p3 = new EVector2D(559476.983355198, 6209583.430673206);
            List<EVector2D> path2 = ShortestPathFactory.create(p0, p1, p2, p3, 10.0).getShortestPath();
            double pathlen = Geometry.calculateLength(path2);
            return Math.Abs(pathlen-31.6) < 0.1;

        }

        /// <summary>
        /// The exit leg lies 20 = 2·radius to the side and points back the way it came, so the
        /// answer is one half circle: 10π ≈ 31.42.
        /// </summary>
        public static bool arc_perfect_180()
        {
            double radius = 10.0;
            EVector2D p0 = new EVector2D(0, -1);
            EVector2D p1 = new EVector2D(0, 0);
            EVector2D p2 = new EVector2D(20, 0);
            EVector2D p3 = new EVector2D(20, -1);
            List<EVector2D> path1 = ShortestPathFactory.create(p0, p1, p2, p3, radius).getShortestPath();
            double expectedLen = radius * 2.0 * Math.PI / 2.0;
            double actualLen = Geometry.calculateLength(path1);
            return Math.Abs(expectedLen-actualLen) < 0.01;
        }

        /// <summary>
        /// Covers rotations from -360° to 360° in 15° steps (49 values) and shifts from -1.0 to 1.0
        /// in 0.1 steps (21 values), 1029 cases in all.
        /// </summary>
        public static bool arc_perfect_180_parallel_shift()
        {
            bool result = true;
            for (int i = -360; i <= 360; i+=15)
            {
                for (int j = -10; j <= 10; j += 1)
                {
                    result &= check((double)(j*0.1),(double)i);

                }
            }
            return result;
        }

       /// <summary>
       /// All four points are rotated by the same angle, so the layout keeps its shape and the
       /// expected length stays a half circle of radius 10 plus |offset_m|. The 0.4 tolerance is
       /// looser than in the other checks.
       /// </summary>
       private static bool check(double offset_m, double angle)
        {
            double radius = 10.0;
            double expectedLen = radius * 2.0 * Math.PI / 2.0 + Math.Abs(offset_m);
            EVector2D p0 = new EVector2D(0, -1);
            EVector2D p1 = new EVector2D(0, 0);
            EVector2D p2 = new EVector2D(20, 0+offset_m);
            EVector2D p3 = new EVector2D(20, -1+offset_m);

            p0.rotateDEG(angle);
            p1.rotateDEG(angle);
            p2.rotateDEG(angle);
            p3.rotateDEG(angle);

            List<EVector2D> path1 = ShortestPathFactory.create(p0, p1, p2, p3, radius).getShortestPath();
            double actualLen = Geometry.calculateLength(path1);
            return Math.Abs(expectedLen - actualLen) < 0.4;
        }

    }
}
