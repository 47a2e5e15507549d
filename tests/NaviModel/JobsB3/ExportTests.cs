using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using NaviModel;
using Xunit;
using static Tests.JobsB.Job;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsB3
{
    // Job C23: a terrain model's exports beyond the ESRI grid (JobsB), on the two-file model of JobsB (a: 8 x 8 cells at
    // 10 m plus the column number, b: the next 8 columns at 30 m).
    public class ExportTests
    {
        static string[] Lines(string fn) => File.Exists(fn) ? File.ReadAllLines(fn) : new string[0];

        static double[] Numbers(string line) => line.Split(' ').Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();

        // "Points..." writes each file's soundings to a file of its own; "Points in Intervals..." (10 to 40 m by 10 m)
        // writes each sounding to the file of its depth interval.
        [Fact]
        public void C23_PointsGoToAFilePerSourceAndPointsInIntervalsToAFilePerDepthInterval()
        {
            var s = Dtm.Value;
            string d = Dir(), di = Dir();
            W.Answer();
            W.Context(s, "Export", "Points...");
            W.Fill("Export points", ("Folder", d));
            Assert.True(W.Wait(() => Lines(Path.Combine(d, "a.xyz")).Length == 64 && Lines(Path.Combine(d, "b.xyz")).Length == 64, 60));
            var a = Lines(Path.Combine(d, "a.xyz"));
            Assert.Contains(a, l => l == $"{E0 + 3.5:F2} {N0 + 2.5:F2} 13.00");

            W.Context(s, "Export", "Points in Intervals...");
            W.Fill("Export Intervals", ("Min depth", "10"), ("Max depth", "40"), ("Interval", "10"));
            W.Fill("Export points", ("Folder", di));
            string Interval(int i, int min) => Path.Combine(di, $"Interval {i:D2} ({min:000.00} to {min + 10:000.00}).xyz");
            Assert.True(W.Wait(() => File.Exists(Interval(3, 30)) && File.ReadAllLines(Interval(3, 30)).Length == 64, 60));
            Assert.True(W.Wait(() => File.ReadAllLines(Interval(1, 10)).Length == 64, 60));
            Assert.Empty(File.ReadAllLines(Interval(2, 20)));
            Assert.All(File.ReadAllLines(Interval(1, 10)), l => Assert.InRange(Numbers(l)[2], 10, 17));
        }

        // "Points..." with depths in feet and eastings/northings in metres: the depth column is in feet.
        [Fact]
        public void C23_PointsWriteDepthsInTheDepthUnit()
        {
            var s = Dtm.Value;
            string d = Dir();
            var units = W.Do(() => DM.projectSettings.unitSettings);
            W.Do(() => { units._zUnit = Alvetro.Utils.UnitScheme.LengthUnits.InternationalFeet; units.SetUnits(); });
            try
            {
                W.Answer();
                W.Context(s, "Export", "Points...");
                W.Fill("Export points", ("Folder", d));
                Assert.True(W.Wait(() => Lines(Path.Combine(d, "a.xyz")).Length == 64, 60));
                Assert.Contains($"{E0 + 3.5:F2} {N0 + 2.5:F2} 42.65", Lines(Path.Combine(d, "a.xyz")));
            }
            finally
            {
                W.Do(() => { units._zUnit = Alvetro.Utils.UnitScheme.LengthUnits.Meter; units.SetUnits(); });
            }
        }

        // "Grid..." with the format "easting northing average depth" writes a line per cell centre.
        [Fact]
        public void C23_GridWritesTheSurfaceAtTheCellCentres()
        {
            var s = Dtm.Value;
            string d = Dir();
            W.Answer();
            W.Context(s, "Export", "Grid...");
            W.Fill("Export Grid", ("Format", "{Easting,2} {Northing,2} {Average,2}"), ("Name", "grid"), ("Folder", d));
            W.Message("Grid Complete");
            var cells = File.ReadAllLines(Path.Combine(d, "grid.xyz")).Where(l => l.Trim().Length > 0).Select(l => Numbers(l.Trim())).ToList();
            Assert.Equal(128, cells.Count);
            Assert.Contains(cells, c => c.SequenceEqual(new[] { E0 + 3.5, N0 + 2.5, 13 }));
            Assert.Contains(cells, c => c.SequenceEqual(new[] { E0 + 12.5, N0 + 6.5, 30 }));
        }

        // "Georeferenced Image..." (PNG, the model's own cells) writes an image of 16 x 8 pixels, one a cell, with its
        // world file at the first cell's centre. (Its colours come from the model's tile textures, empty here: README.)
        [Fact]
        public void C23_GeoreferencedImageHasAPixelPerCellAndItsWorldFile()
        {
            var s = Dtm.Value;
            string d = Dir();
            W.Answer();
            W.Context(s, "Export", "Georeferenced Image...");
            W.Fill("Georeferenced Image(s)", ("Name", "image"), ("Folder", d));
            W.Message("Save georeferenced image(s)");
            using (var image = new Bitmap(Path.Combine(d, "image.png")))
            {
                Assert.Equal((16, 8), (image.Width, image.Height));
            }
            var world = File.ReadAllLines(Path.Combine(d, "image.pgw")).Select(l => double.Parse(l, CultureInfo.InvariantCulture)).ToArray();
            Assert.Equal(new[] { 1, 0, 0, -1, E0 + 0.5, N0 + 7.5 }, world);
        }

        // The single-band rasters and LAS/Z (offered once the log command "deprecatedoptions" turns deprecated options
        // on) stop at their ExportShadedRelief feature.
        [Fact]
        public void C23_RasterAndLasExportsStopAtTheirFeature()
        {
            var s = Dtm.Value;
            W.Command("deprecatedoptions");
            try
            {
                foreach (var item in new[] { "Single band Raster from Surface maps...", "Single band Raster from NaviEdit maps (A,I,R)...", "LAS/Z (*.las/z)..." })
                {
                    W.Answer();
                    W.Context(s, "Export", item);
                    Assert.Contains("\nExportShadedRelief\n", W.Message("Missing Program Feature"));
                }
            }
            finally
            {
                W.Command("deprecatedoptions");
            }
        }
    }
}
