/*
 * Shows the inspection results returned for a request and lets the user start a follow-up request
 * from them. Each command builds a fresh request from the current Results and hands it to the
 * window service, which opens the matching request window. Distinct component IDs are collected
 * through a hash set, and for a new inspection-results request, distinct workpack codes as well.
 * All other filters start empty, and the include flags start true.
 */
using ViewModelBase = WorkspaceEditorAbstractions.ViewModels.ViewModelBase;
using RelayCommand = Alvetro.Utils.WPF.RelayCommand;
using NaviModel.Ixrario.Interfaces;
using NaviModel.Ixrario.Model;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace VelraNex.Ixrario.ViewModel
{



    public class InspectionResultsResponseViewModel : ViewModelBase
    {
        //------Command Definitions-------//

        public ICommand InspectionResultsCommand { get; }
        public ICommand ItemDashBoardCommand { get; }




        //-------Private Fields-----------//
        private IList<InspectionResult> _model;
        private readonly IWindowService _windowService;


        //-------Public Fields------------//
        public IList<InspectionResult> Results { get { return _model; } set { _model = value; RaisePropertyChanged("Results"); } }




        //--------Constructors------------//

        public InspectionResultsResponseViewModel(IWindowService windowSerivce) : this()
        {
            _windowService = windowSerivce;
        }

        /// <summary>
        /// Results starts as an empty list, so either command can run before results are assigned
        /// and then builds a request with no IDs.
        /// </summary>
        public InspectionResultsResponseViewModel()
        {
            _model = new List<InspectionResult>();

            InspectionResultsCommand = new RelayCommand(OpenInspectionResultsView);
            ItemDashBoardCommand = new RelayCommand(OpenItemDashBoardView);
        }




        //--------Command Methods---------//
        private void OpenItemDashBoardView()
        {
            var request = new ItemDashBoardRequest()
            {
                components = new Component() { componentIds = new ObservableCollection<int>() },
                configItemFilters = new ObservableCollection<ConfigItemFilters>(),
                propertyFilters = new ObservableCollection<PropertyFilters>(),
                includeDescendants = true
            };

            // The set drops repeats: results for components 3, 3 and 8 give a request with 3 and
            // 8. Set enumeration order isn't defined, so the IDs need not follow the order of the
            // results.
            HashSet<int> componentIds = new HashSet<int>();

            //Get Component IDs to create item dashboard request.
            foreach (var result in Results)
            {
                componentIds.Add(result.componentId);
            }

            //Add to item dashboard request
            foreach (int value in componentIds)
            {
                request.components.componentIds.Add(value);
            }

            // The request opens as the new window's model; nothing is sent to the service here.
            _windowService.ShowWindow("ItemDashBoardRequest", request);
        }

        private void OpenInspectionResultsView()
        {
            var request = new InspectionResultsRequest()
            {
                components = new Component() { componentIds = new ObservableCollection<int>() },
                configItemFilters = new ObservableCollection<ConfigItemFilters>(),
                filterWorkpackCodes = new ObservableCollection<string>(),
                filterWorkpackYears = new ObservableCollection<int>(),
                includeBlankResults = true,
                includeDescendants = true
            };

            HashSet<int> componentIds = new HashSet<int>();
            HashSet<string> workpackCodes = new HashSet<string>();

            //Get Component IDs to create inspection results request.
            foreach (var result in Results)
            {
                componentIds.Add(result.componentId);
                // Codes are gathered in the same pass as the IDs. Results with a null code add a
                // single null to the set, and so one null entry to the request's codes.
                workpackCodes.Add(result.workpackCode);
            }

            //Add to inspection request
            foreach (int value in componentIds)
            {
                request.components.componentIds.Add(value);
            }

            foreach (var code in workpackCodes)
            {
                request.filterWorkpackCodes.Add(code);
            }



            _windowService.ShowWindow("InspectionResultsRequest", request);
        }

        //------Utility Methods-----------//
    }
}
