/*
 * Builds backscatter correction filters from TVG map strings stored in the database per file id
 * and head (0–3), and picks between two variants through the static ifilter setting. One variant
 * merges every file's map for a head into one per-head map; the other keeps each file/head map
 * apart and finds it by the point's sourceID and head. Both multiply the chosen map's corrected
 * value by a center value averaged from the maps' global averages, and return the raw backscatter
 * when a point has no match.
 */
using System;
using System.Collections.Generic;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM.Points.Helpers;

namespace Alvetro.Common.DTM.Maps.Indexers
{
    public class BackscatterFilterFactory
    {
        // 0 = Averaging:     av filters per head
        // 1 = Blockwise:     av filters per fileid/head
        public static int ifilter = 0;

        public static IBackscatterFilter getFilter(NaviModelBaseDB db)
        {
            List<FilterEntry> filters = getFilters(db);
            if (ifilter == 0) return new BackscatterFilterPerHead(db, filters);
            if (ifilter == 1) return new BackscatterFilterPerBlockAndHead(db, filters);

            // Any ifilter other than 0 or 1 yields null; passed to BackscatterEqualizedIndexer, a
            // null makes it use raw values.
            return null;
        }

        public static List<FilterEntry> getFilters(NaviModelBaseDB db)
        {
            List<FilterEntry> filters = new List<FilterEntry>();
            int maxfid = db.getMaxFileID();
            // File ids are scanned from 1 up to the database's highest id, with four heads each;
            // missing or unparsable strings are skipped, so the list holds only parsed maps.
            for (int i = 1; i <= maxfid; i++)
            {
                for (int j = 0; j <= 3; j++)
                {
                    string filterstr = db.getBackscatterTvgMap(i, j);

                    if (filterstr == null) continue;

                    TvgMap filter = TvgMap.fromString(filterstr);
                    if (filter == null) continue;

                    filters.Add(new FilterEntry(i, j, filter));
                }
            }
            return filters;
        }
    }

    public class BackscatterFilterPerHead : IBackscatterFilter
    {
        NaviModelBaseDB db;
        private float centervalue;
        private TvgMap[] tvgmap;

        public BackscatterFilterPerHead(NaviModelBaseDB db, List<FilterEntry> filters)
        {
            this.db = db;

            // All four slots start as empty maps, so merge and the hasdata check never meet a null
            // slot.
            tvgmap = new TvgMap[4];
            for (int i = 0; i < tvgmap.Length; i++)
                tvgmap[i] = new TvgMap();

            foreach (FilterEntry f in filters)
                tvgmap[f.head].merge(f.filter);

            // The center value is fixed here; maps added to the database later only take effect
            // through a new filter from the factory.
            centervalue = (float)calculateTargetValue(tvgmap);
        }

        private static double calculateTargetValue(TvgMap[] tvgmap)
        {
            // finder alle filtre som har data
            double sum_of_filter_select_avg = 0;
            int n_of_filter_select_avg = 0;
            for (int i = 0; i < tvgmap.Length; i++)
            {
                // skip hvis TvgMappen er tom
                if (tvgmap[i].hasdata == false) continue;
                // Only heads whose merged map has data count: global averages 10 and 20 on heads 0
                // and 1, with heads 2 and 3 empty, give a center value of 15.
                sum_of_filter_select_avg += tvgmap[i].getGlobalAvg();
                n_of_filter_select_avg++;
            }

            double center_value = sum_of_filter_select_avg / n_of_filter_select_avg;
            return center_value;
        }

        public float getCorrectedValue(DatabaseRecord p)
        {
            // match mapentry 
            rawPointInfo pi = db.getRawPointInfo(p);
            // hvis der ikke er nogen match, så returner raw værdien
            if (headok(pi) == false) return p.backscatter;

            var filterforhead = tvgmap[pi.headIndex];

            // The head's corrected value is scaled by the center value shared by all heads.
            return filterforhead.getCorrectedValue(p) * centervalue;
        }

        private bool headok(rawPointInfo pi)
        {
            if (pi == null) return false;
            // Head indexes outside 0–3 count as no match, so the point keeps its raw value.
            if (pi.headIndex < 0 || pi.headIndex >= tvgmap.Length) return false;
            return true;
        }
    }

    /// <summary>
    /// Pairs one parsed TVG map with the file id and head it was stored under.
    /// </summary>
    public class FilterEntry
    {
        public int fileid;
        public int head;
        public TvgMap filter;
        public FilterEntry(int fileid, int head, TvgMap filter)
        {
            this.fileid = fileid;
            this.head = head;
            this.filter = filter;
        }
    }

    public class BackscatterFilterPerBlockAndHead : IBackscatterFilter
    {
        NaviModelBaseDB db;
        List<FilterEntry> filters;
        private float centervalue;

        public BackscatterFilterPerBlockAndHead(NaviModelBaseDB db, List<FilterEntry> filters)
        {
            this.db = db;
            this.filters = filters;

            double sum = 0.0;
            foreach (FilterEntry f in filters)
            {
                double v = f.filter.getGlobalAvg();
                sum += v;
            }

            // Unlike the per-head variant, each file/head entry weighs equally in this mean.
            centervalue = (float)(sum / filters.Count);
        }

        public float getCorrectedValue(DatabaseRecord p)
        {
            rawPointInfo pi = db.getRawPointInfo(p);
            if (pi == null) return p.backscatter;
            // The first entry whose file id equals the point's sourceID and whose head matches
            // wins; the list is searched linearly for every point.
            foreach (FilterEntry f in filters)
            {
                if (f.fileid == p.sourceID && f.head == pi.headIndex)
                {
                    return f.filter.getCorrectedValue(p) * centervalue;
                }
            }
            // Points with no matching entry keep their raw backscatter.
            return p.backscatter;
        }
    }
}
