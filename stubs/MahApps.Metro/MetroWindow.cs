// Stand-in for MahApps.Metro's MetroWindow, ProgressRing and TreeHelper (WPF window library, not served).
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    /// <summary>A plain WPF window that can host dialogs.</summary>
    public class MetroWindow : Window
    {
    }

    /// <summary>A busy indicator: visible while IsActive.</summary>
    public class ProgressRing : Control
    {
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(
            nameof(IsActive), typeof(bool), typeof(ProgressRing),
            new PropertyMetadata(false, (d, e) => ((ProgressRing)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Hidden));

        public ProgressRing()
        {
            Visibility = Visibility.Hidden;
        }

        public bool IsActive
        {
            get => (bool)GetValue(IsActiveProperty);
            set => SetValue(IsActiveProperty, value);
        }
    }

    public static class TreeHelper
    {
        /// <summary>The nearest ancestor of type T, through the visual tree, else the logical tree.</summary>
        public static T TryFindParent<T>(this DependencyObject child) where T : DependencyObject
        {
            var current = child;
            while (current != null)
            {
                var parent = current is Visual ? VisualTreeHelper.GetParent(current) : null;
                current = parent ?? LogicalTreeHelper.GetParent(current);
                if (current is T found)
                    return found;
            }
            return null;
        }

        /// <summary>All descendants of type T in the logical tree, so children are found before the element is shown.</summary>
        public static IEnumerable<T> FindChildren<T>(this DependencyObject source) where T : DependencyObject
        {
            foreach (var child in LogicalTreeHelper.GetChildren(source))
            {
                if (child is DependencyObject d)
                {
                    if (d is T t)
                        yield return t;
                    foreach (var below in FindChildren<T>(d))
                        yield return below;
                }
            }
        }
    }
}
