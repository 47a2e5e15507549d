using System.Collections.ObjectModel;

namespace NaviModel.WPF.ViewModels
{
    /// <summary>
    /// An entry of an action menu as the views bind it: an action (ActionItemViewModel) or a
    /// submenu (ActionCollectionViewModel); both have a name and their menu entries.
    /// </summary>
    public interface IActionItemViewModel
    {
        string Name { get; }

        ObservableCollection<IActionItemViewModel> MenuItems { get; }
    }
}
