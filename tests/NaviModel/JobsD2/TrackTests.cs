/*
 * Loads one three-record track file and exercises its two text exports. Track writes Dive.etr,
 * loads it on the UI thread through ETrack.LoadTrack and DataModel.addTrackData, and caches the
 * resulting node in a static field, so every test in the class shares that one track whichever
 * test runs first. The export tests invoke the private menu handlers by reflection with
 * BeginInvoke, fill the file dialog each one opens, and compare the written rows field by field
 * with the source lines.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using NaviModel;
using Tests.NaviModelProgram;
using Xunit;

namespace Tests.JobsD2
{
    // D28 tracks. A dropped .etr stops at LoadTrack (the licence table's stand-in grants no feature; JobsD checks that
    // refusal); behind it the drop does ETrack.LoadTrack and DataModel.addTrackData, as these tests do.
    public class TrackTests
    {
        // "date time x y z roll pitch heading tide", date d.m.y, positions in metres.
        static readonly string[] Etr = { "13.12.2026 10:00:00 1000.0 2000.0 -5.0 0 0 90 0", "13.12.2026 10:00:01 1001.5 2000.5 -5.5 0 0 90 0", "13.12.2026 10:00:02 1003.0 2001.0 -6.0 0 0 90 0" };

        /// <summary>
        /// Shared by all tests, and set only once the track node has been found.
        /// </summary>
        static ETrack track;

        static ETrack Track()
        {
            if (track != null) return track;
            var w = MainWindow.Instance;
            string fn = Path.Combine(MainWindow.Dir(), "Dive.etr");
            File.WriteAllLines(fn, Etr);
            w.Answer("Create a new track");
            w.Do(() =>
            {
                List<TrackRecord> recs = ETrack.LoadTrack(fn, out bool ok);
                Assert.True(ok);
                GlobalSingleton.DataModel.addTrackData(recs, Path.GetFileNameWithoutExtension(fn));
            });
            // The node is looked up by the file name without extension, which is the name passed
            // to addTrackData.
            return track = w.Until(() => GlobalSingleton.DataModel.getSelectables<ETrack>().FirstOrDefault(t => t.EModel.Name == "Dive"));
        }

        /// <summary>
        /// Copies the private record list on the UI thread so the test can read it after the call
        /// returns.
        /// </summary>
        static List<TrackRecord> Records(ETrack t) => MainWindow.Instance.Do(() =>
            ((List<TrackRecord>)typeof(ETrack).GetField("m_vAllRecords", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(t)).ToList());

        [Fact]
        public void AnEtrLoadsAsATrackOfItsRecords()
        {
            var recs = Records(Track());
            Assert.Equal(3, recs.Count);
            Assert.Equal(new DateTime(2026, 12, 13, 10, 0, 2), recs[2].time);
            // Positions are held in centimetres: 1003.0 m in the file reads back as 100300, and z
            // -6.0 reads back as -600.
            Assert.Equal(100300.0, recs[2].x, 3);
            Assert.Equal(200100.0, recs[2].y, 3);
            Assert.Equal(-600.0, recs[2].z, 3);
        }

        // "Standard Position File (.nav)..." (its ExportStdPos feature hides the item; the export has no check of its own).
        [Fact]
        public void StandardPositionFileExportWritesTimeAndPositions()
        {
            var w = MainWindow.Instance;
            var t = Track();
            string fn = Path.Combine(MainWindow.Dir(), "Dive.nav");
            w.Answer();
            // BeginInvoke returns at once and leaves the handler running on the UI thread while
            // this thread answers its save dialog with fn.
            w.Form.BeginInvoke(new Action(() => typeof(ETrack).GetMethod("onExportStandardPositionFile", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(t, null)));
            w.FileDialog(fn);
            // Waits until all three lines are written; on a timeout, the failure message lists the
            // window's recent messages.
            Assert.True(w.Wait(() => File.Exists(fn) && File.ReadAllLines(fn).Length == 3), string.Join(" / ", w.Recent));
            var rows = File.ReadAllLines(fn).Select(l => l.Split(' ')).ToList();
            for (int i = 0; i < 3; i++)
            {
                var e = Etr[i].Split(' ');
                // The first column is the record's day as eight digits, and the second is the
                // file's time with milliseconds appended.
                Assert.Equal("20261213", rows[i][0]);
                Assert.Equal(e[1] + ".000", rows[i][1]);
                for (int k = 2; k < 5; k++)
                    Assert.Equal(double.Parse(e[k], CultureInfo.InvariantCulture), double.Parse(rows[i][k], CultureInfo.InvariantCulture), 3);
            }
        }

        // "Visualsoft track (.csv)..." (ExportVisualSoft hides the item; ExportVisualSoftCsv has no check of its own).
        [Fact]
        public void VisualsoftCsvExportWritesPositionsHeadingAndDepth()
        {
            var w = MainWindow.Instance;
            var t = Track();
            string fn = Path.Combine(MainWindow.Dir(), "Dive.csv");
            w.Answer();
            w.Form.BeginInvoke(new Action(() => typeof(ETrack).GetMethod("onExportVisualSoftCsv", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(t, null)));
            w.FileDialog(fn);
            Assert.True(w.Wait(() => File.Exists(fn) && new FileInfo(fn).Length > 0), string.Join(" / ", w.Recent));
            var text = File.ReadAllText(fn);
            // Only rows with 11 columns whose time starts with 10:00 count as data rows, which
            // leaves out any header lines.
            var rows = File.ReadAllLines(fn).Select(l => l.Split(',').Select(c => c.Trim()).ToArray()).Where(r => r.Length == 11 && r[1].StartsWith("10:00")).ToList();
            Assert.True(rows.Count == 3, text);
            for (int i = 0; i < 3; i++)
            {
                var e = Etr[i].Split(' ');
                // Each pair is (CSV column, source field): x goes to 2, y to 3, depth z to 8 and
                // heading (field 7) to 6, each compared to two decimals.
                foreach (var (col, k) in new[] { (2, 2), (3, 3), (8, 4), (6, 7) })
                    Assert.Equal(double.Parse(e[k], CultureInfo.InvariantCulture), double.Parse(rows[i][col], CultureInfo.InvariantCulture), 2);
            }
        }
    }
}
