using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Alvetro.Common.MGeometry;
using NaviModel;
using Tests.NaviModelProgram;
using Xunit;

namespace Tests.JobsD2
{
    // D27 "save as" of a line (the one a dropped .gpx makes): written and read back against the input vertices.
    public class LineSaveTests
    {
        static double[] Numbers(string s) => s.Split(',').Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();

        // The .dis .xyz .kml .shp exports need a LineExport* feature the licence table's stand-in does not grant: the
        // action asks the file's name and folder, then its writer says which feature is missing and writes nothing.
        [Fact]
        public void ExportsBehindAProgramFeatureAskTheFileThenRefuse()
        {
            var w = MainWindow.Instance;
            var line = Steps.Line();
            string dir = MainWindow.Dir();
            foreach (var (item, caption, feature) in new[] { ("Displayline (*.dis)", "Displayline (*.dis)", "LineExportDis"), ("XYZ (*.xyz)", "Ascii XYZ (*.xyz)", "LineExportXyz"),
                ("Google Earth (*.kml)", "Google Earth (*.kml)", "LineExportKml"), ("ESRI Shape (*.shp)", "ESRI Shape (*.shp)", "LineExportShp") })
            {
                w.Answer();
                Steps.Export(line, item);
                w.Fill("Export " + caption, ("Name", feature), ("Folder", dir));
                Assert.True(w.Wait(() => w.Recent.Any(m => m.StartsWith("Missing Program Feature:") && m.Contains("\n" + feature + "\n"))), item + ": " + string.Join(" / ", w.Recent));
                Assert.Empty(Directory.GetFiles(dir));
            }
        }

        // Behind LineExportDis the program writes the line with EDisplayline.saveAs(vv_m, fn, 1): "x,y,cmd", -2 starting a line.
        [Fact]
        public void DisplaylineWriterWritesTheVertices()
        {
            var w = MainWindow.Instance;
            var line = Steps.Line();
            string fn = Path.Combine(MainWindow.Dir(), "Line.dis");
            Assert.True(w.Do(() => EDisplayline.saveAs(line.getPolylines().vv_m, fn, 1)));
            var rows = File.ReadAllLines(fn).Select(Numbers).ToList();
            Assert.Equal(3, rows.Count);
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(Steps.EN(i).x, rows[i][0], 2);
                Assert.Equal(Steps.EN(i).y, rows[i][1], 2);
                Assert.Equal(i == 0 ? -2 : -1, rows[i][2]);
            }
        }

        // Behind LineExportKml the program turns each line to lon/lat (en2ll) and writes it with GoogleEarthFile.
        [Fact]
        public void KmlWriterWritesTheVerticesAsLonLat()
        {
            var w = MainWindow.Instance;
            var line = Steps.Line();
            string fn = Path.Combine(MainWindow.Dir(), "Line.kml");
            var en2ll = typeof(PolylineCollectionParameters).GetMethod("en2ll", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            w.Do(() =>
            {
                var gef = new Alvetro.Utils.GoogleEarthFile();
                foreach (var points in line.getPolylines().vv_m)
                    gef.addPolyline_LL((List<EVector3D>)en2ll.Invoke(null, new object[] { points, GlobalSingleton.DataModel.GetGeodesy() }), "Export 1");
                gef.Save(fn);
            });
            var pm = XDocument.Load(fn).Descendants().Single(e => e.Name.LocalName == "Placemark");
            var p = pm.Descendants().Single(e => e.Name.LocalName == "coordinates").Value.Split(new[] { ' ', '\n', '\r' }, System.StringSplitOptions.RemoveEmptyEntries).Select(Numbers).ToList();
            Assert.Equal(3, p.Count);
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(Steps.LonLat[i][0], p[i][0], 6);
                Assert.Equal(Steps.LonLat[i][1], p[i][1], 6);
            }
        }

        // GeoJSON (shown in the line's context menu) asks the file and the minimum segment length, then writes a LineString.
        [Fact]
        public void GeoJsonExportFromTheContextMenuWritesTheVerticesAsLonLat()
        {
            var w = MainWindow.Instance;
            var line = Steps.Line();
            string fn = Path.Combine(MainWindow.Dir(), "Line.geojson");
            w.Answer();
            w.Context(line, "Export", "GeoJSON (*.geojson)");
            w.FileDialog(fn);
            var d = w.Dialog<Alvetro.Utils.EditBoxDialog>();
            w.Do(() => d.AcceptButton.PerformClick());
            Assert.True(w.Wait(() => File.Exists(fn) && new FileInfo(fn).Length > 0), string.Join(" / ", w.Recent));
            string json = File.ReadAllText(fn);
            Assert.Contains("\"LineString\"", json);
            var p = Regex.Matches(json, @"\[\s*(-?[\d.]+)\s*,\s*(-?[\d.]+)\s*\]").Cast<Match>()
                .Select(m => new[] { double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture) }).ToList();
            Assert.Equal(3, p.Count);
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(Steps.LonLat[i][0], p[i][0], 6);
                Assert.Equal(Steps.LonLat[i][1], p[i][1], 6);
            }
        }
    }
}
