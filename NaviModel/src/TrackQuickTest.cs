/*
 * Checks ETrack._GetPositionForTime against two records, one at second 2 with x = 2 and one at
 * second 8 with x = 8, so x equals the second. Lookups at 0 and 9 s fall outside the records, 2
 * and 8 s hit them exactly, and 5 s lies halfway between. doTrackTest returns true only if all
 * five positions match.
 */
using Alvetro.Common.MGeometry;
using System;
using System.Collections.Generic;

namespace NaviModel {
    public class TrackQuickTest {

        public static bool doTrackTest() {
            bool result = true;
            // Arguments run date, time, then x, y, z, roll, pitch and heading; both records have
            // zero attitude and y = z = 0.
            TrackRecord tr1 = createTrackRecord(2018, 1, 1, 10, 0, 2, 2, 0, 0, 0, 0, 0);
            TrackRecord tr2 = createTrackRecord(2018, 1, 1, 10, 0, 8, 8, 0, 0, 0, 0, 0);
            List<TrackRecord> records = new List<TrackRecord>();
            records.Add(tr1);
            records.Add(tr2);
            result &= checkPositionForTime(new DateTime(2018, 1, 1, 10, 0, 0), records, true, new EVector3D(0, 0, 0));
            result &= checkPositionForTime(new DateTime(2018, 1, 1, 10, 0, 2), records, true, new EVector3D(2, 0, 0));
            result &= checkPositionForTime(new DateTime(2018, 1, 1, 10, 0, 5), records, true, new EVector3D(5, 0, 0));
            result &= checkPositionForTime(new DateTime(2018, 1, 1, 10, 0, 8), records, true, new EVector3D(8, 0, 0));
            result &= checkPositionForTime(new DateTime(2018, 1, 1, 10, 0, 9), records, true, new EVector3D(9, 0, 0));

            return result;
        }

        private static TrackRecord createTrackRecord(Int32 year, Int32 month, Int32 day, Int32 hour, Int32 minute, Int32 second,
            Int32 x, Int32 y, Int32 z, Int32 roll, Int32 pitch, Int32 heading) {

            TrackRecord test_fix = new TrackRecord();
            test_fix.time = new DateTime(year, month, day, hour, minute, second);
            test_fix.x = x;
            test_fix.y = y;
            test_fix.z = z;
            test_fix.m_roll = roll;
            test_fix.m_pitch = pitch;
            test_fix.m_heading = heading;
            return test_fix;
        }

        /// <summary>
        /// A match needs x, y and z each within 1e-14 of the expected vector; the fraction returned
        /// by the lookup is not checked.
        /// </summary>
        private static bool checkPositionForTime(DateTime time, List<TrackRecord> records, bool extrapolate, EVector3D expected) {
            TrackRecord result;
            Double fraction;
            result = ETrack._GetPositionForTime(time, records, true, out fraction);
            if (Math.Abs(result.x - expected.x) > 1e-14) return false;
            if (Math.Abs(result.y - expected.y) > 1e-14) return false;
            if (Math.Abs(result.z - expected.z) > 1e-14) return false;
            return true;
        }
    }
}
