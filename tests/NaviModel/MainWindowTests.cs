using System;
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
        public void TheMainWindowOpensOnTheNewProjectWithItsMenusAnd3DView()
        {
            var w = MainWindow.Instance;
            Assert.Null(w.Failure);
            var menus = w.Do(() => w.Form.m_MainFormMenu.Items.Cast<ToolStripItem>().Select(i => i.Text).ToList());
            Assert.Equal(new[] { "File", "View", "Tools", "Help" }, menus);
            // The window holds the project it was opened on: its file, whose name heads the window's title.
            Assert.Equal(w.ProjectFile, w.Do(() => GlobalSingleton.DataModel._ProjectFilePath));
            Assert.True(w.Wait(() => w.Form.Text.StartsWith("Survey.nmp - ")), w.Do(() => w.Form.Text));
            Assert.NotNull(w.Until(() => w.MapForms.FirstOrDefault(), 10));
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
            Assert.Equal(temp, w.Do(() => GlobalSingleton.DataModel._ProjectFilePath));
            Assert.True(w.Wait(() => w.Form.Text.StartsWith(Path.GetFileName(temp) + " - ")), w.Do(() => w.Form.Text));
            Assert.StartsWith(Path.GetDirectoryName(temp), GlobalSingleton.DataModel.getProjectFolder());
        }

        // Ctrl+Tab's list of open views (ActiveViewsWindow) with no view visible is an empty list.
        [Fact]
        public void TheOpenViewsListWithNoVisibleViewIsEmpty()
        {
            var w = MainWindow.Instance;
            int count = w.Do(() =>
            {
                using (var views = new ActiveViewsWindow())
                {
                    views.EDockForms = new System.Collections.Generic.List<SelroNor.EDockForm>();
                    return AllListBoxes(views).Single().Items.Count;
                }
            });
            Assert.Equal(0, count);
        }

        static System.Collections.Generic.IEnumerable<ListBox> AllListBoxes(Control c) =>
            c.Controls.Cast<Control>().SelectMany(x => (x is ListBox l ? new[] { l } : new ListBox[0]).Concat(AllListBoxes(x)));
    }
}
