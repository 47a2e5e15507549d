/*
 * Lets the user assemble an inspection-results request and then send it. The request holds
 * component IDs, config-item filters with their own item names, and workpack codes and years, each
 * edited by an add and remove command pair. Each can-execute check reads the "New…" input or
 * "Selected…" value the view binds, and each add resets its input afterwards. The request starts
 * with empty collections and both include flags true. Sending awaits the communication service and
 * opens an "InspectionResultsResponse" window with the reply. The item names offered for a filter
 * come from AllConfigItems, keyed by the selected filter's type.
 */
using ViewModelBase = WorkspaceEditorAbstractions.ViewModels.ViewModelBase;
using RelayCommand = Alvetro.Utils.WPF.RelayCommand;
using NaviModel.Ixrario.Interfaces;
using NaviModel.Ixrario.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace VelraNex.Ixrario.ViewModel
{


    public class InspectionResultsRequestViewModel : ViewModelBase
    {
        //------Command Definitions-------//

        public ICommand AddComponentCommand { get; }
        public ICommand RemoveComponentCommand { get; }
        public ICommand AddConfigItemCommand { get; }
        public ICommand RemoveConfigItemCommand { get; }
        public ICommand AddConfigItemFilterCommand { get; }
        public ICommand RemoveConfigItemFilterCommand { get; }
        public ICommand AddFilterWorkpackCodeCommand { get; }
        public ICommand RemoveFilterWorkpackCodeCommand { get; }
        public ICommand AddFilterWorkpackYearCommand { get; }
        public ICommand RemoveFilterWorkpackYearCommand { get; }
        public ICommand ShowResultsCommand { get; }





        //-------Private Fields-----------//

        private InspectionResultsRequest _model;
        /// <summary>
        /// Text typed for a new component ID; it is parsed to an int only when added.
        /// </summary>
        private string _newComponentId;
        private int _selectedComponentId;
        private string _newConfigItem;
        private string _selectedConfigItem;
        private ConfigItemType _newConfigItemType;
        /// <summary>
        /// Backs both SelectedConfigItemFilter and SelectedItemFilter.
        /// </summary>
        private ConfigItemFilters _selectedConfigItemFilter;
        private string _newFilterWorkpackCode;
        private string _selectedFilterWorkpackCode;
        private string _newFilterWorkpackYear;
        private int _selectedFilterWorkpackYear;
        private readonly IWindowService _windowService;
        private readonly IGarnenexCommunicationService _garnenexCommunication;





        //-------Public Fields------------//

        public InspectionResultsRequest InspectionResultsRequest { get { return _model; } set { _model = value; RaisePropertyChanged("InspectionResultsRequest"); } }





        //--------Constructors------------//


        public InspectionResultsRequestViewModel(IWindowService windowService, IGarnenexCommunicationService garnenexCommunication) : this()
        {
            _windowService = windowService;
            _garnenexCommunication = garnenexCommunication;
        }

        public InspectionResultsRequestViewModel()
        {
            // The collections are created up front, so the add and remove methods and their
            // Contains checks can call them directly. Being ObservableCollections, they report
            // each edit to a bound view.
            InspectionResultsRequest = new InspectionResultsRequest()
            {
                components = new Component() { componentIds = new ObservableCollection<int>() },
                configItemFilters = new ObservableCollection<ConfigItemFilters>(),
                filterWorkpackCodes = new ObservableCollection<string>(),
                filterWorkpackYears = new ObservableCollection<int>(),
                includeBlankResults = true,
                includeDescendants = true
            };
            

            //Set all the command definitions and initial values.
            AddComponentCommand = new RelayCommand(AddComponent, CanAddComponent);
            RemoveComponentCommand = new RelayCommand(RemoveComponent, CanRemoveComponent);
            AddConfigItemCommand = new RelayCommand(AddConfigItem, CanAddConfigItem);
            RemoveConfigItemCommand = new RelayCommand(RemoveConfigItem, CanRemoveConfigItem);
            AddConfigItemFilterCommand = new RelayCommand(AddConfigItemFilter, CanAddConfigItemFilter);
            RemoveConfigItemFilterCommand = new RelayCommand(RemoveConfigItemFilter, CanRemoveConfigItemFilter);
            AddFilterWorkpackCodeCommand = new RelayCommand(AddFilterWorkpackCode, CanAddFilterWorkpackCode);
            RemoveFilterWorkpackCodeCommand = new RelayCommand(RemoveFilterWorkpackCode, CanRemoveFilterWorkpackCode);
            AddFilterWorkpackYearCommand = new RelayCommand(AddFilterWorkpackYear, CanAddFilterWorkpackYear);
            RemoveFilterWorkpackYearCommand = new RelayCommand(RemoveFilterWorkpackYear, CanRemoveFilterWorkpackYear);
            // The async lambda returns at its first await, so the response window opens only once
            // the reply has arrived.
            ShowResultsCommand = new RelayCommand(async () => await ShowResults());
        }



        //--------Command Methods---------//
        private async Task ShowResults()
        {
            // The request passed is the same object the add and remove commands have been editing.
            var item = await _garnenexCommunication.RequestInspectionResults(InspectionResultsRequest);
            _windowService.ShowWindow("InspectionResultsResponse", item);
        }

        private void RemoveFilterWorkpackYear()
        {
            // Remove drops only the first match, and adds don't check for duplicates. A year added
            // twice, e.g. [12, 12], leaves [12] after one remove, and the command stays enabled.
            InspectionResultsRequest.filterWorkpackYears.Remove(SelectedFilterWorkpackYear);
        }

        private void RemoveFilterWorkpackCode()
        {
            InspectionResultsRequest.filterWorkpackCodes.Remove(SelectedFilterWorkpackCode);
        }

        private void AddFilterWorkpackYear()
        {
            // Text that isn't an int is kept in the box and nothing is added: "12a" stays, while
            // "0012" adds 12 and clears the box. CanAddFilterWorkpackYear only checks that the
            // text is non-empty.
            if (Int32.TryParse(NewFilterWorkpackYear, out int year))
            {
                InspectionResultsRequest.filterWorkpackYears.Add(year);
                NewFilterWorkpackYear = string.Empty;
            }
        }

        private void AddFilterWorkpackCode()
        {
            // The exact text is added with no trimming or duplicate check, so the same code can
            // appear more than once.
            InspectionResultsRequest.filterWorkpackCodes.Add(NewFilterWorkpackCode);
            NewFilterWorkpackCode = string.Empty;
        }

        private bool CanRemoveFilterWorkpackYear()
        {
            // SelectedFilterWorkpackYear is an int that starts at 0, so a stored year of 0 enables
            // remove before anything is selected.
            return InspectionResultsRequest.filterWorkpackYears.Contains(SelectedFilterWorkpackYear);
        }

        private bool CanRemoveFilterWorkpackCode()
        {
            // Returns false when the request's code collection is null, before Contains is called
            // on it.
            if (InspectionResultsRequest.filterWorkpackCodes is null) return false;
            return InspectionResultsRequest.filterWorkpackCodes.Contains(SelectedFilterWorkpackCode);
        }

        private bool CanAddFilterWorkpackYear()
        {
            return !String.IsNullOrEmpty(NewFilterWorkpackYear);
        }

        private bool CanAddFilterWorkpackCode()
        {
            return !String.IsNullOrEmpty(NewFilterWorkpackCode);
        }


        /// <summary>
        /// Lists every ConfigItemType value, EMPTY included, for choosing the type of a new filter.
        /// </summary>
        public IEnumerable<ConfigItemType> ConfigItemTypeValues => Enum.GetValues(typeof(ConfigItemType)).Cast<ConfigItemType>();



        public string NewComponentId
        {
            get
            {
                return _newComponentId;
            }
            set
            {
                _newComponentId = value;
                RaisePropertyChanged("NewComponentId");
            }
        }
        private void AddComponent()
        {
            // Only text that parses as an int is added: "42" adds 42 and clears the box, while
            // "4x2" adds nothing and stays for correction.
            if (Int32.TryParse(NewComponentId, out int componentId))
            {
                InspectionResultsRequest.components.componentIds.Add(componentId);
                NewComponentId = string.Empty;
            }

        }
        private bool CanAddComponent()
        {
            return !String.IsNullOrEmpty(NewComponentId);
        }

        public int SelectedComponentId
        {
            get
            {
                return _selectedComponentId;
            }
            set
            {
                _selectedComponentId = value;
                RaisePropertyChanged("SelectedComponentId");
            }
        }
        private bool CanRemoveComponent()
        {
            // The comparison is on ints, so the command is enabled whenever the current selection
            // (0 by default) is in the list.
            return InspectionResultsRequest.components.componentIds.Contains(SelectedComponentId);
        }
        private void RemoveComponent()
        {
            InspectionResultsRequest.components.componentIds.Remove(SelectedComponentId);
        }





        public string NewConfigItem
        {
            get
            {
                return _newConfigItem;
            }
            set
            {
                _newConfigItem = value;
                RaisePropertyChanged("NewConfigItem");
            }
        }
        /// <summary>
        /// Returns null until the dictionary has been assigned and a filter is selected. Otherwise
        /// it returns the names listed for that filter's type, and the dictionary indexer throws
        /// KeyNotFoundException if that type has no entry.
        /// </summary>
        public IEnumerable<string> ConfigItemValues
        {
            get
            {
                if (AllConfigItems is null) return null;
                if (SelectedConfigItemFilter is null) return null;
                return AllConfigItems[SelectedConfigItemFilter.configItemType];
            }
        }
        /// <summary>
        /// Nothing in this class fills the dictionary, so ConfigItemValues stays null until it is
        /// set from outside.
        /// </summary>
        public Dictionary<ConfigItemType, List<string>> AllConfigItems { get; set; }
        private void AddConfigItem()
        {
            // Adds to the selected filter's own configItems and doesn't reject a name already
            // there. CanAddConfigItem makes sure a filter is selected and the text is non-empty.
            SelectedConfigItemFilter.configItems.Add(NewConfigItem);
            NewConfigItem = string.Empty;
        }
        private bool CanAddConfigItem()
        {
            return (SelectedConfigItemFilter != null && !String.IsNullOrEmpty(NewConfigItem));
        }



        public string SelectedConfigItem
        {
            get
            {
                return _selectedConfigItem;
            }
            set
            {
                _selectedConfigItem = value;
                RaisePropertyChanged("SelectedConfigItem");
            }
        }
        private bool CanRemoveConfigItem()
        {
            // The null check comes first, so Contains is never called on a missing filter.
            return SelectedConfigItemFilter != null && SelectedConfigItemFilter.configItems.Contains(SelectedConfigItem);
        }
        private void RemoveConfigItem()
        {
            SelectedConfigItemFilter.configItems.Remove(SelectedConfigItem);
        }



        public ConfigItemFilters SelectedConfigItemFilter
        {
            get
            {
                return _selectedConfigItemFilter;
            }
            set
            {
                _selectedConfigItemFilter = value;
                RaisePropertyChanged("SelectedConfigItemFilter");
                // ConfigItemValues depends on this selection, so it is announced as changed, which
                // lets the item list follow the chosen filter's type.
                RaisePropertyChanged("ConfigItemValues");
            }
        }

        /// <summary>
        /// Reads and writes the same field as SelectedConfigItemFilter, so setting either one
        /// changes both. This setter notifies only its own name, not SelectedConfigItemFilter or
        /// ConfigItemValues.
        /// </summary>
        public ConfigItemFilters SelectedItemFilter
        {
            get
            {
                return _selectedConfigItemFilter;
            }
            set
            {
                _selectedConfigItemFilter = value;
                RaisePropertyChanged("SelectedItemFilter");
            }
        }

        
        public ConfigItemType NewConfigItemType { get { return _newConfigItemType; } set { _newConfigItemType = value; RaisePropertyChanged("NewConfigItemType"); } }
        private void AddConfigItemFilter()
        {
            // Each new filter gets its own empty item collection, so items added later belong to
            // this filter only.
            var configItemFilter = new ConfigItemFilters()
            {
                configItemType = NewConfigItemType,
                configItems = new ObservableCollection<string>()
            };
            InspectionResultsRequest.configItemFilters.Add(configItemFilter);
            // CanAddConfigItemFilter rejects EMPTY, so resetting to it disables the add command
            // until another type is chosen.
            NewConfigItemType = ConfigItemType.EMPTY;
        }
        private bool CanAddConfigItemFilter()
        {
            return (NewConfigItemType != ConfigItemType.EMPTY);
        }
        private bool CanRemoveConfigItemFilter()
        {
            // Enabled only when the selected filter is in the request's filter list.
            return InspectionResultsRequest.configItemFilters.Contains(SelectedConfigItemFilter);
        }
        private void RemoveConfigItemFilter()
        {
            InspectionResultsRequest.configItemFilters.Remove(SelectedConfigItemFilter);
        }



        /// <summary>
        /// Selection values for the year and code lists, and the text typed for new entries. The
        /// add and remove commands above read them.
        /// </summary>
        public int SelectedFilterWorkpackYear { get { return _selectedFilterWorkpackYear; } set { _selectedFilterWorkpackYear = value; RaisePropertyChanged("SelectedFilterWorkpackYear"); } }
        public string NewFilterWorkpackYear { get { return _newFilterWorkpackYear; } set { _newFilterWorkpackYear = value; RaisePropertyChanged("NewFilterWorkpackYear"); } }
        public string SelectedFilterWorkpackCode { get { return _selectedFilterWorkpackCode; } set { _selectedFilterWorkpackCode = value; RaisePropertyChanged("SelectedFilterWorkpackCode"); } }
        public string NewFilterWorkpackCode { get { return _newFilterWorkpackCode; } set { _newFilterWorkpackCode = value; RaisePropertyChanged("NewFilterWorkpackCode"); } }


        //------Utility Methods-----------//













    }
}
