/*
 * Declares opening a named view as a window or as a dialog, passing one argument.
 */
namespace NaviModel.Ixrario.Interfaces
{
    public interface IWindowService
    {
        void ShowWindow(string viewName, object parameter);
        void ShowDialog(string viewName, object parameter);
    }
}
