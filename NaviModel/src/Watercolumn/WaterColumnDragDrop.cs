/*
 * Offers drop actions for dragged files. Existing .wcd and .kmwcd files become water-column
 * objects added to the project. In test versions only, .sbd files containing TruePix data become
 * point clouds placed using the track named truepix.
 */
using System.Collections.Generic;
using static NaviModel.Surface;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using NaviModel.Watercolumn.R2Sonic;

namespace NaviModel.Watercolumn
{
	class WaterColumnDragDrop
	{
		public static void _GetDropActions(DropInfo di, DropActions da)
		{

			List<EFileInfo> drop1 = new List<EFileInfo>();
			List<EFileInfo> drop2 = new List<EFileInfo>();
			foreach (EFileInfo f in di.Files)
			{
				if (!f.Exists) continue;


				if (f.FileExtension == ".wcd") drop1.Add(f);

				if (f.FileExtension == ".kmwcd") drop1.Add(f);

				// The TruePix check opens and scans the file, so it comes last and runs only for
				// .sbd files in test versions.
				if (DataModel.IsTestVersion() && f.FileExtension == ".sbd" && TruePix.IsTruePixSbdFile(f.fn)) drop2.Add(f);

			}


			da.Add(drop1, "Load water column data", onDropFiles);
			da.Add(drop2, "Load truepix pc", onDropTruepixPc);

		}




		static void onDropFiles(IEnumerable<EFileInfo> v)
		{
			foreach (EFileInfo f in v)
			{
				NMWaterColumn nm = new NMWaterColumn();
				nm.SetWaterColumnFile(f.fn);


				nm.addToProject();
			}

		}






		static void onDropTruepixPc(IEnumerable<EFileInfo> v)
		{
			ETrack t = GlobalSingleton.DataModel.getTrack("truepix");
			// Without a track named truepix, nothing is loaded.
			if (t == null) return;


			foreach (EFileInfo f in v)
			{
				new PointCloudFromTruePix().load(f.fn, t);
			}

		}



	}



}
