/*
 * Shows a drop-down of folder paths, restores them from `Recent` storage when the control loads,
 * and saves the pinned default path when it unloads. `SelectedLocation` and `SelectedPath` keep
 * each other in step: choosing an item writes its path, and setting a path selects the matching
 * item. Browsing inserts a chosen folder at the top of the list and selects it, and
 * `PinnedCommand` moves the single default flag to the item it is given. `RecentKey` and
 * `DefaultLocation` are read in the Loaded handler, so they must be set before the control loads.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Alvetro.Utils;
using Alvetro.Utils.WPF;
using Alvetro.Common.Licence.WPF;

namespace SelroNor.WPF.Controls
{
    /// <summary>
    /// Interaction logic for LocationDropDown.xaml
    /// </summary>
    public partial class LocationDropDown : UserControl, INotifyPropertyChanged
    {
        public class LocationItem : INotifyPropertyChanged
        {
            private bool _isDefault;

            public LocationItem(string path)
            {
                FullPath = path;
            }

            public virtual ImageSource Icon
            {
                get
                {
                    // Only the program documents folder gets the application icon; every other
                    // path returns null.
                    if (FullPath == EUtil.GetProgramDocumentsFolder())
                    {
                        return EUtil.getApplicationIconForWpf();
                    }

                    return null;
                }
            }

            public bool IsDefault
            {
                get => _isDefault;
                set
                {
                    _isDefault = value;
                    OnPropertyChanged();
                }
            }

            public virtual String FolderName => Path.GetFileName(FullPath);

            public virtual String FolderLocation => FullPath;

            public String FullPath { get; set; }

            public event PropertyChangedEventHandler PropertyChanged;

            protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        LocationItem _selectedLocation;


        public ObservableCollection<LocationItem> Locations { get; private set; }

        public static readonly DependencyProperty SelectedPathProperty =
              DependencyProperty.Register(
                    "SelectedPath", typeof(String), typeof(LocationDropDown),
                      new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
              );


        public string SelectedPath
        {
            get => GetValue(SelectedPathProperty) as string;
            set
            {
                // The `?.` is needed because `Locations` ends with a null entry.
                LocationItem item = Locations.FirstOrDefault(x => x?.FullPath == value);

                // The logic in this setter runs only when code assigns the property through this
                // wrapper, as `SelectedLocation` does. WPF bindings write the dependency property
                // directly.
                if (item != null && SelectedLocation != item)
                {
                    //Help DPSelect Right Item:
                    SelectedLocation = item;
                }

                SetValue(SelectedPathProperty, value);
            }
        }


        public LocationItem SelectedLocation
        {
            get => _selectedLocation;
            set
            {
                // The field is set before `SelectedPath` is assigned. The `SelectedPath` setter
                // then finds the same item already selected and does not set it again, which stops
                // the two setters from calling each other in a loop.
                if (_selectedLocation == value)
                    return;

                _selectedLocation = value;

                SelectedPath = value.FullPath;
                OnPropertyChanged();
            }
        }

        public ICommand PinnedCommand { get; set; }


        public LocationDropDown()
        {

            Initialized += OnInitialized;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;


            // The command is created before `InitializeComponent` so it already exists when the
            // XAML is built, because the property raises no change notification.
            PinnedCommand = new RelayCommand(OnPinned, null);
            InitializeComponent();
        }


        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Only the default's path is saved here; the list stored under `RecentKey` itself is
            // not written.
            var item = Locations.FirstOrDefault(x => x.IsDefault);
            if (item != null)
            {
                Recent.setString(RecentKey + "-default", item.FullPath);

            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            var def = DefaultLocation;
            string _strPath = Recent.getString(RecentKey, def);

            // `Split` always returns at least one element, so the list is never empty and the
            // `Insert(1, ...)` below cannot go out of range.
            string[] vs = _strPath.Split('|');

            string defaultDefault = Recent.getString(RecentKey + "-default", def);

            Locations = new ObservableCollection<LocationItem>();

            foreach (var item in vs)
            {
                LocationItem loc = new LocationItem(item);

                if (item == defaultDefault)
                    loc.IsDefault = true;

                Locations.Add(loc);
            }

            if (!Locations.Any(x => x.IsDefault))
            {
                Locations.Insert(0, new LocationItem(defaultDefault) { IsDefault = true });
            }

            // Example: stored "A|B", saved default "B", and `def` "D" gives [A, B*]. Because "D"
            // is missing, it is inserted at index 1, giving [A, D, B*].
            if (Locations.All(x => x.FullPath != def))
            {
                Locations.Insert(1, new LocationItem(def));
            }

            SelectedLocation = Locations.First(x => x.IsDefault);
            // The trailing null entry stays last, because later additions are inserted at index 0.
            // Members that scan the list guard against it with null checks.
            Locations.Add(null);
            // A new collection instance was assigned, so the change must be announced for bindings
            // to pick it up.
            OnPropertyChanged(nameof(Locations));
        }

        private void OnInitialized(object sender, EventArgs e)
        {
            
        }

        public string RecentKey { get; set; } = "RecentProjectFolder";
        public String DefaultLocation { get; set; } = Alvetro.Utils.EUtil.GetProgramDocumentsFolder();

        private void BrowseGrid_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A null result means no folder was chosen.
            var result = Alvetro.Utils.EUtil.ShowFolderSelectDialog(null, "NewSaveDialog");
            if (result == null)
                return;

            //Check if it already exists, if it does: Select it
            if (Locations.Any(x=>x?.FullPath == result))
            {
                // The match is found before the trailing null is reached, so this lambda needs no
                // null check.
                SelectedLocation =
                      Locations.FirstOrDefault(x => x.FullPath == result);
                return;
            }

            LocationItem loc = new LocationItem(result);
            Locations.Insert(0, loc);
            SelectedLocation = loc;
        }


        /// <summary>
        /// The comparison is by reference: only the item passed as the command parameter becomes
        /// the default, and all others are cleared.
        /// </summary>
        private void OnPinned(Object o)
        {
            foreach (var location in Locations)
            {
                if (location != null)
                    location.IsDefault = o == location;
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
