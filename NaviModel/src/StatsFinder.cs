/*
 * Counts survey points per source file. wCollectStatistics walks every point record in the
 * database and tallies, per sourceID, the total, accepted, filtered and deleted counts plus z
 * statistics of accepted points; it then fills in file names. vbs stays sorted by id so getBlock
 * can binary-search it. createReportTable and getTotals only read vbs, so they show nothing until
 * collection has run.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using Utils = Alvetro.Common.Utils;
using Alvetro.Common.BasicStructure;

namespace NaviModel
{
    public class StatsFinder
    {
        public void wCollectStatistics(NaviModelBaseDB db, progressCallback progress)
        {
            BlockStats bs = new BlockStats();
            // Starting with id -9999, a record with a different source id triggers a lookup.
            // Consecutive records from the same source then reuse bs without searching.
            bs.id = -9999;

            foreach (List<DatabaseRecord> l in db.pointDB.iteratePoints(progress))
            {
                foreach (DatabaseRecord dr in l)
                {
                    if (dr.sourceID != bs.id)
                        bs = getBlock(dr.sourceID);
                    bs.total++;
                    if (dr.IsAccepted)
                    {
                        bs.accepted++;
                        bs.zstats.AddValue(dr.Z);
                    }
                    if (dr.ne_filtered) bs.filtered++;
                    if (dr.deleted) bs.deleted++;
                }
            }
            foreach (BlockStats b in vbs)
            {
                b.name = db.getFileName(b.id);
            }
        }

        public string[] createReportTable()
        {
            List<string> vecs = new List<string>();

            vecs.Add("Name,Total,Accepted,Rejected,Filtered,Deleted,Avg z (of accepted),Stdev z (of accepted)");

            foreach (BlockStats bs in vbs)
            {
                vecs.Add(createReport(bs));
            }

            return vecs.ToArray();
        }

        string createReport(BlockStats bs)
        {
            StringBuilder b = new StringBuilder(1000);
            b.Append(bs.name);
            b.Append(',');
            b.Append(bs.total);
            b.Append(',');
            b.Append(bs.accepted);
            b.Append(',');
            // Rejected is derived as total minus accepted, not counted separately.
            b.Append(bs.total - bs.accepted);
            b.Append(',');
            b.Append(bs.filtered);
            b.Append(',');
            b.Append(bs.deleted);
            b.Append(',');
            // Invariant culture keeps the decimal point a dot, so the comma-separated columns stay
            // intact.
            b.Append(bs.zstats.Mean().ToString("F2", System.Globalization.CultureInfo.InvariantCulture));
            b.Append(',');
            b.Append(bs.zstats.Stddev().ToString("F2", System.Globalization.CultureInfo.InvariantCulture));

            return b.ToString();
        }

        public List<BlockStats> vbs = new List<BlockStats>();

        BlockStats getBlock(int id)
        {
            // With more than two blocks, getBlock does a binary search over the ids that addBlock
            // keeps sorted. The loop only narrows the range to two adjacent indices, which are
            // then checked directly. Example with ids 2,5,9,14 and id 7: a=0, b=3; m=1 (5<7) gives
            // a=1; m=2 (9>7) gives b=2. Neither 5 nor 9 matches, so block 7 is added.
            if (vbs.Count > 2)
            {
                int a = 0;
                int b = vbs.Count - 1;
                while (b - a > 1)
                {
                    int m = (a + b) >> 1;
                    int mid = vbs[m].id;
                    if (id > mid)
                        a = m;
                    else if (mid == id)
                        return vbs[m];
                    else
                        b = m;
                }
                if (vbs[a].id == id) return vbs[a];
                if (vbs[b].id == id) return vbs[b];
                return addBlock(id);
            }
            else
            {
                for (int i = 0; i < vbs.Count; ++i)
                {
                    if (vbs[i].id == id) return vbs[i];
                }
                return addBlock(id);
            }
        }

        BlockStats addBlock(int id)
        {
            BlockStats b = new BlockStats();
            b.id = id;
            vbs.Add(b);
            // Re-sorting after each insert keeps the order that getBlock's search depends on.
            vbs.Sort();
            return b;
        }

        public class Totals
        {
            public long total;
            public long accepted;
            /// <summary>
            /// Computed, so it always equals total minus accepted.
            /// </summary>
            public long rejected { get { return total - accepted; } }
            public long filtered;
            public long deleted;
        }

        public Totals getTotals()
        {
            Totals t = new Totals();
            foreach (BlockStats b in vbs)
            {
                t.total += b.total;
                t.accepted += b.accepted;
                t.filtered += b.filtered;
                t.deleted += b.deleted;
            }

            return t;
        }

        public class BlockStats : IComparable<BlockStats>
        {
            public int id;
            public long total;
            public long accepted;
            public long filtered;
            public long deleted;
            public EStatistics zstats = new EStatistics(false);
            public string name;

            /// <summary>
            /// Orders blocks by id only, which is what vbs.Sort uses.
            /// </summary>
            public int CompareTo(BlockStats other)
            {
                return id.CompareTo(other.id);
            }
        }
    }
}
