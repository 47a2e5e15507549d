using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using WorkspaceEditorAbstractions.MasterCsvEditor.Interfaces;
using WorkspaceEditorAbstractions.MasterCsvEditor.Models;
using WorkspaceEditorAbstractions.ViewModels;

namespace WorkspaceEditorAbstractions.MasterCsvEditor.ViewModels
{
    /// <summary>
    /// One program in the editor: its workspaces, feature files and optional functions. The other
    /// programs are reached through the editor view model they share.
    /// </summary>
    public class ProgramViewModel : ViewModelBase
    {
        private readonly MasterCsvEditorViewModel _editor;

        public ProgramViewModel(IProgram program, MasterCsvEditorViewModel editor)
        {
            _editor = editor;
            Name = program.Name;
            Workspaces = new ObservableCollection<WorkspaceViewModel>(
                (program.Workspaces ?? new List<IWorkspace>()).Select(o => new WorkspaceViewModel(o, this)));
            FeatureFiles = new ObservableCollection<FeatureFileViewModel>(
                (program.Files ?? new List<IFeatureFile>()).Select(o => new FeatureFileViewModel(o, this)));
            OptionalFunctions = new ObservableCollection<WorkSpaceFunctionViewModel>(
                (program.OptionalFunctions ?? new List<IWorkSpaceFunction>()).Select(o => new WorkSpaceFunctionViewModel(o)));
        }

        public string Name { get; }
        public ObservableCollection<WorkspaceViewModel> Workspaces { get; }
        public ObservableCollection<FeatureFileViewModel> FeatureFiles { get; }
        public ObservableCollection<WorkSpaceFunctionViewModel> OptionalFunctions { get; }

        /// <summary>Every program of the editor, this one included.</summary>
        public List<ProgramViewModel> Programs => _editor?.Programs ?? new List<ProgramViewModel> { this };

        /// <summary>A new model of the program as edited.</summary>
        public IProgram Model => new ProgramModel
        {
            Name = Name,
            Workspaces = Workspaces.Select(o => o.Model).ToList(),
            Files = FeatureFiles.Select(o => o.Model).ToList(),
            OptionalFunctions = OptionalFunctions.Select(o => o.Model).ToList()
        };

        public void AddWorkspace() => AddWorkspace("Workspace_" + Workspaces.Count);

        /// <summary>Adds an empty workspace: an unchecked column in every file, section and function.</summary>
        public void AddWorkspace(string name)
        {
            Workspaces.Add(new WorkspaceViewModel(new WorkspaceModel { Name = name }, this));
            foreach (var file in FeatureFiles)
            {
                file.AddWorkspaceMapping(name);
            }
        }

        public override string ToString() => Name;
    }
}
