using System.Collections.Generic;

namespace WorkspaceEditorAbstractions.MasterCsvEditor.Interfaces
{
    /// <summary>
    /// One program (application flavour) of the master: its workspaces, its feature files and the
    /// functions that may be added to them.
    /// </summary>
    public interface IProgram
    {
        string Name { get; set; }
        List<IWorkspace> Workspaces { get; set; }
        List<IFeatureFile> Files { get; set; }
        List<IWorkSpaceFunction> OptionalFunctions { get; set; }

        /// <summary>Takes over the workspaces, files and optional functions of the edited program.</summary>
        void Update(IProgram program);
    }
}
