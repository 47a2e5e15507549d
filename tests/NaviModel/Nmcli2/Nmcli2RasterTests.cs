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
    }
}
