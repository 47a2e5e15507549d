/*
 * Defines a user control whose only setting is PillColor, a brush dependency property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PrisaVex.WpfControlLibrary.UserControls
{
    /// <summary>
    /// Interaction logic for StatusPill.xaml
    /// </summary>
    public partial class StatusPill : UserControl
    {
        public StatusPill()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Every StatusPill without its own PillColor shares this one HotPink brush instance as its
        /// default value.
        /// </summary>
        public static readonly DependencyProperty PillColorProperty =
            DependencyProperty.Register("PillColor", typeof(System.Windows.Media.Brush), typeof(StatusPill), new PropertyMetadata(new SolidColorBrush(Colors.HotPink)));
        public System.Windows.Media.Brush PillColor
        {
            get { return (System.Windows.Media.Brush)this.GetValue(PillColorProperty); }
            set { SetValue(PillColorProperty, value); }
        }

    }
}
