/*
 * Factory contract with one call per widget kind, space indicator and pilot overlay, each
 * returning an IWidget.
 */
namespace NaviModel.Photogrammetry.Interface
{
    public interface ICameraFeedWidgetFactory
    {
        IWidget CreateSpaceIndicator();
        IWidget CreatePilotOverlay();
    }
}
