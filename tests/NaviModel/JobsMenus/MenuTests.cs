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
    // The main window's menus and toolbars, built from the workspace defaults through Workspace.Functions' registry,
    // in the window behind the licence check.
    public class MenuTests
    {
        static string Caption(ToolStripItem i) => i is ToolStripSeparator ? "-" : i.Text;

        // The window's toolbars by their name, with their items' captions.
        static List<ToolStrip> Toolbars(MainWindow w) => w.Do(() => MainWindow.All(w.Form).OfType<ToolStrip>().Where(t => t.Tag is EMenuContainer).ToList());

        // What the defaults (Menus.GetDefault, Toolbars.GetDefault) list, menu by menu and toolbar by toolbar: each key's
        // caption ("-" a separator), without the keys that no method of the program stands for.
        static readonly Dictionary<string, string[]> Defaults = new Dictionary<string, string[]>
        {
            { "File", new[] { "New Project", "Open Project", "-", "Add File to Project", "Import", "Drop Merge", "-", "Connect to NaviEdit", "Connect to CARIS HIPS",
                "Connect to Starfix", "Connect to WMTS", "-", "Save Project", "Save Project As", "Auto Save Project", "Zip Project", "-", "Recent Projects",
                "Recent Terrains", "Recent Folders", "Recent Files", "-", "Exit" } },
            { "View", new[] { "Project Tree", "Object Properties", "Job List", "Log Window", "Undo Redo History", "KP Axis", "Long Profile", "Video Window",
                "Event Window", "-", "Point Cleaning Toolbox", "-", "Toolbars", "-", "Light Settings", "-", "Reset Window Positions" } },
            { "Tools", new[] { "Setup Geodesy", "-", "Measure", "-", "Recording Panel", "VisualWorks XP Checker", "Ned Monitor", "SBD Splitter", "Text File Comparer",
                "LLZ XYZ Converter", "-", "File Associations", "-", "Workspace", "Project Settings", "Create Project Bundle", "General Settings..." } },
            { "Help", new[] { "Graphics Properties", "Manual", "Show us a Problem", "Fix Program Resolution", "-", "Search for Help", "-", "Download Site",
                "Compatibility Matrix", "-", "License Activator", "About NaviModel..." } },
            { "File Toolbar", new[] { "New Project", "Open Project", "Save Project", "-", "Connect" } },
            { "View Toolbar", new[] { "2D", "Toggle Bounding Box", "Toggle Surface Grid", "North Up", "Toggle Profile", "Measure", "Add Camera Key" } },
            { "DTM Toolbar", new[] { "Light Settings", "Select Palette", "Fill secondary map", "Adjust Opacity", "-", "Toggle Points", "Show Accepted", "Show Rejected", "Bigger", "Smaller" } },
            { "Tools Toolbar", new[] { "Digitize", "New Waypoint", "New Chart" } },
            { "Video Toolbar", new[] { "Bring Video", "Small Jump Backward", "Small Jump Forward", "Video Play", "Decrease Play Speed", "Increase Play Speed" } },
            { "KP Toolbar", new[] { "Step KP Back", "Step KP Forward", "Go to KP" } },
            { "Pipe Toolbar", new[] { "New Pipe", "New Digitized Pipe", "New Digitized Cover", "Snap Pipe", "Auto Forward" } },
            { "FlyMode Toolbar", new[] { "Toggle Fly Mode" } },
            { "Point Cloud Toolbar", new[] { "Export XYZ", "Optimize", "X+Y Profiles", "-", "Larger Points", "Smaller Points", "Point Cloud Align", "-", "Point Cloud Detail",
                "-", "Select Tool", "Transform tool", "-", "Region Delete", "Region Remove Noise", "Region Cutout", "Region Copy", "Region Invert", "Region Radius", "Region Register" } },
        };

        [Fact]
        public void TheMenusAndToolbarsHoldTheDefaultsEntries()
        {
            var w = MainWindow.Instance;
            var keys = new[] { new Menus().GetDefault(), new Toolbars().GetDefault() }
                .SelectMany(d => XElement.Parse(d).Elements().SelectMany(m => m.Elements())).Select(e => e.Name.LocalName).ToList();
            Assert.Equal(new[] { "ReleaseNotes", "newGeoRef", "fadeButton", "PointCloudEdgeDetection", "PCRegionToolButton" },
                keys.Where(k => Functions.GetFunction(k) == null));

            var menus = w.Do(() => w.Form.m_MainFormMenu.Items.OfType<ToolStripMenuItem>()
                .ToDictionary(m => m.Text, m => m.DropDownItems.Cast<ToolStripItem>().Select(Caption).ToList()));
            Assert.Equal(new[] { "File", "View", "Tools", "Help" }, menus.Keys);
            var bars = Toolbars(w);
            foreach (var d in Defaults)
                Assert.Equal(d.Value, menus.TryGetValue(d.Key, out var items) ? items
                    : w.Do(() => bars.Single(t => t.Name == d.Key).Items.Cast<ToolStripItem>().Select(Caption).ToList()));
        }

        static ToolStripMenuItem Item(MainWindow w, params string[] path) => w.Do(() =>
        {
            var items = w.Form.m_MainFormMenu.Items;
            ToolStripMenuItem m = null;
            foreach (var p in path)
                items = (m = items.OfType<ToolStripMenuItem>().First(i => i.Text == p)).DropDownItems;
            return m;
        });

        // File > Add File to Project lists the file types the program reads; its "ASCII XYZ data" asks for a file and drops it
        // (a terrain model made of it). Opening the menu bar brings the recent lists up to date: File > Recent Files then holds
        // that file, and its item drops it again. View > Toolbars lists the window's toolbars; an item hides its toolbar and
        // shows it again.
        [Fact]
        public void AddFileToProjectRecentFilesAndToolbarsRunFromTheMenus()
        {
            var w = MainWindow.Instance;
            string xyz = JobsC.Steps.Xyz("Menu added", 0, 3, 3, (i, j) => -7);
            var add = w.Do(() => Item(w, "File", "Add File to Project").DropDownItems.Cast<ToolStripItem>().Select(Caption).ToList());
            Assert.Equal("DTM Model (*.db;*.nmdb)", add[0]);
            Assert.Contains("NaviScan data (*.sbd)", add);
            w.Answer("Create DTM", "Just one model", "No, create a new model");
            var ascii = Item(w, "File", "Add File to Project", "ASCII XYZ data (*.xyz)");
            w.Form.BeginInvoke(new Action(() => ascii.PerformClick()));
            w.FileDialog(xyz);
            w.NewModel("Menu added", "1");
            w.Model("Menu added", 1);

            w.Do(() => typeof(MenuStrip).GetMethod("OnMenuActivate", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(w.Form.m_MainFormMenu, new object[] { EventArgs.Empty }));
            var recent = Item(w, "File", "Recent Files");
            var again = w.Do(() => recent.DropDownItems.Cast<ToolStripItem>().FirstOrDefault(i => i.Text == xyz));
            Assert.NotNull(again);
            w.Form.BeginInvoke(new Action(() => again.PerformClick()));
            w.NewModel("Menu added again", "1");
            w.Model("Menu added again", 1);

            var toolbars = w.Do(() => Item(w, "View", "Toolbars").DropDownItems.Cast<ToolStripItem>().Select(Caption).ToList());
            Assert.Equal(Defaults.Keys.Skip(4).OrderBy(n => n), toolbars.OrderBy(n => n));
            var dtm = Toolbars(w).Single(t => t.Name == "DTM Toolbar");
            Assert.True(w.Do(() => dtm.Visible));
            w.Do(() => Item(w, "View", "Toolbars", "DTM Toolbar").PerformClick());
            Assert.False(w.Do(() => dtm.Visible));
            w.Do(() => Item(w, "View", "Toolbars", "DTM Toolbar").PerformClick());
            Assert.True(w.Do(() => dtm.Visible));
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

        // File > New Project (answering No to saving the open one) puts a new, empty data model in the window and its tree.
        [Fact]
        public void FileNewProjectStartsANewModel()
        {
            var w = MainWindow.Instance;
            var old = GlobalSingleton.DataModel;
            var surveys = w.Do(() => old.GetSurveyManager(true));
            Assert.NotNull(w.Do(() => w.Form._TreeForm.Tree.Find(surveys)));
            var answer = EMessageBox.defaultAnswer2;
            EMessageBox.defaultAnswer2 = (message, caption, buttons, icon) => Math.Max(0, (buttons ?? "").Split('|').ToList().FindIndex(b => b.StartsWith("No")));
            try
            {
                var item = w.Do(() => w.Form.m_MainFormMenu.Items.OfType<ToolStripMenuItem>().Single(m => m.Text == "File")
                    .DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Text == "New Project"));
                w.Do(() => item.PerformClick());
                Assert.True(w.Wait(() => GlobalSingleton.DataModel != old));
                Assert.True(string.IsNullOrEmpty(w.Do(() => GlobalSingleton.DataModel._ProjectFilePath)));
                // The tree shows the new model's nodes, not the earlier one's; one map view stays.
                Assert.True(w.Wait(() => w.Form._TreeForm.Tree.Find(GlobalSingleton.DataModel.GetSurveyManager(true)) != null));
                Assert.Null(w.Do(() => w.Form._TreeForm.Tree.Find(surveys)));
                Assert.Single(w.Do(() => w.MapForms.ToList()));
            }
            finally
            {
                EMessageBox.defaultAnswer2 = answer;
            }
        }
    }
}
