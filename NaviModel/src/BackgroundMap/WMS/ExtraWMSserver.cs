/*
 * Wraps a WMS server as an extra background source under a background map. The constructor builds
 * and initializes it and registers it as a map child. Serialization restores its settings, and the
 * property grid shows one toggle per layer that saves the active layers and repaints the map.
 */
using SelroNor;

namespace NaviModel.BackgroundMap.WMS
{
	public class ExtraWMSserver: ExtraTMSserver
	{
		public WMSserver WMSserver;

		public ExtraWMSserver() 
		{
		}

		public ExtraWMSserver( Background.NMBackgroundMap map, string settingsFile, string url, int serverNumber) 
		{
			// Only the file name is stored; the directory part is dropped.
			this.settingsFile = System.IO.Path.GetFileName(settingsFile);

			this.url = url;
			this.serverNumber = serverNumber;

			parentName = map.GetName();
			BGserver = new WMSserver(settingsFile);
			WMSserver = BGserver as WMSserver;
			// serverNumber is zero-based for display, so 0 gives "Extra server 1".
			WMSserver.name = "Extra server "+ (serverNumber+1);
			EModel.Name = WMSserver.name;
			WMSserver.urlcode = url;
			WMSserver.Init();

			baseMap = map;
			map.AddChild(this);
		}

		public override string GetTypeName()
		{
			return s_GetTypeName();
		}

		public override void Serialize(Alvetro.Common.ESerializer.ESerializer ser) 
		{
			base.Serialize(ser);

			if(ser.IsLoading()) {
				// On load, Init runs before the settings are read back.
				WMSserver.Init();
			}

			WMSserver.SerializeSettings(ser);

			if(WMSserver.extraSettings != null)
				WMSserver.SerializeExtraSettings(ser);
		}

		public override void GetDynamicGrid(dynamicGridContent dgc) 
		{
			base.GetDynamicGrid( dgc);

			dgc.addCategory("Layers");
			
			for(int i=0;i<WMSserver.layers.Count;i++) {
				var layer=WMSserver.layers[i];
				dgc.currentClientObject=layer;
				// A blank title falls back to the layer name.
				string s=!string.IsNullOrWhiteSpace(layer.title)? layer.title: layer.name;
				var de=dgc.addBool(s,"enabled",layer.description);
				de.onChanged+=() => {
					WMSserver.SaveRecentActiveLayers();
					baseMap.RepaintBGmapFromRoot();
				};
			}
			
			if(WMSserver.extraSettings != null) {
				WMSserver.extraSettings.SetSettings(() => { baseMap.RepaintBGmapFromRoot(); },dgc,WMSserver.name);
			}
		}
	}
}
