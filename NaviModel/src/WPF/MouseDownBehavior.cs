/*
 * Adds an attached property that binds an ICommand to the MouseDown event of any UIElement in
 * XAML. Setting the property hooks one shared static handler and clearing it unhooks that handler.
 * On each press the handler reads the command back from the sender and runs it with a null
 * parameter when CanExecute allows.
 */
namespace NaviModel.WPF
{

    using System.Windows;
    using System.Windows.Input;

    public static class MouseDownBehavior
    {
        public static readonly DependencyProperty MouseDownCommandProperty =
           DependencyProperty.RegisterAttached(
           "MouseDownCommand",
           typeof(ICommand),
           typeof(MouseDownBehavior),
           new PropertyMetadata(null, MouseDownCommandChanged));

        public static ICommand GetMouseDownCommand(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(MouseDownCommandProperty);
        }

        public static void SetMouseDownCommand(DependencyObject obj, ICommand value)
        {
            obj.SetValue(MouseDownCommandProperty, value);
        }

        /// <summary>
        /// Non-UIElement targets are ignored, since they have no MouseDown event.
        /// </summary>
        static void MouseDownCommandChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var element = d as UIElement;

            if (element == null)
            {
                return;
            }

            // Unhooking before hooking means replacing one command with another leaves a single
            // handler attached, not two.
            if (e.OldValue != null)
            {
                element.MouseDown -= Element_MouseDown;
            }

            if (e.NewValue != null)
            {
                element.MouseDown += Element_MouseDown;
            }
        }

        private static void Element_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The command is looked up on each press, so a command rebound later takes effect
            // without rehooking.
            var command = GetMouseDownCommand(sender as FrameworkElement);
            if (command != null && command.CanExecute(null))
            {
                command.Execute(null);
            }
        }
    }
}
