using System.IO;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Utils;
using NaviModel;
using NaviModel.ProjectTree;
using Xunit;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsG4
{
    // G42: the wells folder's "Create seafloor..." and "Edit casing specifications...".
    public class WellTests
    {
        const double E0 = JobsC.Steps.E0, N0 = JobsC.Steps.N0;

        // Two vertical wells (heads at 50 m and 60 m, their second stations 30 m below, the seafloor): "Create seafloor..."
        // for both makes a landscape model around their mid point whose seafloor there is their mean, 85 m.
        [Fact]
        public void G42_CreateSeafloorMakesAModelAroundTheWellsAtTheirMeanSeafloorDepth()
        {
            W.Drop(JobsD.Jobs.File("A1.wellpath", $"Position\n{E0},{N0},50\nMD,I,A\n0,0,0\n30,0,0\n200,0,0\n"));
            W.Drop(JobsD.Jobs.File("A2.wellpath", $"Position\n{E0 + 100},{N0},60\nMD,I,A\n0,0,0\n30,0,0\n200,0,0\n"));
            var manager = W.Until(() => DM.getSelectables<WellPath>().Count(w => w.EModel.Name == "A1" || w.EModel.Name == "A2") == 2 ? DM.getSelectable<WellManager>() : null);
            W.Answer("Load DTM");
            W.Context(manager, "Create seafloor...");
            var list = W.Until(() => Application.OpenForms.OfType<ListSelectWindow>().FirstOrDefault(f => f.Visible && f.Text == "Create Seafloor"));
            W.Do(() =>
            {
                foreach (ListViewItem i in list.getListSelectControl().listView1.Items)
                    i.Checked = i.Text == "A1" || i.Text == "A2";
                ((Button)list.AcceptButton).PerformClick();
            });
            var s = W.Until(() => DM.GetSurveyManager(true).getSelectables<DBSurvey>().FirstOrDefault(x => Path.GetFileNameWithoutExtension(x.tree?.db?.FileName ?? "").StartsWith("Landscape")), 120);
            var bb = W.Do(() => s.GetBoundingBox());
            Assert.True(bb.xmin < (E0 + 20) * 100 && bb.xmax > (E0 + 80) * 100, bb.ToString());
            Assert.InRange(W.Do(() => s.GetDTMZ((E0 + 50) * 100, N0 * 100)), 8450, 8550);
        }

        // "Edit casing specifications..." writes the default specifications (when the program data has none) and hands the
        // file to the text editor, which is not installed here.
        [Fact]
        public void G42_EditCasingSpecificationsHandsTheDefaultFileToTheTextEditor()
        {
            W.Drop(JobsD.Jobs.File("B1.wellpath", $"Position\n{E0},{N0},50\nMD,I,A\n0,0,0\n100,0,0\n"));
            var manager = W.Until(() => DM.getSelectables<WellPath>().Any(w => w.EModel.Name == "B1") ? DM.getSelectable<WellManager>() : null);
            W.Answer();
            W.Context(manager, "Edit casing specifications...");
            string m = W.Until(() => W.Recent.FirstOrDefault(x => x.Contains("Unable to open")));
            string file = W.Do(() => WellManager.getCasingSpecificationsFile());
            Assert.Contains(file, m);
            Assert.NotEmpty(File.ReadAllText(file.Replace('\\', '/')));
        }
    }
}
