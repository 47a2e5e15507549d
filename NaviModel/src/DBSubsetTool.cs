/*
 * Copies the survey points that lie inside a drawn area into a new survey file. execute asks where
 * to save, creates the new survey (offering another path whenever creation fails), and queues
 * wCreateSubset as a command with the area, the source bounding box and the new survey. The worker
 * walks the tiles that touch the area and writes every point inside the polygon to a temporary
 * .xyz file per source ID. It then closes the files and has doDrop run through BeginInvoke, which
 * attaches the new survey under the source's parent and loads the files.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.DBIO.Filtering;
using Alvetro.Utils;
using CaltaTec;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace NaviModel
{
	internal class DbSubsetTool : AreaTool
	{
		/// <summary>
		/// Writes one line per point inside the polygon: X Y Z, plus R for deleted points or F for
		/// filtered ones, with deleted taking precedence. Invariant culture keeps the decimal
		/// separator a dot.
		/// </summary>
		private class pointWriter
		{
			public string fn;

			private StreamWriter sw;

			private EPolygon2D polygon;

			public void Add(DatabaseRecord p)
			{
				StringBuilder stringBuilder = new StringBuilder(256);
				if (polygon.pointInside(p.E_cm_asInteger, p.N_cm_asInteger))
				{
					stringBuilder.Append(p.X.ToString(CultureInfo.InvariantCulture));
					stringBuilder.Append(' ');
					stringBuilder.Append(p.Y.ToString(CultureInfo.InvariantCulture));
					stringBuilder.Append(' ');
					stringBuilder.Append(p.Z.ToString(CultureInfo.InvariantCulture));
					if (p.deleted)
					{
						stringBuilder.Append(' ');
						stringBuilder.Append('R');
					}
					else if (p.ne_filtered)
					{
						stringBuilder.Append(' ');
						stringBuilder.Append('F');
					}
					sw.WriteLine(stringBuilder.ToString());
				}
			}

			/// <summary>
			/// Open failures are only logged, with a warning shown for paths that are too long, and
			/// sw is then left unassigned.
			/// </summary>
			public pointWriter(EPolygon2D polygon, string fn)
			{
				this.fn = fn;
				this.polygon = polygon;
				ECrashLog.sLogMessage("Creating writer, fn=" + fn);
				try
				{
					sw = new StreamWriter(fn);
				}
				catch (PathTooLongException pathEx)
				{
					ECrashLog.sLogMessage("Path too long exception " + pathEx);
					string message = "Could not create model file at " + fn;
					GlobalSingleton.MF_Invoke(delegate
					{
						EMessageBox.ShowWarning(message, "Path Too Long");
					});
				}
				catch (IOException ioEx)
				{
					ECrashLog.sLogMessage("IOException " + ioEx);
				}
				catch (Exception otherEx)
				{
					ECrashLog.sLogMessage("Exception " + otherEx);
				}
				ECrashLog.sLogMessage("done");
			}

			public void close()
			{
				sw.Close();
			}
		}

		private DBSurvey sur;

		public DbSubsetTool(DBSurvey sur)
		{
			this.sur = sur;
		}

		protected override void execute(List<EVector3D> area_cm)
		{
			CloseTool();
			string filename = null;
			// Button indices: 0 places the file next to the source, 1 browses, 2 cancels.
			int choice = EMessageBox.Show("Where to place the subset model?", "Create Subset", "Next to the source|Browse...|Cancel", MessageIcon.Question, null);
			if (choice == 2)
			{
				return;
			}
			if (choice == 0)
			{
				filename = getNextToFilename();
			}
			if (choice == 1)
			{
				filename = getFilenameFromUser();
			}
			if (filename == null)
			{
				return;
			}
			if ((object)sur == null || (object)sur.tree == null || (object)sur.tree.db == null)
			{
				return;
			}
			int cellSize = sur.tree.db.cellSize;
			DBSurvey dBSurvey = default(DBSurvey);
			// Repeats until InitNew returns a survey. Each failure shows the write-access message,
			// or a generic one, and offers either a new path or Cancel.
			while (true)
			{
				dBSurvey = DBSurveyFactory.InitNew(filename, cellSize);
				if ((object)dBSurvey != null)
				{
					break;
				}
				string accessError = EUtil.hasWriteAccess(Path.GetDirectoryName(filename));
				choice = EMessageBox.Show(accessError ?? ("Could not create model file at " + filename), "Create Subset", "Browse for new location...|Cancel", MessageIcon.Warning, null);
				if (choice == 1)
				{
					return;
				}
				filename = getFilenameFromUser();
			}
			// The area, box and survey travel together in one array, which wCreateSubset(object,
			// progressCallback) unpacks by position.
			GlobalSingleton.CmdManager.Add("Create subset", wCreateSubset, new object[3]
			{
				area_cm,
				sur.GetBoundingBox(),
				dBSurvey
			});
		}

		private static string getFilenameFromUser()
		{
			return EFile.saveFileDialog("Survey Files (*.db)|*.db|All Files (*.*)|*.*");
		}

		/// <summary>
		/// Returns the first unused &lt;source&gt;.SUBSET.&lt;n&gt;&lt;ext&gt; name, counting n up
		/// from 1; for example, if .SUBSET.1 exists, .SUBSET.2 is returned.
		/// </summary>
		private string getNextToFilename()
		{
			int suffix = 1;
			string result;
			while (true)
			{
				result = sur.tree.db.FileName + ".SUBSET." + suffix + NaviModelDB.DBExtension();
				if (!File.Exists(result))
				{
					break;
				}
				suffix++;
			}
			return result;
		}

		/// <summary>
		/// Drops z from the area to build a plan polygon. It stops quietly if the tree, database,
		/// box or new survey is missing.
		/// </summary>
		private void wCreateSubset(object state, progressCallback progress)
		{
			DBTree tree = sur.tree;
			if ((object)tree == null)
			{
				return;
			}
			NaviModelBaseDB db = tree.db;
			if ((object)db == null)
			{
				return;
			}
			object[] args = state as object[];
			List<EVector3D> areaPoints = args[0] as List<EVector3D>;
			EBoundingBox eBoundingBox = args[1] as EBoundingBox;
			DBSurvey dBSurvey = args[2] as DBSurvey;
			if (eBoundingBox != null && (object)dBSurvey != null)
			{
				List<EVector2D> planPoints = new List<EVector2D>();
				foreach (EVector3D item in areaPoints)
				{
					planPoints.Add(new EVector2D(item.x, item.y));
				}
				EPolygon2D polygon = new EPolygon2D(planPoints);
				wCreateSubset(db, eBoundingBox, dBSurvey, polygon, progress);
			}
		}

		/// <summary>
		/// Success and failure are both handed to the main thread, where doDrop or the error box
		/// runs.
		/// </summary>
		private void wCreateSubset(NaviModelBaseDB db, EBoundingBox surbb, DBSurvey newsur, EPolygon2D polygon, progressCallback progress)
		{
			try
			{
				List<string> xyzFiles = wCreateSubset(progress, db, surbb, newsur, polygon);
				GlobalSingleton.MF.BeginInvoke(new GlobalSingleton.voidDel(delegate
				{
					doDrop(xyzFiles, newsur, polygon);
				}));
			}
			catch (Exception ex)
			{
				GlobalSingleton.MF_BeginInvoke(delegate
				{
					showError(ex.Message);
				});
			}
		}

		private void showError(string message)
		{
			EMessageBox.ShowError("An unexpected error occured. " + message, "Create Subset");
		}

		/// <summary>
		/// Closes each writer and returns the file paths in dictionary order.
		/// </summary>
		private static List<string> wCreateSubset(progressCallback progress, NaviModelBaseDB db, EBoundingBox surbb, DBSurvey newsur, EPolygon2D polygon)
		{
			Dictionary<int, pointWriter> dictionary = wWriteTempFiles(progress, db, surbb, polygon);
			List<string> list = new List<string>();
			foreach (KeyValuePair<int, pointWriter> item in dictionary)
			{
				pointWriter value = item.Value;
				value.close();
				list.Add(value.fn);
			}
			return list;
		}

		/// <summary>
		/// Clips the polygon's box to the survey's box, converts both corners to tile indices, and
		/// visits the tiles row by row, skipping any tile the polygon does not touch. Progress is
		/// the number of tiles done over the total, so the fourth of 12 tiles reports 0.25.
		/// </summary>
		private static Dictionary<int, pointWriter> wWriteTempFiles(progressCallback progress, NaviModelBaseDB db, EBoundingBox surbb, EPolygon2D polygon)
		{
			Dictionary<int, pointWriter> dictionary = new Dictionary<int, pointWriter>();
			EBoundingBox boundingBox = polygon.getBoundingBox();
			if (boundingBox == null)
			{
				return null;
			}
			EBoundingBox eBoundingBox = new EBoundingBox();
			eBoundingBox.xmin = Math.Max(boundingBox.xmin, surbb.xmin);
			eBoundingBox.ymin = Math.Max(boundingBox.ymin, surbb.ymin);
			eBoundingBox.xmax = Math.Min(boundingBox.xmax, surbb.xmax);
			eBoundingBox.ymax = Math.Min(boundingBox.ymax, surbb.ymax);
			db.en2tile((int)eBoundingBox.xmin, (int)eBoundingBox.ymin, 32, out var minTileX, out var minTileY);
			db.en2tile((int)eBoundingBox.xmax, (int)eBoundingBox.ymax, 32, out var maxTileX, out var maxTileY);
			int tileCountX = maxTileX - minTileX + 1;
			int tileCountY = maxTileY - minTileY + 1;
			int tileIndex = 0;
			string path = DataModel.getTempFolder() + "\\NAVIMODEL.SUBSET.XYZ." + DateTime.Now.ToStringDD();
			EFile.CreateDirectory(path);
			for (int i = minTileY; i <= maxTileY; i++)
			{
				for (int j = minTileX; j <= maxTileX; j++)
				{
					progress((double)tileIndex++ / (double)(tileCountX * tileCountY), "Collecting points");
					db.tile2en(j, i, 32, out long e_cm, out long n_cm);
					int tileSize_cm = (int)db.mapSize_cm(32);
					int tileXmax_cm = (int)(e_cm + tileSize_cm);
					int tileYmax_cm = (int)(n_cm + tileSize_cm);
					if (!polygon.touchesBox(e_cm, n_cm, tileXmax_cm, tileYmax_cm))
					{
						continue;
					}
					// Tiles only narrow the search, since pointWriter.Add still tests each point
					// against the polygon. There is one writer and one file per source ID, named
					// after that source's file.
					foreach (DatabaseRecord item in db.iteratePointsInTile(j, i))
					{
						if (!dictionary.TryGetValue(item.sourceID, out var value))
						{
							string fileName = db.getFileName(item.sourceID);
							value = new pointWriter(polygon, path + "\\" + fileName + ".xyz");
							dictionary.Add(item.sourceID, value);
						}
						value.Add(item);
					}
				}
			}
			return dictionary;
		}

		/// <summary>
		/// Adds the new survey under the source survey's parent, refreshes the parent, and loads
		/// the xyz files into it. It stops if the tree, database or parent is missing.
		/// </summary>
		private void doDrop(List<string> xyzFiles, DBSurvey newsur, EPolygon2D poly2D)
		{
			DBTree tree = sur.tree;
			if ((object)tree == null)
			{
				return;
			}
			NaviModelBaseDB db = tree.db;
			if ((object)db == null)
			{
				return;
			}
			for (int i = 1; i < db.getMaxFileID(); i++)
			{
				db.getFileName(i);
			}
			if ((object)sur?.m_Parent == null)
			{
				return;
			}
			ENMSelectable parent = (ENMSelectable)sur.m_Parent;
			parent.AddChild(newsur);
			parent.Refresh(parent);
			newsur?.LoadFiles(new List<string>(xyzFiles), null, null);
		}
	}
}
