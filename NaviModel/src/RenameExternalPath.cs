/*
 * Lets the user rewrite the server;database part of the external links stored in the database.
 * execute collects the distinct server;database pairs from the links. It shows one input per pair,
 * prefilled with the current NaviEdit folder's connection. Each original pair is then replaced
 * with the user's value in every file's external path, and the number of rewrites is reported.
 * Malformed input brings the dialog back until the user gives valid values or cancels, and blank
 * entries leave their pair unchanged.
 */
using SelroNor;
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.DTM;

namespace NaviModel
{
	internal class RenameExternalPath
	{
		private enum UserInputResult
		{
			OK,
			RETRY,
			CANCEL
		}

		private NaviModelBaseDB db;

		public RenameExternalPath(NaviModelBaseDB db)
		{
			this.db = db;
		}

		public void execute()
		{
			List<string> onlyRenameStrings = null;
			List<string> onlyNewNames = null;
			// Returns 0 when the user cancels, and then nothing is changed.
			int renameStrings = getRenameStrings(getUnique(db.getExternalLinks()), out onlyRenameStrings, out onlyNewNames);
			if (renameStrings == 0)
			{
				return;
			}
			int maxFileID = db.getMaxFileID();
			int num = 0;
			for (int i = 0; i <= maxFileID; i++)
			{
				string externalPath = db.getExternalPath(i);
				if (externalPath == null)
				{
					continue;
				}
				// renameStrings counts every pair shown, while the lists hold only non-blank
				// entries, so j is bounded by the list sizes too.
				for (int j = 0; j < renameStrings; j++)
				{
					if (j < 0 || onlyRenameStrings.Count <= j)
					{
						continue;
					}
					string oldValue = onlyRenameStrings[j];
					if (j >= 0 && onlyNewNames.Count > j)
					{
						string newValue = onlyNewNames[j];
						// A plain substring replace; the path is written back, and counted, only
						// if the text changed.
						string text = externalPath.Replace(oldValue, newValue);
						if (text != externalPath)
						{
							db.setExternalPath(i, text);
							num++;
						}
					}
				}
			}
			EMessageBox.Show(num + " source files changed external path", "Rename external link", "OK", MessageIcon.INFORMATION, null);
		}

		/// <summary>
		/// Returns the number of pairs shown, or 0 on cancel. The out lists hold the non-blank
		/// entries, with the old pair and its new value at the same index.
		/// </summary>
		public static int getRenameStrings(List<string> unique, out List<string> onlyRenameStrings, out List<string> onlyNewNames)
		{
			string suggestedNewName = getSuggestedNewName();
			List<EUtil.InputVar> list = new List<EUtil.InputVar>();
			foreach (string item in unique)
			{
				list.Add(new EUtil.InputVar(item, suggestedNewName));
			}
			UserInputResult userInputResult;
			while (true)
			{
				userInputResult = getRenameStrings(list, out onlyRenameStrings, out onlyNewNames);
				// OK ends the loop, CANCEL returns 0 and RETRY shows the dialog again.
				if (userInputResult != 0)
				{
					if (userInputResult != UserInputResult.CANCEL)
					{
						continue;
					}
					return 0;
				}
				break;
			}
			return list.Count;
		}

		public static List<string> getUnique(List<string> externaldatabases)
		{
			List<string> list = new List<string>();
			foreach (string externaldatabase in externaldatabases)
			{
				NaviEditExternalPath naviEditExternalPath = NaviEditExternalPath.fromString(externaldatabase);
				if (naviEditExternalPath != null)
				{
					// Pairs are keyed as "server;database", the same form the user must type as a
					// new value.
					list.Add(naviEditExternalPath.server + ";" + naviEditExternalPath.database);
				}
			}
			return list.Distinct().ToList();
		}

		public static string getSuggestedNewName()
		{
			// Gives an empty string when no NaviEdit folder exists, so the inputs start blank,
			// which means no change.
			NEFolder child = GlobalSingleton.DataModel.getChild<NaviEditRoot>()?.getChild<NEFolder>();
			string text = "";
			if (child != null)
			{
				text = child.ServerName + ";" + child.DatabaseName;
			}
			return text;
		}

		private static UserInputResult getRenameStrings(List<EUtil.InputVar> vv, out List<string> onlyRenameStrings, out List<string> onlyNewNames)
		{
			string title = "Connections";
			onlyRenameStrings = new List<string>();
			onlyNewNames = new List<string>();
			List<string> stringsFromUser = AutoForm.GetStringsFromUser(null, title, vv, false);
			if (stringsFromUser == null)
			{
				return UserInputResult.CANCEL;
			}
			for (int i = 0; i < stringsFromUser.Count; i++)
			{
				// Storing the answers as defaults keeps what the user typed when the dialog
				// reopens after Retry.
				vv[i].sDefaultValue = stringsFromUser[i];
			}
			for (int j = 0; j < vv.Count; j++)
			{
				string text = stringsFromUser[j].Trim();
				if (text == "")
				{
					continue;
				}
				string[] array = stringsFromUser[j].Split(';');
				// Anything other than exactly one ';' is rejected; Retry (choice 0) reopens the
				// dialog and any other choice cancels.
				if (array.Length != 2)
				{
					if (EMessageBox.Show("Illegal name, must be <server>;<database>", title, "Retry|Cancel", MessageIcon.WARNING, null) == 0)
					{
						return UserInputResult.RETRY;
					}
					return UserInputResult.CANCEL;
				}
				// Example: " srv ; db " becomes "srv;db".
				text = array[0].Trim() + ";" + array[1].Trim();
				// The input's description is used as the text to replace in each path.
				string sDescription = vv[j].sDescription;
				onlyRenameStrings.Add(sDescription);
				onlyNewNames.Add(text);
			}
			return UserInputResult.OK;
		}
	}
}
