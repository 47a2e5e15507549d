/*
 * Returns a new, unshared overlay dashboard on each Create call.
 */
using NaviModel.Photogrammetry.Overlay;

namespace NaviModel.Photogrammetry.Interface
{
	public class CameraFeedOverlayDashboardFactory : ICameraFeedOverlayDashboardFactory
	{
		#region API

		public ICameraFeedOverlayDashboard Create()
		{
			return new CameraFeedOverlayDashboard();
		}

		#endregion
	}
}
