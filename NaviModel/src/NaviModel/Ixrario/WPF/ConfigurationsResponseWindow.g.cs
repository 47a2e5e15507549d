namespace NaviModel.Ixrario.WPF {
    
    
    /// <summary>
    /// ConfigurationsResponseWindow
    /// </summary>
    public partial class ConfigurationsResponseWindow : System.Windows.Window {

        public ConfigurationsResponseWindow() {
            InitializeComponent();
        }
    }
}
