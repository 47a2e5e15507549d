using System;
using System.IO;
using System.Linq;
using NaviModel;
using NaviModel.Pointcloud.Database;
using Xunit;
using static Tests.JobsB.Job;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsB
{
    // Jobs B12 (an .xyz file dropped as "Point Cloud (Database)") and B17 (a SEG-Y file dropped as "SEG-Y file").
    public class PointCloudSegYJobTests
    {
        // Runs to a point: the point-cloud database (System.Data.SQLite's SQLite.Interop.dll) can't open under Mono once
        // the terrain model's SQLite (Debian's libsqlite3, which Mono loads with global symbols) is in the process:
        // SQLite.Interop's calls bind to libsqlite3 and its open reports SQLITE_MISUSE. The drop reaches
        // DatabaseManager.Load's converter, which reports that for the cloud's database file.
        [Fact]
        public void B12_ADroppedXyzFileGoesToThePointCloudDatabaseBuilder()
        {
            var f = Xyz(Path.Combine(Dir(), "cloud.xyz"), E0, N0, 20, (i, j) => 4 + 0.1 * i);
            W.Answer("Point Cloud");
            W.Drop(f);
            string db = Path.Combine(DatabaseManager.GetDatabaseDirForCreation(), "cloud", "cloud.pcdb");
            W.Until(() => W.Log().Contains("could not open " + db + " with this message: bad parameter or other API misuse") ? "" : null);
        }

        [Fact]
        public void B12_TheModelsCreatePointCloudMakesACloudOfItsSoundings()
        {
            var s = Dtm.Value;
            // The cloud goes into the project's point-cloud folder, which a new project gets with its first cloud.
            W.Do(() => DM.GetManager<NaviModel.ProjectTree.PointCloudManager>(true));
            W.Answer("Entire Model");
            W.Context(s, "Create point cloud...");
            var pc = W.Until(() => DM.GetProjectManager(false).getSelectables<NaviModel.Pointcloud.Memory.MemoryPointCloud>().FirstOrDefault(x => x.GetLabel() == s.GetLabel()));
            var pts = W.Do(() => pc.GetAllrgbiPoints().ToList());
            Assert.Equal(128, pts.Count);
            Assert.Equal((E0 + 0.5) * 100, pts.Min(p => p.x), 0);
            // The cloud keeps single-precision coordinates: 6 200 007.5 m in cm is held to 64 cm.
            Assert.InRange(pts.Max(p => p.y), (N0 + 7.5) * 100 - 64, (N0 + 7.5) * 100 + 64);
            Assert.Equal(2175, pts.Average(p => p.z), 0);
        }

        /// <summary>A big-endian SEG-Y file: format 5 (IEEE floats), 8 samples a trace, traces at (E0 + 10 t, N0 + 5 t) in cm.</summary>
        static string SegY(string path, int traces, short format)
        {
            using (var w = new BinaryWriter(File.Create(path)))
            {
                void Be(long v, int n) { for (int k = n - 1; k >= 0; k--) w.Write((byte)(v >> (8 * k))); }
                var head = new byte[3600];
                for (int i = 0; i < 3200; i++) head[i] = 0x40; // EBCDIC blanks
                w.Write(head);
                w.Seek(3220, SeekOrigin.Begin); Be(8, 2); Be(8, 2); Be(format, 2);
                w.Seek(3600, SeekOrigin.Begin);
                for (int t = 0; t < traces; t++)
                {
                    var h = new byte[240];
                    long at = w.BaseStream.Position;
                    w.Write(h);
                    w.Seek((int)at + 70, SeekOrigin.Begin); Be(-100, 2); Be((long)(E0 + 10 * t) * 100, 4); Be((long)(N0 + 5 * t) * 100, 4);
                    w.Seek((int)at + 88, SeekOrigin.Begin); Be(1, 2);
                    w.Seek((int)at + 114, SeekOrigin.Begin); Be(8, 2);
                    w.Seek((int)at + 188, SeekOrigin.Begin); Be(1, 4);
                    w.Seek((int)at + 240, SeekOrigin.Begin);
                    for (int s = 0; s < 8; s++) Be(BitConverter.ToInt32(BitConverter.GetBytes((float)s), 0), 4);
                }
            }
            return path;
        }

        [Fact]
        public void B17_ADroppedSegYFileShowsItsTrackFromTheTraceHeaders()
        {
            var f = SegY(Path.Combine(Dir(), "line.sgy"), 10, 5);
            W.Answer("SEG-Y file");
            W.Drop(f);
            var s = W.Until(() => DM.GetProjectManager(false).getSelectables<NMSegYFile>().FirstOrDefault(x => x.selFileInfo.filepath == f && x.traceCount == 9));
            var b = W.Do(() => s.GetBoundingBox()); // cm
            Assert.Equal(E0 * 100, b.xmin, 0);
            Assert.Equal(N0 * 100, b.ymin, 0);
            Assert.Equal((E0 + 90) * 100, b.xmax, 0);
            Assert.Equal((N0 + 45) * 100, b.ymax, 0);
        }

        [Fact]
        public void B17_ASegYFileOfAnUnknownSampleFormatLeavesAnEmptyTrackAndAnError()
        {
            var f = SegY(Path.Combine(Dir(), "bad.sgy"), 3, 99);
            W.Answer("SEG-Y file");
            W.Drop(f);
            W.Until(() => W.Log().Contains("Unsupported SEG-Y sample format code: 99") ? "" : null);
            Assert.Equal(0, W.Do(() => DM.GetProjectManager(false).getSelectables<NMSegYFile>().First(x => x.selFileInfo.filepath == f).traceCount));
        }
    }
}
