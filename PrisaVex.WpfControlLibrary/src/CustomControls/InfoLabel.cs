/*
 * A Label with three extra dependency properties, Title, Status and StatusBrush. Its look comes
 * from a style keyed to InfoLabel, because the static constructor overrides the default style key.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PrisaVex.WpfControlLibrary.CustomControls
{
    public class InfoLabel : Label
    {
        #region Custom Dependency properties

        /// <summary>
        /// The defaults are the literal words Title and Status. StatusBrush has no default and
        /// stays null until set.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            "Title", typeof(string), typeof(InfoLabel), new PropertyMetadata("Title"));

        public static readonly DependencyProperty StatusProperty = DependencyProperty.Register(
            "Status", typeof(string), typeof(InfoLabel), new PropertyMetadata("Status"));

        public static readonly DependencyProperty StatusBrushProperty = DependencyProperty.Register(
            "StatusBrush", typeof(Brush), typeof(InfoLabel), new PropertyMetadata());
        #endregion

        #region Custom Properties

        public string Title
        {
            get { return (string) GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string Status
        {
            get { return (string) GetValue(StatusProperty); }
            set { SetValue(StatusProperty, value); }
        }

        public Brush StatusBrush
        {
            get { return (Brush) GetValue(StatusBrushProperty); }
            set { SetValue(StatusBrushProperty, value); }
        }
        #endregion
        static InfoLabel()
        {
            // Makes WPF look up the default style under the InfoLabel type instead of Label, so a
            // style written for InfoLabel is applied rather than Label's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(InfoLabel), new FrameworkPropertyMetadata(typeof(InfoLabel)));
        }
    }
}
