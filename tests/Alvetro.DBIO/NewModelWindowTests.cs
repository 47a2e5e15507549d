/*
 * Opens the new-model window on a temporary path, types a cell size and checks the settings it
 * returns. The WinForms collection keeps it from running alongside the other UI tests.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Alvetro.DBIO;
using Xunit;

namespace Tests.DBIO
{
    [Collection("WinForms")]
    public class NewModelWindowTests
    {
        [Fact]
        public void TypedFieldsGiveTheNewModelSettings()
        {
            string folder = Path.GetTempPath();
            using (var w = new IndexDTMWindow(Path.Combine(folder, "Survey.DB"), false, false))
            {
                // The text box is found by name through nested containers, and Single fails if it
                // is absent or duplicated.
                var cellSize = (TextBox)w.Controls.Find("CellSize_TextBox", true).Single();
                cellSize.Text = "0.25";

                NewDtmSettings s = w.getNewModelSettings();

                // The typed cell size reaches the settings at once, in centimetres; ".DB" is not doubled.
                Assert.Equal(25, s.CellSize_cm);
                // The path is compared ignoring case.
                Assert.Equal(Path.Combine(folder, "Survey.db"), s.dbfn, true);
            }
        }
    }
}
