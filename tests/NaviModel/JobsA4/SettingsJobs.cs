using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Utils;
using NaviModel;
using Xunit;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsA4
{
    // A3/A7: the project's settings, the program's options, the workspace and auto-save, in the main window behind the
    // licence check.
    public class SettingsJobs
    {
        /// <summary>Sets the row of the form's property grids that has this label, as the grid sets it (a text through the row's converter).</summary>
        static void Grid(Control form, string label, string text) => W.Do(() =>
        {
            var host = All(form).OfType<PropertyGrid>().Select(g => g.SelectedObject as ICustomTypeDescriptor)
                .First(d => d?.GetProperties().Cast<PropertyDescriptor>().Any(p => p.DisplayName == label) == true);
            var row = host.GetProperties().Cast<PropertyDescriptor>().First(p => p.DisplayName == label);
            row.SetValue(host, row.PropertyType == typeof(string) ? text : row.Converter.ConvertFromInvariantString(text));
        });

        [Fact] // A7: Project Settings edits a copy of the project's settings: OK puts the rows set on it (two tabs) in place of the
               // project's; Cancel leaves the project's as they are.
        public void ProjectSettingsTakeTheRowsSetOnOk()
        {
            var before = W.Do(() => DM.projectSettings);
            string company = before.exportSettings.m_sCompanyName;
            W.Menu("ProjectSettings");
            var f = W.Dialog<ProjectSettingsWindow>();
            Grid(f, "Company Name", "Seabed Surveys");
            Grid(f, "Number of decimals", "4");
            W.Do(() => Click(f, "OK"));
            var after = W.Until(() => DM.projectSettings != before ? DM.projectSettings : null);
            Assert.Equal("Seabed Surveys", after.exportSettings.m_sCompanyName);
            Assert.Equal(4, after.generalSettings.numDecimals);
            Assert.Equal(company, before.exportSettings.m_sCompanyName);

            W.Menu("ProjectSettings");
            f = W.Dialog<ProjectSettingsWindow>();
            Grid(f, "Company Name", "Other");
            W.Do(() => Click(f, "Cancel"));
            Assert.True(W.Wait(() => !f.Visible));
            Assert.Same(after, W.Do(() => DM.projectSettings));
            Assert.Equal("Seabed Surveys", after.exportSettings.m_sCompanyName);
        }

        [Fact] // A7: the pipetracker's filter (Running Average, its XY and Z levels) comes through the saved copy the dialog edits.
        public void ProjectSettingsKeepThePipetrackerFilter()
        {
            var pt = W.Do(() => DM.projectSettings.pipeTrackerSettings);
            var old = (pt._FilterFunction, pt._nXYSmoothLevel, pt._nZSmoothLevel);
            try
            {
                W.Do(() => (pt._FilterFunction, pt._nXYSmoothLevel, pt._nZSmoothLevel) = (ProjectSettings.PipeTrackerSettings.FilterFunction.RunningAverage, 7, 9));
                W.Menu("ProjectSettings");
                var f = W.Dialog<ProjectSettingsWindow>();
                var copy = W.Do(() => f.settings.pipeTrackerSettings);
                W.Do(() => Click(f, "Cancel"));
                Assert.Equal((ProjectSettings.PipeTrackerSettings.FilterFunction.RunningAverage, 7, 9), (copy._FilterFunction, copy._nXYSmoothLevel, copy._nZSmoothLevel));
            }
            finally
            {
                W.Do(() => (pt._FilterFunction, pt._nXYSmoothLevel, pt._nZSmoothLevel) = old);
            }
        }

        [Fact] // A7: Options shows the program's options, a row each, a tab per group; OK writes the rows typed (two tabs) into them.
        public void OptionsTakeTheRowsTypedOnOk()
        {
            var general = W.Do(() => GlobalSingleton.NaviModelOptions.GetGeneralSettings());
            var runline = W.Do(() => GlobalSingleton.NaviModelOptions.GetRunlineSettings());
            var (editor, runin) = (general.m_sTextEditor, runline.m_dRunin);
            try
            {
                W.Menu("Options");
                var f = W.Dialog<NaviModel.NMsettingsWindow>();
                W.Do(() =>
                {
                    var rows = All(f).OfType<DataGridView>().SelectMany(g => g.Rows.Cast<DataGridViewRow>()).ToList();
                    rows.First(r => (string)r.Cells[0].Value == "m_sTextEditor").Cells[1].Value = "/usr/bin/editor";
                    rows.First(r => (string)r.Cells[0].Value == "m_dRunin").Cells[1].Value = "12.5";
                    Click(f, "OK");
                });
                Assert.True(W.Wait(() => !f.Visible));
                Assert.Equal("/usr/bin/editor", general.m_sTextEditor);
                Assert.Equal(12.5, runline.m_dRunin);
            }
            finally
            {
                general.m_sTextEditor = editor;
                runline.m_dRunin = runin;
            }
        }

        [Fact] // A7: Workspace lists the workspace folders with their descriptions, the current one chosen; the one picked becomes the
               // program's workspace and gets its default files; picking the first one again goes back.
        public void WorkspacePickedBecomesTheProgramsWorkspace()
        {
            var own = W.Do(() => GlobalSingleton.CurrentWorkspace);
            string name = "Night-" + Guid.NewGuid().ToString("N").Substring(0, 6);
            var folder = Directory.CreateDirectory(Path.Combine(EUtil.GetProgramDataFolder(), "Workspace", name));
            File.WriteAllText(Path.Combine(folder.FullName, "Description.txt"), "Night shift");
            try
            {
                foreach (var (pick, expected) in new[] { (name, folder.FullName), (own.Folder.Name, own.Folder.FullName) })
                {
                    W.Menu("Workspace");
                    var list = W.Dialog<ListSelectWindow>();
                    W.Do(() =>
                    {
                        var items = list.getListSelectControl().listView1.Items.Cast<ListViewItem>().ToList();
                        if (pick == name)
                        {
                            Assert.Equal("Select Workspace [" + own.Folder.Name + "]", list.Text);
                            Assert.Equal(own.Folder.Name, items.Single(i => i.Selected).Text);
                            Assert.Equal("Night shift", items.Single(i => i.Text == name).SubItems[1].Text);
                        }
                        items.ForEach(i => i.Selected = i.Text == pick);
                        list.DialogResult = DialogResult.OK;
                    });
                    Assert.Equal(expected, W.Until(() => GlobalSingleton.CurrentWorkspace.Folder.FullName == expected ? expected : null));
                }
                Assert.True(File.Exists(Path.Combine(folder.FullName, "Menus.xml")));
                Assert.True(File.Exists(Path.Combine(folder.FullName, "Toolbars.xml")));
            }
            finally
            {
                folder.Delete(true);
            }
        }

        [Fact] // A3: Auto Save asks for its interval; the program's timer then saves once it has passed (0 minutes: at once), and the
               // save stops at the licence's SaveProject feature; the second click turns auto-save off.
        public void AutoSaveSavesOnTheTimerUntilItIsTurnedOff()
        {
            W.Answer();
            W.Menu("AutoSaveProject");
            W.Fill("Auto Save", ("Save Every:", "0"));
            Assert.True(W.Wait(() => DM.AutoSave));
            Assert.Contains("SaveProject", W.Message("Missing Program Feature"));
            W.Menu("AutoSaveProject");
            Assert.True(W.Wait(() => !DM.AutoSave));
        }
    }
}
