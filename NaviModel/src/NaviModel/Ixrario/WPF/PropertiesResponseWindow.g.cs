namespace NaviModel.Ixrario.WPF {
    
    
    /// <summary>
    /// PropertiesResponseWindow
    /// </summary>
    public partial class PropertiesResponseWindow : System.Windows.Window {

        public PropertiesResponseWindow() {
            InitializeComponent();
        }
    }
}
