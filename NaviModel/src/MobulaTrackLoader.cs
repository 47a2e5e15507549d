/*
 * Reads a text track file line by line and turns each line with exactly 14 fields, split on
 * commas, semicolons and spaces, into a TrackRecord. getTime and getDouble share a ref flag that
 * any failed field clears. A line with a cleared flag is dropped, so a bad line is skipped without
 * stopping the load.
 */
using Alvetro.Common.Utils;
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace NaviModel {
    // Dedicated to the Gavia with Nortek Ins, using Gavia aseafile to log in "Mobula format".
    // This format is used by Nortek to do post processing. We use it to produce shiptracks
    public class MobulaTrackLoader {

        
        public static List<TrackRecord> loadMobulaTrack(string fn) {
            List<TrackRecord> result = new List<TrackRecord>();

            StreamReader rdr = new StreamReader(fn);
            while (true) {
                var cur = rdr.ReadLine();
                if (cur == null) {
                    break;
                }
                String[] q = EUtil.SplitString(cur, ",; ");
                // Lines with any other field count are ignored; fields 5 to 7 and 11 to 13 are
                // never read.
                if (q.Length == 14) {
                    bool ok = true;
                    TrackRecord tr = new TrackRecord();
                    tr.time = getTime(q[0], q[1], ref ok);
                    // Positions are multiplied by 100, and fields 8 to 10 are converted from
                    // radians to degrees; e.g. 12.5 gives 1250, and 0.5 rad gives about 28.65
                    // degrees.
                    tr.x = getDouble(q[2], 100.0, ref ok);
                    tr.y = getDouble(q[3], 100.0, ref ok);
                    tr.z = getDouble(q[4], 100.0, ref ok);
                    tr.m_roll = getDouble(q[8], 180.0 / Math.PI, ref ok);
                    tr.m_pitch = getDouble(q[9], 180.0 / Math.PI, ref ok);
                    tr.m_heading = getDouble(q[10], 180.0 / Math.PI, ref ok);
                    if (ok) {
                        result.Add(tr);
                    }
                }
            }
            rdr.Close();
            return result;
        }

        static DateTime getTime(string date, string time, ref bool ok) {
            // The date and time fields are joined with no separator before parsing, and a result
            // of DateTime.MinValue counts as failure.
            DateTime t = ParsingTool.parseTime(date + time, "yyyy-MM-ddHH.mm.ss.fff");
            ok = ok && t != DateTime.MinValue;
            return t;
        }

        static double getDouble(string s, double scale, ref bool ok) {
            double d;
            // NumberStyles.Any with the invariant culture reads a dot as the decimal point
            // whatever the machine's locale.
            if (double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out d)) {
                return d * scale;
            } else {
                ok = false;
                return double.NaN;
            }
        }
    }
}
