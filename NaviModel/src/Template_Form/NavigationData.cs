using Alvetro.Utils.AlvetroIO;

namespace NaviModel.Template_Form
{
    /// <summary>
    /// Contains information about navigation setup.
    /// </summary>
    public class NavigationData
    {
        private EUri usblScheme;
        private EUri gpsScheme;
        private string usblType;
        private string utm;

        public NavigationData(EUri usblScheme, EUri gpsScheme, string usblType, string utm)
        {
            this.usblScheme = usblScheme;
            this.gpsScheme = gpsScheme;
            this.usblType = usblType;
            this.utm = utm;
        }

        /// <summary>
        /// Gets a default navigation instance.
        /// </summary>
        /// <returns> The instance containing default data. </returns>
        public static NavigationData DefaultNavigationData()
        {
            // Fallback used when the navigation dialog is cancelled or no USBL type is available.
            return new NavigationData(new EUri("com", "COM1"), new EUri("com", "COM2"), "DefUSBL", "UTM 32");
        }
    }
}
