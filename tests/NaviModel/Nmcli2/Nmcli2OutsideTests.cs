using System;
using System.IO;
using Xunit;

namespace Tests.Nmcli
{
    /// <summary>
    /// The commands that need what is not here: a NaviEdit SQL Server (track2shape, runline2shape), a NaviSuite
    /// DeepLearning server (cameraeventing) and video decoding (extracteventframes). Each runs to that point on local
    /// input and the test checks what it reports.
    /// </summary>
    [Collection("Nmcli2")]
    public class Nmcli2OutsideTests
    {
        const string Geodesy = "<Geodesy><Destination crs=\"32632\"/></Geodesy>";

        // The block list is read, then the first block is opened on the SQL Server named (no server on 127.0.0.1:1).
        [Fact]
        public void Track2shape_ReadsTheBlocksAndStopsAtTheNaviEditServer()
        {
            var dir = Nmcli2Job.NewDir();
            var shp = Path.Combine(dir, "tracks.shp");
            var e = Assert.ThrowsAny<Exception>(() => Nmcli2Job.Run("track2shape", dir, "<Track2Shape><Shape path=\"" + shp + "\" OverwriteExistingFile=\"yes\"/>" + Geodesy +
                "<Database SqlServer=\"127.0.0.1,1\" DatabaseName=\"Survey\" BlockIds=\"12 13\"/></Track2Shape>"));
            Assert.IsAssignableFrom<System.Data.Common.DbException>(e);
            Assert.False(File.Exists(shp));
        }

        // The database's folder tree is read from the SQL Server named (no server on 127.0.0.1:1).
        [Fact]
        public void Runline2shape_StopsAtTheNaviEditServer()
        {
            var dir = Nmcli2Job.NewDir();
            var e = Assert.ThrowsAny<Exception>(() => Nmcli2Job.Run("runline2shape", dir, "<Runline2Shape><Shape ShapeFile=\"" + Path.Combine(dir, "r.shp") +
                "\" OverwriteExistingFile=\"yes\"/>" + Geodesy + "<Database SqlServer=\"127.0.0.1,1\" DatabaseName=\"Survey\" Folder=\"A/B\"/></Runline2Shape>"));
            Assert.IsAssignableFrom<System.Data.Common.DbException>(e);
        }

        // Track and images are loaded; the DeepLearning server (127.0.0.1:1) is not there.
        [Fact]
        public void Cameraeventing_LoadsTrackAndCameraAndStopsAtTheDeepLearningServer()
        {
            var dir = Nmcli2Job.NewDir();
            var track = Path.Combine(dir, "nav.etr");
            File.WriteAllText(track, "#DAY-MONTH-YEAR HOUR:MIN:SEC.AAA EASTING NORTHING DEPTH ROLL PITCH HEADING TIDE\n#Source=a\n" +
                "17-08-21 10:00:00.000 500000.00 6200000.00 12.00 0 0 90 0\n17-08-21 10:00:01.000 500001.00 6200000.00 12.00 0 0 90 0\n");
            var cam = Directory.CreateDirectory(Path.Combine(dir, "cam")).FullName;
            foreach (var n in new[] { "20210817-100000.000@Cam1.jpg", "20210817-100001.000@Cam1.jpg" })
                using (var bmp = new System.Drawing.Bitmap(8, 8)) bmp.Save(Path.Combine(cam, n), System.Drawing.Imaging.ImageFormat.Jpeg);
            var e = Assert.Throws<ArgumentException>(() => Nmcli2Job.Run("cameraeventing", dir, "<CameraEventing><Event collection=\"\"/><Export path=\"" + dir +
                "\"/><Server IP=\"127.0.0.1\" Port=\"1\"/><Model Name=\"m\"/><Camera directory=\"" + cam + "\" name=\"\"/><Track path=\"" + track + "\" template=\"\"/></CameraEventing>"));
            Assert.Equal("server", e.ParamName);
        }

        // The templates are read from the fixed folder C:\ProgramData\ALVETRO\NaviModel Producer\ImportTemplates (not here), so
        // the track and events import with empty templates and give no events: the videos are listed, the export folder is
        // made and no frame is extracted.
        [Fact]
        public void Extracteventframes_ListsTheVideosAndExtractsNothingWithoutItsTemplates()
        {
            var dir = Nmcli2Job.NewDir();
            File.WriteAllText(Path.Combine(dir, "nav.txt"), "2021-08-17T10:00:00 500000.0 6200000.0 12.0\n2021-08-17T10:00:10 500010.0 6200000.0 12.0\n");
            File.WriteAllText(Path.Combine(dir, "events.txt"), "500002.0 6200000.0 12.0 Debris Can\n500008.0 6200000.0 12.0 Debris Rope\n");
            var video = Directory.CreateDirectory(Path.Combine(dir, "video")).FullName;
            foreach (var n in new[] { "20210817100000000@Cam1.mp4", "20210817100005000@Cam1.mp4" })
                File.WriteAllBytes(Path.Combine(video, n), new byte[16]);
            var export = Path.Combine(dir, "export");
            Nmcli2Job.Run("extracteventframes", dir, "<ExtractEventFrames><Base path=\"" + dir + "\"/><Event path=\"events.txt\" template=\"Ev\"/><Export path=\"" + export +
                "\"/><Track path=\"nav.txt\" template=\"Nav\"/><Upload upload=\"no\"/><Video path=\"video\"/></ExtractEventFrames>");
            Assert.True(Directory.Exists(export));
            Assert.Empty(Directory.GetFiles(export));
        }
    }
}
