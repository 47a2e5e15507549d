/*
 * A WPF window whose data context is the given player's vlcControl1, set before
 * InitializeComponent.
 */
using System.Windows;

namespace NaviModel
{
    public partial class VideoDisplayControlForm : Window
    {
        public VideoDisplayControlForm(VlcPlayerControl c)
        {
            DataContext = c.vlcControl1;
            InitializeComponent();
        }
    }
}
