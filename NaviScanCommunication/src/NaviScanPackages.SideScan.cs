using System.Runtime.InteropServices;

namespace NaviScanCommunication
{
    public static partial class NaviScanPackages
    {
        /// <summary>
        /// Header of a sidescan waterfall package: the common header, the channel, the sample
        /// interval, the sound velocity and the towfish heading; cd.numpoints float samples follow.
        /// The fields after the common header are in this program's own order (no file shows it).
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SideScanWaterfallInstrumentData
        {
            public CommonInstrumentData cd;
            public uint channel;
            public float sampleInterval_sec;
            public float soundVelocity_m_sec;
            public float m_fishgyro;
        }

        /// <summary>
        /// The 16-byte depth package of NaviScan's data exchange port: its time, then the centre
        /// depth and the altitude (metres). Only the size and depth are given by the reader; the
        /// rest is this program's own.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Tag_DepthPac
        {
            public TIMEVAL time;
            public float depth;
            public float altitude;
        }
    }
}
