/*
 * Self-checking scenarios for the gap finder that each return true when every expectation holds.
 * Each one builds a small in-memory terrain database, either from explicit points or from a text
 * grid where '0' marks a point, then calls FindGaps.calculateGaps. It compares cluster counts,
 * total and gap cell counts, and outline shapes against hand-derived numbers. Passing a polygon
 * adds the cells it touches to the area searched. Two scenarios delete points and rebuild the maps
 * through a commitMapData object before searching.
 */
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps.Helpers;
using Alvetro.Common.MGeometry;
using NaviModel.CellClusters;
using System.Collections.Generic;

namespace NaviModel.FindGapsNS
{
    public class FindGapsQuickTest
    {
        /// <summary>
        /// Eight points ring the empty cell (1,1), so the expected result is 9 cells with 1 gap,
        /// and a unit-square outline with corners (1,1) to (2,2) and area 1.
        /// </summary>
        public static bool Simple_3x3HoleInTheMiddle()
        {
            var points = new List<EVector3D>();
            points.Add(new EVector3D(0, 0, 0)); points.Add(new EVector3D(1, 0, 0)); points.Add(new EVector3D(2, 0, 0)); 
            points.Add(new EVector3D(0, 1, 0)); points.Add(new EVector3D(2, 1, 0));
            points.Add(new EVector3D(0, 2, 0)); points.Add(new EVector3D(1, 2, 0)); points.Add(new EVector3D(2, 2, 0));
            // The maps must be built from the points before calculateGaps runs, because the gap
            // search works on those maps and not on the raw point list.
            var db = new MemDB("T", 100); CaltaTec.DbTestHelper.addFileToDb("A", points, db);
            db.createMapsFromPoints(null, null);
            // The fourth argument is a minimum cluster size in cells, as the AtLeast1Cell and
            // AtLeast2Cells scenarios show by changing only this value.
            var gaps = FindGaps.calculateGaps(db, null, "<1", 1, null);
            var success =
                ((gaps.clusters.Count == 1)) && ((gaps.totalNumCells == 3 * 3)) && ((gaps.totalNumGapCells == 1)
                );
            var outeredge = gaps.clusters[0].getOutline_m().outeredge;
            // The outline has five entries for its four listed corners and also passes isLoop, so
            // the expected count is one more than the number of corners.
            var success2 =
                (outeredge.Count == 5) &&
                (outeredge.isLoop()) &&
                (outeredge.contains(1, 1, 0)) &&
                (outeredge.contains(2, 1, 0)) &&
                (outeredge.contains(2, 2, 0)) &&
                (outeredge.contains(1, 2, 0)) &&
                (outeredge.area() == 1);
            return success && success2;
        }

        /// <summary>
        /// This is the same ring shifted by 70 in x, and it expects the same counts, so where the
        /// data sits must not change the result.
        /// </summary>
        public static bool Simple_3x3HoleInTheMiddleOnTile1()
        {
            var points = new List<EVector3D>();
            points.Add(new EVector3D(70, 0, 0)); points.Add(new EVector3D(71, 0, 0)); points.Add(new EVector3D(72, 0, 0)); points.Add(new EVector3D(70, 1, 0)); points.Add(new EVector3D(72, 1, 0));
            points.Add(new EVector3D(70, 2, 0)); points.Add(new EVector3D(71, 2, 0)); points.Add(new EVector3D(72, 2, 0));
            var db = new MemDB("T", 100); CaltaTec.DbTestHelper.addFileToDb("A", points, db);
            db.createMapsFromPoints(null, null);
            var gaps = FindGaps.calculateGaps(db, null, "<1", 1, null);
            var success =
                (gaps.clusters.Count == 1) && (gaps.totalNumCells == 3 * 3) && (gaps.totalNumGapCells == 1)
                ;
            return success;
        }


        public static bool OutlineCheck()
        {
            // The trailing blank row and the leading blanks are not counted: totalNumCells is 20,
            // which is exactly the 5 by 4 block holding the points, with 4 interior gaps.
            var gaps = FindGaps.calculateGaps(CaltaTec.DbTestHelper.createdb(new List<string> { "   00000", "   00  0", "   0  00", "   00000", "        " }), null, "<1", 1, null);
            var success =
                (gaps.clusters.Count == 1) && (gaps.totalNumCells == 8 + 8 + 4) && (gaps.totalNumGapCells == 4)
                ;
            // The four gap cells form a staggered pair of two-cell rows, so the outline needs 10
            // corners plus the closing entry, giving 11 entries and area 4.
            var outeredge = gaps.clusters[0].getOutline_m().outeredge;
            var success2 =
                (outeredge.Count == 11) &&
                (outeredge.isLoop()) &&
                (outeredge.contains(4, 2, 0)) &&
                (outeredge.contains(6, 2, 0)) &&
                (outeredge.contains(5, 3, 0)) &&
                (outeredge.contains(6, 3, 0)) &&
                (outeredge.contains(7, 3, 0)) &&
                (outeredge.contains(5, 4, 0)) &&
                (outeredge.contains(7, 4, 0)) &&
                (outeredge.area() == 4)
                ;
            return success && success2;
        }

        public static bool OutlineCheck_multiple()
        {
            // Two copies of the OutlineCheck shape, offset by 7 columns, must give two separate
            // clusters; clusters[0] is expected to be the left one, with the same coordinates as
            // in OutlineCheck.
            var gaps = FindGaps.calculateGaps(CaltaTec.DbTestHelper.createdb(new List<string> { "   00000  00000", "   00  0  00  0", "   0  00  0  00", "   00000  00000", "               " }), null, "<1", 1, null);
            var success =
                (gaps.clusters.Count == 2) && (gaps.totalNumCells == 4 * 10) && (gaps.totalNumGapCells == 4 + 4)
                ;
            var outeredge = gaps.clusters[0].getOutline_m().outeredge;
            var success2 =
                (outeredge.Count == 11) &&
                (outeredge.isLoop()) &&
                (outeredge.contains(4, 2, 0)) &&
                (outeredge.contains(6, 2, 0)) &&
                (outeredge.contains(5, 3, 0)) &&
                (outeredge.contains(6, 3, 0)) &&
                (outeredge.contains(7, 3, 0)) &&
                (outeredge.contains(5, 4, 0)) &&
                (outeredge.contains(7, 4, 0)) &&
                (outeredge.area() == 4);
            outeredge = gaps.clusters[1].getOutline_m().outeredge;
            var success3 =
                (outeredge.Count == 11) &&
                (outeredge.isLoop()) &&
                (outeredge.area() == 4)
                ;
            return success && success2 && success3;
        }

        /// <summary>
        /// The polygon covers 2 by 2 cells and one holds a point, so 3 gap cells form an L with
        /// area 3; its 8 corners plus the closing entry make 9 entries.
        /// </summary>
        public static bool WithPolygon()
        {
            var db = CaltaTec.DbTestHelper.createdb(new List<string> { " 0", "  " });
            // The arguments are the centre x, centre y, width and height in metres; the
            // bounding-box check in Nested_with_polygon shows the box's coordinates come out in
            // centimetres. Here the box spans 0 to 2 in both axes.
            var polygon = CaltaTec.DbTestHelper.makePolygonBoxAt_cm(1, 1, 2, 2);

            var gaps = FindGaps.calculateGaps(db, polygon, "<1", 1, null);
            var success =
                (gaps.clusters.Count == 1) && (gaps.totalNumCells == 2 * 2) && (gaps.totalNumGapCells == 2 * 2 - 1)
                ;
            // The inner corner (1,1) in the expected outline places the grid's only point in cell
            // (1,1); the first string therefore maps to the upper row.
            var outeredge = gaps.clusters[0].getOutline_m().outeredge;
            var success2 =
                (outeredge.Count == 9) &&
                (outeredge.isLoop()) &&
                (outeredge.contains(0, 0, 0)) &&
                (outeredge.contains(1, 0, 0)) &&
                (outeredge.contains(2, 0, 0)) &&
                (outeredge.contains(2, 1, 0)) &&
                (outeredge.contains(1, 1, 0)) &&
                (outeredge.contains(1, 2, 0)) &&
                (outeredge.contains(0, 2, 0)) &&
                (outeredge.contains(0, 1, 0)) &&
                (outeredge.area() == 3)
                ;
            return success && success2;
        }

        /// <summary>
        /// The gaps in the middle row are one cell at column 1 and two cells at columns 3 to 4.
        /// With a minimum of 1, both gaps count as clusters.
        /// </summary>
        public static bool calculateGaps_AtLeast1Cell()
        {
            var db = CaltaTec.DbTestHelper.createdb(new List<string> { "000000", "0 0  0", "000000" });
            var gaps = FindGaps.calculateGaps(db, null, "<1", 1, null);
            var success =
                (gaps.clusters.Count == 2);
            return success;
        }

        /// <summary>
        /// With a minimum of 2 cells, the one-cell gap is dropped and only the two-cell gap
        /// remains.
        /// </summary>
        public static bool calculateGaps_AtLeast2Cells()
        {
            var db = CaltaTec.DbTestHelper.createdb(new List<string> { "000000", "0 0  0", "000000" });
            var gaps = FindGaps.calculateGaps(db, null, "<1", 2, null);
            var success =
                (gaps.clusters.Count == 1);
            return success;
        }

        public static bool WithPolygonFarAway_ReturnsOneGapRepresentingThatPolygon()
        {
            var db = CaltaTec.DbTestHelper.createdb(new List<string> { "  ", "0 " });
            // A box centred at x 65 and 2 wide spans 64 to 66, which is away from the data. All 4
            // of its cells are gaps, and they form one cluster of area 4.
            var polygon = CaltaTec.DbTestHelper.makePolygonBoxAt_cm(65, 1, 2, 2);

            var gaps = FindGaps.calculateGaps(db, polygon, "<1", 1, null);
            var success =
                (gaps.clusters.Count == 1) && (gaps.totalNumCells == 4) && (gaps.totalNumGapCells == 4)
                ;
            var outeredge = gaps.clusters[0].getOutline_m().outeredge;
            var success2 = outeredge.isLoop() && (outeredge.area() == 4)
                ;
            return success && success2;
        }

        public static bool WithPolygonAsNeighborTile()
        {
            var db = CaltaTec.DbTestHelper.createdb(new List<string> { "  ", "0 " });
            // A box centred at (96,32) and 64 wide spans x 64 to 128 and y 0 to 64. That is 4096
            // cells, none of them with data.
            var polygon = CaltaTec.DbTestHelper.makePolygonBoxAt_cm(96, 32, 64, 64);

            var gaps = FindGaps.calculateGaps(db, polygon, "<1", 1, null);
            var success =
                (gaps.clusters.Count == 1) && (gaps.totalNumCells == 64 * 64) && (gaps.totalNumGapCells == 64 * 64)
                ;
            var outeredge = gaps.clusters[0].getOutline_m().outeredge;
            var success2 = outeredge.isLoop() && (outeredge.area() == 4096)
                ;
            return success && success2;
        }

        public static bool cells_that_touch_boundary_are_included()
        {
            var db = CaltaTec.DbTestHelper.createdb(new List<string> { "   ", " 0 ", "   " });
            // The thin box spans x 0.95 to 2.05 and y 0.95 to 1.05. It only grazes columns 0 and 2
            // and straddles the line y = 1, yet the expected count is 3 by 2 cells, so any cell
            // the polygon touches is included.
            var polygon = CaltaTec.DbTestHelper.makePolygonBoxAt_cm(1.5, 1, 1.1, 0.1);

            var gaps = FindGaps.calculateGaps(db, polygon, "<1", 1, null);
            var success =
                (gaps.clusters.Count == 1) && (gaps.totalNumCells == 3 * 2) && (gaps.totalNumGapCells == 3 * 2 - 1)
                ;
            var outeredge = gaps.clusters[0].getOutline_m().outeredge;
            var success2 =
                (outeredge.Count == 13) &&
                outeredge.isLoop() &&
                (outeredge.area() == 5)
                ;
            return success && success2;
        }

        public static bool boundary_surrounding_the_dtm()
        {
            var db = CaltaTec.DbTestHelper.createdb(new List<string> { " 0", "  " });
            // The box spans 0.05 to 2.95 in both axes and touches 3 by 3 cells; one of them holds
            // the point, leaving 8 gaps.
            var polygon = CaltaTec.DbTestHelper.makePolygonBoxAt_cm(1.5, 1.5, 2.9, 2.9);

            var gaps = FindGaps.calculateGaps(db, polygon, "<1", 1, null);
            var success =
                (gaps.clusters.Count == 1) && (gaps.totalNumCells == 3 * 3) && (gaps.totalNumGapCells == 8)
                ;
            var outeredge = gaps.clusters[0].getOutline_m().outeredge;
            var success2 =
                (outeredge.Count == 13) &&
                outeredge.isLoop();
            return success && success2;
        }

        /// <summary>
        /// The four blank grid corners lie outside the counted cells (3+5+5+5+3 = 21). Only the
        /// four enclosed blanks are gaps, and each forms its own one-cell cluster.
        /// </summary>
        public static bool gaps_on_edge()
        {
            var db = CaltaTec.DbTestHelper.createdb(new List<string> { " 000 ", "0 0 0", "00000", "0 0 0", " 000 " });
            var gaps = FindGaps.calculateGaps(db, null, "<1", 1, null);
            // Single & evaluates every operand, so all four clusters[i] lookups run even when the
            // count check fails.
            var success =
                (gaps.clusters.Count == 4) & (gaps.totalNumCells == 3 + 5 + 5 + 5 + 3) & (gaps.totalNumGapCells == 4) &
                (gaps.clusters[0].getNumCells() == 1) & (gaps.clusters[1].getNumCells() == 1) & (gaps.clusters[2].getNumCells() == 1) & (gaps.clusters[3].getNumCells() == 1) &
                (gaps.clusters[0].getOutline_m().outeredge.area() == 1) & (gaps.clusters[1].getOutline_m().outeredge.area() == 1) & (gaps.clusters[2].getOutline_m().outeredge.area() == 1) & (gaps.clusters[3].getOutline_m().outeredge.area() == 1)
                ;
            return success;
        }

        /// <summary>
        /// The two gap pairs meet only at a corner, between row 1 column 3 and row 2 column 2.
        /// Expecting two clusters of 2 cells means diagonal contact does not join clusters.
        /// </summary>
        public static bool gabs_corner_neighbors()
        {
            var db = CaltaTec.DbTestHelper.createdb(new List<string> { "000000", "000  0", "0  000", "000000" });
            var gaps = FindGaps.calculateGaps(db, null, "<1", 1, null);
            var success =
                (gaps.clusters.Count == 2) & (gaps.totalNumCells == 4 + 6 + 6 + 4 + 4) & (gaps.totalNumGapCells == 4) &
                (gaps.clusters[0].getNumCells() == 2) & (gaps.clusters[1].getNumCells() == 2) &
                (gaps.clusters[0].getOutline_m().outeredge.area() == 2) & (gaps.clusters[1].getOutline_m().outeredge.area() == 2)
                ;
            return success;
        }

        public static bool Nested_1()
        {
            var db = CaltaTec.DbTestHelper.createdb(new List<string> { "000000", "0    0", "0 00 0", "0 00 0", "0    0", "000000" });
            var gaps = FindGaps.calculateGaps(db, null, "<1", 1, null);
            var poly = gaps.clusters[0].getOutline_m();
            // The gap ring around the 2 by 2 island is one cluster of 12 cells. Its polygon has an
            // outer edge of area 16 and one hole whose area is reported as -4, the negative sign
            // showing the opposite winding.
            var success =
                (gaps.clusters.Count == 1) & (gaps.totalNumCells == 36) & (gaps.totalNumGapCells == 12) & (gaps.clusters[0].getNumCells() == 12) &
                (poly.area() == 12) & (poly.holes.Count == 1) & (poly.holes[0].area() == -4)
                ;
            return success;
        }

        /// <summary>
        /// Two separate rings, each around its own island, inside an 8 by 18 grid of 144 cells.
        /// Each ring must give its own cluster with one hole.
        /// </summary>
        public static bool Nested_2()
        {
            var db = CaltaTec.DbTestHelper.createdb(new List<string> { "000000000000000000", "000000000000000000", "00    000000    00", "00 00 000000 00 00",
                "00 00 000000 00 00", "00    000000    00", "000000000000000000", "000000000000000000" });
            var gaps = FindGaps.calculateGaps(db, null, "<1", 1, null);
            var success =
                (gaps.clusters.Count == 2) & (gaps.totalNumCells == 144) & (gaps.totalNumGapCells == 24) & (gaps.clusters[0].getNumCells() == 12) & (gaps.clusters[1].getNumCells() == 12)
                ;
            var poly1 = gaps.clusters[0].getOutline_m();
            var poly2 = gaps.clusters[1].getOutline_m();
            var success2 = (poly1.area() == 12) & (poly1.holes.Count == 1) & (poly1.outeredge.area() == 16) & (poly1.holes[0].area() == -4);
            var success3 = (poly2.area() == 12) & (poly2.holes.Count == 1) & (poly2.outeredge.area() == 16) & (poly2.holes[0].area() == -4);
            return success && success2 && success3;
        }

        public static bool Nested_with_polygon()
        {
            var success = true;
            var list = new List<string> { "       ",
                                 " 00000 ",
                                 " 00  0 ",
                                 " 0  00 ",
                                 " 00000 ",
                                 "       " };
            // The box centred at (3.5,3), 7 by 6, covers the whole text grid. The next check
            // confirms its bounds are 0 to 700 and 0 to 600.
            var polygon = CaltaTec.DbTestHelper.makePolygonBoxAt_cm(3.5, 3, 7, 6);
            success = success & (polygon.getBoundingBox().xmin == 0) & (polygon.getBoundingBox().xmax == 7 * 100) & (polygon.getBoundingBox().ymin == 0) & (polygon.getBoundingBox().ymax == 6 * 100);
            var db = CaltaTec.DbTestHelper.createdb(list);
            var gaps = FindGaps.calculateGaps(db, polygon, "<1", 1, null);
            // Of the 42 polygon cells, the blank frame around the data gives 42 - 20 = 22 gaps and
            // the interior gives 4, totalling 26. The interior gaps join along an edge through
            // column 3.
            success =
                success & (gaps.clusters.Count == 2) & (gaps.totalNumCells == 7 * 6) & (gaps.totalNumGapCells == 8 * 3 + 2) & (gaps.clusters[0].getNumCells() == 7 * 3 + 1) & (gaps.clusters[1].getNumCells() == 2 * 2)
                ;
            var poly1 = gaps.clusters[0].getOutline_m();
            var poly2 = gaps.clusters[1].getOutline_m();
            // The frame cluster's hole is the 5 by 4 data block, so its area is -20, written as
            // -(3*6+2). The interior cluster at 278 has no hole.
            var success2 = (poly1.area() == 7 * 3 + 1) & (poly1.holes.Count == 1) & (poly1.outeredge.area() == 7 * 6) & (poly1.holes[0].area() == -(3 * 6 + 2));
            var success3 = (poly2.area() == 2 * 2) & (poly2.holes.Count == 0) & (poly2.outeredge.area() == 2 * 2);
            return success && success2 && success3;
        }

        public static bool Tile0_totally_included()
        {
            var db = CaltaTec.DbTestHelper.createdb(new List<string> { "0" });
            // A box 64.1 wide centred at 32 spans -0.05 to 64.05, touching cells -1 through 64,
            // which is 66 per axis. The single point cell becomes the cluster's only hole, with
            // area -1.
            var polygon = CaltaTec.DbTestHelper.makePolygonBoxAt_cm(32, 32, 64.1, 64.1);

            var gaps = FindGaps.calculateGaps(db, polygon, "<1", 1, null);
            var success =
                (gaps.clusters.Count == 1) && (gaps.totalNumCells == 66 * 66)
                ;
            var poly = gaps.clusters[0].getOutline_m();
            var success2 = (poly.area() == 66 * 66 - 1) & (poly.holes.Count == 1) & (poly.outeredge.area() == 66 * 66) & (poly.holes[0].area() == -1);
            return success && success2;
        }

        /// <summary>
        /// A single straight column of points encloses nothing. Without a polygon, the expectation
        /// is that no gap cluster is found.
        /// </summary>
        public static bool special_1_vertical_strip()
        {
            List<EVector3D> points = new List<EVector3D>();
            for (int y = 0; y < 64; y++)
            {
                points.Add(new EVector3D(32, y, 0));
            }
            var db = CaltaTec.DbTestHelper.createdb_from_points(points);

            var gaps = FindGaps.calculateGaps(db, null, "<1", 1, null);
            return gaps.clusters.Count == 0;
        }

        /// <summary>
        /// A 2 by 2 block is built and then its point at (0,0) is deleted. The freed corner cell,
        /// on the data's edge, must become a single one-cell gap.
        /// </summary>
        public static bool gaps_at_edge()
        {
            List<EVector3D> data = new List<EVector3D>();
            data.Add(new EVector3D(0, 0, 3)); data.Add(new EVector3D(1, 0, 3));
            data.Add(new EVector3D(0, 1, 3)); data.Add(new EVector3D(1, 1, 3));
            Alvetro.Common.DTM.NaviModelBaseDB tempDb = CaltaTec.DbTestHelper.createNewDb("000", 100);
            CaltaTec.DbTestHelper.addFileToDb("File1", data, tempDb);
            tempDb.createMapsFromPoints(null, null);
            // The commitMapData is created only after the first map build, collects the point
            // changes, and is then handed to the rebuild at 330.
            var commitData = new commitMapData(tempDb);

            foreach (var col in tempDb.pointDB.iteratePoints(null))
            {
                foreach (var row in col)
                {
                    // The point fields are in centimetres, so the origin point is matched by 0 and
                    // 0.
                    if (row.E_cm == 0 & row.N_cm == 0)
                    {
                        row.deleted = true;
                    }
                }
                // The changed points of each column are passed back to the database, and
                // commitData records them for the next map build.
                tempDb.modifyPoints(col, commitData, false, null, true);
            }
            // The maps are rebuilt with the recorded changes; without this step, calculateGaps
            // would still see the deleted point.
            tempDb.createMapsFromPoints(null, commitData);
            var gaps = FindGaps.calculateGaps(tempDb, null, "<1", 1, null);
            var success = (gaps.clusters.Count == 1) & (gaps.clusters[0].getNumCells() == 1);
            return success;
        }

        /// <summary>
        /// Cell (1,1) never receives a point, and the point at (2,1) is deleted later, so the
        /// middle gap mixes a never-filled cell with a removed one.
        /// </summary>
        public static bool gap_in_middle_is_mix_of_empty_and_invalid()
        {
            List<EVector3D> data = new List<EVector3D>();
            data.Add(new EVector3D(0, 0, 3)); data.Add(new EVector3D(1, 0, 3)); data.Add(new EVector3D(2, 0, 3)); data.Add(new EVector3D(3, 0, 3));
            data.Add(new EVector3D(0, 1, 3)); data.Add(new EVector3D(2, 1, 3)); data.Add(new EVector3D(3, 1, 3));
            data.Add(new EVector3D(0, 2, 3)); data.Add(new EVector3D(1, 2, 3)); data.Add(new EVector3D(2, 2, 3)); data.Add(new EVector3D(3, 2, 3));
            Alvetro.Common.DTM.NaviModelBaseDB tempDb = CaltaTec.DbTestHelper.createNewDb("000", 100);
            CaltaTec.DbTestHelper.addFileToDb("File1", data, tempDb);
            tempDb.createMapsFromPoints(null, null);
            var commitData = new commitMapData(tempDb);

            foreach (var col in tempDb.pointDB.iteratePoints(null))
            {
                foreach (var row in col)
                {
                    // 2 * 100 and 1 * 100 are the metre coordinates of point (2,1) in centimetres.
                    if (row.E_cm == 2 * 100 & row.N_cm == 1 * 100)
                    {
                        row.deleted = true;
                    }
                }
                tempDb.modifyPoints(col, commitData, false, null, true);
            }
            tempDb.createMapsFromPoints(null, commitData);
            var gaps = FindGaps.calculateGaps(tempDb, null, "<1", 1, null);
            // The depth map must report 10 cells, which is 12 grid positions minus the two without
            // points. The two gap cells sit side by side and must form one two-cell cluster.
            var success = (tempDb.getNumCells(tempDb.getFileID("depth.map", false)) == 10) & (gaps.clusters.Count == 1) & (gaps.clusters[0].getNumCells() == 4 - 2);
            return success;
        }

    }
}
