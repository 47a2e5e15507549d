using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using WorkspaceEditorAbstractions.MasterCsvEditor.Interfaces;
using WorkspaceEditorAbstractions.MasterCsvEditor.Models;

namespace WorkspaceEditorAbstractions.MasterCsvEditor.ViewModels
{
    /// <summary>
    /// A section of a feature file; OriginalName keeps the name it was loaded with, by which the
    /// same section is found in the other programs.
    /// </summary>
    public class SectionViewModel : FunctionsContainerViewModel
    {
        private bool _isVisible;

        public SectionViewModel(ISection section, FeatureFileViewModel file)
        {
            File = file;
            Name = section.Name;
            OriginalName = section.Name;
            WorkspaceMappings = new ObservableCollection<WorkspaceMappingViewModel>(
                (section.WorkspaceMappings ?? new List<IWorkspaceMapping>()).Select(o => new WorkspaceMappingViewModel(o)));
            Functions = new ObservableCollection<WorkSpaceFunctionViewModel>(
                (section.Features ?? new List<IWorkSpaceFunction>()).Select(o => new WorkSpaceFunctionViewModel(o)));
        }

        public FeatureFileViewModel File { get; }
        public string OriginalName { get; }

        public bool IsVisible
        {
            get => _isVisible;
            set => SetField(ref _isVisible, value);
        }

        /// <summary>A new model of the section as edited.</summary>
        public ISection Model => new SectionModel
        {
            Name = Name,
            WorkspaceMappings = WorkspaceMappings.Select(o => o.Model).ToList(),
            Features = Functions.Select(o => o.Model).ToList()
        };
    }
}
