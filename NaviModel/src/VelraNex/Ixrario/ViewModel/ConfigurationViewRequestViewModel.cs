/*
 * Lets the user build a configuration-view request and send it on command, starting with the item
 * type set to HIERARCHIES. Sending awaits the communication service's reply to that request. It
 * then asks the window service to open a "ConfigurationsResponse" window with the reply as its
 * model. The choices for the item-type picker are every value of the ConfigItemType enum.
 */
using ViewModelBase = WorkspaceEditorAbstractions.ViewModels.ViewModelBase;
using RelayCommand = Alvetro.Utils.WPF.RelayCommand;
using NaviModel.Ixrario.Interfaces;
using NaviModel.Ixrario.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VelraNex.Ixrario.ViewModel
{
    public class ConfigurationViewRequestViewModel : ViewModelBase
    {
        //------Command Definitions-------//
        public System.Windows.Input.ICommand SendRequestCommand { get; }





        //-------Private Fields-----------//
        private ConfigurationViewRequest _model;
        private readonly IWindowService _windowService;
        private readonly IGarnenexCommunicationService _garnenexCommunication;


        //-------Public Fields------------//
        public ConfigurationViewRequest ConfigurationViewRequest { get { return _model; } set { _model = value; RaisePropertyChanged("ConfigurationViewRequest"); } }



        //--------Constructors------------//

        public ConfigurationViewRequestViewModel(IWindowService windowService, IGarnenexCommunicationService garnenexCommunication) : this()
        {
            _windowService = windowService;
            _garnenexCommunication = garnenexCommunication;
        }


        /// <summary>
        /// Only the two-argument constructor stores the window and communication services that the
        /// send command uses. This one sets only the default request and the command.
        /// </summary>
        public ConfigurationViewRequestViewModel()
        {
            ConfigurationViewRequest = new ConfigurationViewRequest()
            {
                configItemType = ConfigItemType.HIERARCHIES,
            };

            // The async lambda returns at its first await, so the response window opens only after
            // the service's reply has come back.
            SendRequestCommand = new RelayCommand(async () => await OpenConfigurationsResponseView());
        }



        //--------Command Methods---------//
        private async Task OpenConfigurationsResponseView()
        {
            var model = await _garnenexCommunication.RequestConfigurationView(ConfigurationViewRequest);
            _windowService.ShowWindow("ConfigurationsResponse", model);
        }





        //------Utility Methods-----------//

        public IEnumerable<ConfigItemType> ConfigItemValues => Enum.GetValues(typeof(ConfigItemType)).Cast<ConfigItemType>();



    }
}
