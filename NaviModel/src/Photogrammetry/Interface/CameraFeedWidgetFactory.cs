/*
 * Builds overlay widgets that all read from the one live data provider given at construction: a
 * text widget for the space reading and the pilot overlay.
 */
using Alvetro.Utils.LiveData;
using static NaviModel.DrawInfo;
using NaviModel.Photogrammetry.Overlay;

namespace NaviModel.Photogrammetry.Interface
{
	internal class CameraFeedWidgetFactory : ICameraFeedWidgetFactory
	{
		private readonly ILiveDataProvider provider;
		private const string SpaceWidgetName = "Space remaining";

		public CameraFeedWidgetFactory(ILiveDataProvider provider)
		{
			this.provider = provider;
		}
		
		#region API

		public IWidget CreateSpaceIndicator()
		{
			// Centred at the top of the overlay, with its widget name taken from the constant.
			var spaceWidget = new TextWidget(provider, "Space remaining gb", WidgetHOptions.Center, WidgetVOptions.Top)
			{
				WidgetName = SpaceWidgetName
			};
			return spaceWidget;
		}

		public IWidget CreatePilotOverlay()
		{
			return new PilotOverlay(provider);
		}
		#endregion
	}
}
