/*
 * Plain data classes for a program: its workspaces, feature files and optional functions. Files
 * hold sections, sections hold functions, and files, sections and functions each carry
 * WorkspaceMappings with a checked flag, indexed like the program's workspaces. Collection
 * properties start as empty lists, so new models can be filled without null checks. The exception
 * is a function's mappings, which come from its constructor.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using WorkspaceEditorAbstractions.MasterCsvEditor.Interfaces;

namespace WorkspaceEditorAbstractions.MasterCsvEditor.Models
{
    public class WorkspaceMappingModel : IWorkspaceMapping
    {
        public string Name { get; set; }
        public bool IsChecked { get; set; }
    }

    public class WorkspaceModel : IWorkspace
    {
        public string Name { get; set; }
    }

    public class FunctionTagModel : IFunctionTag
    {
        public string Tag { get; set; }
        public string Text { get; set; }
        public string Description { get; set; }
        public Bitmap Icon { get; set; }
    }

    public class WorkSpaceFunctionModel : IWorkSpaceFunction
    {
        public WorkSpaceFunctionModel(string tag, string text, string description, Bitmap icon,
            List<IWorkspaceMapping> workspaceMappings, string section, bool isSeparator, string id)
        {
            // The four tag fields are wrapped in a new tag model.
            Tag = new FunctionTagModel { Tag = tag, Text = text, Description = description, Icon = icon };
            // A function without program text (a separator, an unknown tag) is named by its tag.
            Name = string.IsNullOrEmpty(text) ? tag : text;
            // The list is stored as given, so the caller and this model share it.
            WorkspaceMappings = workspaceMappings;
            Section = section;
            IsSeparator = isSeparator;
            Id = id;
        }

        /// <summary>
        /// Copies the function alone, with its own copy of the mappings; children are not copied.
        /// </summary>
        public WorkSpaceFunctionModel(IWorkSpaceFunction function)
        {
            // Tag is shared by reference with the source, unlike the mappings below.
            Tag = function.Tag;
            Name = function.Name;
            Id = function.Id;
            Section = function.Section;
            IsSeparator = function.IsSeparator;
            // Each mapping is copied, so changing a check on the copy leaves the source unchanged.
            // Null mappings become an empty list.
            WorkspaceMappings = function.WorkspaceMappings?
                .Select(o => (IWorkspaceMapping)new WorkspaceMappingModel { Name = o.Name, IsChecked = o.IsChecked }).ToList()
                ?? new List<IWorkspaceMapping>();
        }

        public IFunctionTag Tag { get; set; }
        public string Name { get; set; }
        public string Id { get; set; }
        public string Section { get; set; }
        public bool IsSeparator { get; set; }
        public List<IWorkSpaceFunction> Features { get; set; } = new List<IWorkSpaceFunction>();
        public List<IWorkspaceMapping> WorkspaceMappings { get; set; }
    }

    public class SectionModel : ISection
    {
        public string Name { get; set; }
        public List<IWorkSpaceFunction> Features { get; set; } = new List<IWorkSpaceFunction>();
        public List<IWorkspaceMapping> WorkspaceMappings { get; set; } = new List<IWorkspaceMapping>();
    }

    public class FeatureFileModel : IFeatureFile
    {
        public string Name { get; set; }
        public List<ISection> Sections { get; set; } = new List<ISection>();
        public List<IWorkspaceMapping> WorkspaceMappings { get; set; } = new List<IWorkspaceMapping>();
    }

    public class ProgramModel : IProgram
    {
        public string Name { get; set; }
        public List<IWorkspace> Workspaces { get; set; } = new List<IWorkspace>();
        public List<IFeatureFile> Files { get; set; } = new List<IFeatureFile>();
        public List<IWorkSpaceFunction> OptionalFunctions { get; set; } = new List<IWorkSpaceFunction>();

        public void Update(IProgram program)
        {
            // The other program's lists are taken over by reference, and Name stays as it is.
            Workspaces = program.Workspaces;
            Files = program.Files;
            OptionalFunctions = program.OptionalFunctions;
        }
    }
}
