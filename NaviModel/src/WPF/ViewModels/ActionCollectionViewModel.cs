/*
 * Wraps an action collection so WPF can bind to it as a menu node. Name reads the collection's
 * name and falls back to an empty string. MenuItems turns the direct children into view models, so
 * nested collections become a tree of view models, one level per read.
 */
using NaviModel.ActionItems;
using System.Collections.ObjectModel;
using System.Linq;

namespace NaviModel.WPF.ViewModels
{
    public class ActionCollectionViewModel : IActionItemViewModel
    {
        private ActionCollection _actionCollection;

        public string Name => _actionCollection?.Name ?? "";

        public ActionCollectionViewModel(ActionCollection ac)
        {
            _actionCollection = ac;
        }

        /// <summary>
        /// Each read builds a new collection, so bound controls get a new list rather than an
        /// updated one. Children that are neither ActionItem nor ActionCollection are left out; for
        /// example, two actions and one submenu yield three entries.
        /// </summary>
        public ObservableCollection<IActionItemViewModel> MenuItems
        {
            get
            {
                ObservableCollection<IActionItemViewModel> menuItems = new ObservableCollection<IActionItemViewModel>();
                foreach (var actionItem in _actionCollection.Items)
                {
                    if (actionItem is ActionItem)
                    {
                        menuItems.Add(new ActionItemViewModel(actionItem));
                    }
                    else if (actionItem is ActionCollection)
                    {
                        menuItems.Add(new ActionCollectionViewModel((ActionCollection)actionItem));
                    }
                }
                return menuItems;
            }
        }

        private ObservableCollection<IActionItem> ActionItems => _actionCollection != null ? new ObservableCollection<IActionItem>(_actionCollection?.Items) : new ObservableCollection<IActionItem>();

        private ActionItem DefaultAction => _actionCollection?.Items?.FirstOrDefault(o => o is ActionItem) as ActionItem;
    }
}
