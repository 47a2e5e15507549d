using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Alvetro.Utils;
using NaviModel;
using NaviModel.ProjectStyles;
using NaviModel.Runline;
using NaviModel.ProjectTree;
using System.Windows.Forms;
using Xunit;
using static Tests.JobsA.Steps;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsA
{
    // A. Project and files, in the main window behind the licence check (the tests run in this order).
    public class ProjectJobs
    {
        static ENMSelectable[] Children(ENMSelectable s) => s.m_Children.Cast<ENMSelectable>().ToArray();
        static string Labels() => string.Join("|", Children(DM.GetProjectManager()).Select(c => c.GetLabel()));

        [Fact] // A5: a dropped ASCII .xyz goes through DM.doDrop's chain to "Create DTM": a survey node in the tree.
        public void DroppedXyzFileBecomesASurveyInTheTree()
        {
            string fn = Path.Combine(Dir(), "Seabed.xyz");
            var s = new StringBuilder();
            for (int i = 0; i < 6; i++)
                for (int j = 0; j < 6; j++)
                    s.AppendFormat(CultureInfo.InvariantCulture, "{0:F1} {1:F1} {2:F1}\n", 1000.5 + i, 2000.5 + j, -10.0 - i);
            File.WriteAllText(fn, s.ToString());
            W.Answer("Create DTM");
            int before = W.Do(() => Children(DM.GetSurveyManager(true)).Length);

            W.Form.BeginInvoke(new Action(() => DM.OnDragDrop(fn, false)));
            W.NewModel(null, "1");

            var survey = W.Until(() => Children(DM.GetSurveyManager(true)).Skip(before).FirstOrDefault());
            Assert.IsType<DBSurvey>(survey);
            Assert.Contains("Seabed", W.Do(() => survey.GetLabel()));
            Assert.Contains(W.Messages, m => m.StartsWith("What to create?: Seabed.xyz"));
        }

        [Fact] // A5's own check: a dropped file whose path is longer than 255 characters is refused with a message.
        public void DropOfAnOverlongPathIsRefused()
        {
            string fn = Path.Combine(Dir(), new string('x', 260) + ".xyz");
            string tree = W.Do(() => Labels());
            W.Do(() => DM.OnDragDrop(new[] { fn }, false));
            Assert.Contains("File Import: A file path is too long. It should be less than 255 characters", W.Messages);
            Assert.Equal(tree, W.Do(() => Labels()));
        }

        [Fact] // A3 + A2: Save As stops at the licence's feature check. Behind it, what OnSaveAs does (the file asked for, a new project
               // there, the empty managers dropped, the others given their own names, the save) writes the project; Open, a drop of the
               // project file and the Recent Projects list each open it into a fresh model with its survey, projection and units.
        public void SaveAsWritesTheProjectAndOpenReadsItBack()
        {
            W.Answer("No");
            W.Command("setusfeet");
            W.Command("utm 31 s");
            var survey = W.Dtm("A2 survey", JobsC.Steps.Xyz("A2 survey", 0, 3, 3, (i, j) => -10));
            W.Do(() => { DM.GetManager<ChartManager>(true); DM.GetSurveyManager(true).EModel.Name = "Old name"; });
            W.Menu("SaveProjectAs");
            Assert.Contains("SaveProject", W.Message("Missing Program Feature"));

            string nmp = Path.Combine(Dir(), "Copy.nmp");
            W.Form.BeginInvoke(new Action(() =>
            {
                var style = ProjectStyle.createNewProject((string)Call(DM, "getSaveLocationFromUser"), null, null, out string error);
                Call(DM, "ClearEmptyManagers");
                Call(DM, "RenameExistingManagersToTheLatestNaming");
                Call(DM, "savenow", style);
            }));
            W.FileDialog(nmp);
            string saved = W.Until(() => DM._ProjectFilePath.EndsWith("Copy.nmp") && !DM.ProjectDirty ? DM._ProjectFilePath : null);
            Assert.True(File.Exists(saved));
            Assert.Null(W.Do(() => DM.GetManager<ChartManager>(false)));

            void Fresh()
            {
                var old = DM;
                W.Menu("newproject");
                W.Until(() => DM != old ? DM : null);
                W.Command("setmetric");
                W.Command("utm 32 n");
            }
            void OpensSaved()
            {
                W.Until(() => DM._ProjectFilePath == saved && !DataModel.loadingProject ? DM : null);
                var s = W.Until(() => DM.GetSurveyManager(false)?.getSelectables<DBSurvey>().FirstOrDefault(x => Path.GetFileNameWithoutExtension(x.tree?.db?.FileName ?? "") == "A2 survey"));
                Assert.Contains("A2 survey", W.Do(() => s.getSelectables<DBSurveyFile>().Single().GetLabel()));
                Assert.Equal(W.Do(() => DM.GetSurveyManager(false).managerName), W.Do(() => DM.GetSurveyManager(false).EModel.Name));
                Assert.Null(W.Do(() => DM.GetManager<ChartManager>(false)));
                Assert.Contains("UTM zone 31S", W.Do(() => DM.GetGeodesy().ToString()));
                Assert.Equal(UnitScheme.LengthUnits.USSurveyFeet, W.Do(() => DM.projectSettings.unitSettings._xyUnit));
            }

            Fresh();
            W.Menu("openToolStripButton");
            W.FileDialog(saved);
            OpensSaved();

            Fresh();
            W.Drop(saved);
            OpensSaved();

            Fresh();
            W.Do(() => typeof(MenuStrip).GetMethod("OnMenuActivate", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(W.Form.m_MainFormMenu, new object[] { EventArgs.Empty }));
            var recent = W.Do(() => W.Form.m_MainFormMenu.Items.OfType<ToolStripMenuItem>().First(m => m.Text == "File").DropDownItems.OfType<ToolStripMenuItem>()
                .First(m => m.Text == "Recent Projects").DropDownItems.Cast<ToolStripItem>().First(i => i.Text == EUtil.GetProjectPath(saved)));
            W.Form.BeginInvoke(new Action(() => recent.PerformClick()));
            OpensSaved();
            W.Command("setmetric");
        }

        [Fact] // A4: Zip Project stores <project>.nmp.zip beside the project with the project file (the upload declined).
        public void ZipProjectStoresTheProjectBesideIt()
        {
            W.Answer("GO!", "Cancel");
            string nmp = W.Do(() => DM._ProjectFilePath), zip = nmp + ".zip";
            W.Menu("ZipProject");
            W.Message("Zip Project: What do you want to do");
            string names = Encoding.ASCII.GetString(File.ReadAllBytes(zip));
            Assert.Contains(Path.GetFileName(nmp), names);
        }

        [Fact] // A4: Create Project Bundle packs the chosen settings files into a zip with the "Setup" trailer.
        public void ProjectBundlePacksTheSettings()
        {
            W.Answer();
            string zip = Path.Combine(Dir(), "Bundle.zip");
            W.Menu("CreateProjectBundle");
            Ok<CheckBoxWindow>();
            W.FileDialog(zip);
            string text = W.Until(() => File.Exists(zip) ? Encoding.ASCII.GetString(File.ReadAllBytes(zip)) : null);
            Assert.Contains("ProjectSettings.xml", text);
            Assert.Contains("Layout.Config", text);
            Assert.Contains("EventLayout.xml", text);
            Assert.EndsWith("\nSetup", text);
        }

        [Fact] // A7: the log commands setusfeet / setimperial / setmetric switch the project's length units.
        public void UnitCommandsSwitchTheProjectUnits()
        {
            W.Command("setusfeet");
            Assert.Equal(3.2808333333, W.Do(() => GlobalUnitScheme.GetXYUnitScale()), 6);
            Assert.Equal("usft", W.Do(() => GlobalUnitScheme.GetXYUnitShortName()));
            W.Command("setimperial");
            Assert.Equal(3.2808399, W.Do(() => GlobalUnitScheme.GetXYUnitScale()), 6);
            W.Command("setmetric");
            Assert.Equal(1.0, W.Do(() => GlobalUnitScheme.GetXYUnitScale()));
            Assert.Equal(UnitScheme.LengthUnits.Meter, W.Do(() => DM.projectSettings.unitSettings._zUnit));
        }

        [Fact] // A1: New Project empties the model: a new data model with no file, its tree without the earlier survey,
               // and one map view.
        public void NewProjectStartsAnEmptyModel()
        {
            var survey = W.Dtm("A1 survey", JobsC.Steps.Xyz("A1 survey", 0, 3, 3, (i, j) => -10));
            Assert.NotNull(W.Do(() => W.Form._TreeForm.Tree.Find(survey)));
            W.Answer("No");
            var old = DM;
            W.Menu("newproject");
            W.Until(() => DM != old ? DM : null);
            Assert.True(string.IsNullOrEmpty(W.Do(() => DM._ProjectFilePath)));
            Assert.Empty(W.Do(() => Children(DM.GetSurveyManager(true))));
            Assert.True(W.Wait(() => W.Form._TreeForm.Tree.Find(DM.GetSurveyManager(true)) != null));
            Assert.Null(W.Do(() => W.Form._TreeForm.Tree.Find(survey)));
            Assert.Single(W.Do(() => W.MapForms.ToList()));
        }

        // nmcli's newnavimodelproject (the call its dispatch makes) on a runline and a terrain model fills the install
        // folder's NewProject template: Open reads the project with one entry per file and its map view. The project export (its item
        // shows in a workspace with remotes) writes ProjectExport.nmp from the same template, with the project's folder.
        [Fact]
        public void NewNaviModelProjectOpensWithItsFilesAndExports()
        {
            string dir = Dir(), target = Directory.CreateDirectory(Path.Combine(dir, "out")).FullName;
            void Nmcli(string name, string xml)
            {
                File.WriteAllText(Path.Combine(dir, name + ".xml"), xml);
                typeof(CLIRun).Assembly.GetType("NaviModel.command_" + name).GetMethod("execute").Invoke(null, new object[] { Path.Combine(dir, name + ".xml") });
            }
            string xyz = Path.Combine(dir, "survey.xyz"), db = Path.Combine(dir, "Seabed.db"), rlx = Path.Combine(dir, "Route.rlx");
            File.WriteAllText(xyz, string.Concat(Enumerable.Range(0, 16).Select(i =>
                string.Format(CultureInfo.InvariantCulture, "{0} {1} 10\n", 500000.5 + i % 4, 6200000.5 + i / 4))));
            Nmcli("createdtm", "<CreateDTM><Files>" + xyz + "</Files><Model Path=\"" + db + "\" CellSize=\"1 m\"/></CreateDTM>");
            File.WriteAllText(rlx, "\"Route\";0;0;\"Meter\"\n500000;6200000;500010;6200000;0;10;0;1;0\n");
            Nmcli("newnavimodelproject", "<NewNaviModelProject><input projectname=\"P1\"><files>" + rlx + "\n" + db + "</files></input><output targetdir=\"" +
                target + "\"/><Geodesy><Destination crs=\"32632\"/></Geodesy><Events><Folder>" + Directory.CreateDirectory(Path.Combine(dir, "events")).FullName +
                "</Folder></Events><ExistingProject><ProjectDirectory>" + Path.Combine(dir, "none") + "</ProjectDirectory></ExistingProject></NewNaviModelProject>");

            string nmp = Path.Combine(target, "P1.nmp");
            W.Answer("No", "OK");
            W.Menu("openToolStripButton");
            W.FileDialog(nmp);
            var survey = W.Until(() => DM._ProjectFilePath == nmp ? DM.getSelectables<DBSurvey>().FirstOrDefault(s => s.tree != null) : null);
            Assert.Equal(Path.Combine(target, "P1", "DTMs", "Seabed.db"), W.Do(() => survey.tree.db.FileName));
            Assert.Equal(new[] { Path.Combine(target, "P1", "Runlines", "Route.rlx") }, W.Do(() => DM.getSelectables<NMRunlineContainer>().Select(r => r.FilePath)));
            Assert.Single(W.Do(() => DM.getSelectables<DBSurvey>()));
            Assert.Empty(W.Recent);
            // The template's map view opens, looking at the models' centre, and draws: the data model ticks the title.
            var map = Tests.JobsE3.MapViewTests.Map;
            Assert.Single(W.Do(() => W.MapForms.ToList()));
            var look = W.Do(() => map.Map3D.GlParam.Camera.TargetENZ_cm * 0.01);
            Assert.True(Math.Abs(look.x - 500002) < 1 && Math.Abs(look.y - 6200002) < 1, look.ToString());
            Assert.True(W.Wait(() => W.Form.Text.StartsWith("P1.nmp - ")), W.Do(() => W.Form.Text));

            string export = Dir();
            Tests.JobsC.Steps.Start(W.Do(() => DM.GetProjectManager()), "onExportProjectToNavimodelFormat");
            var folder = W.Dialog<SelectFolderDialog>();
            W.Do(() => { All(folder).OfType<System.Windows.Forms.TextBox>().First().Text = export; Click(folder, "OK"); });
            W.Message("Project Exported");
            var x = System.Xml.Linq.XDocument.Load(Path.Combine(export, "ProjectExport.nmp"));
            Assert.Equal("ProjectExport.nmp", x.Root.Element("NAME").Value);
            Assert.Single(x.Root.Element("CHILDREN").Element("Views").Element("CHILDREN").Elements("MapView"));
            Assert.Empty(x.Root.Descendants("Runlines").Concat(x.Root.Descendants("SURVEYS")));
            Assert.True(File.Exists(Path.Combine(export, "ProjectExport", "DTMs", "Seabed.db")));
        }

        // The project export (on the project the test above opened) seeds the export's folder from the template; the open
        // project's own settings file stays as it was.
        [Fact]
        public void ProjectExportLeavesTheOpenProjectsSettingsFile()
        {
            string settings = W.Do(() => DM.ProjectStyle.GetSettingsFilePath(out _));
            File.AppendAllText(settings, "<!-- kept -->");
            string export = Dir();
            Tests.JobsC.Steps.Start(W.Do(() => DM.GetProjectManager()), "onExportProjectToNavimodelFormat");
            var folder = W.Dialog<SelectFolderDialog>();
            W.Do(() => { All(folder).OfType<System.Windows.Forms.TextBox>().First().Text = export; Click(folder, "OK"); });
            W.Message("Project Exported");
            Assert.EndsWith("<!-- kept -->", File.ReadAllText(settings));
        }

        // newnavimodelproject's existing project lives in a folder named like its .nmp; a name with a dot (Survey.2021) is whole.
        [Fact]
        public void NewNaviModelProjectFindsAnExistingProjectWhoseNameHoldsADot()
        {
            string dir = Dir(), existing = Directory.CreateDirectory(Path.Combine(dir, "Survey.2021")).FullName;
            File.WriteAllText(Path.Combine(existing, "Survey.2021.nmp"), "<PROJECT><NAME>Survey.2021.nmp</NAME><CHILDREN/></PROJECT>");
            Assert.True(command_newnavimodelproject.TryCreateNewProjectTemplate(new System.IO.Abstractions.FileSystem(), new System.Collections.Generic.List<string>(),
                Path.Combine(dir, "out"), new ExistingProject { ProjectDirectory = existing }, out var xml));
            Assert.Equal("$$PROJECTNAME.nmp", xml.SelectSingleNode("//NAME").InnerText);
        }

        [Fact] // A UCA template's tile whose description names a folder ('D:\Setups\', not valid as RTF) shows it as text and still
               // lights up under the pointer.
        public void TemplateTileWithAFolderInItsDescriptionStillLightsUp()
        {
            var active = new System.Drawing.Bitmap(4, 4);
            var (text, image) = W.Do(() =>
            {
                var tile = new NaviModel.Template_Form.TemplateBoxControl();
                tile.Setup(Dir(), active, null, new System.Collections.Generic.List<string> { "Dredger", @"Setups in 'D:\Setups\'" },
                    new NaviModel.Template_Form.Highlighter());
                var picture = All(tile).OfType<PictureBox>().Single();
                typeof(Control).GetMethod("OnMouseEnter", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(picture, new object[] { EventArgs.Empty });
                var shown = (All(tile).OfType<RichTextBox>().Single().Text, picture.Image);
                tile.Dispose();
                return shown;
            });
            Assert.Same(active, image);
            Assert.Contains(@"Setups in 'D:\Setups\'", text);
        }
    }
}
