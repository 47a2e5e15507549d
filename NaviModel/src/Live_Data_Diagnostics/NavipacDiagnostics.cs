/*
 * Posts the connection node's event queue length to live data only when more than a second has
 * passed since the last post; a missing node is reported as 0.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Alvetro.Utils;
using Alvetro.Utils.LiveData;

namespace NaviModel.Live_Data_Diagnostics {
	class NavipacDiagnostics {
	    static DateTime lastSystemDiagnosticsUpdate = DateTime.MinValue;

		public static void AddNavipacDiagnosticsToLiveData(EProject project) {
			// The timestamp starts at DateTime.MinValue, so the first call always posts.
			if((DateTime.Now-lastSystemDiagnosticsUpdate).TotalSeconds>1) {

				int queueSize = GlobalSingleton.DataModel.MyNaviSuitConnectionNode?.EventQueueCount ?? 0;
                GlobalSingleton.LiveDataHandler.AddData(project, $"{queueSize}", "NaviPac Event Queue", "Debug Diagnostics");
				
				lastSystemDiagnosticsUpdate = DateTime.Now;
			}
		}
	}
}
