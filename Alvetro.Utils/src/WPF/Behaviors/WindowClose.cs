/*
 * Binds a window's closing to an ICommand through an attached property: assigning a command
 * subscribes to Closing, and clearing it unsubscribes. When the window closes, a command that can
 * execute runs with the CancelEventArgs, so it may set Cancel itself, while a command that cannot
 * execute cancels the close.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace Alvetro.Utils.WPF.Behaviors
{
    public class WindowClose
    {
        public static readonly DependencyProperty ClosingProperty = DependencyProperty.RegisterAttached("Closing", typeof(ICommand), typeof(WindowClose), new PropertyMetadata(new PropertyChangedCallback(ClosingChanged)));

        private static void ClosingChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            var window = target as Window;
            if (window != null)
            {
                if (e.NewValue != null)
                {
                    window.Closing += Window_Closing;
                }
                else
                {
                    window.Closing -= Window_Closing;
                }
            }
        }

        private static void Window_Closing(object sender, CancelEventArgs e)
        {
            // Windows with no command attached close normally; CanExecute is called with null
            // rather than with the event args.
            var closeCommand = GetClosing(sender as Window);
            if (closeCommand != null)
            {
                if (closeCommand.CanExecute(null))
                {
                    closeCommand.Execute(e);
                }
                else
                {
                    e.Cancel = true;
                }
            }
        }

        public static ICommand GetClosing(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(ClosingProperty);
        }

        public static void SetClosing(DependencyObject obj, ICommand value)
        {
            obj.SetValue(ClosingProperty, value);
        }
    }
}
