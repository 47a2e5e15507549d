/*
 * Runs an external point-editing round trip over a polygon across one or more DTM databases.
 * First, all points inside the polygon from each database are written into one temporary binary
 * file, noting each database's byte range. A copy is kept as the original, and the editor runs
 * while the code waits. If the file's last write time changed, edited and original records are
 * compared range by range. Changed flags are written back to the database in batches, and a
 * database with changes gets a cleaned region and its done callback. Any exception becomes an
 * error Result.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps.Helpers;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using CaltaTec;
using System;
using System.Collections.Generic;
using System.IO;

namespace NaviModel
{
	public class PointEditorCleaning
	{
		public class DtmEntry
		{
			public long start;

			public long end;

			public NaviModelBaseDB db;

			public DtmEntry(NaviModelBaseDB db)
			{
				this.db = db;
			}

			/// <summary>
			/// Called once for each database that received a cleaned region; the base version does
			/// nothing.
			/// </summary>
			public virtual void done(CleanResult cr)
			{
			}
		}

		public class Result
		{
			public string error;
		}

		public class CleanResult
		{
			public DataPolyline line;

			public CleaningStats result;
		}

		public static Result run(List<EVector3D> polygon_cm, List<DtmEntry> dtms, string tempDir, progressCallback cb, Action<string> openPointEditorFunc = null)
		{
			if (openPointEditorFunc == null)
			{
				openPointEditorFunc = openPointEditor;
			}
			if (cb == null)
			{
				// A do-nothing callback, so later progress calls need no null checks.
				cb = delegate
				{
				};
			}
			try
			{
				cb(-1.0, "Collecting points");
				// The name embeds the current time as a file time, so repeated runs get distinct
				// files.
				string editFile = tempDir + "\\navimodel." + DateTime.Now.ToFileTime() + ".pointedit.dbpoints2";
				string originalFile = editFile + ".original";
				writePointEditorFile(polygon_cm, dtms, editFile);
				// The untouched copy is the baseline the edited file is compared against, record
				// by record.
				File.Copy(editFile, originalFile, overwrite: true);
				if (!File.Exists(editFile))
				{
					return new Result
					{
						error = "File not found!"
					};
				}
				DateTime lastWriteTime = File.GetLastWriteTime(editFile);
				cb(0.5, "PointEditing");
				openPointEditorFunc(editFile);
				cb(0.75, "Recreating maps..");
				if (!File.Exists(editFile))
				{
					return new Result
					{
						error = "File not found!"
					};
				}
				// An unchanged write time is taken as "no edits", and all database updates are
				// skipped.
				if (lastWriteTime != File.GetLastWriteTime(editFile))
				{
					BinaryReader binaryReader = EFile.readFile(editFile, false);
					BinaryReader binaryReader2 = EFile.readFile(originalFile, false);
					for (int i = 0; i < dtms.Count; i++)
					{
						long start = dtms[i].start;
						long end = dtms[i].end;
						// A database that wrote no bytes has no records to compare.
						if (start != end)
						{
							CleanResult cleanResult = write_cleaningtool_result_to_db(binaryReader, binaryReader2, dtms[i].db, polygon_cm, start, end, cb);
							if (cleanResult != null)
							{
								dtms[i].done(cleanResult);
							}
						}
					}
					binaryReader?.Close();
					binaryReader2?.Close();
				}
				EFile.Delete(editFile, true);
				EFile.Delete(originalFile, true);
				return new Result();
			}
			catch (Exception ex)
			{
				return new Result
				{
					error = "Failed preparing for editing points. The hard drive may be full \n\nMessage: " + ex.Message
				};
			}
		}

		private static void openPointEditor(string fn_modified)
		{
			EProcess eProcess = new EProcess();
			eProcess.StartInfo.FileName = EUtil.GetInstallFolder() + "\\PointEdit3D\\PointEdit3D.exe";
			eProcess.StartInfo.Arguments = "\"" + fn_modified + "\"";
			eProcess.Start();
			eProcess.WaitForExit();
		}

		private static void writePointEditorFile(List<EVector3D> polygon_cm, List<DtmEntry> dtms, string fn_modified)
		{
			dbpointsWriter dbpointsWriter = dbpointsWriter.createBinaryWriter(fn_modified, true, false);
			for (int i = 0; i < dtms.Count; i++)
			{
				DtmEntry dtmEntry = dtms[i];
				// start_dtm and end_dtm return the byte offsets that bound this database's records
				// in the file; updateModifiedPoints uses them as the range.
				dtmEntry.start = dbpointsWriter.start_dtm(i);
				EPolygon2D polygon = new EPolygon2D(polygon_cm);
				IEnumerator<List<DatabaseRecord>> enumerator = dtmEntry.db.pointDB.iteratePointsInPolygon(polygon, null).GetEnumerator();
				while (enumerator.MoveNext())
				{
					foreach (DatabaseRecord item in enumerator.Current)
					{
						dbpointsWriter.handleRawPoint(item);
					}
				}
				enumerator.Dispose();
				dtmEntry.end = dbpointsWriter.end_dtm(dtmEntry.db);
			}
			dbpointsWriter.Close();
		}

		private static CleanResult write_cleaningtool_result_to_db(BinaryReader br_new, BinaryReader br_old, NaviModelBaseDB db, List<EVector3D> area, long start, long end, progressCallback progress)
		{
			CleaningStats cleaningStats = updateModifiedPoints(db, br_new, br_old, start, end, progress);
			// Without any changed point no region is created and null is returned, so done is not
			// called for this database.
			if (cleaningStats.numgood == 0 && cleaningStats.numbad == 0)
			{
				return null;
			}
			DataPolyline dataPolyline = db.addCleanedRegion("PointEdit", area);
			db.setCleanedRegionInfo(dataPolyline.db_id, createCleanedRegionInfoString(cleaningStats));
			db.report("PointEditCleaning, NumAccepted=" + cleaningStats.numgood + ", NumRejected=" + cleaningStats.numbad);
			return new CleanResult
			{
				line = dataPolyline,
				result = cleaningStats
			};
		}

		private static string createCleanedRegionInfoString(CleaningStats result)
		{
			// Builds name=value=description entries joined by ';', the format
			// NMCleanedRegion.GetDynamicGrid splits for its property grid.
			return "" + "Time=" + DateTime.Now.ToStringBB() + "=Date and time of this cleaning operation;" + "Accepted=" + result.numgood + "=Number of points accepted by this cleaning operation;" + "Rejected=" + result.numbad + "=Number of points rejected by this cleaning operation";
		}

		private static CleaningStats updateModifiedPoints(NaviModelBaseDB db, BinaryReader br_new, BinaryReader br_old, long start, long end, progressCallback progress)
		{
			// Only the original reader is seeked to start; the edited reader is read sequentially
			// from its current position.
			br_old.BaseStream.Position = start;
			long byteCount = end - start;
			int batchSize = 500000;
			List<ModifiedPoint> list = new List<ModifiedPoint>(batchSize);
			CleaningStats cleaningStats = new CleaningStats();
			// Records are 24 bytes: six int32 values, of which blob id, index and flags are used.
			// If the edited file's name ends in .dbpoints2, each record is 28 bytes with a
			// trailing source id. Example: a 2800-byte range then gives 2800 / 28 = 100 records.
			int recordSize = 24;
			int extraFields = 0;
			if (br_new.BaseStream is FileStream && ((FileStream)br_new.BaseStream).Name.EndsWith(".dbpoints2"))
			{
				extraFields = 2;
				recordSize = 28;
			}
			long recordCount = byteCount / recordSize;
			try
			{
				int i = 0;
				while (true)
				{
					if (i >= recordCount)
					{
						break;
					}
					int pointSourceId = 0;
					int blobid = br_new.ReadInt32();
					int indexInBlob = br_new.ReadInt32();
					br_new.ReadInt32();
					br_new.ReadInt32();
					br_new.ReadInt32();
					int newFlags = br_new.ReadInt32();
					br_old.ReadInt32();
					br_old.ReadInt32();
					br_old.ReadInt32();
					br_old.ReadInt32();
					br_old.ReadInt32();
					int oldFlags = br_old.ReadInt32();
					if (extraFields == 2)
					{
						pointSourceId = br_new.ReadInt32();
						br_old.ReadInt32();
					}
					if (newFlags != oldFlags)
					{
						// Any change in flags counts. Bit 0 of the new flags then decides rejected
						// versus accepted.
						bool rejected = (newFlags & 1) != 0;
						if (rejected)
						{
							cleaningStats.numbad++;
						}
						else
						{
							cleaningStats.numgood++;
						}
						ModifiedPoint modifiedPoint = new ModifiedPoint
						{
							blobID = blobid,
							indexInBlob = indexInBlob,
							deleted = rejected,
							sourceID = pointSourceId
						};
						list.Add(modifiedPoint);
						// Flushes every 500000 changes to keep memory bounded.
						if (list.Count == batchSize)
						{
							db.UpdateModifiedPoints(list);
							list.Clear();
						}
						// Progress is reported only for changed records whose index is a multiple
						// of 512.
						if ((i & 0x1FF) == 0)
						{
							progress((double)i / (double)recordCount, "Taking edited points");
						}
					}
					i++;
				}
			}
			catch (EndOfStreamException)
			{
			}
			// Also runs when a short file ended the loop early, so points read so far are still
			// written; the list may be empty here.
			db.UpdateModifiedPoints(list);
			return cleaningStats;
		}
	}
}
