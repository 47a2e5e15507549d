/*
 * Prepares a release candidate under the parent of the install folder: stamps the third line of
 * ReleaseNotes.txt with the current time, then increments the ReleaseCandidate constant in
 * AssemblyInfo.cs. Each edit rewrites its whole file.
 */
using Alvetro.Utils;
using System;
using System.IO;
using System.Windows.Forms;

namespace NaviModel {
	class PrepareRC {
		public static void s_onPrepareRC(ENMSelectable.logWindowParams parameters) {
			string projectFolder = Path.GetDirectoryName(EUtil.GetInstallFolder());

			// Runs first, so an exception here leaves the version unchanged.
			fixReleaseNotes(projectFolder);
			fixReleaseCandidateVersion(projectFolder);
		}
		private static void fixReleaseCandidateVersion(string renrinix) {
			string AssemblyInfofile = renrinix + "\\NaviModel\\Properties\\AssemblyInfo.cs";
			var lines = File.ReadAllLines(AssemblyInfofile);

			for(int n = 0; n < lines.Length; n++) {
				string line = lines[n];
				if(line.StartsWith("\tpublic const string ReleaseCandidate =")) {
					var splitted = line.Split('=');
					// Strips spaces, quotes and semicolons, so ` "7";` parses to 7 and is written
					// back as `= "8";`; a non-numeric value throws.
					int releaseCandidate = int.Parse(splitted[1].Replace(" ", "").Replace("\"", "").Replace(";", ""));
					releaseCandidate++;
					string neueZeile = splitted[0] + "= \"" + releaseCandidate.ToString() + "\";";
					lines[n] = neueZeile;                   
					File.WriteAllLines(AssemblyInfofile, lines);
					break;
				}
			}
		}
		private static void fixReleaseNotes(string renrinix) {
			string releasenotes = renrinix + "\\ReleaseNotes.txt";
			var lines2 = File.ReadAllLines(releasenotes);
			// Needs at least three lines; only the second space-separated token is kept after the
			// new timestamp.
			if(lines2[2].StartsWith("20")) {
				var splitted = lines2[2].Split(' ');
				string date_home = DateTime.Now.ToStringVV() + " " + splitted[1];
				lines2[2] = date_home;
				File.WriteAllLines(releasenotes, lines2);
			}
			
		}
	}


}
