using System.Collections.Generic;

namespace WorkspaceEditorAbstractions.MasterCsvEditor.Interfaces
{
    /// <summary>
    /// A workspace file of the master (menus.xml, toolbars.xml) with its sections.
    /// </summary>
    public interface IFeatureFile
    {
        string Name { get; set; }
        List<ISection> Sections { get; set; }
        List<IWorkspaceMapping> WorkspaceMappings { get; set; }
    }
}
