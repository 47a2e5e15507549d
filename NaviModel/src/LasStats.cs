/*
 * Reads every point of a LAS file through laszip and collects the minimum, maximum and mean of its
 * X, Y and Z coordinates, its RGB channels and its intensity, together with header metadata, into
 * a lasstats object. getLasStats does the reading, and getLasStatsAsJson turns its result into
 * indented JSON. The interactive entry point logs that JSON, and compareLas diffs the JSON of two
 * files line by line. The lasstats and stat types also compare results within a tolerance instead
 * of requiring exact equality.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using static NaviModel.LasStats.lasstats;

namespace NaviModel
{
    class LasStats
    {
        /// <summary>
        /// Asks the user for a path; a null reply, such as a cancelled prompt, returns before any
        /// file is opened.
        /// </summary>
        static public void s_onLasStats() {
            string lasfile = EUtil.GetUserString("Las file?", "Las stats", "", "HBKHGTR");
            if (lasfile == null)
                return;
            string j = getLasStatsAsJson(lasfile);
            GlobalSingleton.LogMessage(lasfile);
            GlobalSingleton.LogMessage(j);
        }
        static public string compareLas(string f1, string f2) {
            string j1 = getLasStatsAsJson(f1);
            string j2 = getLasStatsAsJson(f2);
            string[] ls1 = j1.Split('\n');
            string[] ls2 = j2.Split('\n');
            List<string> difflines = new List<string>();
            // Runs to the longer line count, and a line missing from the shorter file counts as an
            // empty string, so surplus lines always show as differences.
            int ll = Math.Max(ls1.Length, ls2.Length);
            for (int i = 0; i < ll; i++) {
                string l1 = i < ls1.Length ? ls1[i] : "";
                string l2 = i < ls2.Length ? ls2[i] : "";
                if (l1!=l2)
                {
                    difflines.Add("#" + (i+1).ToString());
                    difflines.Add(l1);
                    difflines.Add(l2);
                }
            }
            if (difflines.Count == 0)
                return null;
            return string.Join("\n", difflines);
        }
        static public string getLasStatsAsJson(string lasfile) {
            return JsonConvert.SerializeObject(getLasStats(lasfile), Formatting.Indented);
        }
        static public lasstats getLasStats(string lasfile) {
            laszip.net.laszip_dll reader = new laszip.net.laszip_dll();
            bool b;
            // A nonzero return from the reader means the open failed, which is turned into an
            // IOException naming the path.
            if (reader.laszip_open_reader(lasfile, out b) != 0)
                throw new System.IO.IOException("Cannot open las file: " + lasfile);
            // Takes the larger of the legacy 32-bit point count and the extended 64-bit count, so
            // whichever one the file fills is used; for example, legacy 0 and extended 5000000
            // gives 5000000.
            UInt64 p = Math.Max((UInt64)reader.header.number_of_point_records, reader.header.extended_number_of_point_records);
            double[] xyz = new double[3];
            EStatistics st_x = new EStatistics(false);
            EStatistics st_y = new EStatistics(false);
            EStatistics st_z = new EStatistics(false);
            EStatistics st_r = new EStatistics(false);
            EStatistics st_g = new EStatistics(false);
            EStatistics st_b = new EStatistics(false);
            EStatistics st_i = new EStatistics(false);

            // Reads exactly p points in sequence, and each read fills reader.point and the
            // coordinates fetched next.
            for (UInt64 i = 0; i < p; i++) {
                reader.laszip_read_point();
                reader.laszip_get_coordinates(xyz);
                // RGB is read for every point whatever the point format, as 16-bit channel values.
                UInt16 r = reader.point.rgb[0];
                UInt16 g = reader.point.rgb[1];
                UInt16 b1 = reader.point.rgb[2];
                UInt16 intensity = reader.point.intensity;
                st_x.AddValue(xyz[0]);
                st_y.AddValue(xyz[1]);
                st_z.AddValue(xyz[2]);
                st_r.AddValue(r);
                st_g.AddValue(g);
                st_b.AddValue(b1);
                st_i.AddValue(intensity);
            }
            reader.laszip_close_reader();
            // The day of year is zero-padded to three digits, so year 2020 with day 5 becomes
            // "2020-005".
            lasstats l = new lasstats
            {
                numpoints = p,
                creationday = reader.header.file_creation_year.ToString() + "-" + reader.header.file_creation_day.ToString("000"),
                generating_software = EUtil.stringFromByteArray(reader.header.generating_software),
                system_identifier = EUtil.stringFromByteArray(reader.header.system_identifier),
                x = convert(st_x),
                y = convert(st_y),
                z = convert(st_z),
                r = convert(st_r),
                g = convert(st_g),
                b = convert(st_b),
                i = convert(st_i),
                headerbox =
                {
                    xmin = Math.Round(reader.header.min_x, 3),
                    xmax=Math.Round(reader.header.max_x,3),
                    ymin =Math.Round(reader.header.min_y,3),
                    ymax=Math.Round(reader.header.max_y,3),
                    zmin=Math.Round(reader.header.min_z,3),
                    zmax=Math.Round(reader.header.max_z,3),
                }
            };
            return l;
        }

        /// <summary>
        /// Rounds min, max and mean to 3 decimals, so the JSON and the comparisons ignore finer
        /// differences.
        /// </summary>
        private static stat convert(EStatistics k) => new stat { min = Math.Round(k.Min(), 3), max = Math.Round(k.Max(), 3), avg = Math.Round(k.Mean(), 3) };

        public class lasstats {
            /// <summary>
            /// Joins 0/1 flags with a bitwise &amp;, so every comparison is evaluated and the
            /// result is true only when all of them hold. Strings are compared by value, and the
            /// stat fields must be non-null.
            /// </summary>
            internal bool equalto(lasstats o) {
                int ok = 1 &
                    (this.numpoints == o.numpoints ? 1 : 0) &
                    (this.creationday == o.creationday ? 1 : 0) &
                    (this.generating_software == o.generating_software ? 1 : 0) &
                    (this.system_identifier == o.system_identifier ? 1 : 0) &
                    (this.x.equalto(o.x) ? 1 : 0) &
                 (this.y.equalto(o.y) ? 1 : 0) &
                 (this.z.equalto(o.z) ? 1 : 0) &
                 (this.r.equalto(o.r) ? 1 : 0) &
                 (this.g.equalto(o.g) ? 1 : 0) &
                 (this.b.equalto(o.b) ? 1 : 0) &
                 (this.i.equalto(o.i) ? 1 : 0) &
                 (this.headerbox.xmin.isApprox(o.headerbox.xmin) ? 1 : 0) &
                 (this.headerbox.xmax.isApprox(o.headerbox.xmax) ? 1 : 0) &
                 (this.headerbox.ymin.isApprox(o.headerbox.ymin) ? 1 : 0) &
                 (this.headerbox.ymax.isApprox(o.headerbox.ymax) ? 1 : 0) &
                 (this.headerbox.zmin.isApprox(o.headerbox.zmin) ? 1 : 0) &
                 (this.headerbox.zmax.isApprox(o.headerbox.zmax) ? 1 : 0)
                 ;
                return ok != 0;
            }

            public UInt64 numpoints;
            public string creationday;
            public string generating_software;
            public string system_identifier;

            public stat x;
            public stat y;
            public stat z;
            public stat r;
            public stat g;
            public stat b;
            public stat i;

            public EBoundingBox headerbox = new EBoundingBox();
            public class stat {
                internal bool equalto(stat o) {
                    double dmin = Math.Abs(min - o.min);
                    double dmax = Math.Abs(max - o.max);
                    double davg = Math.Abs(avg - o.avg);
                    // Uses an absolute tolerance of 0.0001 on each value; because convert rounds
                    // to 3 decimals, this acts as equality of the rounded values.
                    int ok = 1 & (dmin < 0.0001 ? 1 : 0) & (dmax < 0.0001 ? 1 : 0) & (davg < 0.0001 ? 1 : 0);
                    return ok != 0;
                }

                public double min;
                public double max;
                public double avg;
            }
        }
    }
}
