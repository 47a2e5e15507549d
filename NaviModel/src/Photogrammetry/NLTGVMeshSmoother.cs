using Alvetro.Common.MGeometry.DelaunayTriangulator;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace NaviModel.Photogrammetry
{
    /// <summary>
    /// Smooths the heights of a Delaunay graph with NLTGV2-L1 regularisation: it minimises
    /// data_factor·Σ|x_i - Z_i| + Σ over edges (alpha·|x_i - x_j - w_i·(p_i - p_j)| + beta·|w_i - w_j|₁),
    /// where x_i is the smoothed height and w_i the slope at point i, by the primal-dual
    /// (Chambolle-Pock) iteration with steps step_x (primal) and step_q (dual). The fields may be
    /// changed while smooth runs; each iteration reads them anew.
    /// </summary>
    public class NLTGVMeshSmoother
    {
        public class Summary
        {
            public double Cost;
            public int iterations;
            /// <summary>Seconds per iteration, averaged over all iterations so far.</summary>
            public double meanIterationTime;
        }

        public double step_x = 1e-3;
        public double step_q = 125;
        public double data_factor = 1;
        public double alpha_weight = 1;
        public double beta_weight = 1;
        /// <summary>smooth ends when no point moves more than this in one iteration.</summary>
        public double tolerance = 1e-6;
        /// <summary>
        /// ... or after this many iterations: with steps whose product exceeds 1/|K|² (as the
        /// defaults do on most graphs) the points end up circling the optimum by about step_x.
        /// </summary>
        public int max_iterations = 10000;

        public Summary summary = new Summary();
        /// <summary>The points that still moved more than tolerance in the last iteration.</summary>
        public List<Point> active_points = new List<Point>();

        private List<Edge> edges = new List<Edge>();
        /// <summary>Dual variables of each edge (its three NLTGV2 terms), in the order of edges.</summary>
        private double[][] q;
        private Dictionary<Point, Point.Variables> bar;

        /// <summary>
        /// Starts from the measured heights with zero slopes and zero duals.
        /// </summary>
        public void init(ref List<Edge> edges, ref List<Point> points)
        {
            this.edges = edges;
            q = edges.Select(e => new double[3]).ToArray();
            bar = new Dictionary<Point, Point.Variables>();
            foreach (var point in points)
            {
                point.main = new Point.Variables() { x = point.Z };
                point.dz = new Point.Variables();
                bar[point] = new Point.Variables() { x = point.Z };
            }
            summary = new Summary() { Cost = computeCost(points) };
            foreach (var point in points)
                point.prev_cost = point.cost;
            active_points = points.ToList();
        }

        /// <summary>
        /// Iterates until no point moves more than tolerance, at most max_iterations times.
        /// </summary>
        public void smooth(List<Edge> edges, List<Point> points)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (active_points.Count > 0 && summary.iterations < max_iterations)
            {
                iterate(edges, points);
                summary.iterations++;
                summary.meanIterationTime = sw.Elapsed.TotalSeconds / summary.iterations;
            }
        }

        private void iterate(List<Edge> edges, List<Point> points)
        {
            double a = alpha_weight, b = beta_weight;
            // Dual ascent on the over-relaxed primal, then projection onto the unit box (the
            // conjugate of the L1 norm).
            for (int k = 0; k < edges.Count; k++)
            {
                Point pi = edges[k].StartPoint, pj = edges[k].EndPoint;
                var bi = bar[pi];
                var bj = bar[pj];
                double[] d = edgeTerms(bi, bj, pi.X - pj.X, pi.Y - pj.Y, a, b);
                for (int c = 0; c < 3; c++)
                    q[k][c] = Math.Max(-1, Math.Min(1, q[k][c] + step_q * d[c]));
            }

            // Primal descent along -Kᵀq.
            var grad = points.ToDictionary(p => p, p => new Point.Variables());
            for (int k = 0; k < edges.Count; k++)
            {
                Point pi = edges[k].StartPoint, pj = edges[k].EndPoint;
                double[] qk = q[k];
                grad[pi].x += a * qk[0];
                grad[pj].x -= a * qk[0];
                grad[pi].w1 += -a * qk[0] * (pi.X - pj.X) + b * qk[1];
                grad[pi].w2 += -a * qk[0] * (pi.Y - pj.Y) + b * qk[2];
                grad[pj].w1 -= b * qk[1];
                grad[pj].w2 -= b * qk[2];
            }

            var active = new List<Point>();
            foreach (var point in points)
            {
                var old = point.main;
                var g = grad[point];
                double x = old.x - step_x * g.x;
                // Proximal step of the L1 data term: soft threshold towards the measured height.
                double t = step_x * data_factor;
                double r = x - point.Z;
                x = point.Z + (r > t ? r - t : (r < -t ? r + t : 0));
                var main = new Point.Variables() { x = x, w1 = old.w1 - step_x * g.w1, w2 = old.w2 - step_x * g.w2 };
                point.dz = new Point.Variables() { x = main.x - old.x, w1 = main.w1 - old.w1, w2 = main.w2 - old.w2 };
                bar[point] = new Point.Variables() { x = 2 * main.x - old.x, w1 = 2 * main.w1 - old.w1, w2 = 2 * main.w2 - old.w2 };
                point.main = main;
                if (move(point) > tolerance)
                    active.Add(point);
            }
            active_points = active;

            foreach (var point in points)
                point.prev_cost = point.cost;
            summary.Cost = computeCost(points);
        }

        /// <summary>
        /// The three NLTGV2 terms of edge i-j (without absolute values): alpha·(x_i - x_j - w_i·(p_i - p_j))
        /// and beta·(w_i - w_j) in x and y.
        /// </summary>
        private static double[] edgeTerms(Point.Variables vi, Point.Variables vj, double dx, double dy, double a, double b)
        {
            return new double[] { a * (vi.x - vj.x - vi.w1 * dx - vi.w2 * dy), b * (vi.w1 - vj.w1), b * (vi.w2 - vj.w2) };
        }

        /// <summary>
        /// Sets each point's cost (its data term and half of each of its edges' terms) and returns
        /// the total.
        /// </summary>
        private double computeCost(List<Point> points)
        {
            var cost = points.ToDictionary(p => p, p => data_factor * Math.Abs(p.main.x - p.Z));
            foreach (var edge in edges)
            {
                double c = edgeTerms(edge.StartPoint.main, edge.EndPoint.main, edge.StartPoint.X - edge.EndPoint.X, edge.StartPoint.Y - edge.EndPoint.Y, alpha_weight, beta_weight).Sum(v => Math.Abs(v));
                cost[edge.StartPoint] += c / 2;
                cost[edge.EndPoint] += c / 2;
            }
            foreach (var point in points)
                point.cost = cost[point];
            return cost.Values.Sum();
        }

        private static double move(Point point)
        {
            return Math.Abs(point.dz.x) + Math.Abs(point.dz.w1) + Math.Abs(point.dz.w2);
        }

        /// <summary>
        /// The largest last-step move of any point (|dz| summed over x, w1 and w2).
        /// </summary>
        public static double getMaxMove(List<Point> points)
        {
            return points.Count == 0 ? 0 : points.Max(p => move(p));
        }

        /// <summary>
        /// The edges of the graph that touch any of the given points.
        /// </summary>
        public List<Edge> edgesFromPoints(List<Point> points)
        {
            var set = new HashSet<Point>(points);
            return edges.Where(e => set.Contains(e.StartPoint) || set.Contains(e.EndPoint)).ToList();
        }
    }
}
