using System.Collections.Generic;

namespace WorkspaceEditorAbstractions.MasterCsvEditor.Interfaces
{
    /// <summary>
    /// A function (or separator) placed in a section or under another function.
    /// </summary>
    public interface IWorkSpaceFunction
    {
        IFunctionTag Tag { get; }
        string Name { get; set; }
        /// <summary>"-1" for top-level functions, the tag for nested ones, a running number for separators.</summary>
        string Id { get; }
        string Section { get; set; }
        bool IsSeparator { get; }
        List<IWorkSpaceFunction> Features { get; set; }
        List<IWorkspaceMapping> WorkspaceMappings { get; set; }
    }
}
