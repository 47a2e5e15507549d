namespace WorkspaceEditorAbstractions.MasterCsvEditor.Interfaces
{
    /// <summary>
    /// One workspace column of a file, section or function: checked when the item is in that workspace.
    /// </summary>
    public interface IWorkspaceMapping
    {
        string Name { get; set; }
        bool IsChecked { get; set; }
    }
}
