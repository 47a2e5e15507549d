/*
 * Splits a pipetracker record container into PipeTrackerRange objects at KP gaps and finishes each
 * range. newRanges walks the records in their stored order and skips those with quality below 5.
 * It starts a new range whenever a record's KP is at least the split distance beyond the previous
 * kept record. Each range is then sorted, indexed and filtered. PtRecord orders single records by
 * KP alone.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using System.Runtime.CompilerServices;
using static Alvetro.GeneralObject.GPipe;

namespace NaviModel
{
    public class PtRecord : IComparable<PtRecord>
    {
        public EVector3D point;
        public double quality;
        public double kp;
        public DateTime time;
        public PtSource source;
        public MetaRecord meta;

        public int CompareTo(PtRecord other)
        {
            return this.kp.CompareTo(other.kp);
        }
    }

    internal class RangeCalculator
    {
        private ProjectSettings.PipeTrackerSettings settings;
        private double splitDistance_kp;

        public RangeCalculator(ProjectSettings.PipeTrackerSettings settings)
        {
            this.settings = settings;
            this.splitDistance_kp = settings.m_dPipetrackerSplitDistance_kp;
        }

        public List<PipeTrackerRange> newRanges(PipContainer allRecords)
        {
            var allPoints = allRecords.m_vPoints;
            var allQualities = allRecords.m_vQuality;
            var allKp = allRecords.m_vKp;
            var allTimes = allRecords.m_vTime;
            var allSources = allRecords.m_vSource;
            var allMeta = allRecords.m_vMeta;

            List<PipeTrackerRange> ranges = new List<PipeTrackerRange>();
            PipeTrackerRange range = null;
            int splitDistance_um = (int)Math.Round(splitDistance_kp * 1000000d);
            var lastKP = -1e300;
            for (int i = 0; i< allKp.Count; ++i)
            {
                if (allQualities[i] >= 5)
                {
                    // KPs are compared as rounded millionths, so the boundary test is exact.
                    // Example: with a split distance of 0.01, a last KP of 1.000 and a next KP of
                    // 1.010 give 1010000 ≥ 1000000 + 10000, so a new range starts.
                    int kp = (int)Math.Round(allKp[i] * 1000000d);
                    int last = (int)Math.Round(lastKP * 1000000d);
                    // Only forward gaps split, so a KP lower than the previous kept one stays in
                    // the current range.
                    if (range == null || kp >= (last + splitDistance_um))
                    {
                        range = new PipeTrackerRange();
                        ranges.Add(range);
                    }
                    range.addRecord(allPoints[i], allQualities[i], allKp[i], allTimes[i], allSources[i], allMeta[i]);
                    lastKP = allKp[i];
                }
            }
            // Sorting comes before MakeTouchTree and CreateFilteredLine so both see the records in
            // sorted order.
            foreach (var r in ranges)
            {
                r.acceptedRecords.Sort();
                r.MakeTouchTree();
                r.filteredLine = r.CreateFilteredLine(settings);
            }
            return ranges;
        }
    }
}
