/*
 * Copies per-scan time/head values for each source file from the first of exactly two project
 * surveys to the second, once the user confirms. Files are matched by external path. Each value is
 * split into a time and a two-bit debug flag before it is written to the target.
 */
using Alvetro.Common.DTM;
using CaltaTec;
using System.Collections.Generic;

namespace NaviModel
{
	internal class DBHacks
	{
		public static void s_onCopyTimeHeadMask(ENMSelectable.logWindowParams parameters)
		{
			string text = "Copy NE_TimeHead mask";
			List<DBSurvey> selectables = GlobalSingleton.DataModel.getSelectables<DBSurvey>();
			if (selectables.Count != 2)
			{
				Alvetro.Utils.EMessageBox.ShowError("You need exactly two surveys in your project to run this tool.", text);
				return;
			}
			// Button 1 is Cancel.
			if (Alvetro.Utils.EMessageBox.Show("The NE_TimeHead entries in the Settings table will be copied\n\nfrom\n\n" + selectables[0].GetLabel() + "\n\nto\n\n" + selectables[1].GetLabel(), text, "Go|Cancel") == 1)
			{
				return;
			}
			NaviModelDB naviModelDB = new NaviModelDB(new Alvetro.Common.DTM.DTM.Points.Serialization.BlobPackerFactory(), selectables[0].tree.db.FileName);
			NaviModelDB naviModelDB2 = new NaviModelDB(new Alvetro.Common.DTM.DTM.Points.Serialization.BlobPackerFactory(), selectables[1].tree.db.FileName);
			int maxFileID = naviModelDB.getMaxFileID();
			// File IDs from 0 to maxFileID-1 are checked, and IDs without an external path are
			// skipped.
			for (int i = 0; i < maxFileID; i++)
			{
				int fileID = i;
				string externalPath = naviModelDB.getExternalPath(fileID);
				if (externalPath == null)
				{
					continue;
				}
				int id = getID(naviModelDB2, externalPath);
				if (id == int.MinValue)
				{
					GlobalSingleton.LogError(externalPath + " did not exist in " + selectables[1].GetLabel());
					continue;
				}
				int num = 0;
				// Scan indices are read upward from 0 until the source returns uint.MaxValue.
				while (true)
				{
					uint scanTimeHead = naviModelDB.getScanTimeHead(fileID, num);
					if (scanTimeHead == uint.MaxValue)
					{
						break;
					}
					// Example: 13 gives time 3 and debug 1.
					uint time = scanTimeHead >> 2;
					uint debug = scanTimeHead & 3u;
					naviModelDB2.setScanInfo(id, num, time, debug);
					num++;
				}
			}
		}

		/// <summary>
		/// Linear search for an exact path match; returns int.MinValue if there is none.
		/// </summary>
		private static int getID(NaviModelDB db, string ep)
		{
			int maxFileID = db.getMaxFileID();
			for (int i = 0; i < maxFileID; i++)
			{
				if (db.getExternalPath(i) == ep)
				{
					return i;
				}
			}
			return int.MinValue;
		}
	}
}
