/*
 * Holds paired distance and angle arrays; the constructor stores the given arrays without copying
 * or checking their lengths.
 */
using NaviModel.Waterfall;
using static NaviScanCommunication.NaviScanPackages;

namespace NaviModel.NaviScan
{
    public class WedgeData
    {
        public double[] Distances { get; }
        public double[] Angles { get; }

        public WedgeData(double[] distances, double[] angles)
        {
            Distances = distances;
            Angles = angles;
        }
    }
}
