// Stand-in for MahApps.Metro's in-window dialogs (CustomDialog, DialogManager; WPF library, not served).
// A dialog is shown in a small owned window; the show task ends when the dialog is hidden or closed.
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls.Dialogs
{
    public class MetroDialogSettings
    {
    }

    public class BaseMetroDialog : ContentControl
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            nameof(Title), typeof(string), typeof(BaseMetroDialog), new PropertyMetadata(null));

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }
    }

    public class CustomDialog : BaseMetroDialog
    {
    }

    public static class DialogManager
    {
        public static Task ShowMetroDialogAsync(this MetroWindow window, BaseMetroDialog dialog, MetroDialogSettings settings = null)
        {
            var closed = new TaskCompletionSource<bool>();
            var host = new Window
            {
                Owner = window,
                Title = dialog.Title,
                Content = dialog,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };
            host.Closed += (s, e) =>
            {
                host.Content = null;
                closed.TrySetResult(true);
            };
            host.Show();
            // MahApps completes this task once the dialog is shown inside the window. Here it
            // completes only when the host window closes, so awaiting it waits until the dialog is
            // gone.
            return closed.Task;
        }

        public static Task HideMetroDialogAsync(this MetroWindow window, BaseMetroDialog dialog, MetroDialogSettings settings = null)
        {
            if (dialog != null)
                Window.GetWindow(dialog)?.Close();
            return Task.CompletedTask;
        }
    }
}
