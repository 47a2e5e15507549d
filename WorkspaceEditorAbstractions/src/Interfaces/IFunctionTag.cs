using System.Drawing;

namespace WorkspaceEditorAbstractions.MasterCsvEditor.Interfaces
{
    /// <summary>
    /// The master tag of a function ("&lt;Open/&gt;", "Separator") with the text, description and
    /// icon of the program function it names.
    /// </summary>
    public interface IFunctionTag
    {
        string Tag { get; }
        string Text { get; }
        string Description { get; }
        Bitmap Icon { get; }
    }
}
