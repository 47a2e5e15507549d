using Alvetro.Common.MGeometry.DelaunayTriangulator;
using System;
using System.Collections.Generic;

namespace NaviModel.Photogrammetry
{
    /// <summary>
    /// Test point sets for FLAMEGraphVisualizer: heights on the plane z = x/2 with noise of up to
    /// ±1 (the random and regular squares), or a fixed set with one outlier.
    /// </summary>
    public static class PointSource
    {
        private static Random rand = new Random();

        private static double noisyHeight(double x)
        {
            return x / 2 + (rand.NextDouble() * 2 - 1);
        }

        /// <summary>
        /// size x size points (rounded down) at random places in the square 0..size.
        /// </summary>
        public static List<Point> GetPointsRandomSquare(double size)
        {
            var pts = new List<Point>();
            for (int i = 0; i < (int)(size * size); i++)
            {
                double x = rand.NextDouble() * size;
                double y = rand.NextDouble() * size;
                pts.Add(new Point(x, y, noisyHeight(x)));
            }
            return pts;
        }

        /// <summary>
        /// A grid with spacing 1 over the square 0..size.
        /// </summary>
        public static List<Point> GetPointsRegularSquare(double size)
        {
            var pts = new List<Point>();
            for (int i = 0; i <= size; i++)
                for (int j = 0; j <= size; j++)
                    pts.Add(new Point(i, j, noisyHeight(i)));
            return pts;
        }

        /// <summary>
        /// Three points at height 0 around a fourth at height 10.
        /// </summary>
        public static List<Point> Get4PointsOutlier()
        {
            return new List<Point>() { new Point(0, 0, 0), new Point(10, 0, 0), new Point(5, 10, 0), new Point(5, 4, 10) };
        }
    }
}
