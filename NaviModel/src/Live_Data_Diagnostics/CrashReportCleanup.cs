/*
 * Sorts crash report files under a root folder into per-year subfolders, taking the year from the
 * four characters right after the first "] " in each file name. The entry point first moves files
 * lying directly in the root into their year subfolder, then walks each year subfolder and
 * compares every report's folder and last-write year with that folder's year. A year counts only
 * if it has exactly four digits and lies strictly between 2000 and 2030. When a move throws an
 * IOException, the file sizes decide whether the source is dropped as a duplicate or replaces the
 * target.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Alvetro.Utils;

namespace NaviModel.Live_Data_Diagnostics {
	public class CrashReportCleanup {
		/// <summary>
		/// The move pass runs first, so reports moved out of the root are included when the year
		/// folders are walked.
		/// </summary>
		public static void s_onCrashReportCleanup() {
			var rootdir = @"\\crashserver.example\crashreports\reports\old";
			copy_old_reports_into_correct_year_folder(rootdir);
			check_all_reports_location_and_timestamp(rootdir);
		}

		static void check_all_reports_location_and_timestamp(string rootdir) {
			foreach(var year in Directory.GetDirectories(rootdir)) {
				int Y;
				if(isYearFolder(year, out Y)) {
					checkFolder(year, Y, rootdir);
				}
			}
		}
		static void checkFolder(string year, int y, string rootdir) {
			var folderName = Path.GetFileName(year);
			foreach(var f in Directory.GetFiles(year)) {
				checkFile(f, rootdir, y);
			}
		}
		static void checkFile(string fn, string rootdir, int y) {
			string rYear;
			if(!isCrashReport(fn, out rYear)) return;
			var currentDir = Path.GetDirectoryName(fn);
			var targetDir = Path.Combine(rootdir, rYear);
			var matchesDirectory = currentDir==targetDir;
			var fileInfo = new System.IO.FileInfo(fn);
			// Compares the file's last-write year with the year of the folder being walked.
			bool timestampIsInReportsTime = fileInfo.LastWriteTime.Year==y;
		}

		/// <summary>
		/// Only the last path segment is tested, so the folder name itself must be the year.
		/// </summary>
		static bool isYearFolder(string year, out int y) {
			return parseYear(Path.GetFileName(year), out y);
		}


		static void copy_old_reports_into_correct_year_folder(string rootdir) {
			foreach(var f in Directory.GetFiles(rootdir)) {
				var result = moveReport(f, rootdir);
				var report = new StringBuilder();
				report.Append(f);
				while(report.Length < 110) report.Append(" ");
				report.Append(result);
			}
		}

		static bool parseYear(string year, out int y) {
			y = 0;
			// For example "2015" gives true with y=2015, while "1999", "2030" and "215" give
			// false.
			if(year.Length==4 && int.TryParse(year, out y) && 2000 < y && y < 2030) return true;
			return false;
		}

		static string moveReport(string fn, string dir) {
			string year;
			if(!isCrashReport(fn, out year)) {
				return "NOT A CRASH REPORT";
			}
			// This is the full destination file path, root\year\filename, not just the folder.
			var targetDir = Path.Combine(dir, year, Path.GetFileName(fn));
			try {
				// A file already at its destination is not moved onto itself.
				if(fn!=targetDir) System.IO.File.Move(fn, targetDir);
				return "OK";
			}
			catch(System.IO.IOException) {
				// Any IOException, such as an existing destination file, goes to the size
				// comparison.
				return checkAlreadyExists(fn, targetDir);
			}
		}
		static string checkAlreadyExists(string fn, string target) {
			try {
				var source = new FileInfo(fn);
				var tar = new FileInfo(target);
				// Equal lengths are taken as the same report, so the source is deleted; different
				// lengths make the source replace the target.
				if(source.Length==tar.Length) {
					File.Delete(fn);
					return "ALREADY EXISTS";
				}
				else {
					File.Delete(target);
					File.Move(fn, target);
					return "OK";
				}
			}
			catch(Exception) {
			}
			// Reached only when a step in the try block throws.
			return "UNHANDLED";
		}

		static bool isCrashReport(string fn, out string year) {
			year = "";
			var fileName = Path.GetFileName(fn);
			int pos = fileName.IndexOf("] ");
			// For "[abc] 2019-05 x.txt", pos is 5 and the four characters from index 7 are "2019";
			// pos must be above 0, and at least one character must follow the year.
			if(0 < pos && pos+2+4 < fileName.Length) {
				year = fileName.Substring(pos+2, 4);
				int y;
				if(parseYear(year, out y)) return true;
			}
			return false;
		}
	}

}
