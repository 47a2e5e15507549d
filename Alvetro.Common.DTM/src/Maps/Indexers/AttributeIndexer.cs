/*
 * Builds a grid of per-cell mean values of one float attribute, for a map filename of the form
 * attribute name plus ".map". tryGetAttributeIndexer scans every file ID in the database and
 * records, per file, the Single-typed attribute with that name. It returns null when no file has
 * one. CreateMapFromPoints then averages each record's attribute into cells, and
 * CreateMapFromChildren builds coarser maps through SimpleDownscale with mapDownscaleAvg.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM.Maps;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvetro.Common.DTM.Maps.Indexers
{
    public class AttributeIndexer : MapIndexer
    {
        string mapfn;
        /// <summary>
        /// Pairs of file ID and that file's matching attribute; getAttribute returns the attribute
        /// of the first pair whose fileID equals a record's sourceID.
        /// </summary>
        List<AA> v;
        private AttributeIndexer(string mapfn, List<AA> v, Helpers.mapInfo mi) : base(mi)
        {
            this.mapfn = mapfn;
            this.v = v;
        }
        /// <summary>
        /// The clone keeps the same filename and shares the same pair list object, with only the
        /// map info replaced.
        /// </summary>
        public override MapIndexer clone(Helpers.mapInfo m_mapInfo)
        {
            return new AttributeIndexer(mapfn, v, m_mapInfo);
        }
        public override string GetMapFilename()
        {
            return mapfn;
        }
        public override void CreateMapFromPoints(MapIndexerData mapIndexerData, MapCreateNode creator)
        {
            int[] cnts = new int[map.Length];
            double[] sum = new double[map.Length];
            foreach (DatabaseRecord r in mapIndexerData.points)
            {
                if (r.IsRejected)
                    continue;
                // Records from files without a matching attribute get null here and add nothing to
                // any cell.
                var att = getAttribute(r.sourceID);
                if (att != null)
                {
                    float val = r.GetFloatValue(att);
                    // Column and row come from the record's offset from the creator's origin
                    // divided by cell size and truncated: offsets 250 and 130 with cellSize 100
                    // give ie = 2 and ia = 1, and with mapsize 64, idx = 2 + 64 = 66.
                    int ie = (int)((r.E_cm_asInteger - creator.e_cm) / creator.mci.cellSize);
                    int ia = (int)((r.N_cm_asInteger - creator.n_cm) / creator.mci.cellSize);
                    int idx = ie + ia * m_mapInfo.mapsize;

                    cnts[idx]++;
                    sum[idx] += val;
                }
            }
            for (int i = 0; i < map.Length; i++)
            {
                // Cells with no counted record get int.MinValue; the others store the mean scaled
                // by 1000, so values 1.5 and 2.0 give 3.5 / 2 × 1000 = 1750.
                if (cnts[i] == 0)
                    map[i] = int.MinValue;
                else
                {
                    // One extra digit precision required here for some reason
                    map[i] = (int)(1000.0 * sum[i] / cnts[i]);
                }
            }
        }
        EAttribute getAttribute(int sourceID)
        {
            for (int i = 0; i < v.Count; i++)
            {
                if (v[i].fileID == sourceID)
                    return v[i].att;
            }
            return null;
        }

        private class AA
        {
            public int fileID;
            public EAttributeFloat att;
        }

        public override void CreateMapFromChildren(MapCreateNode[] children)
        {
            SimpleDownscale(mapDownscaleAvg, children, GetMapFilename());
        }


        public static AttributeIndexer tryGetAttributeIndexer(string mapfn, NaviModelBaseDB db)
        {
            AttributeIndexer map = null;
            // File IDs run from 0 to getMaxFileID inclusive; files with no attribute info, or with
            // only XYZ, are skipped.
            for (int i = 0; i <= db.getMaxFileID(); i++)
            {
                var atts = db.pointDB.GetAttributesInfo(i);
                if (atts == null || atts.Attributes_Excl_XYZ.Count == 0)
                    continue;
                foreach (var att in atts.Attributes_Excl_XYZ)
                {
                    if ((mapfn == att.name + ".map") && att.type == System.Data.DbType.Single)
                    {
                        // The indexer is created on the first match, so the method returns null
                        // unless some file has a Single attribute with the wanted name.
                        if (map == null)
                        {
                            map = new AttributeIndexer(mapfn, new List<AA>(), db.m_mapInfo);
                        }
                        AA a = new AA();
                        a.fileID = i;
                        a.att = att as EAttributeFloat;
                        map.v.Add(a);
                    }
                }
            }
            return map;
        }
    }

}
