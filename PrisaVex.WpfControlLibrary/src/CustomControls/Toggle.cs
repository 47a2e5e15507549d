/*
 * A ToggleButton whose default style is looked up under the Toggle type instead of ToggleButton.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace PrisaVex.WpfControlLibrary.CustomControls
{
    public class Toggle : ToggleButton
    {
        static Toggle()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Toggle), new FrameworkPropertyMetadata(typeof(Toggle)));
        }
    }
}
