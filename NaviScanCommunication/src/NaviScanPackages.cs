using System;
using System.Runtime.InteropServices;

namespace NaviScanCommunication
{
    /// <summary>
    /// The NaviScan data packages as the program keeps them, whichever link (TCP or DDS) they came
    /// over. Callers name them as NaviScanPackages.X or import them with
    /// <c>using static NaviScanCommunication.NaviScanPackages;</c>.
    /// </summary>
    public static partial class NaviScanPackages
    {
        /// <summary>
        /// A point in time as seconds and microseconds since 1970-01-01.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public partial struct TIMEVAL
        {
            public int tv_sec;
            public int tv_usec;
        }

        /// <summary>
        /// The header every instrument package starts with: which sensor sent it, the ping, the
        /// reference point (CRP) position and attitude, and where the sensor is mounted on the vessel.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public partial struct CommonInstrumentData
        {
            public byte sensorType;
            public byte sensorSeq;
            public byte flags;
            public byte vesselId;
            public uint pingno;
            public uint numpoints;
            public int rel_time;
            public TIMEVAL abs_time;

            public double crp_northing;
            public double crp_easting;
            public float crp_depth;
            public float crp_gyro;
            public float crp_roll;
            public float crp_pitch;

            public float sensor_heave;
            public float sensor_altitude;

            public float mnt_x;
            public float mnt_y;
            public float mnt_z;
            public float mnt_roll;
            public float mnt_pitch;
            public float mnt_heading;
        }

        /// <summary>
        /// A pipe tracker package: the common header, the pipe centre and the tracker's raw reading.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public partial struct PipeInstrumentData
        {
            public CommonInstrumentData cd;
            public float x;
            public float y;
            public float z;
            public float raw_x;
            public float raw_z;
            public float sig_strength;
            public ushort quality;
            public ushort diameter_cm;
        }
    }
}
