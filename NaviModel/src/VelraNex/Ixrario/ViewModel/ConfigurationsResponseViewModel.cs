/*
 * Holds a list of configurations for display and raises a change notification whenever the whole
 * list is replaced through Configurations. Both constructors run the parameterless one first, so
 * the list starts empty rather than null.
 */
using ViewModelBase = WorkspaceEditorAbstractions.ViewModels.ViewModelBase;
using System.Collections.Generic;
using NaviModel.Ixrario.Interfaces;
using NaviModel.Ixrario.Model;


namespace VelraNex.Ixrario.ViewModel
{
    public class ConfigurationsResponseViewModel : ViewModelBase
    {
        //------Command Definitions-------//




        //-------Private Fields-----------//
        private IList<Configuration> _model;
        private readonly IWindowService _windowService;



        //-------Public Fields------------//
        public IList<Configuration> Configurations { get { return _model; } set { _model = value; RaisePropertyChanged("Configurations"); } }



        //--------Constructors------------//
        public ConfigurationsResponseViewModel()
        {
            _model = new List<Configuration>();

        }

        public ConfigurationsResponseViewModel(IWindowService windowService) : this()
        {
            _windowService = windowService;
        }


        //--------Command Methods---------//

        
        


        //------Utility Methods-----------//




    }
}
