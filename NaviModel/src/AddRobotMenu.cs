/*
 * Adds a "Test Robot" submenu to a context menu, but only when EUtil reports the machine is on the
 * Alvetro network. The submenu has an entry that creates a new robot script folder in the user's
 * documents. It also has one submenu per version folder in a shared test directory, sorted by the
 * number parsed from names like "NM5.12". Each version submenu can list that folder's .nms scripts
 * and hand the chosen one to the data model as a dropped file.
 */
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NaviModel
{
	internal class AddRobotMenu
	{
		/// <summary>
		/// Starts as a wrapper over the given menu items; execute replaces it with the "Test Robot"
		/// submenu.
		/// </summary>
		private ActionEater w;

		/// <summary>
		/// Starter content written into every newly created script file.
		/// </summary>
		private string defaultscript = "{Prepare\r\nNew\r\nInitLocalTemp\r\nPrepareDirectory\t{LOCALTEMP}\\testdata\r\n}\r\n\r\n{Drop a file\r\nDrop\t\t\t\t\t{SCRIPTFOLDER}\\testdata\\KP 0.072 to KP 0.086.eff\r\nRightClick\t\t\t\t(Project\\Surveys\\dtm) (Calculate Surface|Latest)\r\n}";

		public AddRobotMenu(ENMSelectable sel, System.Windows.Forms.ToolStripItemCollection items)
		{
			w = new ContextWrap(sel, items);
		}

		public void execute()
		{
			if (!EUtil.isOnAlvetroNetwork())
			{
				return;
			}
			w.addSeparator();
			// Reassigning w here makes every later add, including the version menus, go into the
			// submenu.
			w = w.addMenu("Test Robot");
			w.add("Create new script...", onCreateNewRobotScript, true);
			w.addSeparator();
			addVersions();
		}

		private void addVersions()
		{
			string[] directories = Directory.GetDirectories("\\\\corp.example\\data\\DataSets\\Internal_use_only\\RobotTests");
			List<Version> list = new List<Version>();
			string[] versionDirs = directories;
			foreach (string dir in versionDirs)
			{
				// Folders whose names do not parse to a version are left out of the menu.
				Version version = Version.FromDir(dir);
				if (version != null)
				{
					list.Add(version);
				}
			}
			// Ascending numeric order, so "NM4.3" (403) comes before "NM5.12" (512).
			foreach (Version item in from v in list
				orderby v.version
				select v)
			{
				addVersionMenu(item.dir);
			}
		}

		private void addVersionMenu(string versiondir)
		{
			ActionEater actionEater = w.addMenu(Path.GetFileName(versiondir));
			if (!Directory.Exists(versiondir))
			{
				// Placeholder entry with an empty action, shown instead of the script options.
				actionEater.add(versiondir + " does not exist", delegate
				{
				}, false);
				return;
			}
			actionEater.add("List select...", delegate
			{
				FindScript(versiondir);
			}, true);
			actionEater.addSeparator();
			actionEater.add("Browse folder", delegate
			{
				EUtil.OpenFolder(versiondir);
			}, true);
		}

		private void FindScript(string versiondir)
		{
			List<string> names = collectScripts(versiondir);
			// Only bare file names are shown, but the list keeps the order of names, so the
			// returned index maps straight back to a full path.
			int selectedIndex = EUtil.listSelectSingle(names.Select(Path.GetFileNameWithoutExtension).ToList(), "Open Script");
			// A negative index means nothing was chosen.
			if (selectedIndex >= 0)
			{
				string fn = names[selectedIndex];
				drop(fn);
			}
		}

		private void onCreateNewRobotScript()
		{
			string userString = EUtil.GetUserString("Name", "New script");
			// Null means the prompt was cancelled.
			if (userString == null)
			{
				return;
			}
			try
			{
				string scriptDir = Path.Combine(EUtil.GetDocumentsFolder(), "Robot", userString);
				if (Directory.Exists(scriptDir))
				{
					// Result 1 is the second button, "Browse folder...".
					if (EMessageBox.Show("Directory " + scriptDir + " already exists", "New script", "OK|Browse folder...", MessageIcon.Hand) == 1)
					{
						EUtil.OpenFolder(scriptDir);
					}
				}
				else
				{
					Directory.CreateDirectory(scriptDir);
					Directory.CreateDirectory(scriptDir + "/testdata");
					string scriptPath = Path.Combine(scriptDir, EUtil.ensureExtension(userString, ".nms"));
					File.WriteAllText(scriptPath, defaultscript);
					EUtil.OpenFolder(scriptPath);
				}
			}
			catch (Exception ex)
			{
				EMessageBox.ShowError("76343 " + ex.Message, "New Script");
			}
		}

		/// <summary>
		/// Scans only the direct subfolders, so .nms files placed directly in versiondir are not
		/// listed.
		/// </summary>
		private static List<string> collectScripts(string versiondir)
		{
			string[] directories = Directory.GetDirectories(versiondir);
			List<string> list = new List<string>();
			string[] subdirs = directories;
			foreach (string path in subdirs)
			{
				list.AddRange(Directory.GetFiles(path, "*.nms"));
			}
			// Sorting full paths groups scripts by subfolder, then by file name.
			list.Sort();
			return list;
		}

		private void drop(string fn)
		{
			GlobalSingleton.DataModel.OnDragDrop(fn);
		}

		private class Version
		{
			public string dir;

			public int version;

			internal static Version FromDir(string dir)
			{
				string fileName = Path.GetFileName(dir);
				if (fileName.StartsWith("NM"))
				{
					// For "NM5.12" this gives parts "5" and "12", so the version is 5 * 100 + 12 =
					// 512.
					string[] parts = fileName.Substring(2).Split('.');
					if (parts.Length == 2 && int.TryParse(parts[0], out int major) && int.TryParse(parts[1], out int minor))
					{
						return new Version
						{
							dir = dir,
							version = major * 100 + minor
						};
					}
				}
				return null;
			}
		}
	}
}
