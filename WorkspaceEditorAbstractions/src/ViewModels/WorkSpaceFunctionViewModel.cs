/*
 * Wraps a function model for editing. The constructor builds mapping view models and, recursively,
 * a view model for every nested function, so the whole tree is made at once. Name, mappings and
 * children are edited here; Tag, Id and IsSeparator are read straight from the wrapped model.
 * Model walks the tree back into new models.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using WorkspaceEditorAbstractions.MasterCsvEditor.Interfaces;
using WorkspaceEditorAbstractions.MasterCsvEditor.Models;

namespace WorkspaceEditorAbstractions.MasterCsvEditor.ViewModels
{
    /// <summary>
    /// A function (or separator) of a section, with the functions nested under it.
    /// </summary>
    public class WorkSpaceFunctionViewModel : FunctionsContainerViewModel
    {
        /// <summary>
        /// Supplies the fields that are not edited, and is the base that Model copies.
        /// </summary>
        private readonly IWorkSpaceFunction _function;

        public WorkSpaceFunctionViewModel(IWorkSpaceFunction function)
        {
            _function = function;
            Name = function.Name;
            WorkspaceMappings = new ObservableCollection<WorkspaceMappingViewModel>(
                (function.WorkspaceMappings ?? new List<IWorkspaceMapping>()).Select(o => new WorkspaceMappingViewModel(o)));
            Functions = new ObservableCollection<WorkSpaceFunctionViewModel>(
                (function.Features ?? new List<IWorkSpaceFunction>()).Select(o => new WorkSpaceFunctionViewModel(o)));
        }

        public IFunctionTag Tag => _function.Tag;
        public string Id => _function.Id;
        public bool IsSeparator => _function.IsSeparator;

        /// <summary>A new model of the function as edited, with its nested functions.</summary>
        public IWorkSpaceFunction Model => new WorkSpaceFunctionModel(_function)
        {
            Name = Name,
            WorkspaceMappings = WorkspaceMappings.Select(o => o.Model).ToList(),
            Features = Functions.Select(o => o.Model).ToList()
        };
    }
}
