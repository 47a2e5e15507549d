using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Alvetro.Common.MGeometry;
using NaviModel;
using NaviModel.Runline;
using Xunit;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsD5
{
    // D27: a line's "Line" menu (its items hidden by the General feature check; run as their click runs them): create a
    // runline, a track and a Kalman-filtered line from it; D28: a track's positions at the times of the files of a
    // photo folder; G37: a waypoint's drop position; E33: KP axis strips from a dropped .ckr file.
    public class LineMenuTests
    {
        const double E0 = JobsC.Steps.E0, N0 = JobsC.Steps.N0;

        // An L of 300 m east then 100 m north: "Create runline..." (KP 0 to its length, 0.4 km) makes a runline of its
        // corners with their KPs and the project's KP line.
        [Fact]
        public void D27_CreateRunlineMakesARunlineOfTheLinesCornersWithTheirKp()
        {
            var line = JobsC.Steps.Line("Route L", (0, 0), (300, 0), (300, 100));
            var before = W.Do(() => DM.getSelectables<NMRunline>());
            W.Click(W.Action(line, "Line", "Create runline..."));
            var range = W.Settings("Range");
            Assert.Equal(0.4, double.Parse(W.Do(() => Row(range, "End").Text.Split(' ')[0]), CultureInfo.InvariantCulture), 6);
            W.Fill("Range");
            var runline = W.Until(() => DM.getSelectables<NMRunline>().Except(before).FirstOrDefault());
            Assert.Same(runline, W.Do(() => DM.GetKpProvider()));
            var points = JobsE.Steps.Points(runline);
            Assert.Equal(3, points.Length);
            Assert.Equal(new[] { 0, 0.3, 0.4 }, points.Select(p => Math.Round(p.kp, 3)));
            Assert.Equal(new[] { E0, E0 + 300, E0 + 300 }, points.Select(p => Math.Round(p.x, 1)));
            Assert.Equal(new[] { N0, N0, N0 + 100 }, points.Select(p => Math.Round(p.y, 1)));
        }

        // "Create track..." from 10:00:00, every 10 m at 2 m/s, gives a record each 5 s along a 100 m line; the track's
        // "Track from photo directory (.etr)..." (its ExportEtr feature hides the item) takes the positions at the times in
        // the names of a folder's photos, then its .etr save stops at SaveProject (README).
        [Fact]
        public void D27_CreateTrackSamplesTheLineAndPhotoTimesGiveItsPositions()
        {
            var line = JobsC.Steps.Line("Survey run", (0, 0), (100, 0));
            var before = W.Do(() => DM.getSelectables<ETrack>());
            W.Answer("Create a new track");
            W.Click(W.Action(line, "Line", "Create track..."));
            W.Fill("Create Track", ("Start time", "2024-05-01 10:00:00"), ("Sample interval", "10"), ("Speed", "2"));
            var track = W.Until(() => DM.getSelectables<ETrack>().Except(before).FirstOrDefault());
            var records = JobsD3.Steps.Records(track);
            Assert.Equal(11, records.Count);
            Assert.Equal(new DateTime(2024, 5, 1, 10, 0, 25), records[5].time);
            Assert.Equal(E0 + 50, records[5].x / 100, 3);

            string photos = Dir();
            foreach (var name in new[] { "20240501_100010.jpg", "20240501_100035.jpg", "notes.txt" })
                File.WriteAllText(Path.Combine(photos, name), "");
            W.Answer();
            JobsC.Steps.Start(track, "onExportEtrFromPhotoDirectory");
            var folder = W.Until(() => System.Windows.Forms.Application.OpenForms.OfType<Alvetro.Utils.SelectFolderDialog>().FirstOrDefault(f => f.Visible));
            W.Do(() => { All(folder).OfType<System.Windows.Forms.TextBox>().First().Text = photos; ((System.Windows.Forms.Button)folder.AcceptButton).PerformClick(); });
            W.Message("Export .etr from photo directory");
            Assert.Contains(W.Recent, m => m.StartsWith("Missing Program Feature") && m.Contains("\nSaveProject\n"));
            Assert.False(File.Exists(Path.Combine(photos, "track.etr")));
            // What it asks per photo: the track's position at the time in its name.
            Assert.Equal(E0 + 20, W.Do(() => DM.GetAnyTrackRecordForTime(new DateTime(2024, 5, 1, 10, 0, 10), false).x) / 100, 3);
        }

        // "Create Kalman line..." filters the line's points into a polyline that follows the line.
        [Fact]
        public void D27_CreateKalmanLineFollowsTheLine()
        {
            var line = JobsC.Steps.Line("Filtered", (0, 0), (100, 0), (200, 0));
            int before = W.Do(() => DM.getSelectables<GeneralPolyline>().Count);
            W.Click(W.Action(line, "Line", "Create Kalman line..."));
            var poly = W.Until(() => DM.getSelectables<GeneralPolyline>().Skip(before).FirstOrDefault());
            var pts = W.Do(() => poly.GetExportPointList(out string _, out bool _, 0).ToList());
            Assert.True(pts.Count > 2);
            Assert.All(pts, p => Assert.InRange(p.y / 100, N0 - 0.5, N0 + 0.5));
            Assert.InRange(pts.Min(p => p.x) / 100, E0 - 1, E0 + 1);
            Assert.InRange(pts.Max(p => p.x) / 100, E0 + 199, E0 + 201);
        }

        // A waypoint's "Create Drop Positions" (offsets 12 m east, -5 m north) adds "<name>Drop_Position" beside it in its
        // file.
        [Fact]
        public void G37_CreateDropPositionsAddsAWaypointAtTheOffsets()
        {
            var xml = JobsD.Jobs.File("Drops.xml", "<?xml version=\"1.0\"?>\n<sls>\n<receiverdrops>\n" +
                $"<drop id=\"Rx9\"><position northing=\"{N0 + 10}\" easting=\"{E0 + 10}\" /></drop>\n</receiverdrops>\n<towlines>\n</towlines>\n</sls>\n");
            W.Answer("WaypointsRunlines XML file");
            W.Drop(xml);
            var file = W.Until(() => DM.getSelectables<WaypointFile>().FirstOrDefault(f => f.Name == "Drops_Rx" && f.getSelectables<Waypoint>().Count == 1));
            var rx = W.Do(() => file.getSelectables<Waypoint>().Single());
            W.Click(W.Action(rx, "Create Drop Positions"));
            W.Fill("Drop Delta Vector Offset", ("delta Easting", "12"), ("delta Northing", "-5"));
            var drop = W.Until(() => file.getSelectables<Waypoint>().FirstOrDefault(p => p.EModel.Name == "Rx9Drop_Position"));
            Assert.Equal((E0 + 22, N0 + 5), W.Do(() => (drop.Position.x, drop.Position.y)));
        }
    }
}
