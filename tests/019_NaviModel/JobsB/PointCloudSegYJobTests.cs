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

        /// <summary>An .xyz file of n x n points dropped as "Point Cloud (Database)"; the cloud once its database holds them all.</summary>
        static DatabasePointcloud Cloud(string name, double e0, int n)
        {
            var f = Xyz(Path.Combine(Dir(), name + ".xyz"), e0, N0, n, (i, j) => 4 + 0.1 * i);
            W.Answer("Point Cloud");
            W.Drop(f);
            return W.Until(() => DM.getSelectables<DatabasePointcloud>().FirstOrDefault(x => x.GetLabel() == name && x.DatabaseFinished() && x.TotalPointCount == n * n), 120);
        }

        // The cloud's "Export points..." (PointExporter, a format of the cloud's attributes): its count and box (cm) are
        // the dropped points', and so are the file's lines. "Merge Pointclouds" (the clouds' folder) of it and a second
        // cloud, sources kept, makes a cloud holding both clouds' points.
        [Fact]
        public void B12_ADroppedCloudExportsItsPointsAndTwoCloudsMergeIntoOne()
        {
            var a = Cloud("pcA", E0 + 100, 5);
            var box = W.Do(() => a.GetBoundingBox());
            Assert.Equal(((E0 + 100.5) * 100, (N0 + 0.5) * 100, 400.0), (box.xmin, box.ymin, box.zmin));
            Assert.Equal(((E0 + 104.5) * 100, (N0 + 4.5) * 100, 440.0), (box.xmax, box.ymax, Math.Round(box.zmax, 6)));

            string dir = Dir();
            W.Answer("OK");
            W.Context(a, "Export points...");
            W.Fill("Export points", ("Format", "{x,2}<Comma>{y,2}<Comma>{z,2}"), ("Name", "pcA"), ("Folder", dir));
            W.Message("Point Export");
            var lines = File.ReadAllLines(Path.Combine(dir, "pcA.xyz")).OrderBy(l => l).ToArray();
            Assert.Equal(25, lines.Length);
            Assert.Equal("500100.50,6200000.50,4.00", lines[0]);
            Assert.Equal("500104.50,6200004.50,4.40", lines[24]);

            var b = Cloud("pcB", E0 + 110, 4);
            var folder = W.Do(() => DM.GetManager<NaviModel.ProjectTree.PointCloudManager>(false));
            W.Answer("Keep Sources");
            W.Context(folder, "Merge Pointclouds");
            var list = W.Dialog<Alvetro.Utils.ListSelectWindow>();
            W.Do(() =>
            {
                foreach (System.Windows.Forms.ListViewItem i in list.getListSelectControl().listView1.Items)
                    i.Checked = i.Text == "pcA" || i.Text == "pcB";
                list.DialogResult = System.Windows.Forms.DialogResult.OK;
            });
            var merged = W.Until(() => DM.getSelectables<DatabasePointcloud>().FirstOrDefault(x => x.GetLabel() == "pcA_pcB" && x.DatabaseFinished() && x.TotalPointCount > 0), 120);
            Assert.Equal(41, W.Do(() => merged.TotalPointCount));
            var m = W.Do(() => merged.GetBoundingBox());
            Assert.Equal(((E0 + 100.5) * 100, (E0 + 113.5) * 100), (m.xmin, m.xmax));
            Assert.Equal(new[] { a, b }, W.Do(() => DM.getSelectables<DatabasePointcloud>().Where(x => x.GetLabel() == "pcA" || x.GetLabel() == "pcB").ToArray()));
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
