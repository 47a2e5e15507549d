/*
 * Self-checking scenarios for survey depth databases, each returning true only if every check
 * passes. Each builds an in-memory database from a character grid with DbTestHelper.createdb, runs
 * one operation on it, loads the result and compares pixel values. The operations are DTM sampling
 * through a transform, hole filling through an interpolated surface, and difference or additive
 * combination of two surfaces. As the expected values show, a digit d becomes a depth of d*100, a
 * space becomes int.MinValue (no data), and the last grid string becomes tile row 0. Results are
 * collected with &= so one failing check does not stop the later ones.
 */
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.DTM.Points.Serialization;
using CaltaTec;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using System.Collections.Generic;
using System.IO;

namespace NaviModel
{
    public class DBSurveyQuickTest
    {
        /// <summary>
        /// Samples depth.map into a 3x3 IntMap through a transform and checks the first row and a
        /// round trip through the transform.
        /// </summary>
        public static bool GetDTMZ()
        {
            // The cast is needed because GetDTMZ is called on NaviModelBaseDB below.
            var db = (NaviModelBaseDB)DbTestHelper.createdb(new List<string> {
                "  123  ",
                "  4 5  ",
                "  678  "
            });

            EBoundingBox bb = new EBoundingBox();
            bb.xmin = 200.0f;
            bb.xmax = 500.0f;
            bb.ymin = 0.0f;
            bb.ymax = 300.0f;

            var map = new IntMap(3, 3);

            // The transform has origin (250, 50), factor 100 and angle 0; the checks below show
            // that (0,0) maps to (250, 50).
            Transform t = new Transform(new EVector2D(250, 50), 100, 0);
            var poly = bb.getPolygon();
            var mapID = db.getFileID("depth.map");

            // Fills map with depths from the depth.map file, limited to the box polygon; null is
            // passed for the fourth argument.
            db.GetDTMZ(map, t, poly, null, mapID);

            bool verify = true;

            // Row 0 of the map holds 600, 700 and 800, which is the last grid string "678" times
            // 100.
            verify &= map.getPixel(0, 0) == 600;
            verify &= map.getPixel(1, 0) == 700;
            verify &= map.getPixel(2, 0) == 800;

            EVector2D p = t.transform(0, 0);
            verify &= p.x == 250 && p.y == 50;

            // Inverting and applying the inverse to (250, 50) must give (0,0) back exactly, since
            // the values are compared with ==.
            t = t.invers();
            EVector2D pi = t.transform(p);
            verify &= pi.x == 0 && pi.y == 0;

            return verify;
        }

        /// <summary>
        /// Letzer Check. Hier wird das Interpolated SurfaceModell überprüft.
        /// Dieses Model wird mit ein gstem DTM Model erzeugt, dann
        /// werden die Löcher im DTM mit Interpolation aufgefüllt
        /// </summary>
        /// <returns></returns>
        public static bool InterpolateSurface_SmallHole_HoleBeFilled()
        {
            #region Use Case 1   ->  NormalCase
            // The ring of eight 6s around one empty cell is the input; the result must have the
            // centre filled with 600.
            bool verify = true;
            int cellSize = 1;
            string surfaceMap = "depth.map";
            string resultMap = "interpolated";

            var db = DbTestHelper.createdb(new List<string> {
                "  666  ",
                "  6 6  ",
                "  666  "
            });

            // Loads the input tile first, to confirm the hole exists before the interpolation
            // runs.
            int depthmap = db.getFileID(surfaceMap);
            DTMTileInfo ti = new DTMTileInfo();
            ti.tX = 0;
            ti.tY = 0;
            ti.level = 32;
            ti.mapID = depthmap;

            var pix = db.loadMap(ti);

            // Index 64 + column is tile row 1, the middle grid string "  6 6  ", so columns 2 and
            // 4 hold 600 and column 3 is the hole.
            verify &= pix[64 + 2] == 600;
            verify &= pix[64 + 3] == int.MinValue;
            verify &= pix[64 + 4] == 600;

            // Randkontur für das DTM 
            EBoundingBox bb = new EBoundingBox();
            bb.Add(0, 0, 0);
            bb.Add(600, 600, 0);
            ERect r = new ERect(bb);

            int dbId = db.getFileID(surfaceMap);
            // The flood boundary is found over a 0 to 600 box on the source map and limits where
            // BuildSurface may fill.
            EPolygon2D boundary_m = DBSurvey.getFloodBoundary(db, r, cellSize, dbId);

            // hier wird ein DTM mit "Interpolate Surface Strategy erstellt.
            // Hier weill aber nur die Löcher im DTM mit Interpolation aufgefüllt
            double mapsize_m = db.m_mapInfo.mapsize * db.cellSize * 0.01;
            // Writes the "interpolated" map into the same database; it is then read back by file
            // ID like the source.
            BuildSurface.execute(
                    new CreateInterpolatedMapHelper(
                        cellSize, resultMap, surfaceMap, boundary_m, db.cellSize, mapsize_m), db, null);
                        
            int resultMapId = db.getFileID(resultMap);
            ti.mapID = resultMapId;
            pix = db.loadMap(ti);

            // Die Löcher müssen mit den umliegenden Werten Interpoliert gefüllt sein
            verify &= (pix[64 + 2] == 600);
            // The former hole must now hold 600, the same value as all its neighbours.
            verify &= (pix[64 + 3] == 600);
            verify &= (pix[64 + 4] == 600);

            int count = 0;
            foreach (int i in pix)
            {
                if (i == 600)
                    count++;
            }
            // Eight input cells plus the one filled hole gives nine cells of 600; any extra fill
            // outside the ring would raise the count.
            verify &= count == 9;
            #endregion
            return verify;
        }

        /// <summary>
        /// With an all-blank grid there is no data to interpolate from, and loading the result tile
        /// must give null.
        /// </summary>
        public static bool InterpolateSurface_EmptyDTM_GivesBackNullDTM()
        {
            #region Use Case 2 -> Return a Null Depth Map
            // Uses an int flag and &= with 1 or 0 instead of bool; the result is the same.
            int verify = 1;

            var db = DbTestHelper.createdb(new List<string> {
                "       ",
                "       ",
                "       "
            });

            string surfaceMap = "depth.map";
            string resultMap = "interpolated";
            int cellSize = 1;

            int depthmap = db.getFileID(surfaceMap);

            // Randkontur für das DTM 
            EBoundingBox bb = new EBoundingBox();
            bb.Add(0, 0, 0);
            bb.Add(600, 600, 0);
            ERect r = new ERect(bb);

            int mapID = db.getFileID(surfaceMap);
            // The boundary is computed from an empty map; the test only checks what happens after
            // that.
            EPolygon2D boundary_m = DBSurvey.getFloodBoundary(db, r, cellSize, mapID);

            // hier wird ein DTM mit "Interpolate Surface Strategy erstellt.
            // Hier weill aber nur die Löcher im DTM mit Interpolation aufgefüllt
            double mapsize_m = db.m_mapInfo.mapsize * db.cellSize * 0.01;
            BuildSurface.execute(
                    new CreateInterpolatedMapHelper(
                        cellSize, resultMap, surfaceMap, boundary_m, db.cellSize, mapsize_m), db, null);

            int resultMapId = db.getFileID(resultMap);
            DTMTileInfo ti = new DTMTileInfo();
            ti.tX = 0;
            ti.tY = 0;
            ti.level = 32;
            ti.mapID = resultMapId;

            var new_map = db.loadMap(ti);

            // The only check: the result map has no tile at this position.
            verify &= (new_map == null) ? 1 : 0;
            #endregion
            return verify == 1;
        }

        /// <summary>
        /// A block of 4x3 empty cells and one single empty cell inside a field of 6s. The single
        /// cell must be filled, but the large block only partly.
        /// </summary>
        public static bool InterpolateSurface_BigAndSmallHoles_SmallHoleFilledBigHolePartialFilled()
        {
            #region Use Case 4
            bool verify = true;
            int cellSize = 1;
            string surfaceMap = "depth.map";
            string resultMap = "interpolated";

            var db = DbTestHelper.createdb(new List<string> {
                "6666666666",
                "6666666666",
                "666    666",
                "666    666",
                "666    666",
                "6666666666",
                "6666666666",
                "666 666666",
                "6666666666"
            });

            // The ID is read but not used; the boundary below uses mapId from the same call.
            int depthmap = db.getFileID(surfaceMap);

            // Randkontur für das DTM 
            EBoundingBox bb = new EBoundingBox();
            bb.Add(0, 0, 0);
            bb.Add(1000, 1000, 0);
            ERect r = new ERect(bb);

            int mapId = db.getFileID(surfaceMap);
            EPolygon2D boundary_m = DBSurvey.getFloodBoundary(db, r, cellSize, mapId);

            // hier wird ein DTM mit "Interpolate Surface Strategy erstellt.
            // Hier weill aber nur die Löcher im DTM mit Interpolation aufgefüllt
            double mapsize_m = db.m_mapInfo.mapsize * db.cellSize * 0.01;
            BuildSurface.execute(
                    new CreateInterpolatedMapHelper(
                        cellSize, resultMap, surfaceMap, boundary_m, db.cellSize, mapsize_m), db, null);

            int resultMapId = db.getFileID(resultMap);
            DTMTileInfo ti = new DTMTileInfo();
            ti.tX = 0;
            ti.tY = 0;
            ti.level = 32;
            ti.mapID = resultMapId;

            var pix = db.loadMap(ti);
            // 2 * 32 + 3 is 64 + 3, tile row 1, column 3; row 1 is the second-to-last string "666
            // 666666", so the single hole is filled.
            verify &= (pix[2 * 32 + 3] == 600);
            // 10 * 32 is 5 * 64, tile row 5, which is the fourth string "666    666"; column 3 is
            // filled, and columns 4 to 6 must stay int.MinValue.
            verify &= (pix[10 * 32 + 3] == 600);
            verify &= (pix[10 * 32 + 4] == int.MinValue);
            verify &= (pix[10 * 32 + 5] == int.MinValue);
            verify &= (pix[10 * 32 + 6] == int.MinValue);
            // 12 * 32 is tile row 6, the third string, with the same pattern as row 5.
            verify &= (pix[12 * 32 + 3] == 600);
            verify &= (pix[12 * 32 + 4] == int.MinValue);
            verify &= (pix[12 * 32 + 5] == int.MinValue);
            verify &= (pix[12 * 32 + 6] == int.MinValue);
            // 14 * 32 is tile row 7, the second string, which was already all 6s.
            verify &= (pix[14 * 32 + 3] == 600);
            verify &= (pix[14 * 32 + 4] == 600);
            verify &= (pix[14 * 32 + 5] == 600);
            verify &= (pix[14 * 32 + 6] == 600);

            int countvalues = 0;
            foreach (int i in pix)
            {
                if (i == 600)
                    countvalues++;
            }
            // The grid holds 77 cells of 6, so 84 means exactly seven cells were filled: the
            // single hole and six cells of the large block.
            verify &= countvalues == 84;
            #endregion
            return verify;
        }

        /// <summary>
        /// The input is a ixrario shape; only the cells inside the concave outline may be filled,
        /// not its open side.
        /// </summary>
        public static bool InterpolateSurface_ConcaveGeometry_FillOnlyConcavShape()
        {
            #region Use Case 5
            bool verify = true;
            int cellSize = 1;
            string surfaceMap = "depth.map";
            string resultMap = "interpolated";

            // Each of the nine strings has five 6s, giving 45 input cells in a chevron whose open
            // side faces right.
            var db = DbTestHelper.createdb(new List<string> {
                "    66666 ",
                "   66666  ",
                "  66666   ",
                " 66666    ",
                "66666     ",
                " 66666    ",
                "  66666   ",
                "   66666  ",
                "    66666 "
            });

            int depthmap = db.getFileID(surfaceMap);

            // Randkontur für das DTM 
            EBoundingBox bb = new EBoundingBox();
            bb.Add(0, 0, 0);
            bb.Add(1000, 1000, 0);
            ERect r = new ERect(bb);

            int mapId = db.getFileID(surfaceMap);

            EPolygon2D boundary_m = DBSurvey.getFloodBoundary(db, r, cellSize, mapId);

            // hier wird ein DTM mit "Interpolate Surface Strategy erstellt.
            // Hier weill aber nur die Löcher im DTM mit Interpolation aufgefüllt
            double mapsize_m = db.m_mapInfo.mapsize * db.cellSize * 0.01;
            BuildSurface.execute(
                    new CreateInterpolatedMapHelper(
                        cellSize, resultMap, surfaceMap, boundary_m, db.cellSize, mapsize_m), db, null);

            int resultMapId = db.getFileID(resultMap);
            DTMTileInfo ti = new DTMTileInfo();
            ti.tX = 0;
            ti.tY = 0;
            ti.level = 32;
            ti.mapID = resultMapId;

            var pix = db.loadMap(ti);


            // Die Löcher müssen mit den umliegenden Werten Interpoliert gefüllt sein
            verify &= (pix[32 * 8 + 5] == 600);

            int countvalues = 0;
            foreach (int i in pix)
            {
                if (i == 600)
                    countvalues++;
            }
            // 45 input cells plus that one cell gives 46, so nothing on the open side may be
            // filled.
            verify &= countvalues == 46;
            #endregion
            return verify;
        }

        /// <summary>
        /// Two equal 2x3 surfaces of depth 100 are combined in Difference mode into a new database
        /// file; every result cell must be 0.
        /// </summary>
        public static bool DifferenceSurfaces_Difference_ShouldReturnTheDifference()
        {
            int vers = 1;
            string file = QuickTest.getTempFilename("DifferenceModel", ".db");
            string surfaceMap = "depth.map";
            // Deletes any earlier result file so the check reads only what DifferenceModel writes
            // now.
            if (File.Exists(file)) File.Delete(file);
            
            #region Use Case 1 : Difference Mode

            int[] depth_map;
            var db_A = DbTestHelper.createdb(new List<string> {
                "111",
                "111"
            });

            var db_B = DbTestHelper.createdb(new List<string> {
                "111",
                "111"
            });

            int depthmap = db_A.getFileID(surfaceMap);
            DTMTileInfo ti = new DTMTileInfo();
            ti.tX = 0;
            ti.tY = 0;
            ti.level = 32;
            ti.mapID = depthmap;

            depth_map = db_A.loadMap(ti);
            // Both inputs are first checked to hold 100 in the six cells, so a zero result can
            // only come from the subtraction.
            vers &= depth_map[64 * 0 + 0] == 100 ? 1 : 0;
            vers &= depth_map[64 * 0 + 1] == 100 ? 1 : 0;
            vers &= depth_map[64 * 0 + 2] == 100 ? 1 : 0;
            vers &= depth_map[64 * 1 + 0] == 100 ? 1 : 0;
            vers &= depth_map[64 * 1 + 1] == 100 ? 1 : 0;
            vers &= depth_map[64 * 1 + 2] == 100 ? 1 : 0;

            depth_map = db_B.loadMap(ti);
            vers &= depth_map[64 * 0 + 0] == 100 ? 1 : 0;
            vers &= depth_map[64 * 0 + 1] == 100 ? 1 : 0;
            vers &= depth_map[64 * 0 + 2] == 100 ? 1 : 0;
            vers &= depth_map[64 * 1 + 0] == 100 ? 1 : 0;
            vers &= depth_map[64 * 1 + 1] == 100 ? 1 : 0;
            vers &= depth_map[64 * 1 + 2] == 100 ? 1 : 0;

            // Each input wraps a database and map name with a value of 100 mm, as the inline
            // comments mark.
            DBSurvey.NaviModelBaseDBCalDifferenceSurface DTM_inputA = new DBSurvey.NaviModelBaseDBCalDifferenceSurface(
               db_A, surfaceMap, 100 /* mm*/);

            DBSurvey.iCalDifferenceSurface DTM_inputB = new DBSurvey.NaviModelBaseDBCalDifferenceSurface(
                db_B, surfaceMap, 100 /* mm */);

            // Writes the result into file, which is then opened as a NaviModelDB to read back
            // depth.map.
            DBSurvey.DifferenceModel(DTM_inputA, DTM_inputB, 100 /* mm */, file, DataModel.DTMCalculationMode.Difference, null);

            var db_result = new NaviModelDB(new BlobPackerFactory(), file);

            int mapid = db_result.getFileID(surfaceMap);
            ti.mapID = mapid;

            depth_map = db_result.loadMap(ti);
            vers &= depth_map[64 * 0 + 0] == 0 ? 1 : 0;
            vers &= depth_map[64 * 0 + 1] == 0 ? 1 : 0;
            vers &= depth_map[64 * 0 + 2] == 0 ? 1 : 0;
            vers &= depth_map[64 * 1 + 0] == 0 ? 1 : 0;
            vers &= depth_map[64 * 1 + 1] == 0 ? 1 : 0;
            vers &= depth_map[64 * 1 + 2] == 0 ? 1 : 0;
            // Releases the SQLite connection so the temporary file is not left held open.
            db_result.disposeSQLite();

            #endregion
            return vers == 1;
        }

        /// <summary>
        /// The same setup as the difference test, but in Additive mode: 100 + 100 must give 200 in
        /// every cell.
        /// </summary>
        public static bool DifferenceSurfaces_Additive_ShouldReturnTheAddition()
        {
            int vers = 1;
            string surfaceMap = "depth.map";
            string file = QuickTest.getTempFilename("diffAdditiveDBTmp", ".db");
            // Uses its own temporary file name, so the two combination tests do not share a result
            // file.
            if (File.Exists(file)) File.Delete(file);

            #region Use Case 2 : Additive Mode

            int[] depth_map;
            var db_A = DbTestHelper.createdb(new List<string> {
                "111",
                "111"
            });

            var db_B = DbTestHelper.createdb(new List<string> {
                "111",
                "111"
            });

            int depthmap = db_A.getFileID(surfaceMap);
            DTMTileInfo ti = new DTMTileInfo();
            ti.tX = 0;
            ti.tY = 0;
            ti.level = 32;
            ti.mapID = depthmap;

            depth_map = db_A.loadMap(ti);
            vers &= depth_map[64 * 0 + 0] == 100 ? 1 : 0;
            vers &= depth_map[64 * 0 + 1] == 100 ? 1 : 0;
            vers &= depth_map[64 * 0 + 2] == 100 ? 1 : 0;
            vers &= depth_map[64 * 1 + 0] == 100 ? 1 : 0;
            vers &= depth_map[64 * 1 + 1] == 100 ? 1 : 0;
            vers &= depth_map[64 * 1 + 2] == 100 ? 1 : 0;

            depth_map = db_B.loadMap(ti);
            vers &= depth_map[64 * 0 + 0] == 100 ? 1 : 0;
            vers &= depth_map[64 * 0 + 1] == 100 ? 1 : 0;
            vers &= depth_map[64 * 0 + 2] == 100 ? 1 : 0;
            vers &= depth_map[64 * 1 + 0] == 100 ? 1 : 0;
            vers &= depth_map[64 * 1 + 1] == 100 ? 1 : 0;
            vers &= depth_map[64 * 1 + 2] == 100 ? 1 : 0;

            DBSurvey.NaviModelBaseDBCalDifferenceSurface DTM_inputA = new DBSurvey.NaviModelBaseDBCalDifferenceSurface(
               db_A, surfaceMap, 100 /* mm*/);

            DBSurvey.iCalDifferenceSurface DTM_inputB = new DBSurvey.NaviModelBaseDBCalDifferenceSurface(
                db_B, surfaceMap, 100 /* mm */);

            // Only the mode argument differs from the difference test.
            DBSurvey.DifferenceModel(DTM_inputA, DTM_inputB, 100 /* mm */, file, DataModel.DTMCalculationMode.Additive, null);

            var db_result = new NaviModelDB(new BlobPackerFactory(), file);

            int mapid = db_result.getFileID(surfaceMap);
            ti.mapID = mapid;

            depth_map = db_result.loadMap(ti);
            vers &= depth_map[64 * 0 + 0] == 200 ? 1 : 0;
            vers &= depth_map[64 * 0 + 1] == 200 ? 1 : 0;
            vers &= depth_map[64 * 0 + 2] == 200 ? 1 : 0;
            vers &= depth_map[64 * 1 + 0] == 200 ? 1 : 0;
            vers &= depth_map[64 * 1 + 1] == 200 ? 1 : 0;
            vers &= depth_map[64 * 1 + 2] == 200 ? 1 : 0;

            // Closes the result database before returning, as in the difference test.
            db_result.disposeSQLite();

            #endregion
            return vers == 1;
        }
    }
}
