/*
 * A named group of functions in a feature file, with the section's own per-workspace check
 * mappings.
 */
using System.Collections.Generic;

namespace WorkspaceEditorAbstractions.MasterCsvEditor.Interfaces
{
    public interface ISection
    {
        string Name { get; set; }
        List<IWorkSpaceFunction> Features { get; set; }
        List<IWorkspaceMapping> WorkspaceMappings { get; set; }
    }
}
