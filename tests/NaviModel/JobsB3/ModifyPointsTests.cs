using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using NaviModel;
using Xunit;
using static Tests.JobsB.Job;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsB3
{
    // Job B14: a terrain model's "Modify points" menu beyond "Offset z..." (JobsB2): scale, offset in xyz, match up and
    // rectify stop at their features, and behind the first two the tests run the job the entry queues; level out,
    // level out along a line and prioritize blocks, which have no feature check.
    public class ModifyPointsTests
    {
        /// <summary>Queues the model's (private) job as its entry does after its questions.</summary>
        static void Queue(DBSurvey s, string name, string method, object arg)
        {
            var job = typeof(DBSurvey).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance);
            W.Do(() => GlobalSingleton.CmdManager.Add(name, (simpleCommand)((o, cb) => job.Invoke(s, new object[] { o, cb })), arg));
        }

        /// <summary>Two files on the same 6 x 6 cells, at 10 m and 10.4 m.</summary>
        static DBSurvey Pair(string name)
        {
            var d = Dir();
            var s = W.Dtm(name, Xyz(Path.Combine(d, name + "a.xyz"), E0, N0, 6, (i, j) => 10), Xyz(Path.Combine(d, name + "b.xyz"), E0, N0, 6, (i, j) => 10.4));
            // The model's build goes on after its files show; level out changes the maps it finds built.
            Assert.True(W.Wait(() => GlobalSingleton.CmdManager.queueSize() == 0, 120));
            return s;
        }

        [Fact]
        public void B14_ScaleAndOffsetXyzStopAtTheirFeaturesAndBehindThemScaleAndShiftTheSoundings()
        {
            var s = W.Dtm("scaled", Xyz(Path.Combine(Dir(), "scaled.xyz"), E0, N0, 4, (i, j) => 10 + i));
            foreach (var (item, feature) in new[] { ("Scale z...", "DtmScale"), ("Offset xyz...", "DtmOffsetXyz"), ("Match up...", "Matchup"), ("Rectify...", "Rectify") })
            {
                W.Answer();
                W.Context(s, "Modify points", item);
                Assert.Contains("\n" + feature + "\n", W.Message("Missing Program Feature"));
            }
            // Scale z by 2: the depths double.
            Queue(s, "Scale z", "wScalez", 2.0);
            Assert.True(W.Wait(() => Math.Abs(Z(s, "Average", 3.5, 0.5) - 2600) < 1, 60));
            Assert.Equal(2000, Z(s, "Average", 0.5, 2.5), 0);
            // Offset xyz by (1, 2, 3) m: a new model beside the old, dropped in its place.
            W.Answer("Load DTM");
            Queue(s, "Offset XYZ", "wOffsetXYZ", new System.Collections.Generic.List<double> { 1, 2, 3 });
            var t = W.Until(() => DM.GetSurveyManager(true).getSelectables<DBSurvey>().FirstOrDefault(x => x != s && x.GetLabel().StartsWith("scaled")), 120);
            Assert.True(W.Wait(() => !DM.GetSurveyManager(true).getSelectables<DBSurvey>().Contains(s)));
            Assert.Equal(2900, Z(t, "Average", 4.5, 2.5), 0);
            Assert.Equal(2300, Z(t, "Average", 1.5, 4.5), 0);
            Assert.Equal(int.MinValue, Z(t, "Average", 0.5, 0.5));
        }

        // "Level out..." on a 2 m grid with 2 m samples brings the two files to their common mean (10.2 m), and keeps a
        // copy of the database as it was.
        [Fact]
        public void B14_LevelOutBringsTheFilesToTheirMeanAndKeepsABackup()
        {
            var s = Pair("level");
            Assert.True(Z(s, "Std", 2.5, 2.5) > 0);
            W.Answer();
            W.Context(s, "Modify points", "Level out...");
            var f = W.Dialog<LevelOutForm>();
            W.Do(() =>
            {
                var boxes = All(f).OfType<TextBox>().ToList();
                boxes[0].Text = "2";
                boxes[1].Text = "2";
                boxes[2].Text = "1";
                All(f).OfType<CheckBox>().Single().Checked = true;
                Click(f, "Execute");
            });
            Assert.True(W.Wait(() => Z(s, "Std", 2.5, 2.5) == 0, 60));
            Assert.Equal(1020, Z(s, "Average", 0.5, 5.5), 0);
            Assert.Equal(1020, Z(s, "Average", 4.5, 1.5), 0);
            string db = W.Do(() => s.tree.db.FileName);
            Assert.True(File.Exists(db + ".1" + Path.GetExtension(db)));
        }

        // "Level out along line..." asks the corridor's half width (2 m); its picking tool's form opens on the map view's
        // first frame (not drawn here), so the test gives the tool a line on the surface (10.2 m) as that form's "use a
        // line" does. Near the line the two files close in on each other (less spread), beyond 2 m they keep it.
        [Fact]
        public void B14_LevelOutAlongALineLevelsTheFilesInItsCorridor()
        {
            var s = Pair("corridor");
            double spread = Z(s, "Std", 2.5, 3.5);
            Assert.True(spread > 0);
            W.Answer();
            W.Context(s, "Modify points", "Level out along line...");
            var box = W.Dialog<EditBoxDialog>();
            W.Do(() => { box.UserInputText = "2"; ((Button)box.AcceptButton).PerformClick(); });
            var tool = W.Until(() => DM.getInputListener() as LinePickingTool);
            W.Do(() => tool.useLine(new System.Collections.Generic.List<EVector3D> { new EVector3D(E0 + 0.5, N0 + 3, 10.2), new EVector3D(E0 + 5.5, N0 + 3, 10.2) }));
            Assert.True(W.Wait(() => Z(s, "Std", 2.5, 3.5) < spread / 2, 60));
            Assert.True(Z(s, "Std", 2.5, 2.5) < spread / 2);
            Assert.Equal(spread, Z(s, "Std", 2.5, 0.5));
            Assert.Equal(1020, Z(s, "Average", 2.5, 3.5), 0);
        }

        // "Prioritize blocks..." with the 10 m file ticked deletes the 14 m file's soundings in the cells both cover, so
        // there the model holds 10 m, and 14 m where only the other file lies.
        [Fact]
        public void B14_PrioritizeBlocksDeletesTheOtherFilesSoundingsUnderThePrioritizedOne()
        {
            var s = W.Dtm("priority", JobsC.Steps.Xyz("first", 0, 4, 4, (i, j) => 10), JobsC.Steps.Xyz("second", 0, 8, 4, (i, j) => 14));
            Assert.Equal(1200, Z(s, "Average", 1.5, 1.5), 0);
            W.Answer();
            W.Context(s, "Modify points", "Prioritize blocks...");
            var f = W.Until(() => Application.OpenForms.OfType<CheckBoxWindow>().FirstOrDefault(x => x.Visible && x.Text == "Prioritize Blocks"));
            W.Do(() =>
            {
                var list = All(f).OfType<CheckedListBox>().Single();
                for (int i = 0; i < list.Items.Count; i++)
                    list.SetItemChecked(i, list.Items[i].ToString().StartsWith("first"));
                ((Button)f.AcceptButton).PerformClick();
            });
            Assert.True(W.Wait(() => Math.Abs(Z(s, "Average", 1.5, 1.5) - 1000) < 1, 60));
            Assert.Equal(1000, Z(s, "Average", 3.5, 0.5), 0);
            Assert.Equal(1400, Z(s, "Average", 5.5, 2.5), 0);
        }
    }
}
