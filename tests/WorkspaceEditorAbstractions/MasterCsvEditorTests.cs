/*
 * Builds in-memory program models with one menus.xml file, a File section and nested functions,
 * wraps them in the editor's view models, and checks how the view models search, remove, pass down
 * and copy workspace checks. Every mapping list holds one IsChecked per workspace in order, so
 * index 0 is Survey and index 1 is Pilot. Editor repeats the window's setup: each ProgramViewModel
 * gets the editor, every feature file and its sections are initialised before use, and the first
 * program is selected.
 */
using System.Collections.Generic;
using System.Linq;
using WorkspaceEditorAbstractions.MasterCsvEditor.Interfaces;
using WorkspaceEditorAbstractions.MasterCsvEditor.Models;
using WorkspaceEditorAbstractions.MasterCsvEditor.ViewModels;
using Xunit;

namespace Tests.WorkspaceEditorAbstractions
{
    public class MasterCsvEditorTests
    {
        /// <summary>
        /// One mapping per workspace column, in argument order.
        /// </summary>
        private static List<IWorkspaceMapping> Checks(params bool[] checks) =>
            checks.Select(c => (IWorkspaceMapping)new WorkspaceMappingModel { IsChecked = c }).ToList();

        /// <summary>
        /// Every function is placed in the File section, with its checks taken from the given
        /// flags.
        /// </summary>
        private static WorkSpaceFunctionModel Function(string tag, string text, params bool[] checks) =>
            new WorkSpaceFunctionModel(tag, text, "", null, Checks(checks), "File", false, "-1");

        // A program as the master loader builds it: menus.xml with a File section holding
        // Open and Export, Export holding ExportPdf; two workspaces.
        private static IProgram Program(string name, bool checkedInFirst)
        {
            // Export and ExportPdf are checked in column 0 only when checkedInFirst is set and
            // never in column 1, while Open is checked in both.
            var export = Function("<Export>", "Export", checkedInFirst, false);
            export.Features.Add(Function("<ExportPdf/>", "Export PDF", checkedInFirst, false));
            var section = new SectionModel
            {
                Name = "File",
                WorkspaceMappings = Checks(checkedInFirst, false),
                Features = new List<IWorkSpaceFunction> { Function("<Open/>", "Open", true, true), export }
            };
            return new ProgramModel
            {
                Name = name,
                Workspaces = new List<IWorkspace> { new WorkspaceModel { Name = "Survey" }, new WorkspaceModel { Name = "Pilot" } },
                Files = new List<IFeatureFile>
                {
                    new FeatureFileModel { Name = "menus.xml", WorkspaceMappings = Checks(true, true), Sections = new List<ISection> { section } }
                }
            };
        }

        // Wires the view models as the editor window does.
        private static MasterCsvEditorViewModel Editor(params IProgram[] programs)
        {
            var editor = new MasterCsvEditorViewModel();
            editor.Programs = programs.Select(p => new ProgramViewModel(p, editor)).ToList();
            foreach (var file in editor.Programs.SelectMany(p => p.FeatureFiles))
            {
                // Files are initialised before their sections; the cast reaches Initialize on the
                // section view model.
                file.Initialize();
                foreach (var section in file.Sections) ((FunctionsContainerViewModel)section).Initialize();
            }
            editor.SelectedProgram = editor.Programs[0];
            return editor;
        }

        [Fact]
        public void Editor_ReportsSectionsAndFunctionsAndFindsParents()
        {
            var file = Editor(Program("Survey", true)).SelectedProgram.FeatureFiles.Single();

            Assert.Equal("menus.xml", file.Name);
            var section = file.Sections.Single();
            Assert.Equal("File", section.Name);
            Assert.Equal(new[] { "Open", "Export" }, section.Functions.Select(f => f.Name));
            Assert.Equal("Export PDF", section.Functions[1].Functions.Single().Name);

            // The parent of a top-level function is the section, the parent of a nested one is its
            // function, and an unknown name gives null.
            Assert.Same(section, file.SearchFileSectionsForFunctionParent(file, "Open"));
            Assert.Same(section.Functions[1], file.SearchFileSectionsForFunctionParent(file, "Export PDF"));
            Assert.Null(file.SearchFileSectionsForFunctionParent(file, "Missing"));

            // RemoveFunction takes the function itself and takes it out of the parent found above.
            file.RemoveFunction(section.Functions[1].Functions.Single());
            Assert.Empty(section.Functions[1].Functions);
        }

        [Fact]
        public void RemoveFunction_TwoLevelsBelowASectionFunction_RemovesItFromItsOwnParent()
        {
            IProgram model = Program("Survey", true);
            // Adds a third level, Export PDF A4 below ExportPdf, before the view models are built.
            model.Files[0].Sections[0].Features[1].Features[0].Features.Add(Function("<ExportPdfA4/>", "Export PDF A4", true, false));
            var file = Editor(model).SelectedProgram.FeatureFiles.Single();
            var exportPdf = file.Sections.Single().Functions[1].Functions.Single();

            Assert.Same(exportPdf, file.SearchFileSectionsForFunctionParent(file, "Export PDF A4"));
            file.RemoveFunction(exportPdf.Functions.Single());
            Assert.Empty(exportPdf.Functions);
        }

        [Fact]
        public void TickingAFileWorkspace_TicksItInSectionsAndFunctionsBelow()
        {
            var file = Editor(Program("Survey", false)).SelectedProgram.FeatureFiles.Single();
            var section = file.Sections.Single();

            // Clearing column 0 first makes the next assignment a change from false to true, which
            // the view models pass down to the section and every function below it.
            file.WorkspaceMappings[0].IsChecked = false;
            file.WorkspaceMappings[0].IsChecked = true;

            Assert.True(section.WorkspaceMappings[0].IsChecked);
            Assert.True(section.Functions[1].WorkspaceMappings[0].IsChecked);
            Assert.True(section.Functions[1].Functions[0].WorkspaceMappings[0].IsChecked);
            // Column 1 stays unchecked: only the column that changed is passed down.
            Assert.False(section.Functions[1].WorkspaceMappings[1].IsChecked);
        }

        [Fact]
        public void AddSection_GoesToTheSameFileInEveryProgram_UncheckedInTheOthers()
        {
            var editor = Editor(Program("Survey", true), Program("Pilot", true));
            var file = editor.Programs[0].FeatureFiles.Single();

            // Adding a section in one program adds a section of the same name to the same file in
            // every program.
            file.OnAddSectionCommand.Execute(null);

            var own = editor.Programs[0].FeatureFiles.Single().Sections.Last();
            var other = editor.Programs[1].FeatureFiles.Single().Sections.Last();
            Assert.Equal("Section_1", own.Name);
            Assert.Equal("Section_1", other.Name);
            Assert.All(own.WorkspaceMappings, m => Assert.True(m.IsChecked));
            // The new section is checked in every column in the program where it was added and
            // unchecked in the other program.
            Assert.All(other.WorkspaceMappings, m => Assert.False(m.IsChecked));
            // The other program's file keeps its own checks.
            Assert.All(editor.Programs[1].FeatureFiles.Single().WorkspaceMappings, m => Assert.True(m.IsChecked));
        }

        [Fact]
        public void Model_ChecksAFileWorkspaceThatASectionUses()
        {
            var program = Editor(Program("Survey", true)).SelectedProgram;
            var file = program.FeatureFiles.Single();
            file.WorkspaceMappings[0].IsChecked = false;
            // Column 0 is unchecked on the file but checked on its section.
            file.Sections[0].WorkspaceMappings[0].IsChecked = true;

            // Model rebuilds the program model from the view models; the file's workspace 0 comes
            // out checked because a section uses it, while the file view model keeps its unchecked
            // value, and nested tags carry over unchanged.
            var model = program.Model.Files.Single();

            Assert.True(model.WorkspaceMappings[0].IsChecked);
            Assert.False(file.WorkspaceMappings[0].IsChecked);
            Assert.Equal("<ExportPdf/>", model.Sections[0].Features[1].Features[0].Tag.Tag);
        }

        [Fact]
        public void CloneWorkspace_AddsAColumnWithTheSameChecks()
        {
            var program = Editor(Program("Survey", true)).SelectedProgram;

            // Copies workspace 0 into a new third workspace named with the suffix _Copy.
            program.Workspaces[0].CloneWorkspace(0);

            var section = program.FeatureFiles[0].Sections[0];
            Assert.Equal("Survey_Copy", program.Workspaces[2].Name);
            // Column 2 repeats column 0 for each top-level function, and nested functions also
            // grow to three mappings.
            Assert.Equal(section.Functions.Select(f => f.WorkspaceMappings[0].IsChecked), section.Functions.Select(f => f.WorkspaceMappings[2].IsChecked));
            Assert.Equal(3, section.Functions[1].Functions[0].WorkspaceMappings.Count);
        }
    }
}
