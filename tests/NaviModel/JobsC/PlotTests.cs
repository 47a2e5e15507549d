using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;
using System.Windows.Forms;
using Alvetro.Utils;
using NaviModel;
using static Tests.NaviModelProgram.MainWindow;
using Xunit;
using static Tests.JobsC.Steps;

namespace Tests.JobsC
{
    // Job C22: contours, charts and plots of a terrain model made of two files, p1 (6 x 4 cells) and p2 (the next
    // 4 x 4 cells), whose depth grows by 1 m a column from 10 m: 10 + i at the centre of column i.
    public class PlotTests
    {
        static readonly Lazy<DBSurvey> Slope = new Lazy<DBSurvey>(() =>
            W.Dtm("slope", Xyz("p1", 0, 6, 4, (i, j) => 10 + i), Xyz("p2", 6, 4, 4, (i, j) => 16 + i)));

        static PolylineCollectionParameters Polylines(ENMSelectable line) => W.Do(() =>
        {
            var pcp = new PolylineCollectionParameters(PolylineCollectionParameters.polylineTask.collectCapabilities, line);
            line.getPolylineCollection(pcp);
            return pcp;
        });

        // The model's "Create charts..." with "Charts for each file": a chart series with one chart a file, each on
        // the file's cells.
        [Fact]
        public void C22_ChartsForEachFileCoverTheirFilesCells()
        {
            var s = Slope.Value;
            W.Answer("Charts for each file");
            W.Context(s, "Create charts...");
            var series = W.Until(() => DM.getSelectables<ChartSeries>().FirstOrDefault(c => c.getSelectables<Chart>().Count == 2));
            var boxes = W.Do(() => series.getSelectables<Chart>().Select(c => c.GetBoundingBox()).OrderBy(b => b.xmin).ToList());
            Assert.Equal(new[] { E0, E0 + 6, N0, N0 + 4 }, new[] { boxes[0].xmin, boxes[0].xmax, boxes[0].ymin, boxes[0].ymax }.Select(v => v / 100));
            Assert.Equal(new[] { E0 + 6, E0 + 10, N0, N0 + 4 }, new[] { boxes[1].xmin, boxes[1].xmax, boxes[1].ymin, boxes[1].ymax }.Select(v => v / 100));
        }

        // A boundary's "Create Contours..." stops at ExportContour, which the licence table does not grant, twice: when
        // it asks for the contour settings (GetContourSettingsFromUser) and in the chart command that draws them. Past
        // the first (startCreate with the settings window's defaults), it offers the model's cell size, 1 m, and runs
        // the command to the second: no contours come. Past the second, ContourBuilder traces the 12 m line.
        [Fact]
        public void C22_BehindTheContourChecksThe12mLineLiesWhereTheModelIs12mDeep()
        {
            var s = Slope.Value;
            var line = Line("Frame", (0.2, 0.2), (9.8, 0.2), (9.8, 3.8), (0.2, 3.8), (0.2, 0.2));
            W.Do(() => DM.SetSurvey(s));
            W.Answer();
            Assert.Null(W.Do(() => DM.GetContourSettingsFromUser()));
            Assert.Contains("\nExportContour\n", W.Message("Missing Program Feature"));
            W.Answer();
            var settings = new NaviModel.Commands.ChartExportCommand.Settings
            {
                contourOptions = W.Do(() => new ContourOptions()),
                bExportGrid = false, bExportImage = false, bExportPoints = false, bExportBathyPlot = false, bExportObj = false,
                bExportContours = true,
                Geodesy = W.Do(() => DM.GetGeodesy()),
                us = GlobalUnitScheme.instance,
            };
            Start(Polylines(line), "startCreate", settings, "Contours");
            var cell = W.Dialog<EditBoxDialog>();
            Assert.Equal(1, W.Do(() => double.Parse(cell.UserInputText.Split(' ')[0], System.Globalization.CultureInfo.InvariantCulture)));
            W.Do(() => ((Button)cell.AcceptButton).PerformClick());
            Assert.Contains("\nExportContour\n", W.Message("Missing Program Feature"));
            Assert.Empty(W.Do(() => DM.getSelectables<NMContours>()));

            // Behind the check, what ExportContours does on the model's 1 m cells: their height map (cm) over the frame's
            // rectangle, times 100, cells lying on a level moved off it, traced by ContourBuilder at the 12 m level. The line
            // runs north through the frame where the depth is 12 m, at the centre of column 2.
            var rect = new ERect(new EVector2D((E0 + 5) * 100, (N0 + 2) * 100), 1000, 400);
            var cmd = W.Do(() => new NaviModel.Commands.ChartExportCommand(rect, "Frame", 100, s, settings, DM));
            var map = W.Do(() => NaviModel.Commands.ChartExportCommand.buildHeightMap(rect, new List<BaseSurvey> { s }, 100, rect.GetPolygon(), new ProgressScope("Contours", 1, null, null)));
            W.Do(() => map.scale(100));
            Call(cmd, "applyCheat", map, 10000);
            var lines = (List<List<EVector3D>>)Call(cmd, "calculateContourLines", new Transform(rect, 100), map, 120000L, 120000L, 10000L, 100, null);
            var line12 = Assert.Single(lines);
            Assert.All(line12, v => Assert.Equal((E0 + 2.5) * 100, v.x, 0));
            Assert.All(line12, v => Assert.Equal(120000, v.z, 0));
            Assert.Equal(new[] { N0 + 0.5, N0 + 3.5 }, new[] { line12.Min(v => v.y), line12.Max(v => v.y) }.Select(v => v / 100));
        }

        // A line's "Create PDF Cross Profiles..." offers the line from 0 to its whole length (9 m), then its export
        // stops at ExportPdfProfiles, which the licence table does not grant.
        [Fact]
        public void C22_PdfCrossProfilesOfferTheLinesLengthThenStopAtTheirFeatureCheck()
        {
            var line = Line("Cross", (0.5, 2), (9.5, 2));
            W.Answer();
            Start(Polylines(line), "onCreatePdfCrossProfiles");
            var f = W.Dialog<ExportPDFCrossProfiles>();
            Assert.Equal(new[] { 0.0, 9 }, W.Do(() => new[] { "Start", "End" }.Select(n => double.Parse(f.Controls.Find(n, true)[0].Text.Split(' ')[0], System.Globalization.CultureInfo.InvariantCulture)).ToArray()));
            W.Do(() => ((Button)f.AcceptButton).PerformClick());
            Assert.Contains("\nExportPdfProfiles\n", W.Message("Missing Program Feature"));
        }
    }
}
