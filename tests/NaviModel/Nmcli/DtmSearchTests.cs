/*
 * Tests findgaps and findrocks on the shared createdtm database. Each test runs the command in a
 * new directory, then reads its log and the PolygonEvent elements of the dtm.xml it exported. The
 * gap test also reads the shapefile's header fields and checks the index file's size.
 */
using System;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Tests.Nmcli
{
    /// <summary>findgaps and findrocks on the createdtm database (DtmJob describes the survey: one 12-cell gap, one rock).</summary>
    [Collection("NmcliDtm")]
    public class DtmSearchTests
    {
        [Fact]
        public void Findgaps_FindsTheHoleInTheSurvey()
        {
            var dir = DtmJob.NewDir();
            string outdir = Path.Combine(dir, "gaps");
            var log = DtmJob.Run("findgaps", dir, "<FindGaps><dbfile>" + DtmJob.Db + "</dbfile><PointsRequiredForGoodCell>1</PointsRequiredForGoodCell>" +
                "<CellsRequiredForGap>10</CellsRequiredForGap><ExportFolder>" + outdir + "</ExportFolder></FindGaps>");

            // There are 12 empty cells out of 16 × 16 = 256, which is 4.6875% and prints as 4.69%.
            Assert.Contains("stats:Fail cells: 12 (4.69%)", log);
            Assert.Contains("stats:Total gaps: 1", log);
            var gap = Events(Path.Combine(outdir, "dtm.xml")).Single();
            Assert.Equal("Cells|12", gap.Element("StaticData").Element("S1").Value);
            // The gap covers 12 cells. Its extents are 3 cells by 4, which matches the 4 × 3 box
            // in the shapefile.
            Assert.Equal(new[] { 12.0, 3, 4 }, new[] { "Area", "Width", "Length" }.Select(n => Num(gap, n)));
            Assert.InRange(Num(gap, "Easting"), DtmJob.E0 + 11, DtmJob.E0 + 15);
            Assert.InRange(Num(gap, "Northing"), DtmJob.N0 + 10, DtmJob.N0 + 13);
            // The shapefile holds the gap as one polygon with depths (shape type 15) over its cells' edges: its header's box, its index's one record.
            var shp = File.ReadAllBytes(Path.Combine(outdir, "dtm.shp"));
            // In the ESRI shapefile header, the shape type is the little-endian int at byte 32.
            // The box follows as Xmin, Ymin, Xmax, Ymax doubles from byte 36.
            Assert.Equal(15, BitConverter.ToInt32(shp, 32));
            Assert.Equal(new[] { DtmJob.E0 + 11, DtmJob.N0 + 10, DtmJob.E0 + 15, DtmJob.N0 + 13 }, Enumerable.Range(0, 4).Select(i => Math.Round(BitConverter.ToDouble(shp, 36 + 8 * i), 3)));
            // A .shx file is a 100-byte header plus 8 bytes per record, so 108 bytes means exactly
            // one record.
            Assert.Equal(108, new FileInfo(Path.Combine(outdir, "dtm.shx")).Length);
        }

        [Fact]
        public void Findgaps_ZeroCellsForAGap_IsRefused()
        {
            var dir = DtmJob.NewDir();
            // A gap must have at least one cell, so zero is refused as an error.
            Assert.Equal("Cells required must be > 0", DtmJob.Error("findgaps", dir, "<FindGaps><dbfile>" + DtmJob.Db + "</dbfile><CellsRequiredForGap>0</CellsRequiredForGap>" +
                "<ExportFolder>" + dir + "</ExportFolder></FindGaps>"));
        }

        // The 1 m high rock of 2 x 2 cells is found; the 0.2 m steps between the two files' levels stay below the filter.
        [Fact]
        public void Findrocks_FindsTheRock()
        {
            var dir = DtmJob.NewDir();
            string outdir = Path.Combine(dir, "rocks");
            var log = DtmJob.Run("findrocks", dir, "<FindRocks><dbfile>" + DtmJob.Db + "</dbfile><ExportFolder>" + outdir + "</ExportFolder><Slope>12 deg</Slope>" +
                "<Filter MinHeight=\"0.5 m\" MaxHeight=\"2 m\" MinDiameter=\"0 m\" MaxDiameter=\"10 m\" MinVolume=\"0 m3\" MaxVolume=\"100 m3\"/></FindRocks>");

            Assert.Contains("Found 1 rocks", log);
            var rock = Events(Path.Combine(outdir, "dtm.xml")).Single();
            // The rock stands 1 m above the 10 m seabed, so its top lies at 9 m.
            Assert.Equal(new[] { 1.0, 9.0 }, new[] { Num(rock, "Height"), Num(rock, "Depth") });
            Assert.InRange(Num(rock, "Easting"), DtmJob.E0 + 2, DtmJob.E0 + 4);
            Assert.InRange(Num(rock, "Northing"), DtmJob.N0 + 12, DtmJob.N0 + 14);
        }

        /// <summary>
        /// Collects every PolygonEvent at any depth of the exported XML.
        /// </summary>
        static System.Collections.Generic.IEnumerable<XElement> Events(string fn) => XDocument.Load(fn).Descendants("PolygonEvent");

        static double Num(XElement e, string name) => double.Parse(e.Element(name).Value, CultureInfo.InvariantCulture);
    }
}
