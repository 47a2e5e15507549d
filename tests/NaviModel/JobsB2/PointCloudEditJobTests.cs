using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Alvetro.DBIO;
using NaviModel;
using NaviModel.Pointcloud.Memory;
using Xunit;
using static Tests.JobsB2.Steps;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsB2
{
    // Job B13: editing a point cloud through its context menu in the project tree. The cloud is the model's "Create
    // point cloud..." of 6 x 6 soundings (z = 10 m + 0.1 m a column); points are picked as the select tool gets them
    // from the 3D view (a box over the view, zoomed to the cloud), then by "Select radius" about their centre.
    public class PointCloudEditJobTests
    {
        static MemoryPointCloud Cloud(string name)
        {
            var s = W.Dtm(name, JobsB.Job.Xyz(Path.Combine(Dir(), name + ".xyz"), E0, N0, 6, (i, j) => 10 + 0.1 * i));
            W.Do(() => DM.GetManager<NaviModel.ProjectTree.PointCloudManager>(true));
            W.Answer("Entire Model");
            W.Context(s, "Create point cloud...");
            return W.Until(() => DM.getSelectables<MemoryPointCloud>().FirstOrDefault(x => x.GetLabel() == s.GetLabel()));
        }

        static int Selected(MemoryPointCloud pc) => W.Do(() => pc.getSelectedPoints(null).Count());

        static MemoryPointCloud Named(string name) => W.Until(() => DM.getSelectables<MemoryPointCloud>().FirstOrDefault(x => x.EModel.Name == name));

        /// <summary>Horizontal distances (m) of the cloud's points from the centre of the model (E0 + 3, N0 + 3).</summary>
        static double[] Distances(MemoryPointCloud pc) => W.Do(() => pc.GetAllrgbiPoints().Select(p => Math.Sqrt(Math.Pow(p.x / 100 - E0 - 3, 2) + Math.Pow(p.y / 100 - N0 - 3, 2))).ToArray());

        /// <summary>"Select", a box over the whole view, then "Select radius" of 1.7 m: the 12 points nearest the centre.</summary>
        static void SelectCentre(MemoryPointCloud pc)
        {
            SelectAll(pc);
            W.Context(pc, "Select radius");
            W.Fill("Select radius", ("Radius", "1.7"));
            Assert.True(W.Wait(() => pc.getSelectedPoints(null).Count() == 12));
        }

        /// <summary>"Select", a box over the whole view: all 36 points.</summary>
        static void SelectAll(MemoryPointCloud pc)
        {
            // The tool mode is the program's, shared by all clouds: once on, selecting the cloud gives it the tool.
            if (W.Do(() => pc.GetCurrentTool()) != NaviModel.Pointcloud.PointCloudTools.Selector)
                W.Context(pc, "Select");
            else
                W.Do(() => pc.Select(pc));
            var tool = W.Until(() => pc.GetSelectTool() as MemoryPointCloud.MPCSelectTool);
            W.Do(() => GlobalSingleton.ZoomTo(pc.GetBoundingBox()));
            Thread.Sleep(1500); // the view draws with the new camera
            W.Do(() =>
            {
                var cam = GlobalSingleton.glp.Camera;
                tool.MouseDown(new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0));
                GlobalSingleton.glp.m_bClicked = false;
                tool.MouseUp(new MouseEventArgs(MouseButtons.Left, 1, cam.m_nWindowSizeX_px - 1, cam.m_nWindowSizeY_px - 1, 0));
            });
            Assert.Equal(36, Selected(pc));
        }

        [Fact]
        public void B13_CuttingOutTheWholeCloudMovesAllItsPointsIntoTheCutout()
        {
            var pc = Cloud("whole");
            SelectAll(pc);
            W.Context(pc, "Cutout selection");
            var cut = Named(pc.GetLabel() + " (Cutout)");
            Assert.Equal(36, Distances(cut).Length);
            Assert.Empty(Distances(pc));
        }

        [Fact]
        public void B13_ARadiusSelectionCutOutBecomesACloudThatMakesADtm()
        {
            var pc = Cloud("cut");
            SelectCentre(pc);
            W.Context(pc, "Cutout selection");
            var cut = Named(pc.GetLabel() + " (Cutout)");
            Assert.Equal(12, Distances(cut).Count(d => d < 1.6));
            Assert.Equal(12, Distances(cut).Length);
            Assert.Equal(1025, W.Do(() => cut.GetAllrgbiPoints().Average(p => p.z)), 0);
            Assert.Equal(24, Distances(pc).Count(d => d > 1.5));
            Assert.Equal(24, Distances(pc).Length);
            // The cut-out cloud's "Create DTM...": a model of its 12 soundings.
            W.Answer("No, create a new model");
            W.Context(cut, "Create DTM...");
            W.NewModel("fromcloud", "1");
            var s = W.Model("fromcloud", 1);
            Assert.Equal(1020, W.Do(() => s.GetDTMZ((E0 + 2.5) * 100, (N0 + 1.5) * 100)), 0);
            Assert.Equal(1040, W.Do(() => s.GetDTMZ((E0 + 4.5) * 100, (N0 + 3.5) * 100)), 0);
        }

        [Fact]
        public void B13_InvertingTheSelectionAndDeletingItKeepsTheCentre()
        {
            var pc = Cloud("inv");
            SelectCentre(pc);
            W.Context(pc, "Invert selection");
            Assert.True(W.Wait(() => pc.getSelectedPoints(null).Count() == 24));
            W.Context(pc, "Delete selection");
            Assert.True(W.Wait(() => pc.GetAllrgbiPoints().Count() == 12));
            Assert.All(Distances(pc), d => Assert.True(d < 1.6));
        }

        [Fact]
        public void B13_ACopiedSelectionBecomesACloudBesideTheWholeOne()
        {
            var pc = Cloud("copy");
            SelectCentre(pc);
            W.Context(pc, "Copy selection");
            var copy = Distances(Named(pc.GetLabel() + " (Copy)"));
            Assert.Equal(12, copy.Length);
            Assert.All(copy, d => Assert.True(d < 1.6));
            Assert.Equal(36, Distances(pc).Length);
        }

        [Fact]
        public void B13_OffsetXyzMovesTheWholeCloud()
        {
            var pc = Cloud("offset");
            Func<Alvetro.Common.MGeometry.EVector3D> mean = () => W.Do(() =>
            {
                var v = pc.GetAllxyzPoints();
                return new Alvetro.Common.MGeometry.EVector3D(v.Average(p => p.x), v.Average(p => p.y), v.Average(p => p.z));
            });
            var before = mean();
            W.Context(pc, "Offset xyz...");
            W.Fill("Offset xyz", ("X offset", "2"), ("Y offset", "-1"), ("Z offset", "0.5"));
            Assert.True(W.Wait(() => Math.Abs(pc.GetAllxyzPoints().Average(p => p.x) - before.x - 200) < 0.5));
            var after = mean();
            Assert.Equal(new[] { 200.0, -100, 50 }, new[] { after.x - before.x, after.y - before.y, after.z - before.z }.Select(d => Math.Round(d)));
            Assert.Equal(36, W.Do(() => pc.GetAllxyzPoints().Count));
        }

        [Fact]
        public void B13_CreateTinTriangulatesTheCloudsPlane()
        {
            var pc = Cloud("tin");
            W.Context(pc, "Create TIN");
            var tin = W.Until(() => DM.GetSurveyManager(true).getSelectables<TinSurvey>().FirstOrDefault(x => x.GetLabel() == pc.GetLabel() && x.GetFastZ((E0 + 1) * 100, (N0 + 1) * 100) != int.MinValue));
            // z = 10 m + 0.1 m a metre eastwards from the first column's centre (E0 + 0.5); nothing outside the points.
            Assert.InRange(W.Do(() => tin.GetFastZ((E0 + 2.25) * 100, (N0 + 3.1) * 100)), 1016.5, 1018.5);
            Assert.InRange(W.Do(() => tin.GetFastZ((E0 + 4.5) * 100, (N0 + 1.2) * 100)), 1039, 1041);
            Assert.Equal(int.MinValue, W.Do(() => tin.GetFastZ((E0 + 7) * 100, (N0 + 1) * 100)));
        }

        [Fact]
        public void B13_SaveAsXyzStopsAtItsFeatureAndTheWriterBehindItWritesThePoints()
        {
            var pc = Cloud("save");
            W.Answer();
            W.Context(pc, "Save as XYZ...");
            Assert.Contains("\nPointCloudSave\n", W.Message("Missing Program Feature"));
            // Behind the check: the cloud's writer, as the export calls it for the whole cloud.
            string fn = Path.Combine(Dir(), "save.xyz");
            Assert.Null(W.Do(() => pc.saveAsXYZ(fn, false, false)));
            var rows = File.ReadAllLines(fn).Select(l => l.Split(new[] { ' ', ',', '\t' }, StringSplitOptions.RemoveEmptyEntries).Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray()).ToList();
            // Each line is a point of the cloud in metres (its height up), in the cloud's order.
            var points = W.Do(() => pc.GetAllrgbiPoints().ToList());
            Assert.Equal(points.Select(p => new[] { p.x / 100, p.y / 100, p.z / 100 }.Select(v => Math.Round(v, 2))), rows.Select(r => r.Take(3)));
            Assert.Equal(36, rows.Count);
            Assert.Equal(N0 + 5.5, rows.Max(r => r[1]), 2);
            Assert.Equal(10.25, rows.Average(r => r[2]), 2);
        }
    }
}
