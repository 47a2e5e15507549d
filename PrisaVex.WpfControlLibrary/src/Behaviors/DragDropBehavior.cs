/*
 * Makes UIElements draggable or drop targets through attached flags and sends drops to a bound
 * command. A draggable element starts a move drag on every left-button press, with itself as the
 * data. A drop target accepts moves of elements, text boxes or strings, and on drop calls
 * DropCommand with its target parameter, its source parameter and the drag event. Each flag hooks
 * its handlers when set to true and unhooks them when set to false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace PrisaVex.WpfControlLibrary.Behaviors
{
    public static class DragDropBehavior
    {
        /// <summary>
        /// Both flags default to false, and the property system runs the callbacks only on a real
        /// change, so setting true twice does not hook the handlers twice.
        /// </summary>
        public static readonly DependencyProperty IsDraggableProperty = DependencyProperty.RegisterAttached("IsDraggable", typeof(bool), typeof(DragDropBehavior),  new PropertyMetadata(false, OnIsDraggableChanged));

        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached("IsDropTarget", typeof(bool), typeof(DragDropBehavior), new PropertyMetadata(false, OnIsDropTargetChanged));


        static  void OnIsDraggableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

            if (d is UIElement target)
            {
                if ((bool)e.NewValue)
                {
                    target.PreviewMouseLeftButtonDown += OnMouseLeftButtonDown;
                    target.DragOver += OnDragOver;

                }
                else
                {
                    target.PreviewMouseLeftButtonDown -= OnMouseLeftButtonDown;
                    target.DragOver -= OnDragOver;
                }
            }
        }

        /// <summary>
        /// Sets Move only when the data carries a TextBox or StackPanel format, and None for
        /// anything else. For example, dragging a TextBox through OnMouseLeftButtonDown produces
        /// the TextBox format.
        /// </summary>
        private static void OnDragOver(object sender, DragEventArgs e)
        {
            if (sender is UIElement target)
            {
                var dataObject = e.Data;

                if ( dataObject.GetDataPresent(typeof(TextBox)))
                {
                    e.Effects = DragDropEffects.Move;
                }
             

                else if (dataObject.GetDataPresent(typeof(StackPanel)))
                {
                 
                    e.Effects = DragDropEffects.Move;
                }
                else
                    e.Effects = DragDropEffects.None;
            }
        }
        /// <summary>
        /// OnDrop is hooked to both the tunnelling PreviewDrop and the bubbling Drop, so one drop
        /// reaches it twice unless e.Handled is set in between. The command receives e, so it can
        /// set Handled.
        /// </summary>
        static  void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is UIElement target)
            {
                if ((bool)e.NewValue)
                {
                    target.AllowDrop = true;
                    target.Drop += OnDrop;
                    target.PreviewDrop += OnDrop;
                    target.PreviewDragOver += OnDragOverTargetPreview;
                }
                else
                {
                    target.AllowDrop = false;
                    target.Drop -= OnDrop;
                    target.PreviewDrop -= OnDrop;
                    target.PreviewDragOver -= OnDragOverTargetPreview;
                }
            }
        }

        /// <summary>
        /// Checks formats in order and stops at the first match: UIElement, then TextBox, then
        /// string. It sets Effects without marking e.Handled, so a DragOver handler on the same
        /// element, such as OnDragOver when the element is also draggable, runs later and can
        /// overwrite the result.
        /// </summary>
        private static void OnDragOverTargetPreview(object sender, DragEventArgs e)
        {
            if (sender is UIElement target)
            {
                var dataObject = e.Data;

                if (dataObject.GetDataPresent(typeof(UIElement)))
                {
                    if (dataObject.GetData(typeof(UIElement)) is UIElement source)
                    {
                        e.Effects = DragDropEffects.Move;
                    }
                    else
                        e.Effects = DragDropEffects.None;


                    return;
                }

                if (dataObject.GetDataPresent(typeof(TextBox)))
                {
                    e.Effects = DragDropEffects.Move;
                    // FindAncestor starts at the node it is given, so for the dragged TextBox it
                    // returns that same TextBox, whose AllowDrop is then switched on.
                    var target2 = FindAncestor<TextBox>((DependencyObject) dataObject.GetData(typeof(TextBox)));
                    target2.AllowDrop = true;
                    return;
                }

                if (dataObject.GetDataPresent(typeof(string)))
                {
                    e.Effects = DragDropEffects.Move;
                }
                else
                    e.Effects = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Walks up the visual tree starting from current itself and returns the first node of type
        /// T. It returns null when current is null or the root is passed with no match.
        /// </summary>
        public static T FindAncestor<T>(DependencyObject current) where T : DependencyObject
        {
            do
            {
                if (current is T ancestor)
                {
                    return ancestor;
                }
                if (current == null)
                    return default(T);
                current = VisualTreeHelper.GetParent(current);
            }
            while (current != null);
            return default(T);
        }


        static void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is UIElement target)
            {
                // The element is both the drag source and the data. DoDragDrop blocks until the
                // drag ends, and because this runs on the preview press, every left click begins a
                // drag.
                DragDrop.DoDragDrop(target, target, DragDropEffects.Move);
            }
        }

        static void OnDrop(object sender, DragEventArgs e)
        {
            if (sender is UIElement target)
            {
                var command = GetDropCommand(target);
                // CanExecute sees only e.Data. Execute gets an object array of CommandTargetPeram,
                // CommandSourcePeram and the DragEventArgs, in that order, so the event is at
                // index 2.
                if (command != null && command.CanExecute(e.Data))
                {

                    var targetPeram = target.GetValue(CommandTargetPeramProperty);
                    var sourcePeram = target.GetValue(CommandSourcePeramProperty);

                    object[] paremeter = new object[] {targetPeram,sourcePeram, e};
                    command.Execute(paremeter);
                }
            }
        }

        public static void SetIsDraggable(UIElement element, bool value)
        {
            element.SetValue(IsDraggableProperty, value);
            // Only a call through this method also copies the flag into CommandSourcePeram. An
            // element made draggable this way passes true or false as the source parameter unless
            // CommandSourcePeram is set afterwards.
            SetCommandSourcePeram(element, value);
        }

        public static bool GetIsDraggable(UIElement element)
        {
            return (bool)element.GetValue(IsDraggableProperty);
        }

        public static void SetIsDropTarget(UIElement element, bool value)
        {
            element.SetValue(IsDropTargetProperty, value);
        }

        public static bool GetIsDropTarget(UIElement element)
        {
            return (bool)element.GetValue(IsDropTargetProperty);
        }

        /// <summary>
        /// Has no change callback. OnDrop reads it at drop time, and a null command means the drop
        /// does nothing.
        /// </summary>
        public static readonly DependencyProperty DropCommandProperty =
            DependencyProperty.RegisterAttached("DropCommand", typeof(ICommand), typeof(DragDropBehavior),
                new PropertyMetadata(null));
        public static void SetDropCommand(UIElement element, ICommand value)
        {
            element.SetValue(DropCommandProperty, value);
        }
        public static ICommand GetDropCommand(UIElement element)
        {
            return (ICommand)element.GetValue(DropCommandProperty);
        }

        public static DependencyProperty CommandSourcePeramProperty =
            DependencyProperty.RegisterAttached("CommandSourcePeram", typeof(object), typeof(DragDropBehavior),
                new FrameworkPropertyMetadata(CommandSourcePeramChanged));

        public static void SetCommandSourcePeram(DependencyObject target, object value)
        {
            target.SetValue(CommandSourcePeramProperty, value);
        }
        public static object GetCommandSourcePeram(DependencyObject target)
        {
            return target.GetValue(CommandSourcePeramProperty);
        }

        private static void CommandSourcePeramChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            if (target is UIElement element)
            {
                element.SetCurrentValue(CommandSourcePeramProperty, e.NewValue);
            }
        }


        public static DependencyProperty CommandTargetPeramProperty =
            DependencyProperty.RegisterAttached("CommandTargetPeram", typeof(object), typeof(DragDropBehavior),
                new FrameworkPropertyMetadata(CommandTargetPeramChanged));

        public static void SetCommandTargetPeram(DependencyObject target, object value)
        {
            target.SetValue(CommandTargetPeramProperty, value);
        }
        public static object GetCommandTargetPeram(DependencyObject target)
        {
            return target.GetValue(CommandTargetPeramProperty);
        }
        private static void CommandTargetPeramChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            if (target is UIElement element)
            {
                element.SetCurrentValue(CommandTargetPeramProperty, e.NewValue);
            }
        }

    }
}
