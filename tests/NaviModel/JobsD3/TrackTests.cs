using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using NaviModel;
using Tests.NaviModelProgram;
using Xunit;

namespace Tests.JobsD3
{
    // D28 tracks left after JobsD2: the other dropped formats (each reader of ETrack.LoadTrack), the .vtf export,
    // merging into the active track, and a file with no records. The drops run behind their LoadTrack check (Steps.Drop).
    public class TrackTests
    {
        static readonly string[] NewTrack = { "Create a new track" };

        static double D(string s) => double.Parse(s, CultureInfo.InvariantCulture);

        // NORCOM .dat: "date time - - x y - z" (date d/m/y, metres), no attitude: the loader derives the heading.
        [Fact]
        public void ANorcomDatFileLoadsAsATrackOfItsRecords()
        {
            Steps.Drop(NewTrack, Steps.File("Norcom.dat", "Time Easting Northing",
                "13/12/2026 10:00:00 A 1 1000.00 2000.00 B -5.0", "13/12/2026 10:00:01 A 2 1001.00 2000.00 B -5.5", "13/12/2026 10:00:02 A 3 1002.00 2000.00 B -6.0"));
            var r = Steps.Records(Steps.Track("Norcom"));
            Assert.Equal(3, r.Count);
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(new DateTime(2026, 12, 13, 10, 0, i), r[i].time);
                Assert.Equal((1000.0 + i) * 100, r[i].x, 3);
                Assert.Equal(200000.0, r[i].y, 3);
                Assert.Equal((-5.0 - 0.5 * i) * 100, r[i].z, 3);
                Assert.Equal(90.0, r[i].m_heading, 3); // due east
            }
        }

        // UKOOA P1/90: fixed-width 80-character rows, easting/northing/depth in columns 47-70, day of year and hhmmss
        // after them; the year from the "DATE OF SURVEY" header.
        [Fact]
        public void AUkooaFileLoadsAsATrackOfItsRecords()
        {
            string Row(int i) => "V" + "LINE1".PadRight(12) + "".PadRight(33) + $"{456789.1 + 10 * i,9:F1}{6543210.2 - 5 * i,9:F1}{12.5 + i,6:F1}347{11 + i:00}3000 ";
            Steps.Drop(NewTrack, Steps.File("Survey.ukooa", "H0201 DATE OF SURVEY        13.12.2026", Row(0), Row(1), Row(2)));
            var r = Steps.Records(Steps.Track("Survey"));
            Assert.Equal(3, r.Count);
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(new DateTime(2026, 12, 13, 11 + i, 30, 0), r[i].time); // day 347 of 2026
                Assert.Equal((456789.1 + 10 * i) * 100, r[i].x, 3);
                Assert.Equal((6543210.2 - 5 * i) * 100, r[i].y, 3);
                Assert.Equal((12.5 + i) * 100, r[i].z, 3);
            }
        }

        // Mobula (Gavia/Nortek) .mgtr/.mngtr: 14 fields "date time x y z . . . roll pitch heading . . ." (angles in
        // radians). The track (records 2 s apart, moving east 1 m/s) also serves the .vtf export.
        static readonly string[] Gavia = { "2026-12-13,10.00.00.000,1000.0,2000.0,-5.0,0,0,0,0.0174533,0.0349066,1.5707963,0,0,0",
            "2026-12-13,10.00.02.000,1002.0,2000.0,-6.0,0,0,0,0.0174533,0.0349066,1.5707963,0,0,0", "header line",
            "2026-12-13,10.00.04.000,1004.0,2000.0,-7.0,0,0,0,0.0174533,0.0349066,1.5707963,0,0,0" };

        static ETrack gavia;

        static ETrack GaviaTrack()
        {
            if (gavia != null) return gavia;
            Steps.Drop(NewTrack, Steps.File("Gavia.mgtr", Gavia));
            return gavia = Steps.Track("Gavia");
        }

        // The SBD splitter (Tools) with a track: its form's OK starts the split with the file typed there; with no line in
        // the project as its boundary, it stops there and says so.
        [Fact]
        public void TheSbdSplittersOkStartsTheSplitWithItsFile()
        {
            GaviaTrack();
            var w = MainWindow.Instance;
            w.Answer();
            string sbd = Steps.File("Dive.sbd", "");
            w.Menu("SBDSplitter");
            w.Fill("SBD Splitter", ("SBD File or Folder", sbd));
            Assert.Equal("No Boundary: You must select a boundary to split sbd", w.Message("No Boundary"));
            Assert.Equal(sbd, Alvetro.Utils.Recent.getString("RecentSplitSBDFile", ""));
        }

        [Fact]
        public void AMobulaTrackLoadsAsATrackOfItsRecords()
        {
            var r = Steps.Records(GaviaTrack());
            Assert.Equal(3, r.Count);
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(new DateTime(2026, 12, 13, 10, 0, 2 * i), r[i].time);
                Assert.Equal((1000.0 + 2 * i) * 100, r[i].x, 3);
                Assert.Equal((-5.0 - i) * 100, r[i].z, 3);
                Assert.Equal(1.0, r[i].m_roll, 3);
                Assert.Equal(2.0, r[i].m_pitch, 3);
                Assert.Equal(90.0, r[i].m_heading, 3);
            }
        }

        // A StereoSlam camera file (camera groups under chunk/cameras, each camera's pose a "transform" after its
        // "reference": longitude, latitude, height and yaw, pitch, roll in degrees): its drop's "Run StereoSlam" makes a
        // track of the group, where a camera whose transform is the identity sits at its reference's pose.
        [Fact]
        public void AStereoSlamCameraFileLoadsAsATrackAtItsReferencesPose()
        {
            var w = MainWindow.Instance;
            string fn = Steps.File("Slam.xml", "<?xml version=\"1.0\"?>", "<document><chunk><cameras><group id=\"0\" label=\"SlamDive\">",
                "<camera id=\"0\" label=\"Cam_100000_000_13122026_a\"><transform>1 0 0 0 0 1 0 0 0 0 1 0 0 0 0 1</transform>",
                "<reference x=\"9.01\" y=\"56.02\" z=\"-20\" yaw=\"30\" pitch=\"2\" roll=\"1\" enabled=\"true\"/></camera>",
                "</group></cameras></chunk></document>");
            w.Answer("Run StereoSlam");
            w.Drop(fn);
            var r = Steps.Records(Steps.Track("SlamDive")).Single();
            var en = w.Do(() => MainWindow.DM.GetGeodesy().LonLat2EN_m(new Alvetro.Common.MGeometry.EVector2D(9.01, 56.02)));
            Assert.Equal(new DateTime(2026, 12, 13, 10, 0, 0), r.time);
            Assert.Equal(en.x * 100, r.x, 3);
            Assert.Equal(en.y * 100, r.y, 3);
            Assert.Equal(-2000.0, r.z, 3);
            Assert.Equal(new[] { 1.0, 2.0, 30.0 }, new[] { r.m_roll, r.m_pitch, r.m_heading }.Select(a => Math.Round(a, 3)));
        }

        // Relative pipe .rep: the vehicle track embedded in it, and a pipe line at the forward/port/up offsets of its
        // rows (heading 0: forward is north, port west, up up); a "1" flag starts the pipe.
        [Fact]
        public void ARelativePipeFileLoadsItsTrackAndItsPipe()
        {
            string Row(int i) => $"2026-12-13T12:00:0{i}.000;{3000 + i}.000;4000.000;-20.000;0.000;0.000;0.000;0.500;0.250;1.000;0.000;NA;{(i == 0 ? 1 : 0)};0.000;0.000";
            Steps.Drop(new[] { "Use Embedded Track", "Create a new track" }, Steps.File("Cable.rep", "#Rep Format 1.02",
                "#Datetime; Easting; Northing; Depth; Roll; Pitch; Heading; d_forward; d_port; d_up; DVL; DOC; Cable Flag; Mean multibeam; KP", Row(0), Row(1), Row(2)));
            var r = Steps.Records(Steps.Track("Cable"));
            Assert.Equal(3, r.Count);
            Assert.Equal(new DateTime(2026, 12, 13, 12, 0, 2), r[2].time);
            Assert.Equal(300200.0, r[2].x, 3);
            Assert.Equal(-2000.0, r[2].z, 3);
            var w = MainWindow.Instance;
            var pipe = w.Until(() => MainWindow.DM.getSelectables<EDigitizedLine>().FirstOrDefault(l => l.m_type == EDigitizedLine.Types.Pipe
                && l.m_vPointList_cm.Count == 3 && Math.Abs(l.m_vPointList_cm[0].x - 299975) < 1));
            var p = w.Do(() => pipe.m_vPointList_cm.ToList());
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal((3000 + i) * 100 - 25.0, p[i].x, 3);
                Assert.Equal(400050.0, p[i].y, 3);
                Assert.Equal(-2100.0, p[i].z, 3);
            }
        }

        // "Video Track Format (.vtf)..." of the active track (activated through its context menu; the ExportVtf
        // feature hides the export item, the export has no check of its own): one row per second, interpolated.
        [Fact]
        public void VideoTrackFormatExportWritesARowEachSecond()
        {
            var w = MainWindow.Instance;
            var t = GaviaTrack();
            w.Context(t, "Activate");
            Assert.True(w.Wait(() => MainWindow.DM.getTrack(null) == t));
            string fn = Path.Combine(MainWindow.Dir(), "Gavia.vtf");
            w.Answer("OK");
            w.Form.BeginInvoke(new Action(() => typeof(ETrack).GetMethod("onExportVideoTrackFormat", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(t, null)));
            w.FileDialog(fn);
            Assert.StartsWith("Export of Video Track Format", w.Message("Export of Video Track Format"));
            var rows = File.ReadAllLines(fn).Skip(1).Select(l => l.Split(',')).ToList();
            Assert.Equal(4, rows.Count); // 10:00:00 to 10:00:04, whole seconds before the end
            for (int i = 0; i < 4; i++)
            {
                Assert.Equal("13.12.2026", rows[i][0]);
                Assert.Equal($"10:00:0{i}.000", rows[i][1]);
                Assert.Equal(1000.0 + i, D(rows[i][2]), 2);
                Assert.Equal(2000.0, D(rows[i][3]), 2);
                Assert.Equal(5.0 + 0.5 * i, D(rows[i][4]), 2); // sensor z is the depth, -z
                Assert.Equal(new[] { 1.0, 2.0, 90.0 }, rows[i].Skip(5).Take(3).Select(s => Math.Round(D(s), 2)));
                Assert.Equal("0", rows[i][10]);
                Assert.Equal($"00:00:0{i}.000", rows[i][13]);
            }
        }

        // Merging tracks: the active track (activated through its context menu) takes a dropped file's records when
        // the drop's question is answered "Add to active track"; a gap over 10 s splits it into two lines.
        [Fact]
        public void ADropAddedToTheActiveTrackMergesIntoIt()
        {
            var w = MainWindow.Instance;
            Steps.Drop(NewTrack, Steps.File("Leg1.mngtr", Gavia[0].Replace("10.00.00", "14.00.00"), Gavia[1].Replace("10.00.02", "14.00.01")));
            var t = Steps.Track("Leg1");
            w.Context(t, "Activate");
            Assert.True(w.Wait(() => MainWindow.DM.getTrack(null) == t));
            Steps.Drop(new[] { "Add to active track" }, Steps.File("Leg2.mngtr", Gavia[0].Replace("10.00.00", "14.01.00"), Gavia[1].Replace("10.00.02", "14.01.01")));
            var r = Steps.Records(t);
            Assert.Equal(new[] { 0, 1, 60, 61 }, r.Select(x => (int)(x.time - new DateTime(2026, 12, 13, 14, 0, 0)).TotalSeconds));
            Assert.Equal(2, w.Do(() => t.numLines));
            Assert.False(w.Do(() => MainWindow.DM.getSelectables<ETrack>().Any(x => x.EModel.Name == "Leg2")));
        }

        // A track file without one record it can read: the drop adds no track and says so.
        [Fact]
        public void AFileWithoutRecordsAddsNoTrack()
        {
            var w = MainWindow.Instance;
            Steps.Drop(NewTrack, Steps.File("Empty.dat", "Date Time Line Shot Easting Northing Flag Depth", "no data"));
            Assert.Equal("Add track data: No track data to add", w.Message("Add track data"));
            Assert.False(w.Do(() => MainWindow.DM.getSelectables<ETrack>().Any(x => x.EModel.Name == "Empty")));
        }
    }
}
