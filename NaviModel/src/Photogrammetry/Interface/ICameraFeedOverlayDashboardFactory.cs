/*
 * Factory contract whose parameterless Create returns an ICameraFeedOverlayDashboard.
 */
using NaviModel.Photogrammetry.Overlay;
namespace NaviModel.Photogrammetry.Interface
{
    public interface ICameraFeedOverlayDashboardFactory
    {
        ICameraFeedOverlayDashboard Create();
    }
}
