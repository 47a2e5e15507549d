/*
 * Stores four most-recent lists (projects, terrains, folders, files) as "|"-joined strings in the
 * Recent settings store, keyed by each type's friendly name. AddRecent reads the list through
 * GetRecent, moves the new values to the front, trims it and writes it back. For projects it also
 * rebuilds the jump list. LoadItem opens an entry and handles missing paths through a dialog.
 * Update only raises the matching static event so listeners can refresh; it does not change stored
 * data.
 */
using SelroNor;
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NaviModel
{
	public class RecentMenu
	{

        /// <summary>
        /// One static delegate per list type; SendUpdateEvent invokes the matching one only when it
        /// is set.
        /// </summary>
        public static NaviModel.Workspace.Functions.WorkSpaceContainerUpdate OnRecentProjectsUpdate;
        public static NaviModel.Workspace.Functions.WorkSpaceContainerUpdate OnRecentTerrainsUpdate;
        public static NaviModel.Workspace.Functions.WorkSpaceContainerUpdate OnRecentFoldersUpdate;
        public static NaviModel.Workspace.Functions.WorkSpaceContainerUpdate OnRecentFilesUpdate;
        
        public enum RecentMenuTypes
		{
			[Extensions.FriendlyName("Recent Projects")]
			RecentProjects,
			[Extensions.FriendlyName("Recent Terrains")]
			RecentTerrains,
			[Extensions.FriendlyName("Recent Folders")]
			RecentFolders,
			[Extensions.FriendlyName("Recent Files")]
			RecentFiles,
		}

		/// <summary>
		/// The folder name drops the "Recent " prefix, so RecentTerrains gives "&lt;program
		/// data&gt;\Thumbnails\Terrains".
		/// </summary>
		public static string GetThumbnailFolder(RecentMenuTypes recentKey)
		{
			return string.Format(@"{0}\Thumbnails\{1}", EUtil.GetProgramDataFolder(), recentKey.FriendlyName().Replace("Recent ", string.Empty));
		}

		/// <summary>
		/// An entry counts as valid only if it exists as a file or a directory; any exception
		/// counts as invalid.
		/// </summary>
		private static bool validEntry( string fn )
		{
			try
			{
				if (File.Exists(fn))
					return true;
				if (Directory.Exists(fn))
					return true;
			}
			catch (System.Exception)
			{
			}
			return false;
		}

		/// <summary>
		/// Each value is moved to the front, matched without regard to case, so later values end up
		/// ahead of earlier ones. For example, [a,b] with values [b,c] becomes [b,a] and then
		/// [c,b,a]. Paths that don't exist are skipped unless forceSave is set. The stored list
		/// keeps at most 20 entries.
		/// </summary>
		public static void AddRecent(RecentMenuTypes recentKey, IEnumerable<string> vValues, bool forceSave = false)
		{
			List<string> vRecent = RecentMenu.GetRecent(recentKey);

			foreach (string sValue in vValues)
			{
				if(forceSave || validEntry(sValue))
				{
					vRecent.RemoveAll(x => x.Equals(sValue, StringComparison.OrdinalIgnoreCase));
					vRecent.Insert(0, sValue);
				}
			}
			
			List<string> vRecentList = vRecent.Take(20).ToList();
			Recent.setString(recentKey.FriendlyName(), string.Join("|", vRecentList));

			if (recentKey == RecentMenuTypes.RecentProjects)
            {
				JumpListHandler.createList(vRecentList);
            }
		}

		public static void AddRecent(RecentMenuTypes recentKey, string sValue, bool forceSave = false)
		{
			AddRecent(recentKey, new string[] { sValue}, forceSave);
		}

        /// <summary>
        /// Raises the update event only; callers persist changes through AddRecent first.
        /// </summary>
        public static void Update(RecentMenuTypes type)
        {
			SendUpdateEvent(type);
        }

		private static void SendUpdateEvent(RecentMenuTypes type)
        {
			switch (type)
            {
				case RecentMenuTypes.RecentProjects:
					if (OnRecentProjectsUpdate != null)
					{
						OnRecentProjectsUpdate();
					}
					break;
				case RecentMenuTypes.RecentTerrains:
					if (OnRecentTerrainsUpdate != null)
					{
						OnRecentTerrainsUpdate();
					}
					break;
                case RecentMenuTypes.RecentFiles:
                    if (OnRecentFilesUpdate != null)
                    {
                        OnRecentFilesUpdate();
                    }
                    break;
                case RecentMenuTypes.RecentFolders:
					if (OnRecentFoldersUpdate != null)
					{
						OnRecentFoldersUpdate();
					}
					break;
			}
        }

		/// <summary>
		/// Returns an empty list when nothing is stored or reading fails. Project entries are
		/// mapped through EUtil.GetProjectPath and de-duplicated with ordinal, case-sensitive
		/// Distinct after that mapping.
		/// </summary>
		public static List<string> GetRecent(RecentMenuTypes recentKey)
		{
			try
			{
				string recentString = Recent.getString(recentKey.FriendlyName(), null);
				if (recentString != null)
				{
					if (recentKey == RecentMenuTypes.RecentProjects)
					{
						return recentString
							.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries)
							.Select(k => EUtil.GetProjectPath(k))
							.Distinct().ToList();
					}

					return recentString.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries).ToList();
				}
			}
			catch (System.Exception)
			{
			}

			return new List<string>();
		}

		/// <summary>
		/// Rewrites the stored string without the case-insensitive matches; unlike AddRecent, it
		/// neither trims to 20 entries nor touches the jump list.
		/// </summary>
		private static void RemoveEntry(RecentMenuTypes recentKey, string sValue)
		{
			List<string> vRecent = GetRecent(recentKey);
			vRecent.RemoveAll(x => x.Equals(sValue, StringComparison.OrdinalIgnoreCase));
			Recent.setString(recentKey.FriendlyName(), string.Join("|", vRecent));
		}

		private static void LoadItem(string sItem)
		{
		}

		/// <summary>
		/// Folder entries are opened without an existence check. Existing files or folders go to
		/// the data model as a drop. Otherwise the dialog's button index decides: 0 (OK) does
		/// nothing, 1 removes the entry, 2 browses.
		/// </summary>
		public static void LoadItem(string fn, RecentMenuTypes recentProject)
		{
			if (recentProject == RecentMenuTypes.RecentFolders)
			{
				EUtil.OpenFolder(fn);
				return;
			}
			if (File.Exists(fn) || Directory.Exists(fn))
			{
				GlobalSingleton.DataModel.OnDragDrop(fn, true);
				return;
			}
			int id = EMessageBox.Show(fn, "File does not exist", "OK|Remove from list|Browse...");
			if (id == 1)
				RemoveEntry(recentProject, fn);
			if (id == 2)
			{
				try
				{
					// Browsing prefers the nearest existing ancestor of the missing path, then the
					// Documents folder.
					if( tryOpenExistingParentFolder(fn) )
                    {
						return;
					}
					if( tryOpenDocumentsFolder() )
                    {
						return;
					}
					EMessageBox.ShowError(fn, "Couldn't find a folder to browse");
				}
				catch (Exception)
				{
					EMessageBox.ShowError("Couldn't open folder", "Browse for file");
				}
			}
		}

		/// <summary>
		/// Climbs through Parent until a directory exists; past the root Parent is null, which ends
		/// the loop with false.
		/// </summary>
		private static bool tryOpenExistingParentFolder(string fn)
		{
			DirectoryInfo info = new DirectoryInfo(fn);
			while (info != null)
			{
				if (info.Exists)
				{
					EUtil.OpenFolder(info.FullName);
					return true;
				}
				info = info.Parent;
			}
			return false;
		}

		private static bool tryOpenDocumentsFolder()
		{
			var folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			if (folder == null)
			{
				return false;
			}
			EUtil.OpenFolder(folder);
			return true;
		}
	}
}
