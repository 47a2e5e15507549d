using System.IO;
using System.Linq;
using System.Windows.Forms;
using Alvetro.DBIO;
using NaviModel;
using Xunit;
using static Tests.JobsB.Job;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsB
{
    // Jobs B9 and B10 in the main window: survey files dropped into the project become a terrain model ("Create DTM"),
    // and a terrain model database dropped again is loaded ("Load DTM").
    public class DtmJobTests
    {
        [Fact]
        public void B09_DroppedXyzFilesBuildOneModelWithTheirDepths()
        {
            var s = Dtm.Value;
            Assert.Equal(2, W.Do(() => s.getSelectables<DBSurveyFile>().Count));
            // a's column 3 lies at 13 m, b's cells at 30 m (cm).
            Assert.Equal(1300, W.Do(() => s.GetDTMZ((E0 + 3.5) * 100, (N0 + 2.5) * 100)), 0);
            Assert.Equal(3000, W.Do(() => s.GetDTMZ((E0 + 12.5) * 100, (N0 + 6.5) * 100)), 0);
        }

        [Fact]
        public void B09_ANewModelWithCellSizeZeroIsRefusedByItsWindow()
        {
            var d = Dir();
            W.Answer("Create DTM", "No, create a new model");
            W.Drop(Xyz(Path.Combine(d, "c.xyz"), E0, N0, 3, (i, j) => 5));
            var f = W.NewModel(null, "0");
            Assert.StartsWith("Field Validation", W.Message("Field Validation"));
            Assert.True(W.Do(() => f.Visible));
            W.Do(() => ((Button)f.CancelButton).PerformClick());
            W.Until(() => Application.OpenForms.OfType<IndexDTMWindow>().Any() ? null : "closed");
        }

        [Fact]
        public void B10_ADroppedModelDatabaseIsLoadedWithItsDepths()
        {
            var s = Dtm.Value;
            string db = W.Do(() => s.tree.db.FileName);
            W.Answer("Load DTM");
            W.Drop(db);
            var t = W.Until(() => DM.GetSurveyManager(true).getSelectables<DBSurvey>().FirstOrDefault(x => x != s && x.tree?.db?.FileName == db));
            Assert.Equal(1300, W.Do(() => t.GetDTMZ((E0 + 3.5) * 100, (N0 + 2.5) * 100)), 0);
            Assert.Equal(3000, W.Do(() => t.GetDTMZ((E0 + 12.5) * 100, (N0 + 6.5) * 100)), 0);
        }
    }
}
