/*
 * Adapts one action or action collection for WPF buttons and menus. The item is set once in the
 * constructor, and its setter raises change notices for some of the properties derived from it. An
 * ActionItem appears through ButtonItem, shortcut, icon and a ClickCommand that runs its OnClick.
 * A collection appears through MenuItems, and clicking it invokes the replaceable OpenContextMenu
 * delegate.
 */
using ViewModelBase = WorkspaceEditorAbstractions.ViewModels.ViewModelBase;
using Alvetro.Utils.WPF;
using NaviModel.ActionItems;
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Input;

namespace NaviModel.WPF.ViewModels
{
    public class ActionItemViewModel : ViewModelBase, IActionItemViewModel
    {
        public ActionItemViewModel(IActionItem a)
        {
            actionItem = a;
        }

        private IActionItem _actionItem;
        /// <summary>
        /// The setter announces only the five listed properties; others such as IsEnabled, Icon or
        /// ClickCommand are not re-announced when the item changes.
        /// </summary>
        private IActionItem actionItem
        {
            get => this._actionItem;
            set
            {
                this._actionItem = value;
                OnPropertyChanged("ButtonItem");
                OnPropertyChanged("MenuItems");
                OnPropertyChanged("ThisIsAButton");
                OnPropertyChanged("Name");
                OnPropertyChanged("ShowLabelWithImage");
            }
        }

        /// <summary>
        /// An ActionItem makes this a button and an ActionCollection makes it a menu; a null item
        /// or any other type is neither.
        /// </summary>
        public bool ThisIsAButton => ButtonItem != null;
        public bool ThisIsAMenu => MenuItems != null;

        public bool ThisIsAButtonAndItsVisible => ThisIsAButton && IsVisible;
        public bool ThisIsAMenuAndItsVisible => ThisIsAMenu && IsVisible;

        /// <summary>
        /// This builds the children the same way as ActionCollectionViewModel.MenuItems, on each
        /// read. Returning null for a non-collection item is what makes ThisIsAMenu false.
        /// </summary>
        public ObservableCollection<IActionItemViewModel> MenuItems
        {
            get
            {
                ActionCollection ac = actionItem as ActionCollection;

                if (ac != null)
                {
                    ObservableCollection<IActionItemViewModel> menuItems = new ObservableCollection<IActionItemViewModel>();
                    foreach (var actionItem in ac.Items)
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
                else
                {
                    return null;
                }
            }
        }

        public IActionItem ButtonItem
        {
            get
            {
                ActionItem ai = actionItem as ActionItem;
                if (ai != null)
                {
                    return ai;
                }
                else { return null; }
            }
        }

        private bool _showLabelWithImage = true;
        public bool ShowLabelWithImage
        {
            get => _showLabelWithImage;
            set
            {
                // Equal values are skipped to avoid redundant notices. Name is raised too, because
                // it returns an empty string while this is false.
                if (value == _showLabelWithImage)
                    return;

                _showLabelWithImage = value;
                OnPropertyChanged("ShowLabelWithImage");
                OnPropertyChanged("Name");
            }
        }

        public string Name => ShowLabelWithImage == false ? "" : actionItem?.Name ?? "";
        public bool IsVisible => actionItem?.IsVisible ?? false;
        /// <summary>
        /// A collection or a null item counts as enabled; only an ActionItem can disable its
        /// commands through its own IsEnabled.
        /// </summary>
        public bool IsEnabled => (actionItem as ActionItem) == null || (actionItem as ActionItem).IsEnabled;
        public bool IsChecked => (actionItem as ActionItem)?.IsChecked ?? false;
        public string Shortcut => (actionItem as ActionItem) == null ? "" : (actionItem as ActionItem).Shortcut;
        public string Icon => (actionItem as ActionItem) == null ? "" : (actionItem as ActionItem).Icon;

        private ICommand _clickCommand;
        /// <summary>
        /// The command is created on the first read and cached, so it keeps the item captured at
        /// that time. Its can-execute check reads IsEnabled again on every query. Any item type
        /// other than the two handled here yields no command.
        /// </summary>
        public ICommand ClickCommand =>
            (actionItem is ActionCollection ac)
                ? (actionItem != null
                    ? _clickCommand ?? (_clickCommand = new RelayCommand(() => OnContextMenu(ac), () => IsEnabled))
                    : null)
                : (actionItem is ActionItem ai)
                    ? (actionItem != null
                        ? _clickCommand ?? (_clickCommand = new RelayCommand(() => onActionClicked(ai), () => IsEnabled))
                        : null)
                    : null;

        private ICommand _clickCogwheel;
        public ICommand ClickCogwheel => _clickCogwheel ?? (_clickCogwheel = new RelayCommand(((ActionItem)actionItem).OnClickExtra, () => IsEnabled));

        /// <summary>
        /// By default this does nothing; a view assigns its own delegate to open the submenu when a
        /// collection's ClickCommand runs.
        /// </summary>
        public Action OpenContextMenu = () => { return; };
        private void OnContextMenu(ActionCollection ac)
        {
            OpenContextMenu.Invoke();
        }

        private void onActionClicked(ActionItem ai)
        {
            ai?.OnClick();
        }

        /// <summary>
        /// Asks the action for its bitmap on each read, at the fixed IconSize of 10; items that are
        /// not ActionItems give no image.
        /// </summary>
        public Bitmap IconImage
        {
            get
            {
                if (!(actionItem is ActionItem ai))
                    return null;

                return ai.GetIconBitmap(IconSize);
            }
        }

        public int IconSize => 10;
    }
}
