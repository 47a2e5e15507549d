using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Alvetro.Utils;
using NaviModel;
using NaviModel.GUI.Menu;
using NaviModel.OnlineConnection;
using NaviModel.Workspace;
using Tests.NaviModelProgram;
using Xunit;

namespace Tests.JobsMenus
{
    // The main window's menus and toolbars, built from the workspace defaults through Workspace.Functions' registry
    // (issue 28), in the window behind the licence check.
    public class MenuTests
    {
        static string Caption(ToolStripItem i) => i is ToolStripSeparator ? "-" : i.Text;

        // The window's toolbars by their name, with their items' captions.
        static List<ToolStrip> Toolbars(MainWindow w) => w.Do(() => MainWindow.All(w.Form).OfType<ToolStrip>().Where(t => t.Tag is EMenuContainer).ToList());

        // What the default (menu or toolbar) file lists, item by item, as the registry names it ("-" a separator).
        static Dictionary<string, List<string>> Expected(WorkspaceGuiBase defaults) =>
            XElement.Parse(defaults.GetDefault()).Elements().ToDictionary(m => WorkspaceXML.GetStringFromXml(m.Name.LocalName),
                m => m.Elements().Select(e => Functions.GetFunction(e.Name.LocalName)).Where(f => f != null)
                      .Select(f => f is Functions.WorkSpaceSeparator ? "-" : f.Text).ToList());

        [Fact]
        public void TheDefaultMenusAndToolbarsHoldTheRegistrysEntries()
        {
            var w = MainWindow.Instance;
            var keys = new[] { new Menus().GetDefault(), new Toolbars().GetDefault() }
                .SelectMany(d => XElement.Parse(d).Elements().SelectMany(m => m.Elements())).Select(e => e.Name.LocalName).ToList();
            Assert.Equal(new[] { "Toolbars", "ReleaseNotes", "newGeoRef", "fadeButton", "PointCloudEdgeDetection", "PCRegionToolButton" },
                keys.Where(k => Functions.GetFunction(k) == null));

            var menus = w.Do(() => w.Form.m_MainFormMenu.Items.OfType<ToolStripMenuItem>()
                .ToDictionary(m => m.Text, m => m.DropDownItems.Cast<ToolStripItem>().Select(Caption).ToList()));
            foreach (var menu in Expected(new Menus()))
                Assert.Equal(menu.Value, menus[menu.Key]);
            Assert.Equal(new[] { "New Project", "Open Project", "-", "Add File to Project" }, menus["File"].Take(4));

            var bars = Toolbars(w);
            foreach (var bar in Expected(new Toolbars()))
                Assert.Equal(bar.Value, w.Do(() => bars.Single(t => t.Name == bar.Key).Items.Cast<ToolStripItem>().Select(Caption).ToList()));
            Assert.Equal(new[] { "2D", "Toggle Bounding Box", "Toggle Surface Grid", "North Up", "Toggle Profile", "Measure", "Add Camera Key" },
                w.Do(() => bars.Single(t => t.Name == "View Toolbar").Items.Cast<ToolStripItem>().Select(Caption).ToList()));
        }

        // View > Project Tree hides the project tree and shows it again (MainForm.toggleForm); the View toolbar's
        // "Toggle Surface Grid" switches the 3D view's surface grid (DataModel.onToggleSurfaceGrid); with no point
        // cloud selected, the Point Cloud toolbar's region tools stay disabled (AnySelectedPointCloud).
        [Fact]
        public void AMenuItemAndAToolbarButtonRunTheirMethods()
        {
            var w = MainWindow.Instance;
            var tree = w.Do(() => w.Form.m_MainFormMenu.Items.OfType<ToolStripMenuItem>().Single(m => m.Text == "View")
                .DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Text == "Project Tree"));
            w.Do(() => tree.PerformClick());
            Assert.True(w.Do(() => w.Form._TreeForm.IsHidden));
            w.Do(() => tree.PerformClick());
            Assert.False(w.Do(() => w.Form._TreeForm.IsHidden));

            var log = w.Do(() => w.Form.m_MainFormMenu.Items.OfType<ToolStripMenuItem>().Single(m => m.Text == "View")
                .DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Text == "Log Window"));
            w.Do(() => log.PerformClick());
            Assert.True(w.Do(() => w.Form._LogWindow.Visible && !w.Form._LogWindow.IsHidden));

            var bars = Toolbars(w);
            var grid = w.Do(() => bars.Single(t => t.Name == "View Toolbar").Items.OfType<ToolStripButton>().Single(b => b.Text == "Toggle Surface Grid"));
            Assert.True(w.Wait(() => grid.Enabled)); // enabled by the window's timer once the 3D view exists
            bool before = w.Do(() => GlobalSingleton.glp.StaticPar.m_bDrawSurfaceGrid);
            w.Do(() => grid.PerformClick());
            Assert.Equal(!before, w.Do(() => GlobalSingleton.glp.StaticPar.m_bDrawSurfaceGrid));

            var delete = w.Do(() => bars.Single(t => t.Name == "Point Cloud Toolbar").Items.OfType<ToolStripButton>().Single(b => b.Text == "Region Delete"));
            Assert.False(w.Do(() => delete.Enabled));
        }

        // A NaviScan's instrument control setup (as the connection's handler hands it on) puts the NaviScan toolbar in
        // the window, with one "naviscancommand" button per logging switch and one per choice of the logging mode.
        [Fact]
        public void TheNaviScanToolbarHoldsTheNaviScanCommandButtons()
        {
            var w = MainWindow.Instance;
            var con = new NMOnlineConnection();
            w.Do(() => GlobalSingleton.DataModel.GetOnlineManager().AddChild(con));
            string setup = "SECTION255|Logging|3\n0|BOL|1|Record\n1|ENU|2|Mode|Off,Lines,All\n2|BOL|0|Other\n";
            typeof(NMOnlineConnection).GetMethod("OnInstrumentControlSetupFromWorkerThread", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(con, new object[] { System.Text.Encoding.ASCII.GetBytes(setup) });

            var bar = w.Until(() => Toolbars(w).FirstOrDefault(t => t.Name == "NaviScan"));
            Assert.NotNull(bar);
            // The mode's drop-down carries the property's name as its name and no text (NMOnlineConnection.buildMenu).
            Assert.Equal(new[] { "Logging\\Record", "", "Settings" }, w.Do(() => bar.Items.Cast<ToolStripItem>().Select(Caption).ToList()));
            var mode = w.Do(() => bar.Items.OfType<ToolStripDropDownButton>().Single());
            Assert.Equal(new[] { "Off", "Lines", "All" }, w.Do(() => mode.DropDownItems.Cast<ToolStripItem>().Select(Caption).ToList()));
            // The registry's NaviScan command states: checked as the NaviScan reports its values (Record on, mode "All"),
            // disabled while it is not connected.
            var record = w.Do(() => bar.Items.OfType<ToolStripButton>().First());
            Assert.True(w.Wait(() => record.Checked));
            Assert.Equal(new[] { false, false, true }, w.Do(() => mode.DropDownItems.OfType<ToolStripButton>().Select(b => b.Checked).ToList()));
            Assert.False(w.Do(() => record.Enabled));
        }

        // File > New Project (answering No to saving the open one) puts a new, empty data model in the window.
        [Fact]
        public void FileNewProjectStartsANewModel()
        {
            var w = MainWindow.Instance;
            var old = GlobalSingleton.DataModel;
            var answer = EMessageBox.defaultAnswer2;
            EMessageBox.defaultAnswer2 = (message, caption, buttons, icon) => Math.Max(0, (buttons ?? "").Split('|').ToList().FindIndex(b => b.StartsWith("No")));
            try
            {
                var item = w.Do(() => w.Form.m_MainFormMenu.Items.OfType<ToolStripMenuItem>().Single(m => m.Text == "File")
                    .DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Text == "New Project"));
                w.Do(() => item.PerformClick());
                Assert.True(w.Wait(() => GlobalSingleton.DataModel != old));
                Assert.True(string.IsNullOrEmpty(w.Do(() => GlobalSingleton.DataModel._ProjectFilePath)));
            }
            finally
            {
                EMessageBox.defaultAnswer2 = answer;
            }
        }
    }
}
