using System.Collections.Generic;
using WorkspaceEditorAbstractions.ViewModels;

namespace WorkspaceEditorAbstractions.MasterCsvEditor.ViewModels
{
    /// <summary>
    /// The editor window's data: all programs of the master and the one shown.
    /// </summary>
    public class MasterCsvEditorViewModel : ViewModelBase
    {
        private List<ProgramViewModel> _programs = new List<ProgramViewModel>();
        private ProgramViewModel _selectedProgram;

        public List<ProgramViewModel> Programs
        {
            get => _programs;
            set => SetField(ref _programs, value);
        }

        public ProgramViewModel SelectedProgram
        {
            get => _selectedProgram;
            set => SetField(ref _selectedProgram, value);
        }
    }
}
