/*
 * Converts message objects carrying instrument readings into NaviScanPackages structures and
 * instrument data objects. Each message-level MapData overload first maps the embedded common
 * instrument block through the CommonInstrumentData overload. That overload flattens position,
 * orientation, mount and timing accessors into struct fields, passing the two time values to
 * private overloads. Scan messages are then wrapped with that block in V3 or V4 instrument
 * objects, while pipe messages are copied field by field into a new PipeInstrumentData.
 */
using System;

using NaviScanCommunication.Instruments;
using static NaviScanCommunication.NaviScanPackages;
using IDL.ALVETRO.Core;
using IDL.ALVETRO.Geometry;
using IDL.ALVETRO.NaviScanOutput;

namespace NaviScanCommunication
{
    public class NaviScanDDSMapper : INaviScanDDSMapper
    {

        #region MapData

        #region CommonInstrumentData

        public void MapData(CommonInstrumentData_t source, out NaviScanPackages.CommonInstrumentData target)
        {
            // The out parameter is assigned before the null check, so a null source returns an
            // all-default struct instead of leaving target unassigned.
            target = default(NaviScanPackages.CommonInstrumentData);
            if (source == null) return;

            target.sensorType = source.SensorType();
            target.sensorSeq = source.SensorIndex();
            target.flags = source.Flags();
            target.vesselId = source.VesselId();
            target.pingno = source.PingNumber();
            target.numpoints = source.NumberOfPoints();

            target.crp_northing = source.Position().Northing();
            target.crp_easting = source.Position().Easting();
            target.crp_depth = source.Depth();

            // The orientation's yaw is stored in the gyro field; the mount's yaw is likewise
            // stored as mnt_heading below.
            target.crp_gyro = source.Orientation().Yaw();
            target.crp_roll = source.Orientation().Roll();
            target.crp_pitch = source.Orientation().Pitch();

            target.sensor_heave = source.Heave();
            target.sensor_altitude = source.Altitude();

            target.mnt_x = source.Mount().Position().x();
            target.mnt_y = source.Mount().Position().y();
            target.mnt_z = source.Mount().Position().z();

            target.mnt_roll = source.Mount().Orientation().Roll();
            target.mnt_pitch = source.Mount().Orientation().Pitch();
            target.mnt_heading = source.Mount().Orientation().Yaw();

            // Both time fields go through their own overloads, which also accept null and then
            // leave 0 or a default TIMEVAL.
            MapData(source.RelativeTime(), out target.rel_time);
            MapData(source.AbsoluteTime(), out target.abs_time);
        }

        private void MapData(RelativeTime_t source, out int target)
        {
            target = 0;
            if (source == null) return;
            // An explicit cast to Int32 is needed because rel_time is an int field.
            target = (Int32)source.Milliseconds();
        }

        /// <summary>
        /// Splits the timestamp into a whole-seconds part and a microseconds part, the same layout
        /// as a POSIX timeval.
        /// </summary>
        private void MapData(NaviScanTimestamp_t source, out NaviScanPackages.TIMEVAL target)
        {
            target = default(NaviScanPackages.TIMEVAL);
            if (source == null) return;

            target.tv_sec = source.Seconds();
            target.tv_usec = source.Microseconds();
        }
        #endregion

        #region ScanV4

        public void MapData(ScanV4_t source, out Instruments.InstrumentDataScanV4 target)
        {
            NaviScanPackages.CommonInstrumentData commonInstrumentData;
            MapData(source.CommonInstrumentData(), out commonInstrumentData);
            // The instrument object receives both the original message and the already flattened
            // common block.
            target = new DdsInstrumentDataScanV4(source, commonInstrumentData);
        }

        #endregion

        #region ScanV3

        public void MapData(Scan_t source, out Instruments.InstrumentDataScanV3 target)
        {
            NaviScanPackages.CommonInstrumentData commonInstrumentData;
            MapData(source.CommonInstrumentData(), out commonInstrumentData);
            target = new DdsInstrumentDataScanV3(source, commonInstrumentData);
        }

        #endregion

        #region Pipe

        public void MapData(Pipe_t source, out PipeInstrumentData target)
        {
            NaviScanPackages.CommonInstrumentData commonInstrumentData;
            MapData(source.CommonInstrumentData(), out commonInstrumentData);

            // Each call allocates a new PipeInstrumentData, so earlier results are never
            // overwritten.
            target = new PipeInstrumentData();
            target.cd = commonInstrumentData;
            // The pipe centre is read once and its x, y and z are copied into the target.
            Position32f_t position = source.CenterOfPipe();
            target.x = position.x();
            target.y = position.y();
            target.z = position.z();
            target.raw_x = source.RawX();
            target.raw_z = source.RawZ();
            target.sig_strength = source.SignalStrength();
            target.quality = source.Quality();
            target.diameter_cm = source.PipeDiameterInCm();
        }

        #endregion

        #endregion
    }
}
