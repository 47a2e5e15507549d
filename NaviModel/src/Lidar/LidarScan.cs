using static NaviScanCommunication.NaviScanPackages;
using System.Collections.Generic;

namespace NaviModel.Lidar
{
    /// <summary>
    /// A single lidar echo.
    /// </summary>
    public struct LidarReturn
    {
        /// <summary>
        /// Position of the echo in metres.
        /// </summary>
        public float x_m, y_m, z_m;
        public double range_m;
        public float bearing_deg, tilt_deg;
        public ushort intensity;
        public ushort meta_quality;
    }

    /// <summary>
    /// A set of lidar returns transmitted in response to a given laser.
    /// </summary>
    public struct LidarScan
    {
        /// <summary>
        /// One scan: instrument data with returns grouped by an integer key.
        /// </summary>
        public CommonInstrumentData instrument;
        public Dictionary<int, List<LidarReturn>> data;
    }
}
