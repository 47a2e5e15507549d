namespace NaviModel.Ixrario.WPF {
    
    
    /// <summary>
    /// InspectionResultsResponseWindow
    /// </summary>
    public partial class InspectionResultsResponseWindow : System.Windows.Window {

        public InspectionResultsResponseWindow() {
            InitializeComponent();
        }
    }
}
