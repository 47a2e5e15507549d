using System.Collections.ObjectModel;
using System.Linq;
using NaviModel.ActionItems;
using NaviModel.WPF.ViewModels;
using ViewModelBase = WorkspaceEditorAbstractions.ViewModels.ViewModelBase;

namespace NaviModel
{
    /// <summary>
    /// The panel's content for its window: the header actions, one row per shown value and the
    /// foot actions, each read from the view node when the view model is made and on Refresh.
    /// </summary>
    public class DataViewWithActionsViewModel : ViewModelBase
    {
        private readonly DataViewWithActionsViewNode node;

        public ObservableCollection<ActionItemViewModel> HeaderActions { get; } = new ObservableCollection<ActionItemViewModel>();
        public ObservableCollection<KeyValueViewModel> Values { get; } = new ObservableCollection<KeyValueViewModel>();
        public ObservableCollection<ActionItemViewModel> FootActions { get; } = new ObservableCollection<ActionItemViewModel>();

        public DataViewWithActionsViewModel(DataViewWithActionsViewNode node)
        {
            this.node = node;
            Refresh();
        }

        public void Refresh()
        {
            Fill(HeaderActions, node.GetHeaderActions);
            Fill(FootActions, node.GetFootActions);
            Values.Clear();
            foreach (KeyValueSelectable kv in node.GetChildren<KeyValueSelectable>())
                Values.Add(new KeyValueViewModel(kv));
        }

        private static void Fill(ObservableCollection<ActionItemViewModel> list, System.Action<ActionCollection> getActions)
        {
            ActionCollection ac = new ActionCollection("");
            getActions(ac);
            list.Clear();
            foreach (IActionItem item in ac.Items)
                list.Add(new ActionItemViewModel(item));
        }
    }
}
