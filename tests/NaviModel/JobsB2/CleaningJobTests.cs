using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using NaviModel;
using Xunit;
using static Tests.JobsB2.Steps;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsB2
{
    // Job B14: cleaning a terrain model's soundings. The cleaning toolbox's tools stop at their licence feature here;
    // behind it the tests go on as the program does after the check: the area tool's clicks in the view, the plane
    // cleaning's histogram range, and Accept Everything (which has no feature check).
    public class CleaningJobTests
    {
        /// <summary>A model of 6 x 6 soundings at 10 m, with spikes at 40 m in cells (2, 3) and (4, 1).</summary>
        static DBSurvey Spiky(string name)
        {
            var s = W.Dtm(name, JobsB.Job.Xyz(Path.Combine(Dir(), name + ".xyz"), E0, N0, 6, (i, j) => (i, j) == (2, 3) || (i, j) == (4, 1) ? 40 : 10));
            W.Do(() => DM.SetSurvey(s));
            return s;
        }

        /// <summary>The model's beam count (its "Statistics" menu), asked until it ends with the expected counts.</summary>
        static string BeamCount(DBSurvey s, string expected)
        {
            string m = null;
            for (var end = DateTime.Now.AddSeconds(90); DateTime.Now < end && !(m ?? "").EndsWith(expected); System.Threading.Thread.Sleep(500))
            {
                W.Answer();
                W.Context(s, "Statistics", "Beam count entire model");
                m = W.Message("Beam count entire model");
            }
            return m;
        }

        /// <summary>Clicks the corners (m) in the 3D view as picked on the model, then double-clicks to close the area.</summary>
        static void Area(ENMSelectable tool, params double[] en) => W.Do(() =>
        {
            var glp = GlobalSingleton.glp;
            var e = new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0);
            for (int k = 0; k < en.Length; k += 2)
            {
                MouseTouchInfo.SetTouch(glp, null, new EVector3D(en[k] * 100, en[k + 1] * 100, -1000));
                tool.OnMouseDown(glp, e);
                glp.m_bClicked = true;
                tool.OnMouseUp(glp, e);
            }
            tool.OnDoubleClick(glp, EventArgs.Empty);
        });

        /// <summary>Clicks the point cleaning toolbox's button, once the toolbox shows the active model's tools.</summary>
        static void Toolbox(string button)
        {
            var b = W.Until(() => All(W.Form._PointCleaningToolbox).OfType<Button>().FirstOrDefault(x => x.Text == button));
            W.Do(() => W.Form.onToolBoxClick(0, b.Tag));
        }

        [Fact]
        public void B14_TheToolboxsRejectStopsAtItsLicenceFeature()
        {
            Spiky("feature");
            W.Answer();
            Toolbox("Reject");
            Assert.Contains("\nCleaningAcceptEverything\n", W.Message("Missing Program Feature"));
        }

        [Fact]
        public void B14_RejectInAnAreaThenAcceptEverything()
        {
            var s = Spiky("reject");
            // DBSurvey.onReject after its check: the area tool becomes the view's input listener.
            var tool = new DeleteTool(true);
            W.Do(() => DM.SetInputListener(tool, tool, "AddFix.cur"));
            // The first two columns of soundings (12), with a corner off the model.
            Area(tool, E0 - 1, N0 - 1, E0 + 2, N0 - 1, E0 + 2, N0 + 6, E0 - 1, N0 + 6);
            Assert.EndsWith("Accepted: 24\nDeleted: 12\nFiles: 1", BeamCount(s, "Deleted: 12\nFiles: 1"));
            W.Answer("Yes");
            Toolbox("Accept Everything...");
            Assert.Equal("Accept Everything: 12 of 36 points accepted.", W.Until(() => W.Recent.LastOrDefault(m => m.EndsWith("points accepted."))));
            Assert.EndsWith("Accepted: 36\nDeleted: 0\nFiles: 1", BeamCount(s, "Deleted: 0\nFiles: 1"));
        }

        [Fact]
        public void B14_HistogramPlaneCleaningRejectsTheSpikesOutsideTheRange()
        {
            var s = Spiky("plane");
            // The plane-cleaning tool's area after its check: the soundings there are fitted with a plane, and their
            // distances from it make the histogram of the cleaning window.
            // The outline's corners are picked on the model (its height there), inside the columns 1-5 and rows 0-4.
            W.Do(() => s.CleanPlane(new[] { (1.1, 0.1), (5.9, 0.1), (5.9, 4.9), (1.1, 4.9) }.Select(p => new EVector3D((E0 + p.Item1) * 100, (N0 + p.Item2) * 100, 0)).Select(p => new EVector3D(p.x, p.y, s.GetDTMZ(p.x, p.y))).ToList(), "PlaneCleaning"));
            var f = W.Until(() => Application.OpenForms.OfType<PlaneCleaningForm>().FirstOrDefault());
            // The histogram view posts the range kept (cm from the plane), then OK applies it.
            W.Do(() => f.OnEvent("RangeChanged", new double[] { -500, 500 }));
            W.Do(() => Click(f, "Apply"));
            Assert.EndsWith("Accepted: 34\nDeleted: 2\nFiles: 1", BeamCount(s, "Deleted: 2\nFiles: 1"));
        }
    
        [Fact]
        public void B14_ModifyPointsOffsetZMovesTheSoundingsDown()
        {
            var s = Spiky("offsetz");
            // "Modify points" > "Offset z..." stops at its feature; behind it, the job it queues with the offset entered (m).
            W.Answer();
            W.Context(s, "Modify points", "Offset z...");
            Assert.Contains("\nDtmOffsetZ\n", W.Message("Missing Program Feature"));
            var job = typeof(DBSurvey).GetMethod("wOffsetz", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            W.Do(() => GlobalSingleton.CmdManager.Add("Offset z", (Alvetro.Utils.simpleCommand)((o, cb) => job.Invoke(s, new object[] { o, cb })), 2.5));
            // Depths (the files' z) grow by 2.5 m: a flat cell and a spike.
            Assert.True(W.Wait(() => Math.Abs(s.GetDTMZ((E0 + 0.5) * 100, (N0 + 0.5) * 100) - 1250) < 1, 60));
            Assert.Equal(4250, W.Do(() => s.GetDTMZ((E0 + 2.5) * 100, (N0 + 3.5) * 100)), 0);
        }

        class EC3DView : NaviModel.EC3D.IEC3DView { public NaviModel.EC3D.EC3DPresenter Presenter { set { } } }

        [Fact]
        public void B14_EC3DMoveUpAndDownKeepTheSequentialMethodsChainedInGridOrder()
        {
            // EC-3D stops at its feature; behind it, the window's "Move down" and "Move up" on the sequential grid. Each
            // method cuts scores above 10 from the points the one before it left.
            var abs = NaviModel.EC3D.EC3DPresenter.Type.Abs;
            var p = new NaviModel.EC3D.EC3DPresenter(new EC3DView(), null, null);
            var a = new NaviModel.EC3D.MeanDistanceKNeighbours { NeighborScores = new float[] { 1, 50 }, MaxThresshold = 10, IsFilteredPrevMethod = new bool[2] };
            var b = new NaviModel.EC3D.MeanDistanceKNeighbours { NeighborScores = new float[] { 50, 1 }, MaxThresshold = 10 };
            b.IsFilteredPrevMethod = a.ComputeFiltered();
            p.AddNewCleaningMethod(a, abs);
            p.AddNewCleaningMethod(b, abs);
            // Moving a down: b takes the input (nothing cut), a gets what b left.
            p.SwapCleaningMethod(0, 1, abs);
            Assert.Equal(new[] { false, false }, b.IsFilteredPrevMethod);
            Assert.Equal(new[] { true, false }, a.IsFilteredPrevMethod);
            // Moving a up again: a takes the input, b gets what a left.
            p.SwapCleaningMethod(1, 0, abs);
            Assert.Equal(new[] { false, false }, a.IsFilteredPrevMethod);
            Assert.Equal(new[] { false, true }, b.IsFilteredPrevMethod);
        }

        [Fact]
        public void B14_EC3DWithoutARightCutOffKeepsTheHighestScore()
        {
            // A method with no right cut-off sets its upper threshold above the largest preview score, so nothing is cut there.
            var m = new NaviModel.EC3D.MeanDistanceKNeighbours { RightPercent = null, RightInterSection = null, PreviewValues = new float[] { 3.2f, 12.5f, 27.6f } };
            Assert.True(m.GetThreshold(false) > 27.6f, "the threshold " + m.GetThreshold(false));
        }

        [Fact]
        public void B14_EC3DPreviewOfMoreThanFiveMillionPointsDrawsFiveMillion()
        {
            // The preview's draw arrays of 5,000,001 soundings are capped at 5 million points.
            var points = Enumerable.Repeat(new Alvetro.Common.BasicStructure.DatabaseRecord(E0, N0, 10, null), 5000001).ToList();
            int drawn = 0;
            NaviModel.EC3D.PreparePointsForOpenCL.setupDrawPoints(points, new System.Collections.Generic.List<NaviModel.EC3D.CellNodeInformation>(), 1, 1, new EVector3D(), ref drawn, out _, out var xyz, out _);
            Assert.Equal((5000000, 15000000), (drawn, xyz.Length));
        }

        [Fact]
        public void B14_EC3DDistanceTypedBackInFeetKeepsItsLength()
        {
            // A distance method's "Value" cell in a project in feet: the length shown, typed back, is the length kept.
            var units = W.Do(() => DM.projectSettings.unitSettings);
            var xy = W.Do(() => units._xyUnit);
            W.Do(() => { units._xyUnit = Alvetro.Utils.UnitScheme.LengthUnits.InternationalFeet; units.SetUnits(); });
            try
            {
                var m = new NaviModel.EC3D.DistanceToMedian { Diameter_cm = 30.48f };
                var row = new NaviModel.EC3D.CleaningMethodViewModel(m);
                W.Do(() => row.Value = row.Value);
                Assert.Equal(30.48, m.Diameter_cm, 2);
            }
            finally
            {
                W.Do(() => { units._xyUnit = xy; units.SetUnits(); });
            }
        }

        [Fact]
        public void B14_EC3DPreviewOfAPointCloudWithNoResultLeftClearsItsPoints()
        {
            // The preview's callback on a point cloud whose result was already taken (a second callback) clears the points.
            var source = W.Do(() => new NaviModel.EC3D.EC3DPointCloud(new NaviModel.Pointcloud.Memory.MemoryPointCloud(new[] { new EVector3D(100, 200, 300), new EVector3D(400, 500, 600) }) { TempAcceptPoints = null }));
            W.Do(() => typeof(NaviModel.EC3D.EC3DPointCloud).GetMethod("OnPreCalcDone", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(source, new object[] { null }));
            Assert.Null(source.GetGlPts());
        }

        // "dbsur autoclean 1 50 0 20" (the log window's command, as it reaches the model) with one worker taking the
        // program's jobs, as on a two-processor machine: the tile workers it queues run, it asks, and the spikes go.
        [Fact]
        public void B14_AutoCleanWithOneJobWorkerDeletesTheSpikes()
        {
            var s = Spiky("autoclean");
            int workers = W.Do(() => GlobalSingleton.CmdManager.GetMaxRunners);
            W.Do(() => GlobalSingleton.CmdManager.start(1));
            try
            {
                W.Answer("Yes");
                W.Do(() => s.logWindowCommand("dbsur", new ENMSelectable.logWindowParams("autoclean 1 50 0 20")));
                Assert.Equal("delete?: Delete 2 points?", W.Message("delete?"));
                Assert.EndsWith("Accepted: 34\nDeleted: 2\nFiles: 1", BeamCount(s, "Deleted: 2\nFiles: 1"));
            }
            finally
            {
                W.Do(() => GlobalSingleton.CmdManager.start(workers));
            }
        }

        [Fact]
        public void B14_AutoCleanerLeavesATileWhoseSoundingsLieOnOneLine()
        {
            // The auto cleaner's tile of 12 soundings on one east-west line: no plane fits them, so none is marked.
            var cleaner = new DBSurveyAutoCleaner.stddevCleaner(new DBSurveyAutoCleaner.stddevCleaner.stddevCleanerSettings());
            cleaner.addPoints(Enumerable.Range(0, 12).Select(i => new Alvetro.Common.BasicStructure.DatabaseRecord(E0 + i, N0, 10, null)));
            cleaner.clean();
            Assert.Empty(cleaner.modifyedPoints);
        }
    }
}
