/*
 * Shows an import settings form titled Import, with target choices for multibeam and laser data
 * and a cell size; the settings host keeps its values in private fields edited through refs.
 */
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps;
using static NaviModel.DataModel;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using System;
using Alvetro.Common.DTM.Maps.Helpers;
using System.Collections.Concurrent;
using SelroNor;
using System.Collections.Concurrent;
using static SelroNor.AutoControl;
using Alvetro.Common.MGeometry;
using System.Windows.Forms;
using static SelroNor.AutoForm;
using System.Windows.Forms;
using SelroNor;
using System.Drawing;
using System.Windows.Forms;
using SelroNor;
using Alvetro.Common.BasicStructure;
using NaviModel.ActionItems;

namespace NaviModel
{
	public class NewImport
	{
		private class ImportSettingsAF : Host
		{
			bool mbe;
			int mbeindex = 0;
			string[] mbechoices = new[] { "<NO TARGET>", "DTM", "Point cloud (Memory)", "Point cloud (Database)", "TIN" };
			double cellsize_m = 1;
			int laserindex = 0;

			public void ExposeGui(SelroNor.AutoControl.Handler v)
			{
				v.Combo("Multibeam", ref mbeindex, mbechoices);
				// The last argument is true only while index 1, DTM, is chosen.
				v.DoubleWithXYUnit("Cell size", ref cellsize_m, 1.0, null, true, -1, mbeindex == 1);
				v.Separator("AA");
				v.Combo("Laser", ref laserindex, mbechoices);
				v.Separator("bb");
				// This row binds the same mbeindex as the Multibeam combo, and mbe is passed to
				// both its combo and its button.
				v.JekRow("MBE").toggle(ref mbe).combo(ref mbeindex, mbechoices, mbe).button("...", cc, null, 0, mbe);

			}

			private void cc(string obj)
			{
				return;
			}
		}

		public static void   s_onNewImport()
		{
			ImportSettingsAF ia=AutoForm.getFromUser<ImportSettingsAF>("Import");
		}
	}
}
