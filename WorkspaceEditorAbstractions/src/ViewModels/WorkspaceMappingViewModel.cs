using WorkspaceEditorAbstractions.MasterCsvEditor.Interfaces;
using WorkspaceEditorAbstractions.MasterCsvEditor.Models;
using WorkspaceEditorAbstractions.ViewModels;

namespace WorkspaceEditorAbstractions.MasterCsvEditor.ViewModels
{
    /// <summary>
    /// One workspace check box; the check is kept in the wrapped mapping.
    /// </summary>
    public class WorkspaceMappingViewModel : ViewModelBase
    {
        private readonly IWorkspaceMapping _mapping;

        public WorkspaceMappingViewModel(IWorkspaceMapping mapping)
        {
            _mapping = mapping;
        }

        public string Name => _mapping.Name;

        public bool IsChecked
        {
            get => _mapping.IsChecked;
            set
            {
                if (value == _mapping.IsChecked)
                {
                    return;
                }

                _mapping.IsChecked = value;
                OnPropertyChanged();
            }
        }

        /// <summary>A copy of the mapping as it stands; changing it leaves this view model as it is.</summary>
        public IWorkspaceMapping Model => new WorkspaceMappingModel { Name = _mapping.Name, IsChecked = _mapping.IsChecked };
    }
}
