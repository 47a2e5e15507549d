/*
 * Computes and inspects per-file, per-head backscatter correction maps for the chosen survey
 * database. s_onFixBackscatter asks for the filter mode, stores it in
 * BackscatterFilterFactory.ifilter and queues a command running fixbackscatter. fixbackscatter
 * fills one TvgMap per file and head from the database points, writes each back as a string, then
 * rebuilds the maps. s_onBsMap instead takes the filters from BackscatterFilterFactory, adds each
 * as an in-memory point cloud and logs its global average.
 */
using System.Collections.Generic;
using System.Linq;
using Alvetro;
using System.Windows.Forms;
using CaltaTec;
using SelroNor;
using Alvetro.Utils;
using Alvetro.Common.MGeometry;
using Alvetro.Common.BasicStructure;
using Alvetro.MGeodesy;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Points.Helpers;
using Alvetro.Common.DTM.Maps.Indexers;
using SelroNor;
using Alvetro.Utils;
using Alvetro.Common.MGeometry;
using NaviModel.Pointcloud;
using NaviModel.Pointcloud.Memory;
using System.Drawing.Imaging;


namespace NaviModel
{
	public class CorrectedBackscatter
	{
		private class BSSettings : AutoForm.Host
		{
			public int filter;
			public void ExposeGui(SelroNor.AutoControl.Handler v)
			{
				// filter becomes 0 for Per Head and 1 for Per Block.
				v.Radio("Filter", ref filter, new string[]{"Per Head","Per Block" });
			}
		}

		public static void s_onFixBackscatter()
		{

			NaviModelBaseDB db = GlobalSingleton.DataModel.getDbSurvey("Fix backscatter")?.tree?.db; if (db == null) return;
			var q = AutoForm.getFromUser<BSSettings>("Equalized backscatter");
			if (q == null)
				return;

			// The choice goes into a shared static field rather than being passed to the queued
			// command.
			BackscatterFilterFactory.ifilter = q.filter;
			GlobalSingleton.CmdManager.Add("Fix backscatter", (o, cb) =>
			{
				fixbackscatter(db, cb);

			});
		}

		public static void s_onBsMap()
		{
			NaviModelBaseDB db = GlobalSingleton.DataModel.getDbSurvey("Fix backscatter")?.tree?.db; if (db == null) return;

			List<FilterEntry> fent = BackscatterFilterFactory.getFilters(db);

			foreach (FilterEntry f in fent)
			{
				List<EVector3D> g = f.filter.getCellsAsProfile();
				string fn = db.getFileName(f.fileid);
				MemoryPointCloud.addNewPointCloud(g, $"{fn} file={f.fileid} head={f.head}", null, true);
			}

			foreach (FilterEntry f in fent)
			{
				string fnn = db.getFileName(f.fileid);
				GlobalSingleton.LogMessage($"{fnn} fileid={f.fileid} head={f.head} globalavg={f.filter.getGlobalAvg()}");

			}


		}

		private static void   fixbackscatter(NaviModelBaseDB db, progressCallback cb)
		{
			List<FilterEntry> fent = calculateBeamStatistics(db, cb);

			foreach (FilterEntry l in fent)
				db.setBackscatterTvgMap(l.fileid, l.head, l.filter.asString());

			db.getFileID("BackscatterEqualized.map", true);
			db.createMapsFromPoints(cb, null);

		}

		/// <summary>
		/// Editing is turned off, and positiveup false inverts the Y axis.
		/// </summary>
		private static void           opengraph(string xname, string yname, List<EVector2D> xy, bool positiveup)
		{
			GraphPainter.GraphLine gl = new GraphPainter.GraphLine(xy, AlvetroWebColors.getNextProfileColor(), null);

			NMGraphWindow cnt = GlobalSingleton.DataModel.AddGraphWindow(yname + " vs " + xname);
			cnt.allowEdit = false;
			cnt.painter.XLabel = xname;
			cnt.painter.YLabel = yname;
			cnt.painter.addLine(gl);
			cnt.painter.invertedY = !positiveup;
		}

		private static List<FilterEntry> calculateBeamStatistics(NaviModelBaseDB db, progressCallback cb)
		{
			List<FilterEntry> r = new List<FilterEntry>();
			int maxfileid = db.getMaxFileID();

			// File ids run from 0 to getMaxFileID inclusive; each file gets its own entry list, so
			// no file and head pair appears twice.
			for (int fileid = 0; fileid <= maxfileid; fileid++)
			{
				List<FilterEntry> r2 = calculateFiltersForFile(fileid, db, cb);
				r.AddRange(r2);
			}
			return r;
		}

		private static List<FilterEntry> calculateFiltersForFile(int fileid, NaviModelBaseDB db, progressCallback cb)
		{

			List<FilterEntry> r = new List<FilterEntry>();

			foreach (List<DatabaseRecord> v in db.pointDB.iteratePoints(new[] { fileid }, cb))
			{
				foreach (DatabaseRecord dr in v)
				{
					// Null and rejected records add nothing to the statistics.
					if (dr == null || dr.IsRejected)
						continue;
					rawPointInfo rpi = db.getRawPointInfo(dr);

					float backscatter_dB = dr.backscatter;
					float angle_deg = dr.angle_deg;
					float range_m = dr.range_sec;
					// The head comes from the raw point info, and together with the file id it
					// picks the TvgMap that receives angle, range and backscatter.
					int head = (int)rpi.headIndex;

					FilterEntry ent = getFilter(fileid, head, r);
					ent.filter.add(angle_deg, range_m, backscatter_dB);
				}
			}

			return r;
		}

		private static FilterEntry getFilter(int fileid, int head, List<FilterEntry> v)
		{
			// Linear search; a new empty TvgMap is appended on first sight, so entries keep the
			// order heads first appear: heads 0, 1, 0 give two entries, 0 then 1.
			for (int i = 0; i < v.Count; i++)
				if (v[i].fileid == fileid && v[i].head == head)
					return v[i];

			v.Add(new FilterEntry(fileid, head, new TvgMap()));
			return v.Last();
		}






	}
}
