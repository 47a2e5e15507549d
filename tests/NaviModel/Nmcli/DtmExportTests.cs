/*
 * Tests the createdtm database's export commands: points to XYZ, the averaged grid to XYZ, depth
 * and shaded-relief GeoTIFFs, and the merge of intensity maps. Every test runs its command in a
 * fresh directory and then reads back what it wrote. The survey is one shared database, which
 * holds 1 m cells with a 4 × 3-cell gap, two depth levels and a rock. Raster pixels are found from
 * the dataset's geotransform, so the checks hold for any origin or pixel size the commands choose.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Alvetro.Common.DTM;
using OSGeo.GDAL;
using Xunit;

namespace Tests.Nmcli
{
    /// <summary>The commands that export the createdtm database as rasters and XYZ files (DtmJob describes the survey).</summary>
    [Collection("NmcliDtm")]
    public class DtmExportTests
    {
        static string Db => DtmJob.Db;

        /// <summary>
        /// Parses one comma-separated line with the invariant culture. For example,
        /// "500000.25,6200000.50,10.00" becomes [500000.25, 6200000.5, 10.0].
        /// </summary>
        static double[] Xyz(string line) => line.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();

        [Fact]
        public void Exportpoints_WritesTheKeptPointsToOneFileAndPerSourceFile()
        {
            var dir = DtmJob.NewDir();
            string one = Path.Combine(dir, "out", "all.xyz"), per = Path.Combine(dir, "per");
            DtmJob.Run("exportpoints", dir, "<ExportPoints>\n<dbfile>" + Db + "</dbfile>\n<outfile>" + one + "</outfile>\n<outfolder>" + per +
                "</outfolder>\n<OverwriteExistingFile>yes</OverwriteExistingFile>\n<separator>,</separator>\n<scalexy>1</scalexy>\n<scalez>1</scalez>\n" +
                "<numdecimalsxy>2</numdecimalsxy>\n<numdecimalsz>2</numdecimalsz>\n</ExportPoints>\n");

            var all = File.ReadAllLines(one).Select(Xyz).ToList();
            // Deleted points are left out: 320 + 296 points minus 20 deleted gives 596 lines.
            Assert.Equal(DtmJob.Points - DtmJob.Deleted, all.Count);
            Assert.Contains("500000.25,6200000.50,10.00", File.ReadAllLines(one));
            // The three depths are a's 10.0 m, b's 10.4 m and the rock's 9.0 m.
            Assert.Equal(new[] { 9.0, 10.0, 10.4 }, all.Select(p => p[2]).Distinct().OrderBy(z => z));
            // a.xyz keeps 300 of its 320 points, because all 20 deleted points belong to it. b.xyz
            // keeps all 296.
            Assert.Equal(300, File.ReadAllLines(Path.Combine(per, "a.xyz")).Length);
            Assert.Equal(296, File.ReadAllLines(Path.Combine(per, "b.xyz")).Length);
        }

        // The grid's nodes lie on the cell corners, each interpolated from the cells around it: 17 x 17 nodes but the
        // 6 inside the gap.
        [Fact]
        public void Exportgrid_WritesTheSurfaceAtTheGridNodes()
        {
            var dir = DtmJob.NewDir();
            string fn = Path.Combine(dir, "grid.xyz");
            DtmJob.Run("exportgrid", dir, "<ExportGrid><dbfile>" + Db + "</dbfile><Surface>Average</Surface><CellSize>1</CellSize><Outfile>" + fn +
                "</Outfile><separator>,</separator><scalexy>1</scalexy><scalez>1</scalez><numdecimalsxy>2</numdecimalsxy><numdecimalsz>2</numdecimalsz></ExportGrid>");

            // Each node is keyed by its offset from E0/N0, rounded to whole metres, since the cell
            // size is 1. A node at E0 + 6, N0 + 1 becomes (6, 1).
            var nodes = File.ReadAllLines(fn).Select(Xyz).ToDictionary(c => Tuple.Create((int)Math.Round(c[0] - DtmJob.E0), (int)Math.Round(c[1] - DtmJob.N0)), c => c[2]);
            // The gap of 4 × 3 cells has 3 × 2 nodes strictly inside it. So 289 − 6 = 283 nodes
            // are written.
            Assert.Equal(17 * 17 - 6, nodes.Count);
            Assert.Equal(new[] { 10.0, 10.1, 10.2, 10.4, 9.0 }, new[] { Tuple.Create(1, 1), Tuple.Create(6, 1), Tuple.Create(8, 5), Tuple.Create(13, 1), Tuple.Create(3, 13) }.Select(k => nodes[k]));
            // (13, 11) is one of those inner nodes, because the gap spans E0 + 11..15 and N0 +
            // 10..13.
            Assert.False(nodes.ContainsKey(Tuple.Create(13, 11)));
        }

        // The surface is written multiplied by -ScaleZ (the command's own sign; see the README).
        [Fact]
        public void Depthtiff_WritesTheAverageSurfaceAsAGeoTiff()
        {
            var dir = DtmJob.NewDir();
            string fn = Path.Combine(dir, "depth.tif");
            DtmJob.Run("depthtiff", dir, "<DepthTiff><Input dbfile=\"" + Db + "\" tiffile=\"" + fn + "\" Surface=\"Average\" ScaleZ=\"1\" NoDataValue=\"-9999\" " +
                "OverwriteExistingFile=\"yes\"/><Geodesy><Destination crs=\"32632\"/></Geodesy></DepthTiff>");

            Alvetro.GDAL.Initialize.All();
            using (var ds = Gdal.Open(fn, Access.GA_ReadOnly))
            {
                var gt = new double[6];
                ds.GetGeoTransform(gt);
                var band = ds.GetRasterBand(1);
                Func<int, int, double> z = (x, y) =>
                {
                    var v = new double[1];
                    // The cell (x, y) centre at E0 + x + 0.5 is turned into a pixel column with
                    // gt[0] and gt[1], and into a row with gt[3] and gt[5]. With gt[0] = E0 and
                    // gt[1] = 1, column x is read.
                    band.ReadRaster((int)Math.Floor((DtmJob.E0 + x + 0.5 - gt[0]) / gt[1]), (int)Math.Floor((DtmJob.N0 + y + 0.5 - gt[3]) / gt[5]), 1, 1, v, 1, 1, 0, 0);
                    return Math.Round(v[0], 2);
                };
                // The depths come out negative, and the gap cell (12, 11) holds the NoDataValue
                // -9999.
                Assert.Equal(new[] { -10.0, -10.2, -10.4, -9.0, -9999 }, new[] { z(1, 1), z(7, 5), z(12, 1), z(2, 12), z(12, 11) });
            }
        }

        [Fact]
        public void Shadedrelief_ShadesTheFilledCellsAndLeavesTheGapClear()
        {
            var dir = DtmJob.NewDir();
            string fn = Path.Combine(dir, "relief.tif");
            DtmJob.Run("shadedrelief", dir, "<ShadedRelief><Input dbfile=\"" + Db + "\" ImageFile=\"" + fn + "\" Surface=\"Average\" Color=\"Grey\" ScaleZ=\"1\" " +
                "Outlines=\"0\" OverwriteExistingFile=\"yes\"/><Geodesy><Destination crs=\"32632\"/></Geodesy></ShadedRelief>");

            Alvetro.GDAL.Initialize.All();
            using (var ds = Gdal.Open(fn, Access.GA_ReadOnly))
            {
                var gt = new double[6];
                ds.GetGeoTransform(gt);
                Func<int, int, int, int> px = (b, x, y) =>
                {
                    var v = new double[1];
                    ds.GetRasterBand(b).ReadRaster((int)Math.Floor((DtmJob.E0 + x + 0.5 - gt[0]) / gt[1]), (int)Math.Floor((DtmJob.N0 + y + 0.5 - gt[3]) / gt[5]), 1, 1, v, 1, 1, 0, 0);
                    return (int)v[0];
                };
                Assert.Equal(4, ds.RasterCount);
                // Band 4 is 255 on filled cells and 0 on the gap cell.
                Assert.Equal(new[] { 255, 255, 0 }, new[] { px(4, 1, 1), px(4, 12, 1), px(4, 12, 11) });
                // Flat cells at either level get the same shade; the rock's slopes facing and turned from the light differ.
                Assert.Equal(px(1, 1, 1), px(1, 13, 1));
                Assert.NotEqual(px(1, 1, 12), px(1, 4, 12));
                // The world file places the image as its GeoTIFF does (its first pixel's centre); the .prj names its system.
                var tfw = File.ReadAllLines(Path.Combine(dir, "relief.tfw")).Select(l => double.Parse(l, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                // The values are rounded to 6 decimals. The last two are the geotransform's corner
                // moved half a pixel inward, which is the first pixel's centre. With gt[0] =
                // 500000 and gt[1] = 1, that gives 500000.5.
                Assert.Equal(new[] { gt[1], gt[2], gt[4], gt[5], gt[0] + gt[1] / 2, gt[3] + gt[5] / 2 }, tfw.Select(v => Math.Round(v, 6)));
            }
            // The .prj must name the system given as crs 32632.
            Assert.Contains("UTM zone 32N", File.ReadAllText(Path.Combine(dir, "relief.prj")));
        }

        [Fact]
        public void Shadedrelief_AnImageFileNotTif_IsRefused()
        {
            var dir = DtmJob.NewDir();
            // Only the file extension is checked here, so the command fails before it reads any
            // data.
            Assert.Equal("ImageFile must be of type .tif", DtmJob.Error("shadedrelief", dir, "<ShadedRelief><Input dbfile=\"" + Db + "\" ImageFile=\"" + Path.Combine(dir, "r.png") +
                "\"/><Geodesy><Destination crs=\"32632\"/></Geodesy></ShadedRelief>"));
        }

        // Two side-scan intensity layers written into a new database; the merge averages them where both cover a cell.
        [Fact]
        public void Mergeintensity_AveragesTheIntensityLayersIntoOneMap()
        {
            var dir = DtmJob.NewDir();
            string fn = Path.Combine(dir, "i.db");
            var db = new CaltaTec.NaviModelDB(new Alvetro.Common.DTM.DTM.Points.Serialization.BlobPackerFactory(), fn, 100, 64, 100);
            int[] key = { 7812, 96875, 32 };
            // Both layers are 64 × 64 values, and int.MinValue marks an empty cell. l1 fills cells
            // 0–9 with 100, and l2 fills cells 5–14 with 300.
            int[] l1 = Enumerable.Range(0, 64 * 64).Select(i => i < 10 ? 100 : int.MinValue).ToArray();
            int[] l2 = Enumerable.Range(0, 64 * 64).Select(i => i >= 5 && i < 15 ? 300 : int.MinValue).ToArray();
            db.saveMap(db.getFileID("p1.all.sidescanI0", true), key, l1);
            // Both maps are saved under the same key, which the merged map is read back with.
            db.saveMap(db.getFileID("p2.all.sidescanI0", true), key, l2);

            DtmJob.Run("mergeintensity", dir, "<MergeIntensity>\n<dbfile>" + fn + "</dbfile>\n</MergeIntensity>\n");

            var merged = NaviModel.DbFactory.opendb(fn);
            var map = merged.loadMap(merged.getFileID("Intensity.map", false), key);
            // Cell 0 holds only 100 and cell 12 only 300. Cell 7 holds both, averaged to 200. Cell
            // 20 holds neither and stays empty.
            Assert.Equal(new[] { 100, 200, 300, int.MinValue }, new[] { map[0], map[7], map[12], map[20] });
        }
    }
}
