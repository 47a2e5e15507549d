using System.Collections.ObjectModel;
using System.ComponentModel;
using WorkspaceEditorAbstractions.ViewModels;

namespace WorkspaceEditorAbstractions.MasterCsvEditor.ViewModels
{
    /// <summary>
    /// A section or a function: it holds functions and one workspace check per workspace, in the
    /// same order as its file's workspaces.
    /// </summary>
    public abstract class FunctionsContainerViewModel : ViewModelBase
    {
        private string _name;

        public string Name
        {
            get => _name;
            set => SetField(ref _name, value);
        }

        public ObservableCollection<WorkspaceMappingViewModel> WorkspaceMappings { get; protected set; } =
            new ObservableCollection<WorkspaceMappingViewModel>();

        public ObservableCollection<WorkSpaceFunctionViewModel> Functions { get; protected set; } =
            new ObservableCollection<WorkSpaceFunctionViewModel>();

        /// <summary>
        /// Hooks the workspace checks so that ticking one passes down to the functions below, by
        /// position. Call once, after construction.
        /// </summary>
        public void Initialize()
        {
            foreach (var mapping in WorkspaceMappings)
            {
                mapping.PropertyChanged += WorkspaceMapping_PropertyChanged;
            }

            foreach (var function in Functions)
            {
                function.Initialize();
            }
        }

        private void WorkspaceMapping_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(WorkspaceMappingViewModel.IsChecked) || !(sender is WorkspaceMappingViewModel wm))
            {
                return;
            }

            var index = WorkspaceMappings.IndexOf(wm);
            foreach (var function in Functions)
            {
                if (index < function.WorkspaceMappings.Count)
                {
                    function.WorkspaceMappings[index].IsChecked = wm.IsChecked;
                }
            }
        }

        public void RemoveWorkspaceMappings(int index)
        {
            if (index >= 0 && index < WorkspaceMappings.Count)
            {
                WorkspaceMappings[index].PropertyChanged -= WorkspaceMapping_PropertyChanged;
                WorkspaceMappings.RemoveAt(index);
            }

            foreach (var function in Functions)
            {
                function.RemoveWorkspaceMappings(index);
            }
        }

        /// <summary>Adds an unchecked workspace at the end, here and in every function below.</summary>
        public void AddWorkspaceMapping(string name)
        {
            var mapping = new WorkspaceMappingViewModel(new Models.WorkspaceMappingModel { Name = name });
            mapping.PropertyChanged += WorkspaceMapping_PropertyChanged;
            WorkspaceMappings.Add(mapping);

            foreach (var function in Functions)
            {
                function.AddWorkspaceMapping(name);
            }
        }

        /// <summary>Copies one workspace's checks to another, here and below.</summary>
        public void CopyWorkspaceMapping(int from, int to)
        {
            if (from < WorkspaceMappings.Count && to < WorkspaceMappings.Count)
            {
                WorkspaceMappings[to].IsChecked = WorkspaceMappings[from].IsChecked;
            }

            foreach (var function in Functions)
            {
                function.CopyWorkspaceMapping(from, to);
            }
        }
    }
}
