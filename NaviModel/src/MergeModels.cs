/*
 * Merges two or more project models into a new model database. The menu handler checks the
 * project, asks for the models and MergeSettings, and queues the merge with the command manager.
 * The merge copies points source by source and beam file by beam file into a fresh database, each
 * under a name unique across the whole merge, then builds the maps from those points. Progress is
 * reported through nested callbacks, and failures come back as a message string that is shown via
 * MF_Invoke.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Alvetro.DBIO;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps.Helpers;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM.Maps.Indexers;
using Alvetro.Common.DTM.DTM.Points.Serialization;
using Alvetro.Common.DTM.Points.Indexation;
using Alvetro.Utils;
using CaltaTec;
using SelroNor;
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;

namespace NaviModel
{
	public class MergeModels
	{
		public static void s_onMergeModels(ENMSelectable.logWindowParams parameters)
		{
			if (GlobalSingleton.DataModel.getSelectables<DBSurvey>().Count<2) {
				EMessageBox.ShowError("You need at least two models in the project to merge.", "Merge models");
				return;
			}
			List<DBSurvey> files = GlobalSingleton.DataModel.getSelectablesFromUser<DBSurvey>("Merge models");
			if (files == null) {
				return;
			}
			MergeSettings ms = AutoForm.getFromUser<MergeSettings>("Merge models");
			if (ms == null) {
				return;
			}
			// Only the database file names are kept, so the merge reopens each source from disk.
			ms.sourceFiles = files.Select(x => x.tree.db.FileName).ToList();

			GlobalSingleton.CmdManager.Add("Merge models", (object o,progressCallback cb)=>mm(ms,cb));
		}
		/// <summary>
		/// The finishing dialogs are run through MF_Invoke rather than directly on the thread that
		/// ran the merge.
		/// </summary>
		public static void mm(MergeSettings ms,progressCallback cb) {
			string error = mergeModels(ms, cb);
			GlobalSingleton.MF_Invoke(() =>
				{
					onMergeFinished(ms, error);
				} );
		}

		private static void onMergeFinished(MergeSettings ms,string error)
		{
			if (error != null) {
				EMessageBox.ShowError("An error occured while merging models\n\n" + error, "Merge Models");
				return;
			}

			// Button indices follow the option string: 0 OK, 1 drop the merged file into the
			// project, 2 open its folder.
			int ans = EMessageBox.Show("What to do with the merged db file?", "Merge Models", "OK|Drop into project|Open containing folder{folder}", MessageIcon.Question);
			if (ans == 0) {
				return;
			}
			if (ans == 1) {
				GlobalSingleton.DataModel.OnDragDrop(ms.fn,false);
			}
			if (ans == 2) {
				EUtil.OpenFolder(ms.fn);
			}
		}

		public static string mergeModels(MergeSettings ms,progressCallback cb)
		{
			try {
				List<string> sourceFiles = ms.sourceFiles;
				string destFile = ms.fn;
				int cellsize = ms.cellSize_cm;
				// An existing target is deleted so the new database starts empty.
				if (File.Exists(destFile)) {
					File.Delete(destFile);
				}

				var tdb = new CaltaTec.NaviModelDB(new BlobPackerFactory(), destFile, cellsize);
				commitMapData cmd = new commitMapData(tdb);

				// Optional surfaces are set up by registering their map file names in the target
				// before any points arrive.
				if(ms.createSurfaceMin)
				{
					tdb.getFileID(MinIndexer.s_MapFileName(), true);
				}
				if (ms.createSurfaceMax) {
					tdb.getFileID(MaxIndexer.s_MapFileName(), true);
				}
				if (ms.createSurfaceMedian) {
					tdb.getFileID(MedianIndexer.s_MapFileName(), true);
				}
				if (ms.createSurfaceStd) {
					tdb.getFileID(StdIndexer.s_MapFileName(), true);
				}

				// Adding points fills progress up to 0.5, and map creation fills the rest.
				SplitProgress pg = new SplitProgress("Merge Models", cb);
				pg.startStage(0.5);
				addFiles(sourceFiles, tdb, cmd, pg.cb);
				pg.startStage(1);
				tdb.createMapsFromPoints(pg.cb, cmd);
				tdb.disposeSQLite();
				return null;
			} catch (Exception e) {
				// Any exception ends the merge and becomes the returned message; null means
				// success.
				return e.Message;
			}
		}

		/// <summary>
		/// File k reports (k + frac) / total, so with 4 files and the second half done that is 1.5
		/// / 4 = 0.375 of this stage. namesused is shared by all files, keeping names unique across
		/// sources.
		/// </summary>
		private static void addFiles(List<string> sourceFiles, NaviModelDB targetdb, commitMapData cmd, progressCallback cb)
		{
			List<string> namesused = new List<string>();
			double cnt = 0;
			double tot = sourceFiles.Count;
			foreach (var x in sourceFiles) {
				addFile(x, targetdb, cmd, namesused, (double frac, string m) => {
					cb((cnt + frac) / tot, null);
				});
				cb(++cnt / tot, null);
			}
		}

		private static void addFile(string sourcefn, CaltaTec.NaviModelDB targetdb, commitMapData cmd, List<string> namesused, progressCallback cb)
		{
			var sourcedb = new CaltaTec.NaviModelDB(new BlobPackerFactory(), sourcefn);
			var ids = sourcedb.getAllBeamDataFileIds();
			double cnt = 0;
			double tot = ids.Count;
			foreach (var id in ids) {
				addid(targetdb, cmd, namesused, sourcedb, id, (double frac, string m) => {
					cb((cnt + frac) / tot, null);
				});
				cb(++cnt / ids.Count, null);
			}
		}

		/// <summary>
		/// Copies one beam file into a newly named file of the target, recording invalidated maps
		/// in cmd for each copied item so the later map build sees them; done() finishes the
		/// indexer.
		/// </summary>
		private static void addid(CaltaTec.NaviModelDB targetdb, commitMapData cmd, List<string> namesused, CaltaTec.NaviModelDB sourcedb, int id, progressCallback cb)
		{
			string uname = getUniqueName(sourcedb.getFileName(id), namesused);
			int nid = targetdb.getFileID(uname, true);
			dbRawPointIndexer indexer = NaviModelBaseDB.createIndexer(targetdb, nid);
			foreach (var pt in sourcedb.pointDB.iteratePoints(new int[] {id}, cb)) {
				indexer.addPoints(pt);
				targetdb.InvalidateMaps(cmd, pt);
			}
			indexer.done();
		}

		private static string getUniqueName(string uu, List<string> namesused)
		{
			int num = 0;
			while (true) {
				string name = num == 0 ? uu : uu + " " + num;
				if (!namesused.Contains(name)) {
					namesused.Add(name);
					return name;
				}
				num++;
			}
		}




		public class MergeSettings : AutoForm.Host
		{
			public List<string> sourceFiles;

			public string folder = @"c:\temp";
			public string filename = "merged.db";
			public double cellsize_m = 0.1;
			public bool createSurfaceAverage = true;
			public bool createSurfaceMin = false;
			public bool createSurfaceMax = false;
			public bool createSurfaceMedian = false;
			public bool createSurfaceStd = false;
			public string fn {
				get
				{
					return EUtil.ensureExtension(Path.Combine(folder, filename), ".db");
				}
			}
			/// <summary>
			/// Rounded to whole centimetres: 0.1 m gives 10.
			/// </summary>
			public int cellSize_cm => (int)Math.Round(cellsize_m * 100);
			public void ExposeGui(AutoControl.Handler v) {
				v.Section("Target model settings");
				v.Folder("Folder", ref folder);
				// Shows a warning while the target file exists; mergeModels deletes that file
				// before writing.
				v.String("Name", ref filename, File.Exists(fn) ? "File " + fn + " already exists" : null, true, null, true);
				v.DoubleWithXYUnit("Cell size", ref cellsize_m);

				v.Section("Surfaces to create");
				v.Check("Average", ref createSurfaceAverage,false,false,true);
				v.Check("Minimum", ref createSurfaceMin, false, true, true);
				v.Check("Maximum", ref createSurfaceMax, false, true, true);
				v.Check("Median", ref createSurfaceMedian, false, true, true);
				v.Check("Std dev", ref createSurfaceStd, false, true, true);
			}



		}
	}
}
