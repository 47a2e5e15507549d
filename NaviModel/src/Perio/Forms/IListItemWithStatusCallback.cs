/*
 * List item that handles primary and secondary WPF mouse-up events.
 */
using System.Windows.Input;

namespace NaviModel.Perio.Forms
{
    public interface IListItemWithStatusCallback
    {
        void OnMouseUp(object sender, MouseButtonEventArgs e);
        void OnSecondaryMouseUp(object sender, MouseButtonEventArgs e);
    }
}
