using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Alvetro.Common.MGeometry;
using NaviModel;
using NaviModel.ProjectTree;
using Tests.NaviModelProgram;
using Xunit;

namespace Tests.JobsG3
{
    // G37: a waypoint file saved as .wpt and .wp3 (their ExportWpt feature hides the items and refuses the save; behind
    // it, what the save runs after its file dialog), the .wp3 dropped back (behind the drop's LoadWayPoint check), and
    // "Create Track from Waypoints".
    public class WaypointFileTests
    {
        static readonly (string name, double e, double n, double d)[] Marks = { ("A", 1000, 2000, -10), ("B", 1030, 2040, -10), ("C", 1030, 2100, -12) };

        static WaypointFile File(string name) => MainWindow.W.Do(() =>
        {
            var f = new WaypointFile();
            f.EModel.Name = name;
            MainWindow.DM.GetWaypointManager(true).AddChild(f, true);
            foreach (var m in Marks)
            {
                var wp = new Waypoint(new EVector3D(m.e, m.n, m.d));
                wp.EModel.Name = m.name;
                f.AddWayPoint(wp);
            }
            return f;
        });

        [Fact]
        public void WptAndWp3SavesHoldTheWaypointsAndTheWp3ReadsBack()
        {
            var w = MainWindow.W;
            var f = File("Marks");
            string dir = MainWindow.Dir(), wpt = Path.Combine(dir, "Marks.wpt"), wp3 = Path.Combine(dir, "Saved.wp3");
            MainWindow.Call(f, "OnSaveWpt", wpt);
            Assert.Equal(Marks.Select(m => $"\"{m.name}\",{m.e:F3},{m.n:F3},{m.d:F3}"), System.IO.File.ReadAllLines(wpt));

            Assert.True(w.Do(() => (bool)MainWindow.Call(f, "SearializeWaypointToFile", f.getSelectables<Waypoint>(), wp3)));
            var option = typeof(WaypointManager).GetNestedType("WaypointOption", BindingFlags.NonPublic);
            w.Do(() => ((DropGeneration2_jek.DropOption)Activator.CreateInstance(option, new List<string> { wp3 })).executeOption());
            var back = w.Until(() => MainWindow.DM.getSelectables<WaypointFile>().FirstOrDefault(x => x.FilePath == wp3));
            Assert.Equal(Marks, w.Do(() => back.getSelectables<Waypoint>().Select(p => (p.EModel.Name, p.Easting, p.Northing, p.Depth)).ToArray()));
        }

        // Compared with a master .wp3 that holds one waypoint more, the file does not match: the extra one is reported.
        [Fact]
        public void ComparedWithAMasterHoldingOneWaypointMoreTheFileReportsIt()
        {
            var f = File("Compared");
            string master = Path.Combine(MainWindow.Dir(), "Master.wp3"), local = Path.Combine(MainWindow.Dir(), "Local.wp3");
            // Both saved in one call on the window's thread, so no view draws the waypoints in between.
            Assert.True(MainWindow.W.Do(() => (bool)MainWindow.Call(f, "SearializeWaypointToFile", f.getSelectables<Waypoint>(), master)
                && (bool)MainWindow.Call(f, "SearializeWaypointToFile", f.getSelectables<Waypoint>().Take(2).ToList(), local)));
            Assert.Equal("Waypoint\t\tnot in Remote file\n", MainWindow.Call(f, "CompareFiles", local, master));
        }

        // Start 2026-12-13 10:00:00, a sample every 10 m at 2 m/s: A to B is 50 m (25 s), B to C 60 m (30 s).
        [Fact]
        public void TrackFromWaypointsSamplesTheirLegsAtTheSpeedGiven()
        {
            var w = MainWindow.W;
            var f = File("Route");
            w.Answer("Create a new track");
            w.Context(f, "Create Track from Waypoints");
            var form = w.Settings("Create Track");
            w.Do(() =>
            {
                var boxes = MainWindow.All(form).OfType<System.Windows.Forms.TextBox>().ToList();
                boxes[0].Text = "2026-12-13 10:00:00";
                boxes[1].Text = "10";
                boxes[2].Text = "2";
                MainWindow.Click(form, "OK");
            });
            var t = w.Until(() => MainWindow.DM.getSelectables<ETrack>().FirstOrDefault(x => x.EModel.Name == "Route"));
            var recs = w.Do(() => ((List<TrackRecord>)typeof(ETrack).GetField("m_vAllRecords", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(t)).ToList());
            Assert.Equal(12, recs.Count);
            for (int i = 0; i < 12; i++)
            {
                Assert.Equal(new DateTime(2026, 12, 13, 10, 0, 5 * i), recs[i].time);
                // 10 m on along the legs (cm): A to B straight on; B to C (60 m across, 2 m down) by its share of the leg.
                double s = (10 * i - 50) / Math.Sqrt(60 * 60 + 2 * 2);
                var p = i <= 5 ? (100000 + 600 * i, 200000 + 800 * i, -1000) : (103000, 204000 + 6000 * s, -1000 - 200 * s);
                Assert.InRange(Math.Abs(recs[i].x - p.Item1) + Math.Abs(recs[i].y - p.Item2) + Math.Abs(recs[i].z - p.Item3), 0, 0.5);
            }
        }
    }
}
