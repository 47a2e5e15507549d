using SelroNor;
using static SelroNor.AutoControl;
using SelroNor.IOselector;
using Alvetro.Utils.AlvetroIO;
using System.Collections.Generic;
using System.Windows.Forms;

namespace NaviModel.Template_Form
{
    /// <summary>
    /// NavigationSetup is a utility instance to setup ports and A-typed navigation data. 
    /// </summary>
    class NavigationSetup : SelroNor.AutoForm.Host
    {
        private List<string> usblChoises;
        private EIOPortSelect portSelector;
        private EUri usblScheme;
        private EUri gpsScheme;
        private EUri uri = new EUri();
        private string utm = "UTM 32";
        private string usblSchemeDisplay = "";
        private string gpsSchemeDisplay = "";
        private AutoForm autoForm;
        private bool includeGPS = false;
        private int usblIndex = 0;

        /// <summary>
        /// Initializes a new instance of the NavigationSetup class.
        /// </summary>
        /// <param name="usblWhiteListPath"> The path to the usbl white-list page. </param>
        /// <param name="includeGPS"> Should the instance include GPS. </param>
        public NavigationSetup(string usblWhiteListPath, bool includeGPS)
        {
            this.includeGPS = includeGPS;
            InitializeUSBLChoises(usblWhiteListPath);
            InitializePortSelector();
            // Created last because the form's GUI reads the choices and port selector set up just
            // before.
            this.autoForm = new AutoForm(this, "Navigation Setup", 300);
        }

        /// <summary>
        /// Initializes the USBL choises.
        /// </summary>
        /// <param name="usblWhiteListPath"> The path to the USBL white-list page. </param>
        private void InitializeUSBLChoises(string usblWhiteListPath)
        {
            this.usblChoises = new List<string>();
        }

        /// <summary>
        /// Initializes the port selector.
        /// </summary>
        private void InitializePortSelector()
        {
            this.uri = new EUri();
            // One selector instance serves both the GPS and the USBL dialogs, so each dialog opens
            // with the last chosen settings.
            this.portSelector = new EIOPortSelect(this.uri, EIOPortSelect.Schemes.GpsOut | EIOPortSelect.Schemes.File | EIOPortSelect.Schemes.TCP | EIOPortSelect.Schemes.UDP | EIOPortSelect.Schemes.Com);
        }

        /// <summary>
        /// Exposes the gui.
        /// </summary>
        /// <param name="handler"> The gui handler. </param>
        public void ExposeGui(Handler handler)
        {
            if (this.includeGPS)
                handler.StringButton("GPS Input", ref gpsSchemeDisplay, "...", OnSelectGPSSchene, true);

            handler.Combo("USBL Type", ref usblIndex, this.usblChoises);
            handler.StringButton("USBL Input", ref usblSchemeDisplay, "...", OnSelectUSBLScheme, true);
            handler.String("UTM", ref utm, null, true, null, true);
        }

        /// <summary>
        /// Opens a dialog to set the USBL scheme.
        /// </summary>
        private void OnSelectUSBLScheme()
        {
            if (this.portSelector.ShowDialog(GlobalSingleton.MF) == DialogResult.OK)
            {
                this.usblScheme = portSelector.GetEUri();
                this.usblSchemeDisplay = this.usblScheme.ToString();
            }
        }

        /// <summary>
        /// Opens a dialog to set the GPS scheme.
        /// </summary>
        private void OnSelectGPSSchene()
        {
            if (this.portSelector.ShowDialog(GlobalSingleton.MF) == DialogResult.OK)
            {
                this.gpsScheme = portSelector.GetEUri();
                this.gpsSchemeDisplay = this.uri.ToString();
            }
        }

        /// <summary>
        /// Returns a navigation instance.
        /// </summary>
        /// <returns> The navigation instance. </returns>
        public NavigationData ShowDialog()
        {
            this.autoForm.TopLevel = true;
            this.autoForm.Focus();
            if (!this.autoForm.ShowDialog(GlobalSingleton.MF))
                return NavigationData.DefaultNavigationData();
            // With no USBL choices there is no valid index to read, so the default data is
            // returned instead.
            if (this.usblChoises.Count == 0)
                return NavigationData.DefaultNavigationData();
            // The schemes are null if the user never confirmed a port dialog.
            return new NavigationData(this.usblScheme, this.gpsScheme, this.usblChoises[this.usblIndex], this.utm);
        }
    }
}
