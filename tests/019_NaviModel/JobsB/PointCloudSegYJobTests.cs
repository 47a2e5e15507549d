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
        // The drop builds the cloud's database (.pcdb, System.Data.SQLite) beside a cloud node in the project; read back
        // with the program's own reader, its bounds are those of the file's points.
        [Fact]
        public void B12_ADroppedXyzFileBecomesAPointCloudDatabaseWithItsBounds()
        {
            var f = Xyz(Path.Combine(Dir(), "cloud.xyz"), E0, N0, 20, (i, j) => 4 + 0.1 * i);
            W.Answer("Point Cloud");
            W.Drop(f);
            W.Until(() => DM.getSelectables<DatabasePointcloud>().FirstOrDefault(x => x.GetLabel() == "cloud"));
            // The octree's nodes, read from the database as the cloud's viewer reads them, once they hold the last row's points.
            var nodes = W.Until(() =>
            {
                var db = DatabaseManager.GetConverter(Path.Combine(DatabaseManager.GetDatabaseDirForCreation(), "cloud"), "cloud", Alvetro.Common.PointCloud.DatabasePipeline.DatabaseState.viewer, out bool ok);
                int deepest = 0;
                return ok && db.LoadNodesHierarchy(new Alvetro.Common.PointCloud.OctreeNodeBasic("1") { level = 1 }, 0, ref deepest, out System.Collections.Generic.List<Alvetro.Common.PointCloud.OctreeNodeBasic> n)
                    && n.Any(x => x.tightBBox.xmax == E0 + 19.5 && x.tightBBox.zmax == 5.9) ? n : null;
            }, 120);
            Assert.Equal(E0 + 0.5, nodes.Min(n => n.tightBBox.xmin), 6);
            Assert.Equal(N0 + 19.5, nodes.Max(n => n.tightBBox.ymax), 6);
            Assert.Equal(4, nodes.Min(n => n.tightBBox.zmin), 6);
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
