/*
 * A WPF user control lists file objects as dynamic rows, and two view models back a tree-view
 * group with search and a group of vehicles. Populate gathers the distinct remote host names, then
 * SetupListView rebuilds the GridView columns, fills ItemCollection with ExpandoObject rows and
 * schedules a delayed auto-resize. Column bindings and row keys both pass through
 * GetColumnBindingName, so the two sides meet on the same names, such as "RemoteColumn2".
 * RovGroupViewModel polls on a 500 ms global timer to refresh its list and to keep its selection
 * in step with a weakly held tree node.
 */
using ViewModelBase = WorkspaceEditorAbstractions.ViewModels.ViewModelBase;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using SelroNor;
using Color = System.Windows.Media.Color;
using Alvetro.Utils;
using Application = System.Windows.Application;
using System.Threading.Tasks;
using System.Windows.Input;
using NaviModel.WPF.ViewModels;

namespace NaviModel.WPF
{
    /// <summary>
    /// Interaction logic for FileListControl.xaml
    /// </summary>
    public partial class FileListControl : UserControl
    {
        public Brush SelectedBackground { get; set; }
        public Brush HighLightBackground { get; set; }

        /// <summary>
        /// Rows are ExpandoObjects so that one property per host column can be added at run time;
        /// the constructor binds this instance as ItemsSource, so later Clear and Add calls reach
        /// the view without rebinding.
        /// </summary>
        public ObservableCollection<ExpandoObject> ItemCollection = new ObservableCollection<ExpandoObject>();
        public ObservableCollection<NaviPacStaticObjectFile.RemoteMirrors.RemoteMirror> RemoteCollection = new ObservableCollection<NaviPacStaticObjectFile.RemoteMirrors.RemoteMirror>();
        /// <summary>
        /// Distinct host names in report order; a host's index here gives its column key, so index
        /// 1 maps to "RemoteColumn1".
        /// </summary>
        private List<string> _PossibleStringColumns = new List<string>();
        /// <summary>
        /// Copy of the fixed columns passed to the last ColumnSetup call.
        /// </summary>
        private List<string> _selectedColumns = new List<string>();

        public FileListControl()
        {
            InitializeComponent();

            _ToppingsList.ItemsSource = ItemCollection;
        }

        public void Populate(List<string> relativeFilePaths, List<NaviPacStaticObjectFile> toppings, SyncRoot.StatusReport statusreport)
        {
            var defaultColumns = new List<string>
            {
                "Name" ,
                "FilePath",
                "Blacklisted"
            };

            List<string> colFromStatusreport = statusreport.remotes.Select(item => item.HostName).ToList();
            // Distinct uses the default case-sensitive comparer, so hosts [a, b, a] give [a, b]
            // and the columns RemoteColumn0 and RemoteColumn1, while "A" and "a" would give two
            // columns.
            _PossibleStringColumns = colFromStatusreport.Distinct().ToList();
            SetupListView(defaultColumns, toppings);
        }

        private void SetupListView(List<string> vColumns, List<NaviPacStaticObjectFile> toppings)
        {
            // The cast throws InvalidCastException if the list's View is not a GridView.
            var grid = (GridView) _ToppingsList.View;
         
            // Columns are built before rows, and the resize is delayed 1500 ms so that the cells
            // exist when widths are measured.
            ColumnSetup(vColumns, grid);
            ItemCollectionSetup(vColumns, toppings);
            ResizeColumnsAction(1500);
            
        }
    

    private void TriggerSetup(Binding statusBinding)
        {
            if (statusBinding == null) return;
            // Both triggers compare the value that statusBinding yields with a fixed string; the
            // first sets a yellow background.
            var myTrigger = new DataTrigger { Binding = statusBinding, Value = "Blacklisted" };
            var trgSetter = Control.BackgroundProperty;
            myTrigger.Setters.Add(new Setter(trgSetter, Brushes.Yellow));

            var magentaTrigger = new DataTrigger { Binding = statusBinding, Value = "Failed" };
            // The "Failed" value gets a solid brush built from RGB 0,139,8.
            magentaTrigger.Setters.Add(new Setter(trgSetter,
                new SolidColorBrush(Color.FromRgb(0,139,8))));
            // BasedOn takes the current ListViewItem style, so only the triggers are added on top
            // of it; FindResource throws if no such style is found.
            var myItemContainerStyle = new Style { TargetType = typeof(ListViewItem), BasedOn = (Style)FindResource(typeof(ListViewItem)) };
            myItemContainerStyle.Triggers.Add(myTrigger);
            myItemContainerStyle.Triggers.Add(magentaTrigger);

            _ToppingsList.ItemContainerStyle = myItemContainerStyle;
        }

        private void ItemCollectionSetup(List<string> vColumns, List<NaviPacStaticObjectFile> toppings)
        {
            ItemCollection.Clear();

            foreach (var topping in toppings)
            {
                dynamic newItem = new ExpandoObject();
                IDictionary<string, object> dict = newItem as IDictionary<string, object>;
                // Source keeps the original object on the row, so a handler can reach it from a
                // cell's DataContext.
                newItem.Source = topping;
                newItem.Name = topping.EModel.Name;
                newItem.FilePath = topping.selFileInfo.filepath;
                if (topping.Remotes != null && topping.Remotes.Remotes != null)
                {
                    foreach (var remote in topping.Remotes.Remotes)
                    {
                        // Contains is case-sensitive but FindIndex is not, so with the list
                        // [Alpha, alpha] a remote "alpha" passes here and then gets index 0.
                        if (_PossibleStringColumns.Contains(remote.HostName))
                        {
                            var hostIndex = _PossibleStringColumns.FindIndex(r => r != null && remote != null && r.Equals(remote.HostName, StringComparison.OrdinalIgnoreCase));
                            // For hostIndex 1 this gives "RemoteColumn1", the same name
                            // ColumnSetup binds to that host's column.
                            var bindingName = GetColumnBindingName($"RemoteColumn[{hostIndex}]");
                            if (!dict.ContainsKey(bindingName))
                            {
                                dict.Add(bindingName, remote.HasFile);    
                            }
                            // If a host appears twice among the remotes, the last HasFile wins; a
                            // host with no remote for this row leaves no key on it.
                            dict[bindingName] = remote.HasFile;
                        }
                    }
                }
                ItemCollection.Add(newItem);
            }
        }

        /// <summary>
        /// Rebuilds every column: the fixed columns in the given order, then one column per known
        /// host.
        /// </summary>
        private void ColumnSetup(List<string> vColumns, GridView grid)
        {
            grid.Columns.Clear();
            _selectedColumns.Clear();
            _selectedColumns.AddRange(vColumns);
            foreach (var column in vColumns)
            {
                // The Name column shows the "toppingTemplate" resource instead of a plain text
                // binding.
                if (column.Equals("Name", StringComparison.InvariantCultureIgnoreCase))
                {
                    var tGridViewColumn = new GridViewColumn
                    {
                        Header = column,
                        CellTemplate = (DataTemplate)_ToppingsList.FindResource("toppingTemplate")
                    };
                    grid.Columns.Add(tGridViewColumn);
                    continue;
                }
                // Other fixed columns bind to their cleaned header, so "FilePath" binds to the
                // FilePath row key.
                var binding = new Binding(GetColumnBindingName(column));
                grid.Columns.Add(new GridViewColumn { Header = column, DisplayMemberBinding = binding });
            }
            for (var index = 0; index < _PossibleStringColumns.Count; index++)
            {
                var displaycolumn = _PossibleStringColumns[index];
                // The header shows the host name, but the binding uses the index, because host
                // names can hold characters that are not valid in a property path.
                var PosibleColumnBinding = new Binding(GetColumnBindingName($"RemoteColumn[" + index + "]"));
                grid.Columns.Add(new GridViewColumn { Header = displaycolumn, DisplayMemberBinding = PosibleColumnBinding });
            }
        }


        private void Sort(string sortBy, ListSortDirection direction)
        {
            // Sorting works on the default collection view, so the order changes in the view while
            // ItemCollection itself stays as it is.
            var dataView = CollectionViewSource.GetDefaultView(_ToppingsList.ItemsSource);

            // Earlier sort keys are removed, so only one column sorts at a time.
            dataView.SortDescriptions.Clear();
            string columnName = GetColumnBindingName(sortBy);
            var sd = new SortDescription(columnName, direction);
            dataView.SortDescriptions.Add(sd);
            dataView.Refresh();
        }

        /// <summary>
        /// https://stackoverflow.com/questions/9866492/wpf-gridview-how-to-auto-size-columns-to-fit-the-length-in-each-cells/12039154#12039154
        /// </summary>
        private void ResizeColumnsAction(int sleeptime = 1000)
        {
            // The wait runs on a thread-pool task so the UI thread is not blocked; the resize is
            // marshalled back because GridView columns belong to the dispatcher thread.
            Task.Factory.StartNew(() =>
            {
                System.Threading.Thread.Sleep(sleeptime);
                // A call with no arguments binds to the parameterless overload that returns the
                // Action, not to this method with its default value, because C# prefers the
                // overload that needs no omitted optional parameter.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                    ResizeColumnsAction());
            });
        }

        /// <summary>
        /// Only builds the delegate; the columns are read when the dispatcher runs it.
        /// </summary>
        private Action ResizeColumnsAction()
        {
            return new Action(() =>
            {
                var grid = (GridView)_ToppingsList.View;
                foreach (var gridViewColumn in grid.Columns)
                {
                    ResizeGridViewColumn(gridViewColumn);
                }
            });
        }

        private string GetColumnBindingName(string columnName)
        {
            // Strips brackets, slashes and spaces, so "Remote Column[3]" becomes "RemoteColumn3".
            return columnName.Replace("[", string.Empty).Replace("]", string.Empty).Replace("/", string.Empty).Replace(" ", string.Empty);
        }

        private void ResizeGridViewColumn(GridViewColumn column)
        {
            // An auto-sized column already has Width NaN, and setting NaN again would not register
            // as a change, so it is first pinned to its current width.
            if (double.IsNaN(column.Width))
            {
                column.Width = column.ActualWidth;
            }

            // Going back to NaN makes WPF measure the column again to fit its current content.
            column.Width = double.NaN;
        }

        private void ToppingButton_Click(object sender, RoutedEventArgs e)
        {
            // Stops with an error box when no selectables with a sync file exist.
            if (!SyncRoot.getSelectablesWithSyncFile().Any())
            {
                EMessageBox.ShowError("No Toppings found", "Error"); return;
            }
            // The row's ExpandoObject is the button's DataContext, which gives access to the
            // Source stored at row creation.
            dynamic myObject = (ExpandoObject)((System.Windows.Controls.Button)sender).DataContext;
            var source = myObject.Source;
        }


        private void Setup_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            
        }
    }

    public class TreeViewGroupBaseViewModel : ViewModelBase
    {
        /// <summary>
        /// A weak reference lets the view model reach the tree node without keeping it alive; the
        /// constructor replaces the empty target.
        /// </summary>
        protected WeakReference<MissionPlan.TreeViewViewNodeBase> _treeViewRef = new WeakReference<MissionPlan.TreeViewViewNodeBase>(null);
        protected ENMSelectable Manager;

        public TreeViewGroupBaseViewModel(ENMSelectable manager, MissionPlan.TreeViewViewNodeBase treeViewViewNodeBase)
        {
            this.Manager = manager;
            _treeViewRef.SetTarget(treeViewViewNodeBase);
        }

        protected virtual void Initialize()
        {
        }

        /// <summary>
        /// The public entry point that runs the virtual Initialize, so subclasses put their setup
        /// in an override.
        /// </summary>
        public void OnInitialize()
        {
            Initialize();
        }

        private string _searchText;
        public string SearchText
        {
            get => _searchText;
            // Each change is announced and then filters at once, with no delay.
            set
            {
                _searchText = value;
                OnPropertyChanged(nameof(SearchText));
                ExecuteSearch();
            }
        }

        public System.Drawing.Bitmap SearchIcon
        {
            get
            {
                return ActionItems.ActionItem.IconBitmap(20, EUtil.GetIconPathFromInstallIconFolder("Search"));
            }
        }

        /// <summary>
        /// Matches the lower-cased search text as a substring of Name, Type or Id; searching "pump"
        /// shows an item named "Main Pump", empty text shows every item that has a Model, and items
        /// without a Model are always hidden.
        /// </summary>
        private void ExecuteSearch()
        {
            var rawios = this.Manager.getSelectables<RawIoMonitor.RawIoMonitorInstrumentViewModel>();
            if (!rawios.Any())
            {
                return;
            }
            var filterd = rawios.Where(o =>
            {
                string col = _searchText.ToLower();
                if (o.Model == null)
                {
                    return false;
                }
                if (o.Model.Name.ToLower().Contains(col) || o.Model.Type.ToLower().Contains(col) || o.Model.Id.ToString().Contains(col))
                {
                    return true;
                }
                return false;
            }).ToList();

            foreach (var io in rawios)
            {
                if (filterd.Any() && filterd.Contains(io))
                {
                    io.Visible = true;
                    continue;
                }
                io.Visible = false;
            }
        }
    }
    public class RovGroupViewModel : TreeViewGroupBaseViewModel
    {
        public string Label
        {
            get { return SelectedRov?.Label ?? ""; }
        }

        private ObservableCollection<RovViewModel> _rovs = new ObservableCollection<RovViewModel>();

        public ObservableCollection<RovViewModel> Rovs
        {
            get { return _rovs; }
        }

        /// <summary>
        /// The two flags are complements: 4 vehicles give true and false, 3 give false and true.
        /// </summary>
        public bool MoreThan3Rovs
        {
            get { return Rovs.Count > 3; }
        }


        public bool LessThan4Rovs
        {
            get { return Rovs.Count < 4; }
        }

        public ICommand addRovCommand
        {
            get;
            set;
        }

        public RovGroupViewModel(ENMSelectable manager, MissionPlan.TreeViewViewNodeBase treeViewViewNodeBase) : base(manager, treeViewViewNodeBase)
        {
            addRovCommand = new Alvetro.Utils.WPF.RelayCommand(AddRov);

        }


        private void AddRov()
        {
            // When the manager's MissionVehicle child is at run time a SaberToothMissionManager, a
            // vehicle of that type is added without asking for a name.
            if (this.Manager.getChild<MissionPlan.MissionVehicle>().GetType() == typeof(MissionPlan.SaberToothMissionPlan.SaberToothMissionManager))
            {
                AddRovRalnotra();
                return;
            }

            var name = EUtil.GetUserString("Vessel name", "New vessel", "");
            // A cancelled or empty name adds nothing.
            if (string.IsNullOrEmpty(name)) return;
            var newMissionVehicle = new MissionPlan.MissionVehicle();
            newMissionVehicle.EModel.Name = name;
            var templateVessel = Manager.GetChildren<MissionPlan.MissionVehicle>().FirstOrDefault();
            // The new vehicle takes the configuration of the first existing MissionVehicle child.
            var templateVesselConfig = templateVessel.VesselConfiguration;
            newMissionVehicle.Initialize(templateVesselConfig);
            this.Manager.AddChild(newMissionVehicle);
            Rovs.Add(new RovViewModel(newMissionVehicle, _rovs));

            // Both flags are computed from Rovs.Count, so they are announced by hand after each
            // add.
            this.OnPropertyChanged(nameof(MoreThan3Rovs));
            this.OnPropertyChanged(nameof(LessThan4Rovs));
        }

        private void AddRovRalnotra()
        {
            var newMissionVehicle = new MissionPlan.SaberToothMissionPlan.SaberToothMissionManager();
            this.Manager.AddChild(newMissionVehicle);
            Rovs.Add(new RovViewModel(newMissionVehicle, _rovs));

            this.OnPropertyChanged(nameof(MoreThan3Rovs));
            this.OnPropertyChanged(nameof(LessThan4Rovs));

        }



        protected override void Initialize()
        {
            if (this.Manager != null)
            {
                // A new collection replaces the old one, so Rovs is announced to make bindings
                // read it again; each RovViewModel gets this same collection.
                _rovs = new ObservableCollection<RovViewModel>();
                foreach (var o in this.Manager.getChildren<ENMSelectable>())
                {
                    _rovs.Add(new RovViewModel(o, _rovs));
                }
                OnPropertyChanged(nameof(Rovs));
            }

            // The timer is registered even when Manager is null.
            Alvetro.Utils.GlobalTimer.addTimerTarget(OnTick, 500);
        }

        void OnTick()
        {
            // DirtyCheck compares each keyed value with the one stored on the last call for this
            // object; key "aa" tracks the set of vehicle owners, with -1 standing for a missing
            // owner.
            var dircheckRovs = Alvetro.Common.Utils.DirtyCheck.getList(this);
            Alvetro.Common.MGeometry.Hash hashRoav = new Alvetro.Common.MGeometry.Hash();
            foreach (var ro in this.Rovs.Select(o => o.Owner?.GetHashCode() ?? -1).ToList())
            {
                hashRoav.add(ro);
            }
            if (dircheckRovs.begin("aa").add(hashRoav.val).isDirty())
            {
                this.OnPropertyChanged(nameof(Rovs));
                this.OnPropertyChanged(nameof(SelectedRov));
            }

            // A missing selection falls back to the first vehicle on every tick, so a failed match
            // below is corrected on the next tick.
            if (this.SelectedRov == null)
            {
                this.SelectedRov = this.Rovs.FirstOrDefault();
            }
            MissionPlan.TreeViewViewNodeBase selectedTreeNode;
            var hash = new Alvetro.Common.MGeometry.Hash();

            if (_treeViewRef.TryGetTarget(out selectedTreeNode))
            {
                hash.add(selectedTreeNode.Owner?.GetHashCode() ?? -1);
            }
            // Key "BB" tracks which owner the tree node shows; when it changes, the vehicle whose
            // Label equals that owner's name is selected, or the first one if the node is gone.
            if (Alvetro.Common.Utils.DirtyCheck.getList(this).begin("BB").add(hash.val).isDirty())
            {
                if (selectedTreeNode == null)
                {
                    this.SelectedRov = this.Rovs.FirstOrDefault();
                    return;
                }
                this.SelectedRov = this.Rovs.FirstOrDefault(o => o.Label == selectedTreeNode.Owner?.EModel.Name);
            }
        }


        RovViewModel _selectedRov1;
        public RovViewModel SelectedRov
        {
            get { return _selectedRov1; }
            // A non-null value pushes its owner to the tree node when the node is still alive;
            // null only clears the field.
            set
            {
                MissionPlan.TreeViewViewNodeBase selectedTreeNode;
                if (_treeViewRef.TryGetTarget(out selectedTreeNode))
                {
                    if (value != null)
                    {
                        selectedTreeNode.SetOwner(value.Owner);
                    }
                }
                _selectedRov1 = value;
                this.OnPropertyChanged(nameof(SelectedRov));
            }
        }
    }
}
