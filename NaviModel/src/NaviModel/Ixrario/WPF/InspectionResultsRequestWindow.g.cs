namespace NaviModel.Ixrario.WPF {
    
    
    /// <summary>
    /// InspectionResultsRequestWindow
    /// </summary>
    public partial class InspectionResultsRequestWindow : System.Windows.Window {

        public InspectionResultsRequestWindow() {
            InitializeComponent();
        }
    }
}
