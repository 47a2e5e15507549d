/*
 * Recomputes stored z min/max boxes for a quadtree of tiles above the dirty level 32 tiles.
 * getTree inserts each dirty tile from the root, creating only the nodes on its path. updateBoxes
 * walks that tree for each map id. Leaves read their stored range, and each inner node saves the
 * union of its children when it changed. removeLeafBoxesAtDirtyTiles deletes the stored ranges at
 * the leaves. Both report progress in ticks sized from the tree.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvetro.Common.DTM.Maps.Helpers
{
    public class bbupdater
    {
        public class tile
        {
            public int tx;
            public int ty;
            public int tz;

            public double cx;
            public double cy;

            public tile(int tx, int ty, int tz)
            {
                this.tx = tx;
                this.ty = ty;
                this.tz = tz;

                if (tz == 0)
                {
                    cx = 0;
                    cy = 0;
                }
                else
                {
                    // R is the tile edge at level tz in level 32 units, and the centre is tx*R +
                    // R/2. The root is centred at 0 and level 1 uses indices -1 and 0, so for
                    // example level 1 tile 0 has centre 2^30.
                    var R = 0x100000000L >> tz;
                    this.cx = tx * R + R / 2.0;
                    this.cy = ty * R + R / 2.0;
                }
            }


            /// <summary>
            /// Quadrant of t relative to this tile's centre: bit 1 when t lies at a larger x, bit 2
            /// when at a larger y.
            /// </summary>
            public int getIndex(tile t)
            {
                var index = 0;

                if (t.cx > cx) index |= 1;
                if (t.cy > cy) index |= 2;

                return index;
            }

            /// <summary>
            /// Child i at the next level uses the same bit layout as getIndex. The root is
            /// special-cased so its children straddle 0.
            /// </summary>
            public tile getKid(int i)
            {
                if (tz == 0)
                {
                    if (i == 0) return new tile(-1, -1, 1);
                    if (i == 1) return new tile(0, -1, 1);
                    if (i == 2) return new tile(-1, 0, 1);
                    if (i == 3) return new tile(0, 0, 1);
                }

                var kx = tx * 2;
                var ky = ty * 2;
                if ((i & 1) != 0) kx++;
                if ((i & 2) != 0) ky++;

                return new tile(kx, ky, tz + 1);
            }
        }


        public class node
        {
            tile t;
            node[] kids;
            zrange range = new zrange();


            public node(tile t)
            {
                this.t = t;
                // Level 32 nodes get no child array, which makes them the leaves.
                if (t.tz < 32)
                    kids = new node[4];
            }

            internal void add(tile k)
            {
                if (t.tz == 32) return;

                var idx = t.getIndex(k);
                if (kids[idx] == null)
                    kids[idx] = new node(t.getKid(idx));

                kids[idx].add(k);
            }

            /// <summary>
            /// Post-order pass that ticks once per visited node. A leaf reloads its range and
            /// always reports a change. An inner node saves the union of its children only if it
            /// differs from what is stored, and returns whether it saved, so unchanged subtrees
            /// stop propagating upward.
            /// </summary>
            public bool update(idb db, int mapid, TickProgress progress)
            {
                progress.tick();

                if (kids == null)
                {
                    range.load(t, db, mapid);
                    return true;
                }

                var dirty = false;
                for (var i = 0; i < kids.Length; i++)
                {
                    var kid = kids[i];
                    if (kid != null)
                        dirty |= kid.update(db, mapid, progress);
                }

                if (!dirty) return false;


                range.load(t, db, mapid);
                var r = getKidsRange(db, mapid);
                if (range.equals(r)) return false;

                range = r;
                range.save(t, db, mapid);

                return true;
            }

            /// <summary>
            /// Children in the tree supply the range set in this pass; absent children have their
            /// stored range read from the database.
            /// </summary>
            private zrange getKidsRange(idb db, int mapid)
            {
                var r = new zrange();
                for (var i = 0; i < kids.Length; i++)
                {
                    var kid = kids[i];
                    zrange kidRange = null;
                    if (kid != null)
                        kidRange = kid.range;

                    else
                    {
                        kidRange = new zrange();
                        var kidtile = t.getKid(i);
                        kidRange.load(kidtile, db, mapid);
                    }

                    r.add(kidRange);
                }

                return r;
            }

            internal void removeBoxesAtLeafs(idb db, int mapid, TickProgress cb)
            {
                if (kids == null)
                {
                    DTMTileInfo ti = new DTMTileInfo() { tX = t.tx, tY = t.ty, level = t.tz, mapID = mapid };
                    db.removeZMinMax(ti);
                    cb.tick();
                    return;
                }

                foreach (var kid in kids)
                    if (kid != null)
                        kid.removeBoxesAtLeafs(db, mapid, cb);
            }

            public int numNodes()
            {
                if (kids == null) return 1;

                var num = 0;
                for (var i = 0; i < kids.Length; i++)
                    if (kids[i] != null)
                        num += kids[i].numNodes();

                // Counts this node too, matching the one tick that update makes per node.
                return num + 1;
            }
            public int numleafs()
            {
                if (kids == null) return 1;

                int num = 0;
                foreach (var kid in kids)
                    if (kid != null)
                        num += kid.numleafs();

                return num;

            }

            /// <summary>
            /// An empty range is zmin int.MaxValue and zmax int.MinValue. add widens the range with
            /// another one, so adding an empty range changes nothing.
            /// </summary>
            private class zrange
            {
                public double zmin;
                public double zmax;

                public zrange()
                {
                    this.zmin = int.MaxValue;
                    this.zmax = int.MinValue;
                }

                public zrange(int zmin, int zmax)
                {
                    this.zmin = zmin;
                    this.zmax = zmax;
                }

                internal void load(tile t, idb db, int mapid)
                {
                    var found = true;

                    DTMTileInfo ti = new DTMTileInfo() { tX = t.tx, tY = t.ty, level = t.tz, mapID = mapid };

                    if (found && db.getZMinMax(ti, out var zMin, out var zMax))
                    {
                        this.zmin = zMin;
                        this.zmax = zMax;
                    }
                    else
                    {
                        this.zmin = int.MaxValue;
                        this.zmax = int.MinValue;
                    }
                }

                internal void save(tile t, idb db, int mapid)
                {
                    DTMTileInfo ti = new DTMTileInfo() { tX = t.tx, tY = t.ty, level = t.tz, mapID = mapid };

                    // An empty range deletes the stored record rather than writing the sentinel
                    // values.
                    if (zmin == int.MaxValue)
                        db.removeZMinMax(ti);
                    else
                        db.setZMinMax(ti, zmin, zmax);
                }


                internal bool add(zrange r)
                {
                    var r2 = false;
                    if (r.zmin < zmin)
                    {
                        this.zmin = r.zmin;
                        r2 = true;
                    }
                    if (r.zmax > zmax)
                    {
                        this.zmax = r.zmax;
                        r2 = true;
                    }

                    return r2;
                }

                internal bool equals(zrange r)
                {
                    return this.zmin == r.zmin && this.zmax == r.zmax;
                }
            }
        }

        public interface idb
        {
            void removeZMinMax(DTMTileInfo dtmTile);
            void setZMinMax(DTMTileInfo dtmTile, double zmin, double zmax);
            bool getZMinMax(DTMTileInfo dtmTile, out double zmin, out double zmax);
        }

        public static node getTree(List<int[]> dirtytiles)
        {
            var root = new node(new tile(0, 0, 0));
            foreach (var dt in dirtytiles)
            {
                root.add(new tile(dt[0], dt[1], 32));
            }
            return root;
        }

        public static void removeLeafBoxesAtDirtyTiles(idb db, node root, List<int> mapids, progressCallback cb)
        {
            var tp = new TickProgress(root.numleafs() * mapids.Count, cb);
            foreach (var mid in mapids)
                root.removeBoxesAtLeafs(db, mid, tp);

            tp.isSuccessfullyEnded();
        }

        public static void updateBoxes(idb db, node root, List<int> mapids, progressCallback cb)
        {
            // Sized at one tick per node for each map id, as update ticks on every node it visits.
            var tp = new TickProgress(root.numNodes() * mapids.Count, cb);
            foreach (var mid in mapids)
            {
                root.update(db, mid, tp);
            }

        }
	}
}
