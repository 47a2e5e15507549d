/*
 * Formats 3D points as text lines in the current unit scheme and writes them to a single file or
 * to a set of depth interval files. The first constructor opens one file, while the second takes
 * intervals that get their files from SetFolder and receive only points whose Z falls in their
 * range. Close closes the single file directly, but closes the interval files only once the shared
 * user count set by SetUserCount drops to zero.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Alvetro.Utils;
using Alvetro.Common.MGeometry;

namespace NaviModel
{
    public class PointWriter
    {
        /// <summary>
        /// Number of outstanding Close calls expected in interval mode; each Close decrements it
        /// atomically.
        /// </summary>
        private int Users;
        private readonly StreamWriter sw;
        private readonly UnitScheme us;

        public void SetUserCount(int users)
        {
            Users = users;
        }

        /// <summary>
        /// One depth range [minDepth_m, maxDepth_m) with its own output file; its writes are locked
        /// so several threads may share it.
        /// </summary>
        public class DepthInterval
        {
            private StreamWriter sw;
            public double minDepth_m;
            public double maxDepth_m;

            public DepthInterval(double min_m, double max_m)
            {
                this.minDepth_m = min_m;
                this.maxDepth_m = max_m;
            }

            public void SetFileOutput(string file)
            {
                sw = EFile.writeFile(file);
            }

            public void WriteLine(string line)
            {
                // Lines are dropped until SetFileOutput has opened a file.
                if (line == null || sw == null) return;
                lock (sw)
                {
                    sw.WriteLine(line);
                }
            }

            public void Close()
            {
                if (sw == null) return;
                lock (sw)
                {
                    sw.Close();
                }
            }

            internal bool match(double z_m)
            {
                // The range is half-open: a Z equal to maxDepth_m belongs to the next interval,
                // and overlapping intervals both match.
                return minDepth_m <= z_m && z_m < maxDepth_m;
            }
        }

        private readonly List<DepthInterval> _vVIntervals = new List<DepthInterval>();
        private string ff;

        public PointWriter(string file, UnitScheme us, string decimalPlaces)
        {
            sw = EFile.writeFile(file);
            this.us = us;
            // With decimalPlaces "00" the pattern is "{0:0.00} {1:0.00} {2:0.00}{3}", so 12.345
            // prints as 12.35.
            ff = "{0:0." + decimalPlaces + "} {1:0." + decimalPlaces + "} {2:0." + decimalPlaces + "}{3}";
        }

        /// <summary>
        /// Interval mode: sw stays null and no pattern is set, so setDecimalPlaces is needed before
        /// WriteLine.
        /// </summary>
        public PointWriter(IEnumerable<DepthInterval> vIntervalExport, UnitScheme us)
        {
            _vVIntervals = vIntervalExport.ToList();
            this.us = us;
        }

        internal void setDecimalPlaces(string decimalPlaces)
        {
            ff = "{0:0." + decimalPlaces + "} {1:0." + decimalPlaces + "} {2:0." + decimalPlaces + "}{3}";
        }

        public void SetFolder(string folder)
        {
            for (int i = 0; i < _vVIntervals.Count; i++)
            {
                var intervall = _vVIntervals[i];
                var min = us.GetZValue(intervall.minDepth_m);
                var max = us.GetZValue(intervall.maxDepth_m);
                // For example, the first interval from 2 to 5.5 becomes "Interval 01 (002.00 to
                // 005.50).xyz", with bounds converted to the Z unit.
                string filename = string.Format(CultureInfo.InvariantCulture, "Interval {0:D2} ({1:000.00} to {2:000.00}).xyz", i + 1, min, max);

                var file = Path.Combine(folder, filename);
                intervall.SetFileOutput(file);
            }
        }

        /// <summary>
        /// True when the single file opened or at least one interval exists.
        /// </summary>
        public bool Valid => sw != null || _vVIntervals.Any();

        public void WriteLine(EVector3D vec, bool rejected)
        {
            double x = us.GetXYValue(vec.x);
            double y = us.GetXYValue(vec.y);
            // Z goes through the Z conversion, matching the interval file names.
            double z = us.GetZValue(vec.z);

            // Invariant culture keeps a dot as the decimal separator; rejected points get the
            // suffix " R".
            var line = string.Format(CultureInfo.InvariantCulture, ff, x, y, z, rejected ? " R" : string.Empty);

            if (sw != null)
            {
                sw.WriteLine(line);
            }
            else
            {
                // The match uses the unconverted vec.z in metres, the same unit as the interval
                // bounds; a point outside every interval is not written.
                foreach (var list in _vVIntervals.Where(r => r.match(vec.z)))
                {
                    list.WriteLine(line);
                }
            }
        }

        public void Close()
        {
            if (sw != null) sw.Close();
            // In interval mode the files close only when the last user calls Close; without
            // SetUserCount the count starts at 0 and drops below zero, so they stay open.
            if (Interlocked.Decrement(ref Users) == 0)
            {
                foreach (DepthInterval i in _vVIntervals)
                {
                    i.Close();
                }
            }
        }
    }
}
