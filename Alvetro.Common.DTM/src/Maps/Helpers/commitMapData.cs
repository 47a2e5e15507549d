/*
 * Collects the set of level 32 tiles touched by edits, keyed as the N tile index in the upper 32
 * bits and the E tile index in the lower 32. Coordinates in centimetres are mapped to tiles by
 * floor division by the tile size. getInvalidMaps unpacks the keys into [x, y] pairs, and reset
 * clears the set.
 */
using Alvetro.Common.DTM.Maps.DAL;
using Alvetro.Common.BasicStructure;
using System.Collections.Generic;

namespace Alvetro.Common.DTM.Maps.Helpers
{
    public class commitMapData
    {
        public DBContentCache dbcache;
        private Dictionary<long, int> invalidMaps = new Dictionary<long, int>();

        int tilesize_cm;
        public int numDirtyMaps { get { return invalidMaps.Count; } }

        long lastmap = long.MinValue;
        public commitMapData(NaviModelBaseDB db)
        {
            this.dbcache = new DBContentCache(db);
			this.tilesize_cm = (int)db.mapSize_cm(32);            
        }

        public List<int[]> getInvalidMaps()
        {
            List<int[]> l = new List<int[]>();
            
            lock (invalidMaps)
            foreach (KeyValuePair<long, int> p in invalidMaps)
            {
                int[] mapXY = new int[2];
                XYFromMap(p.Key, out mapXY[0], out mapXY[1]);
                l.Add(mapXY);
            }

            return l;
        }

        /// <summary>
        /// Reads the two 32-bit halves in memory order; on little-endian hardware the low half, the
        /// E index, comes first.
        /// </summary>
        unsafe void XYFromMap(long map, out int x, out int y)
        {
            int* ptr = (int*)(&map);
            x = *ptr;
            y = ptr[1];
        }


        public void invalidateMap(int E, int N)
        {            
            // Makes integer division round toward minus infinity. For example, with a tile size of
            // 100, E = -1 becomes -100 and lands in tile -1, not 0.
            if (E < 0) E -= tilesize_cm - 1;
            if (N < 0) N -= tilesize_cm - 1;
            
            long xx = E / tilesize_cm;
            long map =((long)( N / tilesize_cm)) << 32|  (xx & 0xffffffffL);
            lock (invalidMaps)
            {
                // Repeated calls for the same tile as the last call are skipped.
                if (map == lastmap) return;
                lastmap = map;
                invalidMaps[map] = 1;
            }
        }


        public void invalidateMaps(IEnumerable<DatabaseRecord> v)
        {
            long lastmap = int.MinValue;
            lock (invalidMaps)
            foreach (var pnt in v)
            {
                var E = pnt.E_cm_asInteger;
                var N = pnt.N_cm_asInteger;
                if (E < 0) E -= tilesize_cm - 1;
                if (N < 0) N -= tilesize_cm - 1;

                var xx = E / tilesize_cm;
                var map = ((long)(N / tilesize_cm)) << 32 | (xx & 0xffffffffL);
                if (map != lastmap)
                {
                    lastmap = map;
                    invalidMaps[map] = 1;
                }
            }



        }

        public void invalidateMaps(commitMapData commitMapData)
        {
			lock (commitMapData.invalidMaps)
			lock (invalidMaps)
            {
                foreach (var kvp in commitMapData.invalidMaps)
                    if (!invalidMaps.ContainsKey(kvp.Key))
                        invalidMaps.Add(kvp.Key, 1);
            }            
        }

        public void reset()
        {
            lock (invalidMaps)
            {
                invalidMaps.Clear();
                // lastmap is cleared as well, or the first tile marked after a reset would be
                // skipped if it matched the tile before the reset.
                this.lastmap = long.MinValue;
            }
        }
    }
}
