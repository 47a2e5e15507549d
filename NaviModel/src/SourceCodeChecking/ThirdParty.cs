/*
 * Finds folders under 3rd in the root that no project, source or solution file mentions. Each
 * library folder, except one whose name contains an excluded word, becomes a key such as 3rd\name
 * set to false. A recursive walk of the source tree sets a key to true when any line of a .csproj,
 * .vcxproj, .cs, .cpp, .h, .py or .sln file contains it, and every key still false is logged.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NaviModel.SourceCodeChecking
{
	class ThirdParty
	{
		/// <summary>
		/// A folder whose name contains either word is not treated as a library.
		/// </summary>
		static List<string> excludeFolders = new List<string>()
		{
			"Licenses",
			"vc_redist",
		};

		public static void checkIfThereAre3rdPartyLibrariesNotBeingUsed(IssueRepo errors)
		{
			string thirdPartyFolder = errors.rootdir + "\\3rd";
			if (Directory.Exists(thirdPartyFolder))
			{
				string[] folders = Directory.GetDirectories(thirdPartyFolder);
				Dictionary<string, bool> libraries = new Dictionary<string, bool>();

				#region Populate dictionary with 3rd party libraries names
				foreach (string currentFolder in folders)
				{
					// Keeps only the last path segment, e.g. root\3rd\zlib gives zlib.
					string currentRelativeFolder = currentFolder.Remove(0, currentFolder.LastIndexOf('\\') + 1);
					if (isFolderExcluded(currentRelativeFolder))
						continue;
					currentRelativeFolder = @"3rd\" + currentRelativeFolder;
					libraries.Add(currentRelativeFolder, false);
				} 
				#endregion

				checkDirectoryForUnusedLibraries(errors.rootdir, libraries, errors);

				for (int i = 0; i < libraries.Count; i++)
				{
					string libName = libraries.ElementAt(i).Key;

					// If one library is not being used, we report it.
					if (libraries[libName] == false)
						errors.logProblem(WarningType.Unused3rdPartyLibrary, "", 0, "", libName + " library seems like is not being used at all in our source code which means that is rotting and reserves precious space. Please remove it if is not needed.");
				}
			}
		}

		static bool isFolderExcluded(string dir)
		{
			foreach (string folder in excludeFolders)
			{
				if (dir.Contains(folder))
				{
					return true;
				}
			}
			return false;
		}

		static void checkDirectoryForUnusedLibraries(string dir, Dictionary<string, bool> libraries, IssueRepo errors)
		{
			if (dir == null)
			{
				return;
			}
			foreach (string fn in Directory.GetFiles(dir))
			{
				if (fn.EndsWith(".csproj") || fn.EndsWith(".vcxproj") || fn.EndsWith(".cs") || fn.EndsWith(".cpp") || fn.EndsWith(".h") || fn.EndsWith(".py") || fn.EndsWith(".sln"))
				{
					string[] lines = File.ReadAllLines(fn);

					foreach (string line in lines)
					{
						for (int i = 0; i < libraries.Count; i++)
						{
							string libName = libraries.ElementAt(i).Key;
							// Plain substring matching, so the key counts only when it appears
							// with a backslash, as in 3rd\zlib.
							if (line.Contains(libName))
							{
								libraries[libName] = true;
							}
						}
					}
				}
			}

			foreach (string subdir in Directory.GetDirectories(dir))
			{
				// Skips version-control, IDE and build-output folders and any folder ending in
				// 3rd, so the libraries' own files cannot mark themselves as used.
				if (subdir.EndsWith(".svn") ||
					subdir.EndsWith(".vs") ||
					subdir.EndsWith("bin_Debug") ||
					subdir.EndsWith("bin_Release") ||
					subdir.EndsWith("3rd")) continue;

				checkDirectoryForUnusedLibraries(subdir, libraries, errors);
			}
		}
	}
}
