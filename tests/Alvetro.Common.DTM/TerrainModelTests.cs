/*
 * Builds small depth models in a MemDB from soundings and queries them through GetDTMZ, point
 * searches and the colour-mode texture builder. Each model follows the same order: get a file ID,
 * add points through an indexer, call done, then createMapsFromPoints; only then are depths read.
 * Coordinates go in as metres, and queries, E_cm and N_cm use centimetres, so a sounding at 0.5 m
 * is read at 50. Other tests edit or delete soundings and rebuild, and check blob range lookups,
 * mesh index arrays, removed survey files, and a single list of over 300000 soundings.
 */
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps.ColorModes;
using Alvetro.Common.DTM.Maps.Tiles;
using Alvetro.Common.DTM.Points.DAL;
using Alvetro.Common.DTM.Points.Indexation;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model.ColorModes;
using Xunit;

namespace Tests.DTM
{
    public class TerrainModelTests
    {
        static DatabaseRecord P(double e, double n, double depth)
        {
            // Each point gets its own one-slot buffer with an empty header, so it carries a
            // position and depth and no attributes.
            return new DatabaseRecord(e, n, depth, new AttributesBuffer(1, new AttributesInfo()), 0);
        }

        /// <summary>
        /// 4 x 4 cells of 1 m, two soundings per cell, depth 11 m + 1 m per column.
        /// </summary>
        static MemDB BuildModel(out List<DatabaseRecord> pts)
        {
            var db = new MemDB("test", 100);
            int fid = db.getFileID("survey1", true);
            pts = new List<DatabaseRecord>();
            for (int x = 0; x < 4; x++)
                for (int y = 0; y < 4; y++)
                {
                    // Cell (x, y) gets depths 10 + x and 12 + x, so its mean is 11 + x metres; for
                    // example, cell (3, y) holds 13 and 15, giving 1400 cm.
                    pts.Add(P(x + 0.5, y + 0.5, 10 + x));
                    pts.Add(P(x + 0.3, y + 0.5, 12 + x));
                }
            var indexer = NaviModelBaseDB.createIndexer(db, fid);
            indexer.addPoints(pts);
            // done must come before createMapsFromPoints, which builds the depth map that DepthAt
            // reads.
            indexer.done();
            db.createMapsFromPoints(null, null);
            return db;
        }

        static double DepthAt(NaviModelBaseDB db, double e, double n)
        {
            var v = new List<EVector3D> { new EVector3D(e, n, 0) };
            // GetDTMZ writes the model depth into the vector's z in place, which is why the list
            // is read back after the call.
            db.GetDTMZ(v, "depth.map", 0, 0, 0, null);
            return v[0].z;
        }

        [Fact]
        public void ModelCellsHoldTheMeanDepthOfTheirSoundings()
        {
            var db = BuildModel(out _);
            // Cell (0,0) averages 10 m and 12 m to 1100 cm, cell (3,2) averages 13 m and 15 m to
            // 1400 cm, and 1050 cm east lies outside the 4 m model, giving int.MinValue.
            Assert.Equal(1100, DepthAt(db, 50, 50));
            Assert.Equal(1400, DepthAt(db, 350, 250));
            Assert.Equal(int.MinValue, DepthAt(db, 1050, 150));
        }

        [Fact]
        public void DeletedSoundingsLeaveTheRebuiltModel()
        {
            var db = BuildModel(out _);
            var blob = db.pointDB.loadblob(1);
            // The deeper sounding of cell (0,0) by blob index, that of cell (0,1) as a flagged record.
            int idx = blob.FindIndex(p => p.E_cm_asInteger == 30 && p.N_cm_asInteger == 50);
            // Deleting through a ModifiedPoint names the sounding by blob ID and index in the
            // blob, not by the record itself.
            db.UpdateModifiedPoints(new List<ModifiedPoint> { new ModifiedPoint { blobID = 1, indexInBlob = idx, deleted = true, sourceID = blob[idx].sourceID } });
            var flagged = blob.Find(p => p.E_cm_asInteger == 30 && p.N_cm_asInteger == 150);
            flagged.deleted = true;
            double progress = 0;
            // modifyPoints takes the changed record with its deleted flag set and reports progress
            // through the callback, which must end at 1.
            db.modifyPoints(new List<DatabaseRecord> { flagged }, null, false, (f, t) => progress = f);

            // Each of cells (0,0) and (0,1) lost its 12 m sounding and keeps only 10 m, while
            // untouched cell (0,2) still averages 11 m.
            Assert.Equal(1000, DepthAt(db, 50, 50));
            Assert.Equal(1000, DepthAt(db, 50, 150));
            Assert.Equal(1100, DepthAt(db, 50, 250));
            Assert.Equal(1, progress, 6);
        }

        [Theory]
        [InlineData(DatabaseRecordUtilities.EditPointMethod.RemoveAllHigherInWater, 1200)]
        [InlineData(DatabaseRecordUtilities.EditPointMethod.RemoveAllDeeperInWater, 1000)]
        [InlineData(DatabaseRecordUtilities.EditPointMethod.Default, 1100)]
        public void EditMethodKeepsOneSoundingPerCell(DatabaseRecordUtilities.EditPointMethod method, double expected)
        {
            var db = new MemDB("test", 100);
            var indexer = new dbRawPointIndexer_ZOrderContinuity(db, db.getFileID("survey1", true));
            // Each sounding is added in its own call, so the edit method decides how the second
            // one is merged with the one already in the cell.
            indexer.addPoints(new List<DatabaseRecord> { P(0.5, 0.5, 10) }, method);
            indexer.addPoints(new List<DatabaseRecord> { P(0.3, 0.5, 12) }, method);
            indexer.done();
            db.createMapsFromPoints(null, null);
            // With 10 m and 12 m in one cell, RemoveAllHigherInWater keeps 12 m,
            // RemoveAllDeeperInWater keeps 10 m, and Default gives the mean, 11 m.
            Assert.Equal(expected, DepthAt(db, 50, 50));
        }

        [Fact]
        public void PolygonAndBoxQueriesReturnOnlyPointsInside()
        {
            var db = BuildModel(out _);
            var triangle = new EPolygon2D(new List<EVector3D> { new EVector3D(0, 0, 0), new EVector3D(190, 0, 0), new EVector3D(0, 190, 0) });
            var inPolygon = db.pointDB.iteratePointsInPolygon(triangle, null).SelectMany(l => l).ToList();
            // The soundings with E + N below 190 cm are (50,50), (30,50), (130,50) and (30,150);
            // all the others sum to 200 cm or more.
            Assert.Equal(4, inPolygon.Count);
            Assert.All(inPolygon, p => Assert.True(p.E_cm + p.N_cm < 190));

            // A 100 cm box at the origin holds only cell (0,0); the nearest other soundings are
            // 130 cm east or 150 cm north.
            Assert.Equal(2, db.getPointsInBox(0, 0, 100, 0).Count);
            // Both soundings of cell (0,0) lie on the north edge (50 cm) of a 50 cm box.
            Assert.Equal(2, db.getPointsInBox(0, 0, 50, 0, includePointsOnMaxEdge: true).Count);
            Assert.Empty(db.getPointsInBox(0, 0, 50, 0, includePointsOnMaxEdge: false));
        }

        [Fact]
        public void BlobRangeQueryReturnsEveryBlobSharingTheHighKeyAsLowKey()
        {
            var index = new BlobIndex(new List<BlobList.ID> { new BlobList.ID(1, 0, 0, 10), new BlobList.ID(2, 0, 5, 6), new BlobList.ID(3, 0, 5, 7), new BlobList.ID(4, 0, 20, 30) });
            // The range 5 to 5 falls inside blob 1's keys 0 to 10 and on the low key of blobs 2
            // and 3, so all three are expected, while blob 4, from 20 to 30, is not.
            Assert.Equal(new[] { 1, 2, 3 }, index.getBlobsInRange(5, 5).IDs.Select(i => i.blockID).OrderBy(i => i));
        }

        [Fact]
        public void SurveyAddedAfterARemovedSurveyGetsItsOwnFileAndBlobIds()
        {
            var db = new MemDB("test", 100);
            var ids = new List<int>();
            for (int f = 0; f < 4; f++)
            {
                // Survey1's file is removed just before the fourth survey is added, so the new
                // survey must not reuse survey2's file ID or overwrite its data.
                if (f == 3) db.pointDB.removeBeamFiles(null, new[] { ids[1] });
                int fid = db.getFileID("survey" + f, true);
                var indexer = NaviModelBaseDB.createIndexer(db, fid);
                indexer.addPoints(new List<DatabaseRecord> { P(f + 0.5, 0.5, 10 + f) });
                indexer.done();
                ids.Add(fid);
            }
            db.createMapsFromPoints(null, null);

            Assert.NotEqual(ids[2], ids[3]);
            Assert.Equal("survey2", db.getFileName(ids[2]));
            Assert.Equal(1200, DepthAt(db, 250, 50));
            Assert.Equal(1300, DepthAt(db, 350, 50));
        }

        [Fact]
        public void IndexerTakesOneListOfMoreThan300000Soundings()
        {
            var db = new MemDB("test", 100);
            var indexer = NaviModelBaseDB.createIndexer(db, db.getFileID("survey1", true));
            // The soundings cycle through four cells, and every sounding in one cell has the same
            // depth, so cell 0 stays at 10 m and cell 3 at 13 m.
            indexer.addPoints(Enumerable.Range(0, 300001).Select(i => P(i % 4 + 0.5, 0.5, 10 + i % 4)).ToList());
            indexer.done();
            db.createMapsFromPoints(null, null);
            Assert.Equal(1000, DepthAt(db, 50, 50));
            Assert.Equal(1300, DepthAt(db, 350, 50));
        }

        [Fact]
        public void WideMeshIndexesReachTheCornerVerticesPast65535()
        {
            var mesh = new DBMeshInfo { _nPriW = 256, priMap = new int[256 * 256] };
            var idx = mesh.getIndexArray(out int len);
            // Twelve indices per cell means four triangles per cell.
            Assert.Equal(256 * 256 * 12, len);
            // The first cell's triangle p0 p1 p2: its centre, then the first two corners after the 256 x 256 centres.
            Assert.Equal(new[] { 0, 65536, 65537 }, idx.Take(3).Select(i => (int)i));
        }

        [Fact]
        public void DepthColourModeColoursEachCellByItsPaletteBand()
        {
            var db = BuildModel(out _);
            var mesh = new DBMeshInfo { geometryMap = db.loadMap(db.getFileID("depth.map", false), 0, 0, 32) };
            // Three colours over 1100 to 1400 cm give bands of 100 cm: 1100 takes the first
            // colour, 1200 the second, 1300 and 1400 the third.
            var model = new ColorModeDepth { from_cm = 1100, to_cm = 1400 };
            int[] palette = { 0xFF0000, 0x00FF00, 0x0000FF };
            // The angle map is left at zero, and the shading callback below returns the colour
            // unchanged, so each texel is just its band colour.
            int[] angleMap = new int[db.m_mapInfo.mapsizeSQ];

            new ColMode_DepthDisplayer(model).CreateTextureMap(db, mesh, out int[] texture, out int size, palette, angleMap, (c, a) => c);

            // The texture is laid out row by row with the map width, so index x + y * w is cell
            // (x, y).
            int w = db.m_mapInfo.mapsize;
            Assert.Equal(64, size);
            Assert.Equal(3, model.m_nNumColors);
            // A texel holds the palette colour with its top byte set to 0xFF.
            Assert.Equal(unchecked((int)0xFFFF0000), texture[0]);
            Assert.Equal(unchecked((int)0xFF00FF00), texture[1 + w]);
            Assert.Equal(unchecked((int)0xFF0000FF), texture[2]);
            Assert.Equal(unchecked((int)0xFF0000FF), texture[3 + 3 * w]);
            // Column 4 is outside the 4 x 4 model and stays 0.
            Assert.Equal(0, texture[4]);
            Assert.Equal(1200, mesh.colorMapValues[1]);
        }

        [Fact]
        public void DepthColourModeLeavesTextureBlankWithoutLightMap()
        {
            var db = new MemDB("test", 100);
            var mesh = new DBMeshInfo { geometryMap = new int[db.m_mapInfo.mapsizeSQ] };
            // With the final flag false and an all-zero geometry map, the texture is expected to
            // stay all zero, and no colour values are recorded on the mesh.
            ColMode_DepthDisplayer.CreateTextureMap(db, mesh, out int[] texture, out _, new[] { 0xFF0000 }, new int[1], (c, a) => c, 0, 100, false);
            Assert.All(texture, t => Assert.Equal(0, t));
            Assert.Null(mesh.colorMapValues);
        }
    }
}
