/*
 * Lets a view run commands when the mouse enters or leaves a UIElement. Attaching a
 * MouseOverCommand or a MouseLeaveCommand hooks MouseEnter or MouseLeave. The handlers read the
 * command from the element when the event fires and pass it the element's CommandPeram value, so a
 * later change of command or parameter needs no re-hooking.
 */
using System.Windows;
using System.Windows.Input;

namespace PrisaVex.WpfControlLibrary.AttachedProperties
{
    public class MouseEventAttachedBehavior
    {
        public static DependencyProperty MouseOverCommandProperty =
                          DependencyProperty.RegisterAttached("MouseOverCommand",
                                                              typeof(ICommand),
                                                              typeof(MouseEventAttachedBehavior),
                                                              new FrameworkPropertyMetadata(MouseOverChanged));

        public static void SetMouseOverCommand(DependencyObject target, ICommand value)
        {
            target.SetValue(MouseOverCommandProperty, value);
        }
        public static ICommand GetMouseOverCommand(DependencyObject target)
        {
            return (ICommand)target.GetValue(MouseOverCommandProperty);
        }

        /// <summary>
        /// Any DependencyObject can hold the value, but only a UIElement gets the mouse hook.
        /// </summary>
        private static void MouseOverChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            if (target is UIElement element)
            {
                // Hooks only when the value changes from null to a command, and unhooks only when
                // it changes back to null. Swapping one command for another keeps the one existing
                // subscription.
                if (e.NewValue != null && e.OldValue == null)
                {
                    element.MouseEnter += element_MouseOver;
                }
                else if (e.NewValue == null && e.OldValue != null)
                {
                    element.MouseEnter -= element_MouseOver;
                }
            }
        }



        public static DependencyProperty MouseLeaveCommandProperty =
                   DependencyProperty.RegisterAttached("MouseLeaveCommand",
                                                       typeof(ICommand),
                                                       typeof(MouseEventAttachedBehavior), 
                                                       new FrameworkPropertyMetadata(MouseLeaveChanged));

        public static void SetMouseLeaveCommand(DependencyObject target, ICommand value)
        {
            target.SetValue(MouseLeaveCommandProperty, value);
        }
        public static ICommand GetMouseLeaveCommand(DependencyObject target)
        {
            return (ICommand)target.GetValue(MouseLeaveCommandProperty);
        }
        /// <summary>
        /// Follows the same null-transition rule as MouseOverChanged, applied to MouseLeave.
        /// </summary>
        private static void MouseLeaveChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            if (target is UIElement element)
            {
                if (e.NewValue != null && e.OldValue == null)
                {
                    element.MouseLeave += element_MouseLeave;
                }
                else if (e.NewValue == null && e.OldValue != null)
                {
                    element.MouseLeave -= element_MouseLeave;
                }
            }
        }
        /// <summary>
        /// Runs for MouseLeave. The command is read when the event fires, so it is whichever one is
        /// attached at that moment, and Execute receives CommandPeram, which is null if that
        /// property was never set.
        /// </summary>
        private static void element_MouseLeave(object sender, MouseEventArgs e)
        {
            UIElement element = (UIElement)sender;
            var command = (ICommand)element.GetValue(MouseLeaveCommandProperty);
            command.Execute(element.GetValue(CommandPeramProperty));
        }
        /// <summary>
        /// Handles MouseEnter despite its name, and otherwise works like element_MouseLeave with
        /// MouseOverCommand.
        /// </summary>
        private static void element_MouseOver(object sender, MouseEventArgs e)
        {
            UIElement element = (UIElement)sender;
            var command = (ICommand)element.GetValue(MouseOverCommandProperty);
            command.Execute(element.GetValue(CommandPeramProperty));
        }

        /// <summary>
        /// Both commands share this one parameter value, whichever of MouseOverCommand and
        /// MouseLeaveCommand runs.
        /// </summary>
        public static DependencyProperty CommandPeramProperty =
         DependencyProperty.RegisterAttached("CommandPeram",
                                             typeof(object),
                                             typeof(MouseEventAttachedBehavior),
                                             new FrameworkPropertyMetadata(CommandPeramChanged));

        public static void SetCommandPeram(DependencyObject target, object value)
        {
            target.SetValue(CommandPeramProperty, value);
        }
        public static object GetCommandPeram(DependencyObject target)
        {
            return target.GetValue(CommandPeramProperty);
        }

        /// <summary>
        /// Acts only when the value moves between null and non-null, and then writes the same new
        /// value back with SetCurrentValue. A change from one non-null value to another passes
        /// through untouched.
        /// </summary>
        private static void CommandPeramChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            if (target is UIElement element)
            {
                if (e.NewValue != null && e.OldValue == null)
                {
                    element.SetCurrentValue(CommandPeramProperty, e.NewValue);
                }
                else if (e.NewValue == null && e.OldValue != null)
                {
                    element.SetCurrentValue(CommandPeramProperty, e.NewValue);
                }
            }
        }
    }
}
