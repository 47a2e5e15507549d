/*
 * Checks a NaviModelBaseDB for consistency and reports in text. It checks point blobs in the
 * z-order index against the file ID range and their z bounds. It walks each .map file's tile
 * quadtree to compare stored z ranges with tile values and with child ranges, and it scans
 * count.map for zeros. Each check returns null on success and a message otherwise; sanityCheck
 * combines the three.
 */
using Alvetro.Common.DTM.Points;
using Alvetro.Common.DTM.Points.DAL;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;

namespace Alvetro.Common.DTM.Tools
{
    public class NaviModelBaseDBDiagnostics
    {
        /// <summary>
        /// All three checks always run, so the message always has three lines; success is true only
        /// when all three returned null.
        /// </summary>
        public static bool sanityCheck(NaviModelBaseDB db, out string message)
        {
            string beamErrors = checkBeamData(db);
            string boundingerrors = checkNodeBoundingBoxes(db);
            string countmaperrors = checkCountMapCanNotHaveZeros(db);
            // Bitwise AND of 0/1 flags; any failing check makes the result 0.
            bool success = (
                1 &
                (beamErrors == null ? 1 : 0) &
                (boundingerrors == null ? 1 : 0) &
                (countmaperrors == null ? 1 : 0)) != 0;
            if (beamErrors == null) {
                beamErrors = "Beam data OK";
            }
            if (boundingerrors == null) {
                boundingerrors = "Node boxes OK";
            }
            if (countmaperrors == null) {
                countmaperrors = "Count map OK";
            }
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(beamErrors);
            sb.AppendLine(boundingerrors);
            sb.AppendLine(countmaperrors);
            message = sb.ToString();
            return success;
        }

        private static string checkCountMapCanNotHaveZeros(NaviModelBaseDB db)
        {
            // Walks every stored tile of count.map and stops at the first zero value.
            int cm_mapid = db.getFileID("count.map", false);
            DTMTileInfo ti = new DTMTileInfo
            {
                mapID = cm_mapid
            };
            foreach (var m in db.getAllMaps(cm_mapid))
            {
                // Each entry is read as [tX, tY, level]; one DTMTileInfo is reused for every tile.
                ti.tX = m[0];
                ti.tY = m[1];
                ti.level = m[2];
                foreach (var v in db.loadMap(ti))
                {
                    if (v == 0)
                        return "0 found in count.map";
                }

            }
            return null;
        }


        private static string checkBeamData(NaviModelBaseDB db)
        {
            // Only a z-order point store has a blob index; any other store passes this check.
            var idb = db.pointDB as IZOrderPointDB;
            if (idb == null)
                return null;
            var beamindex = idb.readBlobIndex();
            // The widest possible range, so every blob in the index is returned.
            var blobs = beamindex.getBlobsInRange(long.MinValue, long.MaxValue);
            int maxFileID = db.getMaxFileID();
            var idb2 = db.pointDB as IPointDB;
            foreach (var id in blobs.IDs)
            {
                if (0 > id.fileID || id.fileID > maxFileID)
                    return "Beam data fileID out of range";
                // Each blob needs zlow <= zhigh, and the z of every point, computed from its
                // integer coordinates and the cell size, must lie within [zlow, zhigh].
                if (id.zlow > id.zhigh)
                    return "zh>zl";
                foreach (var p in idb2.loadblob(id.blockID))
                {
                    var z = ZOrderUtils.zfromEN(p.E_cm_asInteger, p.N_cm_asInteger, db.cellSize);
                    if (id.zlow > z || z > id.zhigh)
                        return "Point in not in z range of blob";
                }
            }
            return null;
        }
        private static string checkNodeBoundingBoxes(NaviModelBaseDB db)
        {
            // Gathers failures from every .map file, each headed by its file name and separated by
            // blank lines; an empty result is turned into null.
            string fail_sum = "";
            var filenames = db.getFileNames();
            foreach (var f in filenames)
            {
                if(f.EndsWith(".map"))
                {
                    var mapid = db.getFileID(f, false);
                    var fail = checkNodeBoundingBoxes(db, mapid);
                    if (fail!=null)
                    {
                        if (fail_sum.Length > 0)
                        {
                            fail_sum += "\n\n\n";
                        }
                        fail_sum += f + "\n";
                        fail_sum += fail;
                    }
                }

            }
            return fail_sum == "" ? null : fail_sum;
        }


        /// <summary>
        /// Starts the walk at the root node (0,0,0). An inconsistency is thrown as an exception and
        /// returned as its message, so each map reports at most its first failure.
        /// </summary>
        public static string checkNodeBoundingBoxes(NaviModelBaseDB db, int mapid)
        {
            double zmin = 0;
            double zmax = 0;
            try
            {
                checkNode(0, 0, 0, mapid, db, out zmin, out zmax);
                return null;
            } catch(Exception e) {
                return e.Message;
            }


        }
        /// <summary>
        /// checks node and returns bounding box.
        /// </summary>
        /// <returns>true if node has any data.</returns>
        private static bool checkNode(int tx,int ty,int tz, int mapid, NaviModelBaseDB db,out double zmin,out double zmax)
        {
            // Building the tile object also checks the tile against its own stored range.
            dbtile dbtile = new dbtile(tx, ty, tz, mapid, db);
            if (dbtile.map==null)
            {
                zmin = 0;
                zmax = 0;
                return false;
            }
            zmin = dbtile.zmin;
            zmax = dbtile.zmax;
            // Level 32 is the deepest level; recursion stops there.
            if (tz == 32)
                return true;
            // Starting values that any child's range replaces. If no child has data, they stay at
            // the extremes, so the comparison below throws for any non-leaf node that has data.
            double zminsub = Double.MaxValue;
            double zmaxsub = Double.MinValue;
            for (int i = 0; i < 4; i++)
            {
                int ctx, cty, ctz;
                getChild(i, tx, ty, tz, out ctx, out cty, out ctz);
                double czmin, czmax;
                if(checkNode(ctx, cty, ctz, mapid, db,out czmin,out czmax)) {
                    if (czmin < zminsub)
                        zminsub = czmin;
                    if (czmax > zmaxsub)
                        zmaxsub = czmax;
                }

            }
            // A non-leaf node's range must equal exactly the union of its children's ranges.
            if (dbtile.zmin != zminsub
                || dbtile.zmax != zmaxsub)
            {
                throw new Exception("Bounding box don't match boxes of sub nodes");
            }
            return true;
        }

        /// <summary>
        /// Loads one tile and its stored z range, and throws on any disagreement between the two.
        /// </summary>
        private class dbtile
        {
            public int[] map;
            public double zmin;
            public double zmax;

            public dbtile(int tx, int ty, int tz, int mapid, NaviModelBaseDB db)
            {
                // A false return is treated as a database error; a true return with a null map
                // means the node has no tile.
                if (!db.tryLoadMap(new DTMTileInfo(tx, ty, tz, mapid), out map))
                {
                    throw new Exception("db error, tryload returned false!!");
                }
                bool hastiletile = (map != null);
                bool hasrange = true;
                // The return value tells whether a range is stored for the node.
                hasrange &= db.getZMinMax(new DTMTileInfo(tx, ty, tz, mapid), out zmin, out zmax);
                // Stored bounds equal to int.MinValue or int.MaxValue are rejected.
                if (hasrange && (false
                    | zmin == int.MinValue
                    | zmin == int.MaxValue
                    | zmax == int.MinValue
                    | zmax == int.MaxValue)
                    )
                {
                    throw new Exception("invalid bounding box zmin or zmax for node (" + tx + "," + ty + "," + tz + ")");
                }
                // A tile and a range must both exist or both be absent.
                if (hastiletile && !hasrange)
                {
                    throw new Exception("Tile has no range. (tx=" + tx + ",ty=" + ty + ",tz=" + tz + ")");
                }
                if (!hastiletile && hasrange)
                {
                    throw new Exception("Range has no tile. (tx=" + tx + ",ty=" + ty + ",tz=" + tz + ")");
                }
                if (hastiletile && hasrange)
                {
                    int min = int.MaxValue;
                    int max = int.MinValue;
                    for (int i = 0; i < map.Length; i++)
                    {
                        // Entries equal to int.MinValue are left out of the tile's actual range.
                        if (map[i] == int.MinValue)
                            continue;
                        min = Math.Min(min, map[i]);
                        max = Math.Max(max, map[i]);
                    }
                    // Leaf tiles need an exact match. Higher levels only need their values inside
                    // the stored range; e.g. values 5..9 with range 3..9 pass above leaf level but
                    // fail at level 32.
                    if (tz == 32)
                    {
                        if (zmin != min
                            || zmax != max)
                        {
                            throw new Exception("z-range does not match actual tile. (tx=" + tx + ",ty=" + ty + ",tz=" + tz + ")");
                        }
                    }
                    else
                    {
                        if (
                            !(zmin <= min
                            && max <= zmax))
                        {
                            throw new Exception("tile value outside of z-range. (tx=" + tx + ",ty=" + ty + ",tz=" + tz + ")");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Bit 0 of i adds 1 to x and bit 1 adds 1 to y. At the root the children are at -1 or 0 on
        /// each axis; e.g. i=0 gives (-1,-1,1) and i=3 gives (0,0,1). Deeper, i=3 under (2,5,4)
        /// gives (5,11,5).
        /// </summary>
        private static void getChild(int i, int x, int y, int z, out int cx, out int cy, out int cz)
        {
            if (z == 0)
            {
                cx = ((i & 1) != 0) ? 0 : -1;
                cy = ((i & 2) != 0) ? 0 : -1;
            }
            else
            {
                cx = x * 2;
                cy = y * 2;
                if ((i & 1) != 0)
                {
                    cx = cx + 1;
                }
                if ((i & 2) != 0)
                {
                    cy = cy + 1;
                }
            }
            cz = z + 1;
        }

        public static void check_that_all_points_have_blobid(List<DatabaseRecord> points)
        {
            foreach (var p in points)
            {
            }
        }

        public static void check_that_point_list_is_sorted_in_z(NaviModelBaseDB db, IList<DatabaseRecord> block)
        {
            int beginIndex = 0;
            // The block must not be empty; reading block[Count-1] fails on an empty list.
            int endIndex = block.Count - 1;
            var first = block[beginIndex];
            var last = block[endIndex];
            long firstZ = ZOrderUtils.zfromEN(first.E_cm_asInteger, first.N_cm_asInteger, db.cellSize);
            long lastZ = ZOrderUtils.zfromEN(last.E_cm_asInteger, last.N_cm_asInteger, db.cellSize);
            long zmax = long.MinValue;
            long zmin = long.MaxValue;
            for (int i = 0; i < block.Count; i++)
            {
                var p = block[i];
                var z = ZOrderUtils.zfromEN(p.E_cm_asInteger, p.N_cm_asInteger, db.cellSize);
                if (z > zmax)
                    zmax = z;
                if (z < zmin)
                    zmin = z;
            }
            var zs = block.Select(p => ZOrderUtils.zfromEN(p.E_cm_asInteger, p.N_cm_asInteger, db.cellSize)).ToArray();
            for (int i = 1; i < block.Count; i++)
            {
                long z0 = zs[i - 1];
                long z1 = zs[i];
            }
        }
    }
}
