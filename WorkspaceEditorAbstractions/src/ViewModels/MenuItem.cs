using WorkspaceEditorAbstractions.ViewModels;

namespace WorkspaceEditorAbstractions.MasterCsvEditor.ViewModels
{
    /// <summary>
    /// A menu entry of the master editor. The editor window names it (to tell it from the WPF
    /// MenuItem) but sets none of its members yet.
    /// </summary>
    public class MenuItem : ViewModelBase
    {
    }
}
