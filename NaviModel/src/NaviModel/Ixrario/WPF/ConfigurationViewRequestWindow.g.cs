namespace NaviModel.Ixrario.WPF {
    
    
    /// <summary>
    /// ConfigurationViewRequestWindow
    /// </summary>
    public partial class ConfigurationViewRequestWindow : System.Windows.Window {

        public ConfigurationViewRequestWindow() {
            InitializeComponent();
        }
    }
}
