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
    // Jobs B12 (an .xyz and a .las file dropped as "Point Cloud (Database)") and B17 (a SEG-Y file dropped as "SEG-Y file").
    public class PointCloudSegYJobTests
    {
        // The cloud node, once its database (.pcdb, built beside the project by the drop) is read: its point count and box (cm).
        static void HoldsItsPoints(string name, long count, double xmin, double xmax, double ymin, double ymax, double zmin, double zmax)
        {
            var pc = W.Until(() => DM.getSelectables<DatabasePointcloud>().FirstOrDefault(x => x.GetLabel() == name && x.TotalPointCount == count), 120);
            var b = W.Do(() => pc.GetBoundingBox());
            Assert.Equal(new[] { xmin, xmax, ymin, ymax, zmin, zmax }.Select(v => v * 100), new[] { b.xmin, b.xmax, b.ymin, b.ymax, b.zmin, b.zmax }.Select(v => Math.Round(v, 3)));
        }

        [Fact]
        public void B12_ADroppedXyzFileBecomesAPointCloudOfItsPoints()
        {
            var f = Xyz(Path.Combine(Dir(), "cloud.xyz"), E0, N0, 20, (i, j) => 4 + 0.1 * i);
            W.Answer("Point Cloud");
            W.Drop(f);
            HoldsItsPoints("cloud", 400, E0 + 0.5, E0 + 19.5, N0 + 0.5, N0 + 19.5, 4, 5.9);
        }

        // A LAS 1.2 file of point format 0 (coordinates in cm steps from its offsets): 6 x 5 points 2 m apart.
        [Fact]
        public void B12_ADroppedLasFileBecomesAPointCloudOfItsPoints()
        {
            string f = Path.Combine(Dir(), "lidar.las");
            using (var w = new BinaryWriter(File.Create(f)))
            {
                w.Write(System.Text.Encoding.ASCII.GetBytes("LASF"));
                w.Write(new byte[20]);
                w.Write(new byte[] { 1, 2 });
                w.Write(new byte[68]);
                w.Write((ushort)227); w.Write(227u); w.Write(0u); w.Write((byte)0); w.Write((ushort)20); w.Write(30u); w.Write(new byte[20]);
                foreach (var v in new[] { 0.01, 0.01, 0.01, E0, N0, 0, E0 + 10, E0, N0 + 8, N0, -2, -12 }) w.Write(v);
                for (int i = 0; i < 6; i++)
                    for (int j = 0; j < 5; j++)
                    {
                        w.Write(200 * i); w.Write(200 * j); w.Write(-200 - 200 * i);
                        w.Write((ushort)100); w.Write((byte)9); w.Write((byte)2); w.Write((byte)0); w.Write((byte)0); w.Write((ushort)1);
                    }
            }
            W.Answer("Point Cloud");
            W.Drop(f);
            HoldsItsPoints("lidar", 30, E0, E0 + 10, N0, N0 + 8, -12, -2);
        }

        // The same points with a two-byte extra, "amplitude" (an extra-bytes VLR, type 3: unsigned short), of 1000 to
        // 1029: the cloud's amplitude attribute ranges over those values.
        [Fact]
        public void B12_ALasFileKeepsItsTwoByteExtraValues()
        {
            string f = Path.Combine(Dir(), "amplitudes.las");
            using (var w = new BinaryWriter(File.Create(f)))
            {
                w.Write(System.Text.Encoding.ASCII.GetBytes("LASF"));
                w.Write(new byte[20]);
                w.Write(new byte[] { 1, 2 });
                w.Write(new byte[68]);
                w.Write((ushort)227); w.Write(227u + 54 + 192); w.Write(1u); w.Write((byte)0); w.Write((ushort)22); w.Write(30u); w.Write(new byte[20]);
                foreach (var v in new[] { 0.01, 0.01, 0.01, E0, N0, 0, E0 + 10, E0, N0 + 8, N0, -2, -12 }) w.Write(v);
                w.Write((ushort)0); w.Write(System.Text.Encoding.ASCII.GetBytes("LASF_Spec".PadRight(16, '\0'))); w.Write((ushort)4); w.Write((ushort)192); w.Write(new byte[32]);
                w.Write(new byte[] { 0, 0, 3, 0 }); w.Write(System.Text.Encoding.ASCII.GetBytes("amplitude".PadRight(188, '\0')));
                for (int i = 0; i < 6; i++)
                    for (int j = 0; j < 5; j++)
                    {
                        w.Write(200 * i); w.Write(200 * j); w.Write(-200 - 200 * i);
                        w.Write((ushort)100); w.Write((byte)9); w.Write((byte)2); w.Write((byte)0); w.Write((byte)0); w.Write((ushort)1);
                        w.Write((ushort)(1000 + 5 * i + j));
                    }
            }
            W.Answer("Point Cloud");
            W.Drop(f);
            HoldsItsPoints("amplitudes", 30, E0, E0 + 10, N0, N0 + 8, -12, -2);
            var pc = W.Do(() => DM.getSelectables<DatabasePointcloud>().First(x => x.GetLabel() == "amplitudes"));
            var amplitude = W.Do(() => { pc.databaseViewer.attributesInfo.GetAttribute("amplitude", out Alvetro.Common.BasicStructure.EAttribute a); return a; });
            Assert.Equal((1000.0, 1029.0), (amplitude.min, amplitude.max));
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

        // The point cloud aligner (log command "asl") on two clouds, with two of the project's waypoint files picked for
        // its points: closed, it removes the files it made and keeps the picked ones in the project.
        [Fact]
        public void B12_TheAlignerKeepsThePickedWaypointFilesWhenItCloses()
        {
            Cloud("pcS", E0 + 140, 3);
            Cloud("pcT", E0 + 150, 3);
            var mine = W.Do(() => new[] { "Src mine", "Tgt mine" }.Select(n => (WaypointFile)DM.GetWaypointManager(true).CreateNewWaypoint(n).m_Parent).ToArray());
            W.Answer("Yes");
            W.Form.BeginInvoke(new Action(() => DM.OnLogWindowUserCommand("asl")));
            foreach (var pick in new[] { "pcS", "pcT", "Src mine", "Tgt mine" })
            {
                var list = W.Dialog<Alvetro.Utils.ListSelectWindow>();
                W.Do(() =>
                {
                    list.getListSelectControl().listView1.Items.Cast<System.Windows.Forms.ListViewItem>().First(i => i.Text == pick).Selected = true;
                    list.DialogResult = System.Windows.Forms.DialogResult.OK;
                });
                W.Wait(() => !list.Visible);
            }
            var form = W.Until(() => System.Windows.Forms.Application.OpenForms.OfType<NaviModel.Pointcloud.PointCloudAlignerV2.PointCloudAlignForm>().FirstOrDefault(f => f.Visible));
            W.Do(() => form.Close());
            Assert.True(W.Wait(() => !form.Visible));
            Assert.Equal(mine, W.Do(() => DM.getSelectables<WaypointFile>().Intersect(mine).ToArray()));
        }

        // An export whose file name a folder holds fails: the error is reported, and no success after it.
        [Fact]
        public void B12_AFailedCloudExportReportsOnlyItsError()
        {
            var a = Cloud("pcF", E0 + 120, 3);
            string dir = Dir();
            Directory.CreateDirectory(Path.Combine(dir, "pcF.xyz"));
            W.Answer("OK");
            W.Context(a, "Export points...");
            W.Fill("Export points", ("Format", "{x,2}<Comma>{y,2}<Comma>{z,2}"), ("Name", "pcF"), ("Folder", dir));
            W.Message("Point Export Error");
            Assert.False(W.Wait(() => W.Recent.Any(m => m.StartsWith("Point Export:")), 3));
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

        // A little-endian SEG-Y file of format 5 (IEEE floats), one trace of 8 samples: the samples read as written.
        [Fact]
        public void B17_ALittleEndianSegYFileOfFormat5ReadsItsSamples()
        {
            var f = Path.Combine(Dir(), "le.sgy");
            using (var w = new BinaryWriter(File.Create(f)))
            {
                w.Write(new byte[3600]);
                w.Seek(3220, SeekOrigin.Begin); w.Write((short)8); w.Write((short)8); w.Write((short)5);
                w.Seek(3600, SeekOrigin.Begin);
                var h = new byte[240];
                BitConverter.GetBytes((short)8).CopyTo(h, 114);
                w.Write(h);
                for (int s = 0; s < 8; s++) w.Write(s - 3f);
            }
            var segy = W.Do(() => NaviModel.SegY.startReadingTraces(f, new NaviModel.SegY.LoaderData(false), null));
            Assert.Equal(new float[] { -3, -2, -1, 0, 1, 2, 3, 4 }, segy.traces[0].data);
        }
    }
}
