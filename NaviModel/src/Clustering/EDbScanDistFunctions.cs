/*
 * Straight-line distance over depth, east and north, used as the default metric of DbScanBase;
 * (0,0,0) to (3,4,0) gives 5.
 */
using System;

using Alvetro.Common.MGeometry;
using Alvetro.Utils;

namespace NaviModel.Clustering
{
    public static class EDbScanDistFunctions
    {
        public static double Euclidean(EDbScanPoint p1, EDbScanPoint p2)
        {
            return Math.Sqrt(Math.Pow(p1.Depth_m - p2.Depth_m, 2) + Math.Pow(p1.E_m - p2.E_m, 2) + Math.Pow(p1.N_m - p2.N_m, 2));
        }
    }
}
