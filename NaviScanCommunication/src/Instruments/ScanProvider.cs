using System;

namespace NaviScanCommunication.Instruments
{
    /// <summary>
    /// A scan (one ping or sweep of points) as the point cloud instruments take it in, whatever
    /// sensor or link it came from: points by index, the scan's header, and whether it was logged.
    /// </summary>
    public interface IScanProvider
    {
        int getNumberOfPoints();

        /// <summary>Fills xyz_m with point <paramref name="index"/> (metres, project grid).</summary>
        void getPoint(int index, PointInfo xyz_m);

        bool IsLogging();

        /// <summary>Fills si with the scan's header; false when the scan has none.</summary>
        bool getScanInfo(ScanInfo si);
    }

    /// <summary>One point of a scan: position in metres, its beam and its backscatter intensity.</summary>
    public class PointInfo
    {
        public double x;
        public double y;
        public double z;
        public UInt16 beamIdx;
        public float intensity;
    }

    /// <summary>
    /// The header of a scan: ping and sensor numbers, time and beam count, and the sonar head's
    /// sector (head angle, opening, rotation, gate slope in degrees; full range and the begin/end
    /// range gates in metres) the profile view draws.
    /// </summary>
    public class ScanInfo
    {
        public uint PingNbr;
        public byte SensorSeqNbr;
        public int AbsTime_tv_sec;
        public int AbsTime_tv_usec;
        public int NbrOfBeams;

        public float headangle_deg;
        public float openingangle_deg;
        public float sector_rotate;
        public float gate_slope;
        public float range_m;
        public float rangebeg_m;
        public float rangeend_m;

        /// <summary>The near and far bottom-detection gates (metres), drawn across the sector.</summary>
        public float gate_near_m;
        public float gate_far_m;
    }
}
