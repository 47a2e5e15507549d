/*
 * Two time-keyed tables: one maps time to scan index, the other maps time to dal and alt.
 * time_2_scanindex interpolates a scan index for a time. scanIndex_2_alt first turns a scan index
 * back into a time through the same index table and then interpolates altitude at that time. The
 * lookups binary-search on time, or on scan index, so entries need to be added in ascending order
 * of those keys. A failed lookup returns false, with NaN or 0 as the output value.
 */
using System;
using System.Collections.Generic;
using Alvetro.Common.MGeometry;

namespace NaviModel.eboss {
    public class TimeTable {
        List<TimeVsScanIndex> time_vs_index = new List<TimeVsScanIndex>();
        List<TimeVsDal> time_vs_dal = new List<TimeVsDal>();

        public void addScanIndex(double time_s, double scanIndex) {
            time_vs_index.Add(new TimeVsScanIndex(time_s, scanIndex));
        }

        public void add(double time_s, double dal, double alt) {
            time_vs_dal.Add(new TimeVsDal(time_s, dal, alt));
        }

        class TimeVsScanIndex {
            public double time;
            public double scanindex;

            public TimeVsScanIndex(double time, double scanindex) {
                this.time = time;
                this.scanindex = scanindex;
            }
        }

        public class TimeVsDal {
            public double time;
            public double dal;
            public double alt;

            public TimeVsDal(double time, double dal, double alt) {
                this.time = time;
                this.dal = dal;
                this.alt = alt;
            }
        }

        /// <summary>
        /// With fraction f between entries index1 and index1+1, the result is s1 + (s2 − s1)·f. For
        /// example, s1=100, s2=110 and f=0.5 give 105.
        /// </summary>
        public bool time_2_scanindex(double time_s, out double scanIndex) {
            if (time_vs_index.BinarySearchForIndexAndFrac(time_s, k => k.time, false, out int index1, out double t1)) {
                var scanindex1 = time_vs_index[index1 + 0].scanindex;
                var scanindex2 = time_vs_index[index1 + 1].scanindex;
                scanIndex = (scanindex2 - scanindex1) * t1 + scanindex1;
                return true;
            }

            scanIndex = Double.NaN;
            return false;
        }

        /// <summary>
        /// The lookup chains scan index → time → altitude, and it fails if either step fails. The
        /// local names hold alt values, not scan indices.
        /// </summary>
        public bool scanIndex_2_alt(double scanIndex, out double alt) {
            if (scanIndex_2_time(scanIndex, out var time_s)) {
                if (time_vs_dal.BinarySearchForIndexAndFrac(time_s, k => k.time, false, out int index1, out double t1)) {
                    var scanindex1 = time_vs_dal[index1 + 0].alt;
                    var scanindex2 = time_vs_dal[index1 + 1].alt;
                    alt = (scanindex2 - scanindex1) * t1 + scanindex1;
                    return true;
                }
            }

            alt = 0;
            return false;
        }

        /// <summary>
        /// The inverse of time_2_scanindex, found by searching the same table on scanindex, so scan
        /// indices must also rise with time.
        /// </summary>
        private bool scanIndex_2_time(double scanIndex, out double time_s) {
            if (time_vs_index.BinarySearchForIndexAndFrac(scanIndex, q => q.scanindex, false, out int index1, out double t1)) {
                var time1 = time_vs_index[index1 + 0].time;
                var time2 = time_vs_index[index1 + 1].time;
                time_s = (time2 - time1) * t1 + time1;
                return true;
            }

            time_s = Double.NaN;
            return false;
        }
    }
}
