namespace NaviModel.Ixrario.WPF {
    
    
    /// <summary>
    /// ItemDashBoardRequestWindow
    /// </summary>
    public partial class ItemDashBoardRequestWindow : System.Windows.Window {

        public ItemDashBoardRequestWindow() {
            InitializeComponent();
        }
    }
}
