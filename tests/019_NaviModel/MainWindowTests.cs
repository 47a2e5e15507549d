using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NaviModel;
using NaviModel.ProjectStyles;
using Xunit;

namespace Tests.NaviModelProgram
{
    // The main window behind the licence check, opened on a new project as the program opens it (MainWindow).
    public class MainWindowTests
    {
        [Fact]
        public void TheMainWindowOpensOnTheNewProjectWithItsMenusTreeAnd3DView()
        {
            var w = MainWindow.Instance;
            Assert.Null(w.Failure);
            var menus = w.Do(() => w.Form.m_MainFormMenu.Items.Cast<ToolStripItem>().Select(i => i.Text).ToList());
            Assert.Equal(new[] { "File", "View", "Tools", "Help" }, menus);
            var tree = w.Do(() => string.Join("|", w.Form._TreeForm.Tree.Nodes.Cast<TreeNode>().Select(n => n.Text)));
            Assert.Equal(ProjectStyle.fromExistingPath(w.ProjectFile).GetProjectNameForProjectTree(), tree);

            var map = w.Until(() => w.Form.DockPanel.Contents.Select(c => c.DockHandler.Form).OfType<MapForm>().FirstOrDefault(), 10);
            // The view draws on the window's timer: its screenshot holds the last frame it drew.
            Assert.True(w.Wait(() =>
            {
                string shot = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
                map.Map3D.createScreenShot(shot, null);
                using (var bmp = new Bitmap(shot))
                    return bmp.GetPixel(bmp.Width / 2, bmp.Height / 2).A == 255;
            }));
        }

        // A new project where no folder can be written (its parent is missing) is refused by the new-project code
        // with its reason, and nothing is made; the window stays on its project.
        [Fact]
        public void ANewProjectWhereNothingCanBeWrittenIsRefused()
        {
            var w = MainWindow.Instance;
            string parent = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Assert.Null(ProjectStyle.createNewProject(Path.Combine(parent, "Other.nmp"), null, null, out string error));
            Assert.Contains(parent, error);
            Assert.False(Directory.Exists(parent));
            Assert.Equal(1, w.Do(() => w.Form._TreeForm.Tree.Nodes.Count));
        }

        // "-temp": the start makes a temporary project with the start wizard's code, and the window opens it.
        [Fact]
        public void TheStartsTemporaryProjectOpensInTheWindow()
        {
            var w = MainWindow.Instance;
            string temp = NaviModel.Wizards.StartupWizard.CreateTempProject();
            w.Do(() => GlobalSingleton.DataModel.OpenProject(temp));
            var tree = w.Do(() => string.Join("|", w.Form._TreeForm.Tree.Nodes.Cast<TreeNode>().Select(n => n.Text)));
            Assert.Equal(ProjectStyle.fromExistingPath(temp).GetProjectNameForProjectTree(), tree);
            Assert.StartsWith(Path.GetDirectoryName(temp), GlobalSingleton.DataModel.getProjectFolder());
        }
    }
}
