/*
 * Self-checking tests for the Z-order key function and for the point-and-map database; each test
 * returns true only when all of its checks hold. The Z-order tests call ZOrderUtils.zfromEN on
 * square blocks and corners of the 32-bit plane, then compare key differences with cell counts.
 * The database tests build a small database through DbTestHelper, run createMapsFromPoints, then
 * read back tiles, depth ranges, cell counts or points. The deletion tests then call
 * InvalidateMaps, removeBeamFiles and createMapsFromPoints in that order, passing one shared
 * commitMapData, and check again. Most tests combine results with &=, so a failed check does not
 * skip the later ones.
 */
using Alvetro.Common.MGeometry;
using System.Collections.Generic;
using Alvetro.Common.DTM;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM.Maps.Helpers;
using Alvetro.Common.DTM.Tools;
using Alvetro.Common.DTM.Points.Indexation;
using Alvetro.Common.DTM.Points.DAL;
using Alvetro.Utils;

namespace CaltaTec
{
    /// <summary>
    /// Holds no fields. Every public method builds its own data and returns a pass/fail flag, and
    /// the private methods are helpers for them.
    /// </summary>
    public class NaviModelBaseDBQuickTest
    {
        /// <summary>
        /// Checks that an aligned square tile maps to a gap-free run of keys: the key of its far
        /// corner minus that of its near corner must be tileside² − 1. The four tiles touching the
        /// origin are tested for each side from 2 up to 2^29. Example: for tileside 2, the tile at
        /// (-2,-2) spans (-2,-2)..(-1,-1), so zB − zA must be 3.
        /// </summary>
        public static bool zfromEN_zrange_for_tiles_matches_numcells()
        {
            bool _IsOk = true;
            long zA;
            long zB;
            int tileside = 2;
            do
            {
                // Computed in long because tileside reaches 2^29, whose square 2^58 does not fit
                // in an int.
                long cellsInTile = (long)tileside * tileside;
                for (int dy = -1; dy <= 0; dy++)
                {
                    for (int dx = -1; dx <= 0; dx++)
                    {
                        // dx and dy of -1 or 0 put the tile's low corner at -tileside or 0, so the
                        // tiles cover all four quadrants around the origin.
                        int x = (dx) * tileside;
                        int y = (dy) * tileside;

                        zA = ZOrderUtils.zfromEN(x, y, 1);
                        // The opposite corner is side − 1 further along both axes. The third
                        // argument, 1, is the same in every zfromEN call in this file.
                        zB = ZOrderUtils.zfromEN(x + tileside - 1, y + tileside - 1, 1);
                        _IsOk &= (zB - zA) == (cellsInTile - 1);
                    }
                }

                // The loop stops when tileside becomes 1 << 30, so that size is never tested here.
                // zfromEN_box_z_agility and zfromEN_extreme_tile_grid cover 2^30.
                tileside = tileside * 2;
            } while (tileside != 1 << 30);

            return _IsOk;
        }



        /// <summary>
        /// Checks that the lowest and highest points of the plane get the lowest and highest long
        /// keys, so the corners do not wrap around.
        /// </summary>
        public static bool zfromEN_extreme_EN_corners()
        {
            bool _IsOk = true;
            long z00 = ZOrderUtils.zfromEN(int.MinValue, int.MinValue, 1);
            long z11 = ZOrderUtils.zfromEN(int.MaxValue, int.MaxValue, 1);

            _IsOk &= z00 == long.MinValue;
            _IsOk &= z11 == long.MaxValue;

            return _IsOk;
        }

        /// <summary>
        /// Pins the key of each quadrant's low corner. span is 2^31 · 2^31 = 2^62, a quarter of the
        /// 2^64 key space. Moving x from int.MinValue to 0 adds one span, and moving y adds two, so
        /// y outweighs x. (0,0) therefore gives long.MinValue + 3·2^62 = 2^62.
        /// </summary>
        public static bool zfromEN_special_z()
        {
            bool _IsOk = true;
            // Multiplied in long. Adding the spans one at a time onto long.MinValue passes through
            // 0 and ends at 2^62, with no overflow.
            long span = (1L << 31) * (1L << 31);

            long z00 = long.MinValue;
            long z10 = long.MinValue + span;
            long z01 = long.MinValue + span + span;
            long z11 = long.MinValue + span + span + span;

            _IsOk &= ZOrderUtils.zfromEN(int.MinValue, int.MinValue, 1) == z00;
            _IsOk &= ZOrderUtils.zfromEN(0, int.MinValue, 1) == z10;
            _IsOk &= ZOrderUtils.zfromEN(int.MinValue, 0, 1) == z01;
            _IsOk &= ZOrderUtils.zfromEN(0, 0, 1) == z11;

            return _IsOk;
        }

        /// <summary>
        /// Repeats the tile-range check on blocks anchored at the lowest corner (int.MinValue,
        /// int.MinValue), with sides 2, 4, … 2^30 over the 30 iterations. For side 2^30 the block
        /// has 2^60 cells, so zB − zA must be 2^60 − 1.
        /// </summary>
        public static bool zfromEN_box_z_agility()
        {
            bool _IsOk = true;
            long sidelength = 2;
            for (int i = 0; i < 30; i++)
            {
                int xa = int.MinValue;
                int ya = int.MinValue;
                // The sum is taken in long and cast back. For the largest side, int.MinValue +
                // 2^30 − 1 is still inside the int range.
                int xb = (int)(xa + (sidelength - 1L));
                int yb = (int)(ya + (sidelength - 1L));
                long zA = ZOrderUtils.zfromEN(xa, ya, 1);
                long zB = ZOrderUtils.zfromEN(xb, yb, 1);
                long cellsInTile = sidelength * sidelength;
                _IsOk &= (zB - zA) == cellsInTile - 1;

                sidelength *= 2;
            }

            return _IsOk;
        }

        /// <summary>
        /// Splits the whole plane into a 4 × 4 grid of blocks with side 2^30, starting at
        /// int.MinValue on each axis. It checks that each block's keys form a run of exactly 2^60
        /// values. The last column starts at int.MinValue + 3·2^30, so its far corner x + offset is
        /// exactly int.MaxValue.
        /// </summary>
        public static bool zfromEN_extreme_tile_grid()
        {
            bool _IsOk = true;
            int sidelength = 1 << 30;
            // 2^30 · 2^30 = 2^60, which needs long arithmetic.
            long cellArea = (long)sidelength * (long)sidelength;
            int offset = sidelength - 1;

            int y = int.MinValue;
            for (int row = 0; row < 4; row++)
            {
                int x = int.MinValue;
                for (int col = 0; col < 4; col++)
                {

                    long zA = ZOrderUtils.zfromEN(x, y, 1);
                    long zB = ZOrderUtils.zfromEN(x + offset, y + offset, 1);
                    long cellsInBlock = zB - zA;
                    _IsOk &= cellsInBlock == cellArea - 1;

                    x += sidelength;
                }
                y += sidelength;
            }


            return _IsOk;
        }

        /// <summary>
        /// Checks each quadrant as one block. int.MaxValue added to int.MinValue gives -1, and
        /// added to 0 gives int.MaxValue, so each pair of calls spans [int.MinValue, -1] or [0,
        /// int.MaxValue] on each axis. The expected ranges split the long range into four
        /// consecutive quarters in the order (neg x, neg y), (pos x, neg y), (neg x, pos y), (pos
        /// x, pos y), the same order as zfromEN_special_z.
        /// </summary>
        public static bool zfromEN_quadrants()
        {
            bool _IsOk = true;
            int sidelength = int.MaxValue;
            long zA;
            long zB;
            int y;
            int x;
            y = int.MinValue;
            x = int.MinValue;
            zA = ZOrderUtils.zfromEN(x, y, 1);
            zB = ZOrderUtils.zfromEN(x + sidelength, y + sidelength, 1);


            _IsOk &= zA == long.MinValue;
            // 0xbfffffffffffffff is long.MinValue + 2^62 − 1, the last key before the next
            // quarter. unchecked lets these hex constants, which exceed long.MaxValue as unsigned
            // values, be cast to long.
            _IsOk &= zB == unchecked((long)0xbfffffffffffffff);

            y = int.MinValue;
            x = 0;
            zA = ZOrderUtils.zfromEN(x, y, 1);
            zB = ZOrderUtils.zfromEN(x + sidelength, y + sidelength, 1);


            _IsOk &= zA == unchecked((long)0xc000000000000000);
            // 0xffffffffffffffff read as a long is -1, the key just below 0, where the half with y
            // ≥ 0 begins.
            _IsOk &= zB == unchecked((long)0xffffffffffffffff);

            y = 0;
            x = int.MinValue;
            zA = ZOrderUtils.zfromEN(x, y, 1);
            zB = ZOrderUtils.zfromEN(x + sidelength, y + sidelength, 1);

            _IsOk &= zA == 0;
            _IsOk &= zB == unchecked((long)0x3fffffffffffffff);

            y = 0;
            x = 0;
            zA = ZOrderUtils.zfromEN(x, y, 1);
            zB = ZOrderUtils.zfromEN(x + sidelength, y + sidelength, 1);

            _IsOk &= zA == unchecked((long)0x4000000000000000);
            _IsOk &= zB == unchecked((long)0x7fffffffffffffff);

            return _IsOk;
        }

        /// <summary>
        /// Starts from a single point at depth 0, so the value read afterwards is what transformz
        /// produced from that zero. The point count is checked again, so the transform must neither
        /// add nor drop points.
        /// </summary>
        public static bool transformz()
        {
            List<EVector3D> pnts = new List<EVector3D>();
            pnts.Add(new EVector3D(0, 0, 0));

            var ndb = DbTestHelper.createNewDb("000", 100);
            DbTestHelper.addFileToDb("File1", pnts, ndb);
            // Maps are built with both arguments null before any read; every test here that uses
            // createNewDb starts this way.
            ndb.createMapsFromPoints(null, null);


            bool _IsOk = true;
            int expected = 1;
            // getPointsInEntireDtm returns all stored points, so Count 1 confirms that the single
            // point was indexed.
            var beams = ndb.getPointsInEntireDtm();
            _IsOk &= (beams.Count == expected) && (beams[0].Z == 0);

            NaviModelBaseDBTools.transformz(ndb, 82, 1, null);

            beams = ndb.getPointsInEntireDtm();
            _IsOk &= (beams.Count == expected) && (beams[0].depth_cm == 82);

            return _IsOk;
        }

        /// <summary>
        /// Checks that points can be marked deleted after indexing and that a rebuild drops them
        /// from the depth map. Two points share position (0,0) with Z 5 and 7, so the depth cell
        /// first holds 600, midway between 500 and 700 centimetres. After the point whose depth_cm
        /// is 500 is flagged and the maps are rebuilt with the same commitMapData, the cell must
        /// hold 700.
        /// </summary>
        public static bool modifyPoints()
        {
            List<EVector3D> pnts = new List<EVector3D>();
            pnts.Add(new EVector3D(0, 0, 5));
            pnts.Add(new EVector3D(0, 0, 7));

            var ndb = DbTestHelper.createNewDb("000", 100);
            DbTestHelper.addFileToDb("File1", pnts, ndb);
            ndb.createMapsFromPoints(null, null);


            // depth.map is looked up by name like a file, and its id selects which map loadMap
            // reads.
            int id = ndb.getFileID("depth.map");

            // Level 32 tiles are the finest used here; each level-31 tile covers 2 × 2 of them, as
            // DeleteOverlappingFile2_UpdateBoxes_CheckSanity shows.
            DTMTileInfo ti = new DTMTileInfo { mapID = id, tX = 0, tY = 0, level = 32 };

            var t = ndb.loadMap(ti);
            // Index 0 is the first cell of the tile, where both points land.
            if (t[0] != 500 + 100)
                return false;


            // One commitMapData is passed to every modifyPoints call and then to
            // createMapsFromPoints, which ties the edits to the rebuild.
            commitMapData cmd = new commitMapData(ndb);
            // Maintenant je modifie les points à posteriori. Une idée.
            foreach (var pntslist in ndb.pointDB.iteratePoints(null))
            {
                foreach (var p in pntslist)
                {
                    if (p.depth_cm == 500)
                    {
                        // Points are flagged rather than taken out of the list, and the whole list
                        // is handed back to modifyPoints.
                        p.deleted = true;
                    }
                }

                ndb.modifyPoints(pntslist, cmd);
            }
            ndb.createMapsFromPoints(null, cmd);

            t = ndb.loadMap(ti);
            // 700 is the remaining point's Z of 7, in centimetres.
            if (t[0] != 700)
                return false;

            return true;
        }

        /// <summary>
        /// Checks point lookup by tile and by box on four points at the corners of a 64 × 64
        /// square. Box corners are written as coordinate × 100, so 64 * 100 lands on the points at
        /// 64. The counts show what the trailing flag of iteratePointsInBox changes. With the
        /// default overload, a box from 0 to 6400 returns all four points. Passing false returns
        /// one, leaving out the three that lie on the box's upper x or y bound.
        /// </summary>
        public static bool pointsinbox()
        {
            bool _IsOk = true;

            List<EVector3D> pnts = new List<EVector3D>();
            pnts.Add(new EVector3D(0, 0, 0));
            pnts.Add(new EVector3D(64, 0, 0));
            pnts.Add(new EVector3D(64, 64, 0));
            pnts.Add(new EVector3D(0, 64, 0));

            var ndb = DbTestHelper.createNewDb("000", 100);
            DbTestHelper.addFileToDb("File1", pnts, ndb);
            ndb.createMapsFromPoints(null, null);

            int expectedPoints = 0;

            expectedPoints = 0;
            // Tile (0,0) holds only the point at the origin. The others sit at 64, which falls in
            // neighbouring tiles, just as x = 64 is tile 1 in deletefile.
            var iterator = ndb.iteratePointsInTile(0, 0);
            foreach (var p in iterator) { expectedPoints++; }
            _IsOk &= expectedPoints == 1; // including slop

            // now we search for the entire map
            expectedPoints = 0;
            EBoundingBox searchBox = new EBoundingBox();
            searchBox.Add(0, 0, 0);
            searchBox.Add(64 * 100, 64 * 100, 0);
            foreach (var list in ndb.pointDB.iteratePointsInBox(searchBox, null))
            {
                expectedPoints += list.Count;
            }
            _IsOk &= expectedPoints == 4; // including slop


            expectedPoints = 0;
            searchBox = new EBoundingBox();
            searchBox.Add(0, 0, 0);
            searchBox.Add(64 * 100, 64 * 100, 0);
            foreach (var list in ndb.pointDB.iteratePointsInBox(searchBox, null, false))
            {
                expectedPoints += list.Count;
            }
            _IsOk &= expectedPoints == 1; // including slop

            expectedPoints = 0;
            searchBox = new EBoundingBox();
            // A box from 5900 to 6500 encloses only the point at (64,64), so the default overload
            // counts 1.
            searchBox.Add(5900, 5900, 0);
            searchBox.Add(64 * 100 +100, 64 * 100 + 100, 0);
            foreach (var list in ndb.pointDB.iteratePointsInBox(searchBox, null))
            {
                expectedPoints += list.Count;
            }
            _IsOk &= expectedPoints == 1; // including slop




            return _IsOk;
        }

        /// <summary>
        /// Four points at -1 and 0 on each axis straddle the origin, so they fall in four different
        /// tiles at every level from 1 to 32; only level 0 merges them into one map.
        /// getAllMapsAtLevel returns one int[] per map holding x, y and level, which removeFromList
        /// matches against.
        /// </summary>
        public static bool map_layout_with_one_point_in_each_quadrant()
        {
            List<EVector3D> pnts = new List<EVector3D>();
            pnts.Add(new EVector3D(-1, -1, 0));
            pnts.Add(new EVector3D(0, -1, 0));
            pnts.Add(new EVector3D(-1, 0, 0));
            pnts.Add(new EVector3D(0, 0, 0));

            NaviModelBaseDB ndb = DbTestHelper.createdb_from_points(pnts);
            bool _IsOk = true;
            for (int level = 0; level <= 32; level++)
            {
                int maps = level == 0 ? 1 : 4;
                _IsOk &= ndb.getAllMapsAtLevel(level).Count == maps;
            }

            // Each expected level-32 tile is removed once. A missing tile makes removeFromList
            // return false, and the count check after each removal would catch duplicates.
            var list = ndb.getAllMapsAtLevel(32);
            _IsOk &= removeFromList(-1, -1, 32, list);
            _IsOk &= list.Count == 3;

            _IsOk &= removeFromList(0, -1, 32, list);
            _IsOk &= list.Count == 2;

            _IsOk &= removeFromList(-1, 0, 32, list);
            _IsOk &= list.Count == 1;

            _IsOk &= removeFromList(0, 0, 32, list);
            _IsOk &= list.Count == 0;


            return _IsOk;
        }

        /// <summary>
        /// A single point gives one cell in both the count map and the depth map, so getNumCells
        /// returns 1 for each id.
        /// </summary>
        public static bool simple_cell_count()
        {
            List<EVector3D> pnts = new List<EVector3D>();
            pnts.Add(new EVector3D(0, 0, 0));

            NaviModelBaseDB ndb = DbTestHelper.createdb_from_points(pnts);
            var countid = ndb.getFileID("count.map");
            var depthid = ndb.getFileID("depth.map");
            bool _IsOk = true;
            _IsOk &= (ndb.getNumCells(countid) == 1);
            _IsOk &= (ndb.getNumCells(depthid) == 1);

            return _IsOk;
        }

        /// <summary>
        /// The points are 64 apart, so they lie in different tiles (x = 64 is tile 1), and each
        /// adds one cell, giving 2.
        /// </summary>
        public static bool simple_cell_2_count()
        {
            List<EVector3D> pnts = new List<EVector3D>();
            pnts.Add(new EVector3D(0, 0, 0));
            pnts.Add(new EVector3D(64, 0, 0));

            NaviModelBaseDB ndb = DbTestHelper.createdb_from_points(pnts);
            var countid = ndb.getFileID("count.map");
            var depthid = ndb.getFileID("depth.map");
            bool _IsOk = true;
            _IsOk &= (ndb.getNumCells(countid) == 2);
            _IsOk &= (ndb.getNumCells(depthid) == 2);

            return _IsOk;
        }

        /// <summary>
        /// Points at x = -1 and x = 0 sit on either side of the origin, in separate tiles, and
        /// count as 2 cells.
        /// </summary>
        public static bool simple_cell_3_count()
        {
            List<EVector3D> pnts = new List<EVector3D>();
            pnts.Add(new EVector3D(-1, 0, 0));
            pnts.Add(new EVector3D(0, 0, 0));

            NaviModelBaseDB ndb = DbTestHelper.createdb_from_points(pnts);
            var countid = ndb.getFileID("count.map");
            var depthid = ndb.getFileID("depth.map");
            bool _IsOk = true;
            _IsOk &= (ndb.getNumCells(countid) == 2);
            _IsOk &= (ndb.getNumCells(depthid) == 2);

            return _IsOk;
        }

        /// <summary>
        /// One point per quadrant gives 4 cells, matching the four level-32 maps found in
        /// map_layout_with_one_point_in_each_quadrant.
        /// </summary>
        public static bool simple_cell_4_count()
        {
            List<EVector3D> pnts = new List<EVector3D>();
            pnts.Add(new EVector3D(-1, -1, 0));
            pnts.Add(new EVector3D(0, -1, 0));
            pnts.Add(new EVector3D(-1, 0, 0));
            pnts.Add(new EVector3D(0, 0, 0));

            NaviModelBaseDB ndb = DbTestHelper.createdb_from_points(pnts);
            var countid = ndb.getFileID("count.map");
            var depthid = ndb.getFileID("depth.map");
            bool _IsOk = true;
            _IsOk &= (ndb.getNumCells(countid) == 4);
            _IsOk &= (ndb.getNumCells(depthid) == 4);

            return _IsOk;
        }

        /// <summary>
        /// Removes the first entry whose x, y and level match and reports whether one was found;
        /// any later duplicate stays in the list. Each entry must have at least three elements.
        /// </summary>
        private static bool removeFromList(int x, int y, int z, List<int[]> maps)
        {

            for (int i = 0; i < maps.Count; i++)
            {
                var xyz = maps[i];
                if ((xyz[0] == x) && (xyz[1] == y) && (xyz[2] == z))
                {
                    maps.RemoveAt(i);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A single point at x = -1, which is -100 at the ×100 scale used for the box, lies inside
        /// a box from -6400 to 0. Its y of 0 sits on the box's upper bound. The default overload
        /// counts it, and passing false counts nothing, in line with the upper-bound behaviour in
        /// pointsinbox.
        /// </summary>
        public static bool iteratePointsInBox_WithNegativeCoordinates()
        {
            List<EVector3D> pnts = new List<EVector3D>();

            pnts.Add(new EVector3D(-1, 0, 0));
            NaviModelBaseDB ndb = DbTestHelper.createdb_from_points(pnts);

            bool _IsOk = true;
            EBoundingBox box = new EBoundingBox();
            box.Add(-6400, -6400, 0);
            box.Add(0,0,0);

            int expectedCount = 0;

            foreach (var l in ndb.pointDB.iteratePointsInBox(box, null, false))
            {
                expectedCount += l.Count;
            }

            _IsOk &= (expectedCount == 0);

            expectedCount = 0;
            foreach (var l in ndb.pointDB.iteratePointsInBox(box, null))
            {
                expectedCount += l.Count;
            }

            _IsOk &= (expectedCount == 1);

            return _IsOk;
        }


        /// <summary>
        /// The box is 6400 wide and 25600 tall, and the point at (64,256) lies exactly on its upper
        /// corner. The default overload returns both points; the false overload returns only the
        /// origin.
        /// </summary>
        public static bool iteratePointsInBox_HighBox()
        {
            List<EVector3D> pnts = new List<EVector3D>();
            pnts.Add(new EVector3D(0, 0, 0));
            pnts.Add(new EVector3D(64, 256, 0));
            NaviModelBaseDB ndb = DbTestHelper.createdb_from_points(pnts);

            bool _IsOk = true;
            EBoundingBox box = new EBoundingBox();
            box.Add(0, 0, 0);
            box.Add(6400, 256 * 100,0);

            int expectedCount = 0;

            foreach (var l in ndb.pointDB.iteratePointsInBox(box, null, false))
            {
                expectedCount += l.Count;
            }

            _IsOk &= (expectedCount == 1);

            expectedCount = 0;
            foreach (var l in ndb.pointDB.iteratePointsInBox(box, null))
            {
                expectedCount += l.Count;
            }

            _IsOk &= (expectedCount == 2);


            return _IsOk;
        }


        /// <summary>
        /// Two files in separate tiles; F2 is deleted, and the database must pass sanityCheck
        /// before and after. InvalidateMaps runs with the file ids while F2's points are still in
        /// pointDB. Then removeBeamFiles drops them, and createMapsFromPoints rebuilds with the
        /// same commitMapData. Every deletion test here follows this sequence.
        /// </summary>
        public static bool DeleteFile_UpdateBoxes_CheckSanity()
        {
            bool _IsOk = true;

            List<EVector3D> pa = new List<EVector3D>();
            List<EVector3D> pB = new List<EVector3D>();

            pa.Add(new EVector3D(0, 0, 2));
            pB.Add(new EVector3D(256, 256, 3));

            var ndb = DbTestHelper.createNewDb("deletefile", 100);
            DbTestHelper.addFileToDb("F1", pa, ndb);
            DbTestHelper.addFileToDb("F2", pB, ndb);
            ndb.createMapsFromPoints(null, null);

            string _message;
            // Only the returned flag is used; the message is discarded.
            _IsOk &= NaviModelBaseDBDiagnostics.sanityCheck(ndb, out _message);

            var fidb = ndb.getFileID("F2");
            commitMapData cmd = new commitMapData(ndb);
            var idsToDelete = new int[] { fidb };
            ndb.InvalidateMaps(null, cmd, idsToDelete);

            // update my db
            ndb.pointDB.removeBeamFiles(null, idsToDelete);
            

            // Lets recreate and check sanity
            ndb.createMapsFromPoints(null, cmd);
            _IsOk &= NaviModelBaseDBDiagnostics.sanityCheck(ndb, out _message);


            // Now we are done

            return _IsOk;
        }
        /// <summary>
        /// F1 holds points at x 0 and 64, and F2 at 64 and 128, so the files share tile 1 and the
        /// level-32 tiles are 0, 1 and 2. Deleting F1 must empty tile 0 only. Two level-32 maps
        /// remain, and tile 0 reports no z range in either the count map or the depth map, while
        /// tile 1 keeps F2's data.
        /// </summary>
        public static bool DeleteOverlappingFile_UpdateBoxes_CheckSanity()
        {
            bool _IsOk = true;

            List<EVector3D> ps1 = new List<EVector3D>();
            List<EVector3D> ps2 = new List<EVector3D>();

            // create two overlapping point clouds.
            ps1.Add(new EVector3D(0, 0, 2));
            ps1.Add(new EVector3D(64, 0, 2));
            ps2.Add(new EVector3D(64, 0, 3));
            ps2.Add(new EVector3D(128, 0, 3)); // goes outside of the 64 range



            var ndb = DbTestHelper.createNewDb("deletefile", 100);
            DbTestHelper.addFileToDb("F1", ps1, ndb);
            DbTestHelper.addFileToDb("F2", ps2, ndb);
            ndb.createMapsFromPoints(null, null);

            string _message;
            _IsOk &= NaviModelBaseDBDiagnostics.sanityCheck(ndb, out _message);

            int countid = ndb.getFileID("count.map");
            var level32Maps = ndb.getAllMapsAtLevel(32);
            // One level-32 tile for each distinct x: 0, 64 and 128.
            _IsOk &= level32Maps.Count == 3;

            // also we batch test some zminmax so that we can see that the boxes are not updated
            double zmin, zmax;
            // Before the deletion, tile 0 must report a z range in both maps, so the later false
            // results are caused by the deletion.
            _IsOk &= ndb.getZMinMax(new DTMTileInfo(0, 0, 32, countid), out zmin, out zmax);
            int depthid = ndb.getFileID("depth.map");
            _IsOk &= ndb.getZMinMax(new DTMTileInfo(0, 0, 32, depthid), out zmin, out zmax);




            // we remove F1, which collides with F2 at (64,0)
            // we dont want to remove the whole tile, since it holds F2 data



            commitMapData cmd = new commitMapData(ndb);
            var idsToDelete = new int[] { ndb.getFileID("F1") };
            ndb.InvalidateMaps(null, cmd, idsToDelete);

            // update my db
            ndb.pointDB.removeBeamFiles(null, idsToDelete);


            // Lets recreate and check sanity
            ndb.createMapsFromPoints(null, cmd);
            _IsOk &= NaviModelBaseDBDiagnostics.sanityCheck(ndb, out _message);
            // Tile 0 held only F1's point at (0,0), so its map is gone; tiles 1 and 2 remain.
            _IsOk &= ndb.getAllMapsAtLevel(32).Count == 2;


            // also we batch test some zminmax so that we can see that the boxes are not updated
            _IsOk &= (ndb.getZMinMax(new DTMTileInfo(0, 0, 32, countid), out zmin, out zmax) == false);
            _IsOk &= (ndb.getZMinMax(new DTMTileInfo(0, 0, 32, depthid), out zmin, out zmax) == false);


            // Now we are done

            return _IsOk;
        }
        /// <summary>
        /// Fa covers a 3 × 3 block of tiles and Fb a 4 × 4 block minus its lower-left 2 × 2;
        /// together they fill 16 level-32 tiles. Removing Fa leaves Fb's 12 tiles, and the four
        /// tiles at x and y 0..1 become empty. At level 31 each tile covers 2 × 2 level-32 tiles,
        /// so tile (0,0) there covers exactly the emptied block and must have no z range. Tiles
        /// (1,0), (0,1) and (1,1) still contain Fb points.
        /// </summary>
        public static bool DeleteOverlappingFile2_UpdateBoxes_CheckSanity()
        {
            bool _IsOk = true;

            List<EVector3D> f1 = buildf1();
            List<EVector3D> f2 = buildf2();

            // Guards the builders: 3 × 3 = 9 and 16 − 4 = 12.
            _IsOk &= f1.Count == 9;
            _IsOk &= f2.Count == 12;


            var ndb = DbTestHelper.createNewDb("deletefile", 100);
            DbTestHelper.addFileToDb("Fa", f1, ndb);
            DbTestHelper.addFileToDb("Fb", f2, ndb);
            ndb.createMapsFromPoints(null, null);

            string _message;
            _IsOk &= NaviModelBaseDBDiagnostics.sanityCheck(ndb, out _message);

            int countid = ndb.getFileID("count.map");
            int depthid = ndb.getFileID("depth.map");
            var level32Maps = ndb.getAllMapsAtLevel(32);
            // Tiles 0..3 on both axes: Fa fills 0..2, and Fb adds the rest.
            _IsOk &= level32Maps.Count == 16;


            int idA = ndb.getFileID("Fa");
            commitMapData cmd = new commitMapData(ndb);
            var idsToDelete = new int[] { idA };
            ndb.InvalidateMaps(null, cmd, idsToDelete);

            // update my db
            ndb.pointDB.removeBeamFiles(null, idsToDelete);


            // Lets recreate and check sanity
            ndb.createMapsFromPoints(null, cmd);
            _IsOk &= NaviModelBaseDBDiagnostics.sanityCheck(ndb, out _message);
            _IsOk &= ndb.getAllMapsAtLevel(32).Count == 12;


            // also we batch test some zminmax so that we can see that the boxes are not updated
            double zmin, zmax;
            DTMTileInfo info = new DTMTileInfo { mapID = depthid, level = 32, tX = 0, tY = 0 };
            _IsOk &= (ndb.getZMinMax(info, out zmin, out zmax) == false);

            info.tX = 1; info.tY = 0;
            _IsOk &= (ndb.getZMinMax(info, out zmin, out zmax) == false);
            info.tX = 0; info.tY = 1;
            _IsOk &= (ndb.getZMinMax(info, out zmin, out zmax) == false);
            info.tX = 1; info.tY = 1;
            _IsOk &= (ndb.getZMinMax(info, out zmin, out zmax) == false);

            info.tX = 0; info.tY = 0; info.level = 31;
            _IsOk &= (ndb.getZMinMax(info, out zmin, out zmax) == false);
            info.tX = 1; info.tY = 0;
            _IsOk &= (ndb.getZMinMax(info, out zmin, out zmax) == true);
            info.tX = 0; info.tY = 1;
            _IsOk &= (ndb.getZMinMax(info, out zmin, out zmax) == true);
            info.tX = 1; info.tY = 1;
            _IsOk &= (ndb.getZMinMax(info, out zmin, out zmax) == true);
            // Now we are done

            return _IsOk;
        }

        /// <summary>
        /// Places points at multiples of 64 on a 4 × 4 grid, one per level-32 tile with x and y in
        /// 0..3, all at Z 0, and skips the tiles where both x and y are below 2.
        /// </summary>
        private static List<EVector3D> buildf2()
        {
            List<EVector3D> pnts = new List<EVector3D>();
            for (int y = 0; y < 4; y++)
                for (int x = 0; x < 4; x++)
                {
                    if (x < 2 && y < 2)
                        // we skip the points that would be overlapping
                        continue;
                    int xa = x * 64;
                    int ya = y * 64;
                    pnts.Add(new EVector3D(xa, ya, 0));
                }

            return pnts;
        }

        /// <summary>
        /// Places points at multiples of 64 on a 3 × 3 grid, one per level-32 tile 0..2 on each
        /// axis, all at Z 0.
        /// </summary>
        private static List<EVector3D> buildf1()
        {
            List<EVector3D> pnts = new List<EVector3D>();
            for (int y = 0; y < 3; y++)
                for (int x = 0; x < 3; x++)
                {
                    int xa = x * 64;
                    int ya = y * 64;
                    pnts.Add(new EVector3D(xa, ya, 0));
                }

            return pnts;
        }


        /// <summary>
        /// Sixteen points, one per level-32 tile on a 4 × 4 grid, get Z 0 to 15 in row order, so
        /// tile (x, y) has min and max 100·(4y + x). F2 takes the upper 2 × 2 quadrant (x and y ≥
        /// 2), and F1 takes the other twelve. Each level-31 tile merges a 2 × 2 block; (1,1), for
        /// example, covers Z 10, 11, 14 and 15, giving 1000..1500. From level 30 down to 0, tile
        /// (0,0) spans everything, 0..1500. After F2 is removed, its tiles and level-31 (1,1)
        /// report no range, and the upper levels end at 1300.
        /// </summary>
        public static bool DeleteFile_WhenCalculatingBoxes_CheckSanity()
        {
            List<EVector3D> pnts1 = new List<EVector3D>();
            List<EVector3D> pnts2 = new List<EVector3D>();
            int z = 0;
            for(int y=0;y<4;y++)
                for (int x = 0; x < 4; x++)
                {
                    // z++ numbers the points in loop order, from 0 at (0,0) up to 15 at (192,192).
                    // The depth ranges below are these numbers × 100.
                    EVector3D p = new EVector3D(x * 64, y * 64, z++);
                    // separate quadtree in four domains like this:
                    // 0 1 | 2 3
                    // 4 5 | 6 7
                    // -----------
                    // 8 9 | 10 11
                    // 1213|14 15
                    if (x >= 2 && y >= 2)
                        pnts2.Add(p);
                    else
                        pnts1.Add(p);
                }

            
            var ndb = DbTestHelper.createNewDb("deletefile", 100);
            DbTestHelper.addFileToDb("F1", pnts1, ndb);
            DbTestHelper.addFileToDb("F2", pnts2, ndb);
            ndb.createMapsFromPoints(null, null);

            int depthid = ndb.getFileID("depth.map");

            bool _IsOk = true;
            _IsOk &= checkbox(ndb, 0, 0, 32, depthid, 0, 0);
            _IsOk &= checkbox(ndb, 1, 0, 32, depthid, 100, 100);
            _IsOk &= checkbox(ndb, 2, 0, 32, depthid, 200, 200);
            _IsOk &= checkbox(ndb, 3, 0, 32, depthid, 300, 300);
            
            _IsOk &= checkbox(ndb, 0, 1, 32, depthid, 400, 400);
            _IsOk &= checkbox(ndb, 1, 1, 32, depthid, 500, 500);
            _IsOk &= checkbox(ndb, 2, 1, 32, depthid, 600, 600);
            _IsOk &= checkbox(ndb, 3, 1, 32, depthid, 700, 700);

            _IsOk &= checkbox(ndb, 0, 2, 32, depthid, 800, 800);
            _IsOk &= checkbox(ndb, 1, 2, 32, depthid, 900, 900);
            _IsOk &= checkbox(ndb, 2, 2, 32, depthid, 1000, 1000);
            _IsOk &= checkbox(ndb, 3, 2, 32, depthid, 1100, 1100);

            _IsOk &= checkbox(ndb, 0, 3, 32, depthid, 1200, 1200);
            _IsOk &= checkbox(ndb, 1, 3, 32, depthid, 1300, 1300);
            _IsOk &= checkbox(ndb, 2, 3, 32, depthid, 1400, 1400);
            _IsOk &= checkbox(ndb, 3, 3, 32, depthid, 1500, 1500);

            _IsOk &= checkbox(ndb, 0, 0, 31, depthid, 0, 500);
            _IsOk &= checkbox(ndb, 1, 0, 31, depthid, 200, 700);
            _IsOk &= checkbox(ndb, 0, 1, 31, depthid, 800, 1300);
            _IsOk &= checkbox(ndb, 1, 1, 31, depthid, 1000, 1500);

            _IsOk &= checkbox(ndb, 0, 0, 30, depthid, 0, 1500);
            _IsOk &= checkbox(ndb, 0, 0, 29, depthid, 0, 1500);
            _IsOk &= checkbox(ndb, 0, 0, 28, depthid, 0, 1500);
            _IsOk &= checkbox(ndb, 0, 0, 27, depthid, 0, 1500);
            _IsOk &= checkbox(ndb, 0, 0, 26, depthid, 0, 1500);
            _IsOk &= checkbox(ndb, 0, 0, 25, depthid, 0, 1500);
            _IsOk &= checkbox(ndb, 0, 0, 24, depthid, 0, 1500);
            _IsOk &= checkbox(ndb, 0, 0, 23, depthid, 0, 1500);
            _IsOk &= checkbox(ndb, 0, 0, 22, depthid, 0, 1500);
            _IsOk &= checkbox(ndb, 0, 0, 21, depthid, 0, 1500);
            _IsOk &= checkbox(ndb, 0, 0, 20, depthid, 0, 1500);
            _IsOk &= checkbox(ndb, 0, 0, 19, depthid, 0, 1500);
            _IsOk &= checkbox(ndb, 0, 0, 18, depthid, 0, 1500);
            _IsOk &= checkbox(ndb, 0, 0, 17, depthid, 0, 1500);
            _IsOk &= checkbox(ndb, 0, 0, 16, depthid, 0, 1500);
            _IsOk &= checkbox(ndb, 0, 0, 15, depthid, 0, 1500);
            _IsOk &= checkbox(ndb, 0, 0, 14, depthid, 0, 1500);
            _IsOk &= checkbox(ndb, 0, 0, 13, depthid, 0, 1500);
            _IsOk &= checkbox(ndb, 0, 0, 12, depthid, 0, 1500);
            _IsOk &= checkbox(ndb, 0, 0, 11, depthid, 0, 1500);
            _IsOk &= checkbox(ndb, 0, 0, 10, depthid, 0, 1500);
            _IsOk &= checkbox(ndb, 0, 0,  9, depthid, 0, 1500);
            _IsOk &= checkbox(ndb, 0, 0,  8, depthid, 0, 1500);
            _IsOk &= checkbox(ndb, 0, 0,  7, depthid, 0, 1500);
            _IsOk &= checkbox(ndb, 0, 0,  6, depthid, 0, 1500);
            _IsOk &= checkbox(ndb, 0, 0,  5, depthid, 0, 1500);
            _IsOk &= checkbox(ndb, 0, 0,  4, depthid, 0, 1500);
            _IsOk &= checkbox(ndb, 0, 0,  3, depthid, 0, 1500);
            _IsOk &= checkbox(ndb, 0, 0,  2, depthid, 0, 1500);
            _IsOk &= checkbox(ndb, 0, 0,  1, depthid, 0, 1500);
            _IsOk &= checkbox(ndb, 0, 0,  0, depthid, 0, 1500);

            // zmin and zmax are read from tile (3,3). Moving info to (1,0) afterwards affects only
            // the loadMap check, so the comparisons with 1500 still refer to tile (3,3).
            DTMTileInfo info = new DTMTileInfo { tX = 3, tY = 3, level = 32, mapID = depthid };
            double zmin;
            double zmax;
            _IsOk &= ndb.getZMinMax(info, out zmin, out zmax);
            info.tX = 1; info.tY = 0;
            _IsOk &= ndb.loadMap(info) != null;
            _IsOk &= (zmin == 1500);
            _IsOk &= (zmax == 1500);

            string message;
            _IsOk &= NaviModelBaseDBDiagnostics.sanityCheck(ndb, out message);

            // now we remove F2 and verify what changed
            int f2 = ndb.getFileID("F2");
            var cmd = new commitMapData(ndb);
            var toremove = new int[] { f2 };
            ndb.InvalidateMaps(null, cmd, toremove);
            ndb.pointDB.removeBeamFiles(null, toremove);
            ndb.createMapsFromPoints(null, cmd);

            _IsOk &= NaviModelBaseDBDiagnostics.sanityCheck(ndb, out message);



            _IsOk &= checkbox(ndb, 0, 0, 32, depthid, 0, 0);
            _IsOk &= checkbox(ndb, 1, 0, 32, depthid, 100, 100);
            _IsOk &= checkbox(ndb, 2, 0, 32, depthid, 200, 200);
            _IsOk &= checkbox(ndb, 3, 0, 32, depthid, 300, 300);

            _IsOk &= checkbox(ndb, 0, 1, 32, depthid, 400, 400);
            _IsOk &= checkbox(ndb, 1, 1, 32, depthid, 500, 500);
            _IsOk &= checkbox(ndb, 2, 1, 32, depthid, 600, 600);
            _IsOk &= checkbox(ndb, 3, 1, 32, depthid, 700, 700);

            _IsOk &= checkbox(ndb, 0, 2, 32, depthid, 800, 800);
            _IsOk &= checkbox(ndb, 1, 2, 32, depthid, 900, 900);
            _IsOk &= checkbox(ndb, 2, 2, 32, depthid, false);
            _IsOk &= checkbox(ndb, 3, 2, 32, depthid, false);

            _IsOk &= checkbox(ndb, 0, 3, 32, depthid, 1200, 1200);
            _IsOk &= checkbox(ndb, 1, 3, 32, depthid, 1300, 1300);
            _IsOk &= checkbox(ndb, 2, 3, 32, depthid, false);
            _IsOk &= checkbox(ndb, 3, 3, 32, depthid, false);

            _IsOk &= checkbox(ndb, 0, 0, 31, depthid, 0, 500);
            _IsOk &= checkbox(ndb, 1, 0, 31, depthid, 200, 700);
            _IsOk &= checkbox(ndb, 0, 1, 31, depthid, 800, 1300);
            // Level-31 tile (1,1) covered only F2's quadrant, so it has no z range now.
            _IsOk &= checkbox(ndb, 1, 1, 31, depthid, false);

            // The highest depth left is 1300, from the point with Z 13 at tile (1,3), so every
            // coarser level now ends there.
            _IsOk &= checkbox(ndb, 0, 0, 30, depthid, 0, 1300);
            _IsOk &= checkbox(ndb, 0, 0, 29, depthid, 0, 1300);
            _IsOk &= checkbox(ndb, 0, 0, 28, depthid, 0, 1300);
            _IsOk &= checkbox(ndb, 0, 0, 27, depthid, 0, 1300);
            _IsOk &= checkbox(ndb, 0, 0, 26, depthid, 0, 1300);
            _IsOk &= checkbox(ndb, 0, 0, 25, depthid, 0, 1300);
            _IsOk &= checkbox(ndb, 0, 0, 24, depthid, 0, 1300);
            _IsOk &= checkbox(ndb, 0, 0, 23, depthid, 0, 1300);
            _IsOk &= checkbox(ndb, 0, 0, 22, depthid, 0, 1300);
            _IsOk &= checkbox(ndb, 0, 0, 21, depthid, 0, 1300);
            _IsOk &= checkbox(ndb, 0, 0, 20, depthid, 0, 1300);
            _IsOk &= checkbox(ndb, 0, 0, 19, depthid, 0, 1300);
            _IsOk &= checkbox(ndb, 0, 0, 18, depthid, 0, 1300);
            _IsOk &= checkbox(ndb, 0, 0, 17, depthid, 0, 1300);
            _IsOk &= checkbox(ndb, 0, 0, 16, depthid, 0, 1300);
            _IsOk &= checkbox(ndb, 0, 0, 15, depthid, 0, 1300);
            _IsOk &= checkbox(ndb, 0, 0, 14, depthid, 0, 1300);
            _IsOk &= checkbox(ndb, 0, 0, 13, depthid, 0, 1300);
            _IsOk &= checkbox(ndb, 0, 0, 12, depthid, 0, 1300);
            _IsOk &= checkbox(ndb, 0, 0, 11, depthid, 0, 1300);
            _IsOk &= checkbox(ndb, 0, 0, 10, depthid, 0, 1300);
            _IsOk &= checkbox(ndb, 0, 0, 9, depthid, 0, 1300);
            _IsOk &= checkbox(ndb, 0, 0, 8, depthid, 0, 1300);
            _IsOk &= checkbox(ndb, 0, 0, 7, depthid, 0, 1300);
            _IsOk &= checkbox(ndb, 0, 0, 6, depthid, 0, 1300);
            _IsOk &= checkbox(ndb, 0, 0, 5, depthid, 0, 1300);
            _IsOk &= checkbox(ndb, 0, 0, 4, depthid, 0, 1300);
            _IsOk &= checkbox(ndb, 0, 0, 3, depthid, 0, 1300);
            _IsOk &= checkbox(ndb, 0, 0, 2, depthid, 0, 1300);
            _IsOk &= checkbox(ndb, 0, 0, 1, depthid, 0, 1300);
            _IsOk &= checkbox(ndb, 0, 0, 0, depthid, 0, 1300);

            return _IsOk;
        }

        /// <summary>
        /// Succeeds only if the tile has a z range whose min and max equal the given ints exactly,
        /// compared against the double results.
        /// </summary>
        private static bool checkbox(NaviModelBaseDB db, int tx, int ty, int tz, int mapid, int zmin, int zmax)
        {
            bool _IsOk = true;
            var ti = new DTMTileInfo { tX = tx, tY = ty, level = tz, mapID = mapid };
            double _zmin, _zmax;
            return _IsOk && db.getZMinMax(ti, out _zmin, out _zmax) && _zmin == zmin && _zmax == zmax;
        }

        /// <summary>
        /// Returns true when whether the tile has a z range matches exists, so exists = false
        /// asserts that the tile is empty.
        /// </summary>
        private static bool checkbox(NaviModelBaseDB db, int tx, int ty, int tz, int mapid, bool exists)
        {
            bool _IsOk = true;
            var ti = new DTMTileInfo { tX = tx, tY = ty, level = tz, mapID = mapid };
            double _zmin, _zmax;
            return (_IsOk && db.getZMinMax(ti, out _zmin, out _zmax)) == exists;
        }


        /// <summary>
        /// The smallest sanity case: one file with one point at Z 311, built and then checked by
        /// sanityCheck.
        /// </summary>
        public static bool boxtest()
        {
            bool _IsOk = true;

            List<EVector3D> p1 = new List<EVector3D>();

            p1.Add(new EVector3D(0, 0, 311));



            var ndb = DbTestHelper.createNewDb("boxtest", 100);
            DbTestHelper.addFileToDb("F1", p1, ndb);
            ndb.createMapsFromPoints(null, null);

            string _message;
            _IsOk &= NaviModelBaseDBDiagnostics.sanityCheck(ndb, out _message);

            return _IsOk;
        }


        /// <summary>
        /// F1 puts Z 5.61 at (0,0), and F2 puts Z 5.59 at (64,0), so tile (1,0) holds only F2's
        /// point and reads 559, the depth in hundredths, for both min and max. After F2 is deleted,
        /// that tile must have no z range and loadMap must return null for it, while the database
        /// still passes sanityCheck.
        /// </summary>
        public static bool deletefile()
        {
            List<EVector3D> pa = new List<EVector3D>();
            List<EVector3D> pB = new List<EVector3D>();

            pa.Add(new EVector3D(0, 0, 5.61));
            pB.Add(new EVector3D(64, 0, 5.59));

            var ndb = DbTestHelper.createNewDb("deletefile", 100);
            DbTestHelper.addFileToDb("F1", pa, ndb);
            DbTestHelper.addFileToDb("F2", pB, ndb);
            ndb.createMapsFromPoints(null, null);

            string _message;
            bool _IsOk = true;

            double zmin, zmax;
            var depthmap = ndb.getFileID("depth.map");

            DTMTileInfo info = new DTMTileInfo { tX = 1, tY = 0, level = 32, mapID = depthmap };
            _IsOk &= ndb.getZMinMax(info, out zmin, out zmax);
            _IsOk &= ndb.loadMap(info) != null;

            _IsOk &= zmin == 559;
            _IsOk &= zmax == 559;

            _IsOk &= NaviModelBaseDBDiagnostics.sanityCheck(ndb, out _message);

            var fidb = ndb.getFileID("F2");
            commitMapData cmd = new commitMapData(ndb);
            var idsToDelete = new int[] { fidb };
            ndb.InvalidateMaps(null, cmd, idsToDelete);

           
            ndb.pointDB.removeBeamFiles(null, idsToDelete);

            // Lets recreate and check sanity
            ndb.createMapsFromPoints(null, cmd);

            // zmin and zmax are no longer valid
            _IsOk &= !ndb.getZMinMax(info, out zmin, out zmax);
            _IsOk &= ndb.loadMap(info) == null;

            _IsOk &= NaviModelBaseDBDiagnostics.sanityCheck(ndb, out _message);

            return _IsOk;
        }

        /// <summary>
        /// Returns a new list of the five values 2, 8, 5, 4 and 6 on each call, so a caller may
        /// change it without affecting other callers.
        /// </summary>
        static List<double> getNiceStatisticalValues()
        {
            return new List<double>(new double[] { 2, 8, 5, 4, 6 });
        }

        /// <summary>
        /// Counts the cells that differ from int.MinValue, the value this helper treats as an empty
        /// cell. Example: {int.MinValue, 600, 700} gives 2.
        /// </summary>
        static int numActiveCells(int[] map)
        {
            int numCellsInCount = 0;
            for (int i = 0; i < map.Length; i++)
                if (map[i] != int.MinValue) numCellsInCount++;
            return numCellsInCount;
        }

        /// <summary>
        /// Pins calculateQuadLevel's outputs for a row of first arguments, with the second fixed at
        /// 10. Inputs 0, 8, 9 and 10 give (32, 10); 11, 12, 18 and 19 give (31, 20); 21 and 22 give
        /// (30, 40). Each step down in the first output doubles the second.
        /// </summary>
        public static bool calculateQuadLevel()
        {
            // Small test of the new algorithm 
            // for detecting tile level and coordinates
            bool _IsOk = true;
            int qx, qy;

            // tile 0,10 does not exists
            // tile 8,10 does not exists
            // tile 9,10 does     exists
            // tile 10,10 does    exists

            // tile 0/1,0/1 becomes qtile 32,(0/10)
            NaviModelBaseDB.calculateQuadLevel(0, 10, out qx, out qy);
            _IsOk &= qx == 32 && qy == 10;
            NaviModelBaseDB.calculateQuadLevel(8, 10, out qx, out qy);
            _IsOk &= qx == 32 && qy == 10;

            // tile 9/10,10 becomes qtile 32,(10/20)
            NaviModelBaseDB.calculateQuadLevel(9, 10, out qx, out qy);
            _IsOk &= qx == 32 && qy == 10;
            NaviModelBaseDB.calculateQuadLevel(10, 10, out qx, out qy);
            _IsOk &= qx == 32 && qy == 10;

            // so then,
            // tile 11/12,10 becomes qtile 31,(20/30) and tile 18/19,10 becomes qtile 31,(20/30)
            // again due to the non existence of 10,10
            NaviModelBaseDB.calculateQuadLevel(11, 10, out qx, out qy);
            _IsOk &= qx == 31 && qy == 20;
            NaviModelBaseDB.calculateQuadLevel(12, 10, out qx, out qy);
            _IsOk &= qx == 31 && qy == 20;
            NaviModelBaseDB.calculateQuadLevel(18, 10, out qx, out qy);
            _IsOk &= qx == 31 && qy == 20;
            NaviModelBaseDB.calculateQuadLevel(19, 10, out qx, out qy);
            _IsOk &= qx == 31 && qy == 20;


            // and finally tile 20/21,10 becomes qtile 30,(40/50) and tile 21/22,10 becomes qtile 30,(40/50)
            NaviModelBaseDB.calculateQuadLevel(21, 10, out qx, out qy);
            _IsOk &= qx == 30 && qy == 40;
            NaviModelBaseDB.calculateQuadLevel(22, 10, out qx, out qy);
            _IsOk &= qx == 30 && qy == 40;



            return _IsOk;
        }

        /// <summary>
        /// Registers min.map, max.map and G.map before the build, and sets G.map's surface info to
        /// the equation &lt;max.map&gt;-&lt;min.map&gt;. Two points at (0,0) with Z 5 and 7 give
        /// min 500 and max 700 in cell 0. The equation layer must then hold 700 − 500 = 200, which
        /// shows that createMapsFromPoints fills equation surfaces too.
        /// </summary>
        public static bool createMapsFromPoints_will_update_equation_surfaces()
        {
            List<EVector3D> pnts = new List<EVector3D>();
            LocalGeometry.Add(pnts, 0, 0, 5);
            LocalGeometry.Add(pnts, 0, 0, 7);

            var ndb = DbTestHelper.createNewDb("aa", 100);
            DbTestHelper.addFileToDb("F1", pnts, ndb);
            // Called with true before createMapsFromPoints; the lookups without true after the
            // build rely on these ids.
            ndb.getFileID("min.map", true);
            ndb.getFileID("max.map", true);
            ndb.getFileID("G.map", true);
            ndb.setSurfaceInfo("G.map", "Equation=<max.map>-<min.map>");

            ndb.createMapsFromPoints(null, null);

            var iMin = ndb.getFileID("min.map");
            var iMax = ndb.getFileID("max.map");
            var iG = ndb.getFileID("G.map");

            var min = ndb.loadMap(iMin, 0, 0, 32);
            var max = ndb.loadMap(iMax, 0, 0, 32);
            var _g= ndb.loadMap(iG, 0, 0, 32);

            return
                min[0] == 500
                && max[0] == 700
                && _g[0] == 200;
        }

        /// <summary>
        /// Testing that the backend is capable of producing surface and attribute layers.
        /// </summary>
        public static bool createMapsFromPoints_can_create_attribute_surfaces()
        {


            bool _IsOk = true;
            // The database is reopened from the path the builder returns, after the builder
            // disposed its SQLite connection, so the checks read what was written to the file.
            var ndb = NaviModelDB.open(create_dtm_with_3_attributes_and_3_attribute_layers());

            _IsOk &= all_points_have_the_attributes(ndb);
            _IsOk &= maps_for_attributes_were_created(ndb);


            return _IsOk;
        }

        /// <summary>
        /// Looks up the three attribute maps and checks only cell 0 of tile (0,0) at level 32 in
        /// each one.
        /// </summary>
        private static bool maps_for_attributes_were_created(NaviModelBaseDB db)
        {
            bool _IsOk = true;
            var idA = db.getFileID("A.map", true);
            var idB = db.getFileID("B.map", true);
            var idC = db.getFileID("C.map", true);

            var mapA = db.loadMap(idA, 0, 0, 32);
            var mapB = db.loadMap(idB, 0, 0, 32);
            var mapC = db.loadMap(idC, 0, 0, 32);

            _IsOk &= mapA[0] == 10000 && mapB[0] == 20000 && mapC[0] == 30000;


            return _IsOk;
        }

        /// <summary>
        /// Walks every point list in pointDB and requires five points in total, the number
        /// createPointsWithAttributes writes, each of which must pass pointHasAttributesABC.
        /// </summary>
        private static bool all_points_have_the_attributes(NaviModelBaseDB db)
        {
            int count = 0;
            bool _IsOk = true;
            foreach (var pntslist in db.pointDB.iteratePoints(null))
            {
                foreach (var p in pntslist)
                {
                    count++;
                    _IsOk &= pointHasAttributesABC(p);
                }
            }

            _IsOk &= count == 5;
            return _IsOk;
        }

        /// <summary>
        /// Requires exactly three float attributes in the record header, then checks every
        /// attribute other than X, Y and Z by name. For float attributes, the value must equal the
        /// layer's offset plus the point's X, computed as a float. Example: a point with X 2 must
        /// carry 12, 22 and 32.
        /// </summary>
        private static bool pointHasAttributesABC(DatabaseRecord p)
        {
            bool _IsOk = true;
            _IsOk &= p.Header.NumberOfFloatAttribute == 3;
            
            
            foreach(var attribute in p.AttributesBuffer.Header.Attributes_Excl_XYZ)
            {
                _IsOk &= attribute.name == "a" || attribute.name == "b" || attribute.name == "c";
                if (attribute as EAttributeFloat != null)
                {

                    float value = p.GetFloatValue(attribute);
                    if (attribute.name == "a") _IsOk &= value == (float)(10 + p.X);
                    if (attribute.name == "b") _IsOk &= value == (float)(20 + p.X);
                    if (attribute.name == "c") _IsOk &= value == (float)(30 + p.X);
                }
            }

            return _IsOk;
        }

        /// <summary>
        /// Creates a DTM with three attribute layers, called A, B, and C.
        /// The points have the correct attribute value. Looking at x = (X - xyzslop) / xyzResolution
        /// For the A attribute x + 10, B is x + 20, and C is x + 30. i.e. X = 0  A-value = 10, B-value = 20, ...
        /// </summary>
        /// <returns>The path to the dtm</returns>
        private static string create_dtm_with_3_attributes_and_3_attribute_layers()
        {
            var db = DbTestHelper.createNewDb("M", 100);
            var fid = db.getFileID("File1", true);
            var ai = db.pointDB.GetAttributesInfo(fid);
            
            // Each PushAttribute returns the attribute handle that createPointsWithAttributes uses
            // to write values.
            ai.PushAttribute(new EAttributeFloat("A"), out var attA);
            ai.PushAttribute(new EAttributeFloat("B"), out var attB);
            ai.PushAttribute(new EAttributeFloat("C"), out var attC);

            dbRawPointIndexer_V2 idx = new dbRawPointIndexer_V2(db, fid);
            var points = createPointsWithAttributes(ai, attA, attB, attC);
            idx.addPoints(points);
            // done() is called once, after all points are added and before the maps are built.
            idx.done();

            var idA = db.getFileID("A.map", true);
            var idB = db.getFileID("B.map", true);
            var idC = db.getFileID("C.map", true);

            // The A, B and C maps are registered before this call, so the build has layers to fill
            // from the attributes.
            db.createMapsFromPoints(null, null);

            // FileName is read before disposeSQLite, while the database object is still open; the
            // caller reopens the database from this path.
            var path = db.FileName;
            db.disposeSQLite();

            return path;
        }

        /// <summary>
        /// Builds five records that share one AttributesBuffer sized for five; record i gets A = 10
        /// + i, B = 20 + i and C = 30 + i. pointHasAttributesABC compares these against 10, 20 and
        /// 30 plus the point's X, so the check holds only if each record reads back with X equal to
        /// i.
        /// </summary>
        private static List<DatabaseRecord> createPointsWithAttributes(AttributesInfo h, EAttribute attA, EAttribute attB, EAttribute attC)
        {
            int numPoints = 5;
            List<DatabaseRecord> points = new List<DatabaseRecord>(numPoints);

            AttributesBuffer buffer = new AttributesBuffer(numPoints, h);

            for(int i = 0; i<numPoints; i++)
            {
                var record = new DatabaseRecord(i, 0, 0, buffer, i);
                record.SetFloatValue(attA, 10 + i);
                record.SetFloatValue(attB, 20 + i);
                record.SetFloatValue(attC, 30 + i);

                points.Add(record);
            }

            return points;
        }
    }
}
