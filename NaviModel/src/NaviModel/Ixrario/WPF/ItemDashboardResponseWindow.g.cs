namespace NaviModel.Ixrario.WPF {
    
    
    /// <summary>
    /// ItemDashboardResponseWindow
    /// </summary>
    public partial class ItemDashboardResponseWindow : System.Windows.Window {

        public ItemDashboardResponseWindow() {
            InitializeComponent();
        }
    }
}
