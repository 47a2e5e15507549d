/*
 * Defines an attached "Margin" property for panels. When it is set on a Panel, the change callback
 * subscribes to Loaded, and on load every FrameworkElement child takes the panel's attached margin
 * as its own Margin. Elements that are not panels are ignored. Children added after Loaded are not
 * touched.
 */
using System.Windows;
using System.Windows.Controls;

namespace NaviModel.Perio.Forms;

public class MarginSetter
{
    public static readonly DependencyProperty MarginProperty =
        DependencyProperty.RegisterAttached("Margin", typeof(Thickness), typeof(MarginSetter), new UIPropertyMetadata(new Thickness(), MarginChangedCallback));

    /// <summary>
    /// GetMargin and SetMargin are the accessor pair that XAML uses for the attached property.
    /// </summary>
    public static Thickness GetMargin(DependencyObject obj)
    {
        return (Thickness)obj.GetValue(MarginProperty);
    }

    public static void SetMargin(DependencyObject obj, Thickness value)
    {
        obj.SetValue(MarginProperty, value);
    }

    public static void MarginChangedCallback(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (sender is not Panel panel)
            return;
        panel.Loaded += panel_Loaded;
    }

    private static void panel_Loaded(object sender, RoutedEventArgs e)
    {
        var panel = sender as Panel;
        foreach (var child in panel.Children)
        {
            var childElement = child as FrameworkElement;
            // Children that are not FrameworkElements have no Margin and are skipped.
            if (childElement != null)
                childElement.Margin = GetMargin(panel);
        }
    }
}
