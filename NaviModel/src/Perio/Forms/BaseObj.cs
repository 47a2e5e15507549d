/*
 * View-model classes for a WPF list of groups. UIGroupList holds an observable collection of
 * UIGroup2 items and raises PropertyChanged for "GroupList" when the collection's contents change
 * or the property is set to a different collection, so bindings re-read the whole list. UIGroup2
 * carries a state and a label that notify only when their value actually changes. It exposes
 * lazily created click and context-menu commands that are enabled unless the state is Disabled,
 * and it receives mouse-up callbacks forwarded by the ListItemWithStatus control. UIBuoy2 holds a
 * label and a status brush.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Alvetro.Utils.WPF;

namespace NaviModel.Perio.Forms
{
    public class UIGroupList : INotifyPropertyChanged
    {
        private ObservableCollection<UIGroup2> _GroupList = new ObservableCollection<UIGroup2>();

        public UIGroupList()
        {
            // Subscribes to the collection created by the field initializer, turning item
            // additions, removals and moves into a GroupList property notification.
            GroupList.CollectionChanged += ListUpdated;
        }

        public ObservableCollection<UIGroup2> GroupList
        {
            get => _GroupList;

            set
            {
                // Reference comparison, so assigning the same collection instance again raises
                // nothing.
                if (_GroupList != value)
                {
                    _GroupList = value;
                    // Null sender and args are enough because ListUpdated ignores both and only
                    // raises the GroupList notification.
                    ListUpdated(null, null);
                }
            }
        }

        private void ListUpdated(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Need to notify manually since it is not a property update (i.e. the query text)
            //  but rather a list change event (we need people to requery)
            RaiseNotifyChanged("GroupList");
        }

        #region inotifyProperty

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaiseNotifyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
        #endregion
    }

    public class UIGroup2 : INotifyPropertyChanged, IListItemWithStatusCallback
    {
        private ItemStateType _state = ItemStateType.Ok;
        private string _label = "";

        #region inotifyProperty

        public ItemStateType State
        {
            get => _state;
            set
            {
                // The early return keeps an equal assignment from raising PropertyChanged, so
                // bound views are not refreshed needlessly.
                if (_state == value) return;
                _state = value;
                NotifyPropertyChanged(nameof(State));
            }
        }

        public string Label
        {
            get => _label;
            set
            {
                // String equality compares by value, so setting the same text again raises
                // nothing.
                if (_label == value) return;
                _label = value;
                NotifyPropertyChanged(nameof(Label));
            }
        }
        #endregion

        #region Commands

        private ICommand _contextMenuCommand;
        public ICommand ContextMenuCommand
        {
            // Created on first access and cached; CanExecute makes the command unavailable while
            // State is Disabled.
            get { return _contextMenuCommand ?? (_contextMenuCommand = new RelayCommand(OnContextMenu, CanExecute)); }
        }
        /// <summary>
        /// Both commands are disabled while State is Disabled.
        /// </summary>
        bool CanExecute()
        {
            return State != ItemStateType.Disabled;
        }

        void OnContextMenu()
        {
            // A new menu is built on every invocation, so nothing is kept between openings.
            ContextMenu contextMenu = new ContextMenu();

            MenuItem menuItem = new MenuItem();
            menuItem.Header = "Test 1";
            menuItem.Click += OnContextMenu_Click;
            menuItem.Icon = new Image()
            {
                Width = 10,
                Height = 10,
            };
            contextMenu.Items.Add(menuItem);

            menuItem = new MenuItem();
            menuItem.Header = "Test 2";
            menuItem.Click += OnContextMenu_Click;
            menuItem.Icon = new Image()
            {
                Width = 10,
                Height = 10,
            };
            contextMenu.Items.Add(menuItem);

            // Setting IsOpen shows the menu at once; it is not assigned to any element's
            // ContextMenu property.
            contextMenu.IsOpen = true;
        }

        void OnContextMenu_Click(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        private ICommand _clickCommand;
        public ICommand ClickCommand
        {
            get { return _clickCommand ?? (_clickCommand = new RelayCommand(OnClick, CanExecute)); }
        }
        void OnClick()
        {
        }

        #endregion


        private void NotifyPropertyChanged(string propName)
        {
            // Skips raising when no handler is subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        


        #region inotifyProperty

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region List item events


        /// <summary>
        /// Called by ListItemWithStatus through IListItemWithStatusCallback when this object is the
        /// control's DataContext.
        /// </summary>
        public void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            var mouseButton = e.ChangedButton;
        }

        public void OnSecondaryMouseUp(object sender, MouseButtonEventArgs e)
        {
            var button = e.ChangedButton;
        }

        #endregion
    }

    public class UIBuoy2 : INotifyPropertyChanged
    {
        public string Label { get; set; }
        public Brush StatusIndicator { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        private void RaiseNotifyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
