/*
 * Draws a WPF compass dial in code: a gray circle and a red needle sit inside a 100×100 grid that
 * a Viewbox scales to the control's size. The needle is rotated to follow the Heading dependency
 * property, which binds two-way by default. Every change to Heading, from code or from a binding,
 * reaches the needle only through OnHeadingChanged.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace PrisaVex.WpfControlLibrary.UserControls
{
    /// <summary>
    /// Compass dial whose needle points along Heading, in degrees clockwise from north (up).
    /// </summary>
    public class HeadingControl : UserControl
    {
        public static readonly DependencyProperty HeadingProperty =
            DependencyProperty.Register("Heading", typeof(double), typeof(HeadingControl),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnHeadingChanged));

        /// <summary>
        /// The rotation centre (50,50) is the dial's centre in grid units, and the Viewbox scaling
        /// leaves it there.
        /// </summary>
        private readonly RotateTransform needleRotation = new RotateTransform(0, 50, 50);

        public HeadingControl()
        {
            var needle = new Path
            {
                Data = Geometry.Parse("M 50,8 L 56,50 L 50,58 L 44,50 Z"),
                Fill = Brushes.IndianRed,
                RenderTransform = needleRotation
            };
            var dial = new Grid { Width = 100, Height = 100 };
            dial.Children.Add(new Ellipse { Stroke = Brushes.Gray, StrokeThickness = 2 });
            dial.Children.Add(needle);
            Content = new Viewbox { Child = dial };
        }

        public double Heading
        {
            get => (double)GetValue(HeadingProperty);
            set => SetValue(HeadingProperty, value);
        }

        /// <summary>
        /// Headings are not wrapped, so 450 turns the needle the same as 90. Positive angles turn
        /// clockwise: at 90 the tip moves from (50,8) to (92,50), which is east.
        /// </summary>
        private static void OnHeadingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((HeadingControl)d).needleRotation.Angle = (double)e.NewValue;
        }
    }
}
