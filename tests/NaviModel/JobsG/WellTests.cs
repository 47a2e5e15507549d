using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Utils;
using NaviModel;
using NaviModel.ProjectTree;
using SelroNor;
using static Tests.NaviModelProgram.MainWindow;
using Xunit;
using static Tests.JobsG.Steps;
using static Tests.JobsD.Jobs;

namespace Tests.JobsG
{
    // G42: a dropped .wellpath (head easting, northing and depth, then measured depth, inclination and azimuth records)
    // becomes a well path whose stations lie along the records' direction (depth growing down); "Create casing section"
    // spans the whole well.
    public class WellTests
    {
        [Fact]
        public void DroppedWellPathFollowsItsRecordsAndACasingSpansIt()
        {
            W.Drop(File("W1.wellpath", "Position\n1000,2000,50\nMD,I,A\n0,30,90\n100,30,90\n250,30,90\n"));
            var well = W.Until(() => DM.getSelectables<WellPath>().FirstOrDefault(x => x.EModel.Name == "W1"));
            var line = W.Do(() => well.absoluteLine.ToList());
            Assert.Equal(3, line.Count);
            Assert.Equal((1000.0, 2000.0, 50.0), (line[0].x, line[0].y, line[0].z));
            double s = Math.Sin(Math.PI / 6), c = Math.Cos(Math.PI / 6);
            Assert.Equal(1000 + 250 * s, line[2].x, 6);
            Assert.Equal(2000, line[2].y, 6);
            Assert.Equal(50 + 250 * c, line[2].z, 6);

            W.Context(well, "Create casing section");
            // The window's timer fits the section to the path (the section's class is internal to the program).
            var casing = W.Until(() => well.m_Children.Cast<object>().FirstOrDefault(x => Field(x, "polyline") != null));
            Assert.Equal((0.0, 250.0), ((double)Field(casing, "md0"), (double)Field(casing, "md1")));
            Assert.Equal((50.0, Math.Round(50 + 250 * c, 6)), ((double)Field(casing, "tvd0"), Math.Round((double)Field(casing, "tvd1"), 6)));

            // The section's "Casing ID" button lists the casing table, written with its standard sizes on first use (an
            // earlier run's table removed first); the 9-5/8 in casing picked gives its diameters (inches, kept in metres).
            W.Do(() => System.IO.File.Delete(WellManager.getCasingSpecificationsFile()));
            W.RowButton((ENMSelectable)casing, "Casing ID");
            var list = W.Dialog<ListSelectWindow>();
            W.Do(() =>
            {
                list.getListSelectControl().listView1.Items.Cast<ListViewItem>().First(i => i.Text == "9-5/8in_47lb/ft").Selected = true;
                list.DialogResult = DialogResult.OK;
            });
            Assert.True(W.Wait(() => (double)Field(casing, "outer_diameter_m") > 0));
            Assert.Equal(9.625 * 0.0254, (double)Field(casing, "outer_diameter_m"), 6);
            Assert.Equal(8.681 * 0.0254, (double)Field(casing, "inner_diameter_m"), 6);
        }

        // A casing section whose ends are entered bottom first (md0 250, md1 100) spans 100 to 250 m all the same.
        [Fact]
        public void ACasingSectionEnteredBottomFirstSpansBothItsDepths()
        {
            W.Drop(File("W2.wellpath", "Position\n1000,2000,50\nMD,I,A\n0,30,90\n100,30,90\n250,30,90\n"));
            var well = W.Until(() => DM.getSelectables<WellPath>().FirstOrDefault(x => x.EModel.Name == "W2"));
            W.Context(well, "Create casing section");
            var casing = W.Until(() => well.m_Children.Cast<object>().FirstOrDefault(x => Field(x, "polyline") != null));
            W.Do(() => { casing.GetType().GetField("md0").SetValue(casing, 250.0); casing.GetType().GetField("md1").SetValue(casing, 100.0); });
            double c = Math.Cos(Math.PI / 6);
            Assert.True(W.Wait(() => Math.Abs((double)Field(casing, "tvd0") - (50 + 100 * c)) < 1e-6));
            Assert.Equal(Math.Round(50 + 250 * c, 6), W.Do(() => Math.Round((double)Field(casing, "tvd1"), 6)));
        }
    }
}
