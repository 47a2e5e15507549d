using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;

namespace NaviModel
{
    public partial class Vessel
    {
        /// <summary>
        /// The shortest turn-straight-turn path (Dubins, all four left/right combinations) for a vessel
        /// at pos with heading gyro (degrees, clockwise from north) and the given turn radius to reach
        /// the first point of line heading along the line's first leg. Returns the points in between
        /// (every 10 degrees of arc, and both tangent points), at the height of the line's first point;
        /// empty when no such path exists (e.g. the line has no points).
        /// </summary>
        public static IEnumerable<EVector3D> GetShortestPathIntoLine(List<EVector3D> line, EVector2D pos, double gyro, double turnRadius_cm)
        {
            var result = new List<EVector3D>();
            if (line == null || line.Count == 0 || pos == null)
                return result;
            double r = turnRadius_cm;
            var end = line[0];
            var endDir = line.Count > 1 ? new EVector2D(line[1].x - end.x, line[1].y - end.y) : new EVector2D(end.x - pos.x, end.y - pos.y);
            if (r <= 0 || endDir.x == 0 && endDir.y == 0)
                return result;

            double th0 = (90 - gyro) * Math.PI / 180;             // math angle (counter-clockwise from east)
            double th1 = Math.Atan2(endDir.y, endDir.x);
            double bestLength = double.MaxValue;
            List<EVector2D> best = null;
            foreach (int s0 in new[] { 1, -1 })                  // +1 left (counter-clockwise), -1 right
                foreach (int s1 in new[] { 1, -1 })
                {
                    var c0 = Center(pos.x, pos.y, th0, s0, r);
                    var c1 = Center(end.x, end.y, th1, s1, r);
                    double dx = c1.x - c0.x, dy = c1.y - c0.y, d = Math.Sqrt(dx * dx + dy * dy);
                    double alpha = Math.Atan2(dy, dx);
                    double k = s0 == s1 ? 0 : 2 * r;                // D.n = 0 for outer, 2r for inner tangents
                    if (d < 1e-9 || k > d)
                        continue;
                    foreach (int sign in new[] { 1, -1 })
                    {
                        double phi = alpha + sign * Math.Acos(k / d);
                        double nx = Math.Cos(phi), ny = Math.Sin(phi);
                        var t0 = new EVector2D(c0.x + r * nx, c0.y + r * ny);
                        double m = s0 == s1 ? 1 : -1;
                        var t1 = new EVector2D(c1.x + m * r * nx, c1.y + m * r * ny);
                        double sx = t1.x - t0.x, sy = t1.y - t0.y;
                        // travel directions on the circles at the tangent points must follow the segment
                        if (s0 * (-ny * sx + nx * sy) < -1e-9 || s1 * m * (-ny * sx + nx * sy) < -1e-9)
                            continue;
                        double a0 = Sweep(Math.Atan2(pos.y - c0.y, pos.x - c0.x), phi, s0);
                        double a1 = Sweep(Math.Atan2(m * ny, m * nx), Math.Atan2(end.y - c1.y, end.x - c1.x), s1);
                        double length = r * (a0 + a1) + Math.Sqrt(sx * sx + sy * sy);
                        if (length >= bestLength)
                            continue;
                        bestLength = length;
                        best = new List<EVector2D>();
                        AddArc(best, c0, r, Math.Atan2(pos.y - c0.y, pos.x - c0.x), a0, s0);
                        best.Add(t0);
                        best.Add(t1);
                        AddArc(best, c1, r, Math.Atan2(m * ny, m * nx), a1, s1);
                    }
                }
            if (best != null)
                result.AddRange(best.Select(p => new EVector3D(p.x, p.y, end.z)));
            return result;
        }

        private static EVector2D Center(double x, double y, double theta, int side, double r)
        {
            return new EVector2D(x - side * r * Math.Sin(theta), y + side * r * Math.Cos(theta));
        }

        /// <summary>Angle swept from a to b turning counter-clockwise (side +1) or clockwise (-1), in [0, 2pi).</summary>
        private static double Sweep(double a, double b, int side)
        {
            double sweep = side * (b - a);
            sweep %= 2 * Math.PI;
            if (sweep < 0)
                sweep += 2 * Math.PI;
            return sweep;
        }

        /// <summary>Arc points every 10 degrees, without the arc's start and end points.</summary>
        private static void AddArc(List<EVector2D> points, EVector2D c, double r, double start, double sweep, int side)
        {
            const double step = 10 * Math.PI / 180;
            for (double a = step; a < sweep - 1e-9; a += step)
            {
                double angle = start + side * a;
                points.Add(new EVector2D(c.x + r * Math.Cos(angle), c.y + r * Math.Sin(angle)));
            }
        }
    }
}
