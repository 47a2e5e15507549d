using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OSGeo.GDAL;
using Xunit;

namespace Tests.Nmcli
{
    /// <summary>dtmsurface2singlebandraster and dtmintensity2raster: GeoTIFFs from a createdtm database (Nmcli2Job.Db), read back through GDAL.</summary>
    [Collection("Nmcli2")]
    public class Nmcli2RasterTests
    {
        static string Job(string root, string db, string dbAttr, string tif, string tifAttr) =>
            "<" + root + ">\n<dbfile" + dbAttr + ">" + db + "</dbfile>\n<tiffile overwrite=\"yes\" nodatavalue=\"-9999\" format=\"float32\" gapfilling=\"no\" compression=\"none\"" + tifAttr + ">" + tif +
            "</tiffile>\n<Geodesy><Source crs=\"32632\"/><Destination crs=\"32632\"/></Geodesy>\n</" + root + ">\n";

        /// <summary>The cell size and the values of the cells (x, y) above (E0, N0), read through GDAL.</summary>
        static double[] Cells(string tif, params int[] xy)
        {
            Alvetro.GDAL.Initialize.All();
            using (var ds = Gdal.Open(tif, Access.GA_ReadOnly))
            {
                var gt = new double[6];
                ds.GetGeoTransform(gt);
                var band = ds.GetRasterBand(1);
                return new[] { gt[1] }.Concat(Enumerable.Range(0, xy.Length / 2).Select(i =>
                {
                    var v = new double[1];
                    band.ReadRaster((int)Math.Floor((Nmcli2Job.E0 + xy[2 * i] + 0.5 - gt[0]) / gt[1]), (int)Math.Floor((Nmcli2Job.N0 + xy[2 * i + 1] + 0.5 - gt[3]) / gt[5]), 1, 1, v, 1, 1, 0, 0);
                    return Math.Round(v[0], 2);
                })).ToArray();
            }
        }

        [Fact]
        public void Dtmsurface2singlebandraster_WritesTheDepthsAndLeavesTheGapNoData()
        {
            var dir = Nmcli2Job.NewDir();
            var db = Nmcli2Job.Db(dir);
            var tif = Path.Combine(dir, "depth.tif");
            Nmcli2Job.Run("dtmsurface2singlebandraster", dir, Job("dtmsurface2singlebandraster", db, " surface=\"depth.map\" scale=\"1\"", tif, ""));

            Assert.Equal(new[] { 1, 10.0, 10.5, 10.9, -9999, 10.3 }, Cells(tif, 0, 0, 3, 5, 19, 9, 10, 4, 15, 3));
        }

        // The export covers the database's tile (7812, 96875: E0 - 32 .. E0 + 32, N0 .. N0 + 64). At 5 m cells its origin snaps
        // 3 m west of the tile (E0 - 32 is no multiple of 5), so the raster has to be 67 m wide, not 64, to reach the tile's east edge.
        [Fact]
        public void Dtmsurface2singlebandraster_ACoarserCellSizeCoversTheWholeTile()
        {
            var dir = Nmcli2Job.NewDir();
            var db = Nmcli2Job.Db(dir);
            var tif = Path.Combine(dir, "depth5.tif");
            Nmcli2Job.Run("dtmsurface2singlebandraster", dir, Job("dtmsurface2singlebandraster", db, " surface=\"depth.map\" scale=\"1\"", tif, " cellsize=\"5\""));

            Alvetro.GDAL.Initialize.All();
            using (var ds = Gdal.Open(tif, Access.GA_ReadOnly))
            {
                var gt = new double[6];
                ds.GetGeoTransform(gt);
                Assert.Equal(new[] { 5, Nmcli2Job.E0 - 35 }, new[] { gt[1], gt[0] });
                Assert.True(gt[0] + ds.RasterXSize * gt[1] >= Nmcli2Job.E0 + 32, "east edge: " + (gt[0] + ds.RasterXSize * gt[1]));
                Assert.True(gt[3] + ds.RasterYSize * gt[5] <= Nmcli2Job.N0, "south edge: " + (gt[3] + ds.RasterYSize * gt[5]));
            }
        }

        [Fact]
        public void Dtmsurface2singlebandraster_RefusesASurfaceTheDatabaseLacks()
        {
            var dir = Nmcli2Job.NewDir();
            var db = Nmcli2Job.Db(dir);
            var msg = Nmcli2Job.Error("dtmsurface2singlebandraster", dir, Job("dtmsurface2singlebandraster", db, " surface=\"nosuch.map\"", Path.Combine(dir, "x.tif"), ""));
            Assert.Contains("Surface nosuch.map does not exists in database", msg);
        }

        // NaviEdit sidescan intensity layers (as a NaviEdit import names them, one per block and head) written into the
        // createdtm database (its 64-cell tile 7812, 96875 at level 32; columns 32..41 are x 0..9): head 0 covers x 0..9
        // at 100, head 1 all cells at 300; the job exports head 0.
        [Fact]
        public void Dtmintensity2raster_ExportsTheSelectedHeadsIntensity()
        {
            var dir = Nmcli2Job.NewDir();
            var fn = Nmcli2Job.Db(dir);
            var db = NaviModel.DbFactory.opendb(fn);
            int[] key = { 7812, 96875, 32 };
            CaltaTec.NaviModelBaseDBTools.createTilePyramid(new List<int[]> { Enumerable.Range(0, 64 * 64).Select(i => i % 64 >= 32 && i % 64 < 42 ? 100 : int.MinValue).ToArray() },
                "naviedit://127.0.0.1;Survey;12.sidescanI0", new List<int[]> { key }, db, null);
            CaltaTec.NaviModelBaseDBTools.createTilePyramid(new List<int[]> { Enumerable.Range(0, 64 * 64).Select(i => 300).ToArray() },
                "naviedit://127.0.0.1;Survey;12.sidescanI1", new List<int[]> { key }, db, null);
            var tif = Path.Combine(dir, "intensity.tif");
            Nmcli2Job.Run("dtmintensity2raster", dir, Job("dtmintensity2raster", fn, "", tif, " heads=\"0\""));

            Assert.Equal(new[] { 1, 100.0, 100, 100, -9999, -9999 }, Cells(tif, 0, 0, 9, 2, 4, 9, 10, 2, 19, 7));
        }

        // The raster of a chart export clipped to a box off the 5 m cell grid (E0 + 3 .. E0 + 13, N0 + 2 .. N0 + 12): its
        // origin snaps to (E0, N0 + 15), and its 3 x 3 pixels still reach the box's east and south edges.
        [Fact]
        public void RasterClipBox_OffTheCellGrid_IsCoveredToItsFarEdges()
        {
            var box = new Alvetro.Common.MGeometry.EPolygon2D(new[] { (3, 2), (13, 2), (13, 12), (3, 12) }
                .Select(p => new Alvetro.Common.MGeometry.EVector2D((Nmcli2Job.E0 + p.Item1) * 100, (Nmcli2Job.N0 + p.Item2) * 100)).ToList());
            NaviModel.DTM.Exporters.WriterHelper.CalcRasterDimensions<float>(new NaviModel.DTM.Exporters.ExportRasterGeometryEPolygon2D(box), 5,
                out double x, out double y, out int w, out int h, out _, true);
            Assert.Equal((Nmcli2Job.E0, Nmcli2Job.N0 + 15, 3, 3), (x, y, w, h));
        }

        /// <summary>The points of a LAS export (DBSurveyExportLASSettings and its LasWriter, as "LAS/Z (*.las/z)..." runs them) of the database at the cell size, read back, and its header.</summary>
        static List<laszip.net.laszip_point> Las(string db, double cellSize, out laszip.net.laszip_header header)
        {
            var settings = new NaviModel.DTM.Exporters.DBSurveyExportLASSettings(new List<NaviModel.DBSurvey> { NaviModel.DBSurvey.InitExisting(db) },
                new Alvetro.MGeodesy.SimpleGeodesy(Alvetro.MGeodesy.Definitions.AlvetroReferenceSystem.FromEPSG(32632)));
            typeof(NaviModel.DTM.Exporters.DBSurveyExportLASSettings).GetField("_cellSize", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(settings, cellSize);
            var las = Path.Combine(Path.GetDirectoryName(db), "points.las");
            settings.SetExporterFileName(las);
            var writer = settings.CreateExportWriter(settings.CreateValueProviderList(), null);
            writer.GenerateExport(null);
            writer.SaveExport(null);
            var reader = new laszip.net.laszip_dll();
            reader.laszip_open_reader(las, out _);
            header = reader.header;
            var points = new List<laszip.net.laszip_point>();
            for (int i = 0; i < reader.header.number_of_point_records && reader.laszip_read_point() == 0; i++)
                points.Add(new laszip.net.laszip_point { X = reader.point.X, Y = reader.point.Y, Z = reader.point.Z, intensity = reader.point.intensity });
            reader.laszip_clean();
            return points;
        }

        // The createdtm database has depth.map but no intensity.map: the LAS export writes a point for each of its 14 x 10
        // cells, intensity 0.
        [Fact]
        public void Las_ASurveyWithoutIntensityIsExportedWithIntensity0()
        {
            var points = Las(Nmcli2Job.Db(Nmcli2Job.NewDir()), 1, out _);
            Assert.Equal(140, points.Count);
            Assert.All(points, p => Assert.Equal(0, p.intensity));
        }

        // depth.map's tile (E0 - 32 .. E0 + 32, N0 .. N0 + 64) filled at 10 m, exported at 5 m cells: its top (N0 + 64) is no
        // multiple of 5, so the raster starts at N0 + 65, and the 12 x 13 cells whose centres lie in the tile are written, the
        // first row at N0 + 62.5.
        [Fact]
        public void Las_ACoarserCellSizeWritesTheTopRowOfTheTile()
        {
            var db = Nmcli2Job.Db(Nmcli2Job.NewDir());
            CaltaTec.NaviModelBaseDBTools.createTilePyramid(new List<int[]> { Enumerable.Repeat(1000, 64 * 64).ToArray() }, "depth.map",
                new List<int[]> { new[] { 7812, 96875, 32 } }, NaviModel.DbFactory.opendb(db), null);
            var points = Las(db, 5, out _);
            Assert.Equal(12 * 13, points.Count);
            Assert.Equal((Nmcli2Job.N0 + 62.5) * 100, points.Max(p => p.Y));
        }

        // The header's bounds are in metres, as the points' coordinates are: the tile's extent (E0 - 32 .. E0 + 32, N0 .. N0 + 64)
        // and the depths written (10.0 .. 10.9 m, elevations -10.9 .. -10.0).
        [Fact]
        public void Las_TheHeaderBoundsAreInMetres()
        {
            Las(Nmcli2Job.Db(Nmcli2Job.NewDir()), 1, out var h);
            Assert.Equal(new[] { Nmcli2Job.E0 - 32, Nmcli2Job.E0 + 32, Nmcli2Job.N0, Nmcli2Job.N0 + 64, -10.9, -10.0 },
                new[] { h.min_x, h.max_x, h.min_y, h.max_y, h.min_z, h.max_z }.Select(v => Math.Round(v, 2)));
        }
    }
}
