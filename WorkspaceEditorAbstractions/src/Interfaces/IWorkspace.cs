/*
 * A workspace of a program, known only by its editable name.
 */
namespace WorkspaceEditorAbstractions.MasterCsvEditor.Interfaces
{
    public interface IWorkspace
    {
        string Name { get; set; }
    }
}
