/*
 * Extension methods that turn DDS IDL samples into NaviScan package structures. A pose becomes
 * CommonInstrumentData, with position copied, roll, pitch and yaw converted from radians to
 * degrees, and the timestamp split into seconds and microseconds. An FLS sample becomes
 * WedgeInstrumentDataV2Full with beam bearings converted to degrees and intensities copied into a
 * managed array.
 */
using System;
using static NaviScanCommunication.NaviScanPackages;
using IDL.ALVETRO.Geometry;
using IDL.ALVETRO.Sensor;

namespace NaviModel.DDS.Utils
{
    static class Conversions
    {
        /// <summary>
        /// Narrows to float after multiplying by 180/π. For example, π/2 gives 90.0f.
        /// </summary>
        private static float Rad2Deg(this double rad)
        {
            return (float)(rad * (180.0 / Math.PI));
        }

        public static CommonInstrumentData ToCommonInstrumentData(this PoseRPY d)
        {
            CommonInstrumentData data = new();

            Point3D_t pos = d.position();
            OrientationRPY_t ori = d.orientation();
            data.crp_easting = pos.x();
            data.crp_northing = pos.y();
            // Depth is narrowed to float, while easting and northing are assigned from x and y
            // without a cast.
            data.crp_depth = (float)pos.z();
            data.crp_roll = ori.roll().Rad2Deg();
            data.crp_pitch = ori.pitch().Rad2Deg();
            // Yaw is stored as the gyro heading, in degrees.
            data.crp_gyro = ori.yaw().Rad2Deg();
            data.abs_time.tv_sec = (int)d.header().timestamp().sec();
            // Nanoseconds are divided down to microseconds with integer division. For example,
            // 1,500,999 ns becomes 1500 µs.
            data.abs_time.tv_usec = d.header().timestamp().nanosec() / 1000;
            return data;
        }

        public static WedgeInstrumentDataV2Full ToWedgeInstrumentDataV2Full(this Fls d)
        {
            // Only the beam and line counts and the first and last line radii are filled here;
            // bearings and intensities go into the V2Full wrapper.
            WedgeInstrumentData data = new();
            data.number_of_beams = d.nbrOfBeams();
            data.number_of_lines = d.nbrOfLines();
            data.radius_of_first_line_m = d.radiusOfFirstLine_m();
            data.radius_of_last_line_m = d.radiusOfLastLine_m();

            // The bearings are copied into a managed array, and the loop then converts each one to
            // degrees.
            var beamBearings_rad = d.beamBearings_rad().ToArrayCopy();
            float[] beamBearings_deg = new float[beamBearings_rad.Length];
            var rad2deg = 180 / Math.PI;
            for (int i = 0; i < beamBearings_rad.Length; i++)
            {
                beamBearings_deg[i] = (float)(beamBearings_rad[i] * rad2deg);
            }

            return new WedgeInstrumentDataV2Full(data, beamBearings_deg, d.beamIntensities().ToArrayCopy());

        }
    }
}
