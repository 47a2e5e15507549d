/*
 * A workspace entry in the program editor. Name and IsPopupOpen notify through SetField, and Model
 * snapshots the current name. CloneWorkspace adds a workspace through the program and copies the
 * checks of another workspace into it.
 */
using WorkspaceEditorAbstractions.MasterCsvEditor.Interfaces;
using WorkspaceEditorAbstractions.MasterCsvEditor.Models;
using WorkspaceEditorAbstractions.ViewModels;

namespace WorkspaceEditorAbstractions.MasterCsvEditor.ViewModels
{
    public class WorkspaceViewModel : ViewModelBase
    {
        private readonly ProgramViewModel _program;
        private string _name;
        private bool _isPopupOpen;

        public WorkspaceViewModel(IWorkspace workspace, ProgramViewModel program)
        {
            _name = workspace.Name;
            _program = program;
        }

        public string Name
        {
            get => _name;
            set => SetField(ref _name, value);
        }

        public bool IsPopupOpen
        {
            get => _isPopupOpen;
            set => SetField(ref _isPopupOpen, value);
        }

        public IWorkspace Model => new WorkspaceModel { Name = Name };

        /// <summary>
        /// Adds a workspace to the program that starts with the checks of workspace <paramref name="index"/>.
        /// </summary>
        public void CloneWorkspace(int index)
        {
            _program.AddWorkspace(Name + "_Copy");
            // The new workspace is taken to be the last one: with three workspaces before the
            // call, to is 3.
            var to = _program.Workspaces.Count - 1;
            foreach (var file in _program.FeatureFiles)
            {
                // A file whose mapping list lacks either position is skipped rather than raising
                // an error.
                if (index < file.WorkspaceMappings.Count && to < file.WorkspaceMappings.Count)
                {
                    file.WorkspaceMappings[to].IsChecked = file.WorkspaceMappings[index].IsChecked;
                }

                foreach (var section in file.Sections)
                {
                    // Each section copies its checks from index to the new position as well.
                    section.CopyWorkspaceMapping(index, to);
                }
            }
        }

        /// <summary>
        /// Lists that show this object display its name.
        /// </summary>
        public override string ToString() => Name;
    }
}
