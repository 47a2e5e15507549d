/*
 * Widget contract with a read-only name and Hide, Show and Delete calls.
 */
namespace NaviModel.Photogrammetry.Interface
{
    public interface IWidget
    {
        string WidgetName { get; }
        void Hide();
        void Show();
        void Delete();
    }
}
