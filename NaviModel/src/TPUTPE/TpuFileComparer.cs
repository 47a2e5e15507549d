/*
 * Compares two folders of TPU text output file by file and reports the largest numeric difference
 * found. s_onCompareTpu asks the user for both folders. compareTpuFolders pairs files with the
 * same name and logs line-count mismatches. compareTpuFileContent updates one shared Worst record
 * as it scans the lines.
 */
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.GeneralObject;
using NaviModel.TPUTPE;
using System;
using System.IO;
using System.Linq;

namespace NaviModel.TPUTPE
{
	class TpuFileComparer
	{
		class CompareSettings : AutoForm.Host
		{
			public string dir1;
			public string dir2;

			public void ExposeGui(AutoControl.Handler v)
			{
				v.Folder("Dir 1", ref dir1);
				v.Folder("Dir 2", ref dir2);
			}
		}

		/// <summary>
		/// Holds the largest difference seen so far, in millionths, with its file and 1-based line;
		/// fn stays null until some line differs by more than zero.
		/// </summary>
		class Worst
		{
			public string fn;
			public int line;
			public int dif_um;
		}

		public static void s_onCompareTpu()
		{
			CompareSettings s = AutoForm.getFromUser<CompareSettings>("Compare TPU folders");
			Worst worst = compareTpuFolders(s.dir1, s.dir2);
			if (worst.fn != null)
				GlobalSingleton.LogError("Worst difference " + worst.dif_um + " um in " + worst.fn + " line " + worst.line + ".");
		}

		private static Worst compareTpuFolders(string dir1, string dir2)
		{
			var files1 = Directory.GetFiles(dir1).Select(k => Path.GetFileName(k)).ToList();
			var files2 = Directory.GetFiles(dir2).Select(k => Path.GetFileName(k)).ToList();

			var missingFromFiles1 = files1.Where(k => !files2.Contains(k)).ToList();
			var missingFromFiles2 = files2.Where(k => !files1.Contains(k)).ToList();
			// Only file names present in both folders are compared.
			var common = files1.Where(k => files2.Contains(k)).ToList();
			Worst worst = new Worst();
			foreach (var fn in common)
			{
				String[] f1 = File.ReadAllLines(dir1 + "\\" + fn);
				String[] f2 = File.ReadAllLines(dir2 + "\\" + fn);
				if (f1.Length != f2.Length)
				{
					GlobalSingleton.LogError(fn + " Line count don't match. " + f1.Length + " and " + f2.Length + " lines.");
				}
				// Files of different length are still compared up to the shorter one.
				compareTpuFileContent(worst, fn, f1, f2);
			}
			return worst;
		}

		private static void compareTpuFileContent(Worst worst, string fn, string[] f1, String[] f2)
		{
			int lineCount = Math.Min(f1.Length, f2.Length);
			for (int lineNo = 0; lineNo < lineCount; lineNo++)
			{
				var line1 = f1[lineNo];
				var line2 = f2[lineNo];
				if (line1 == line2) continue;

				var w1 = line1.Split(' ');
				var w2 = line2.Split(' ');

				// Only lines of exactly three space-separated fields are measured; differing lines
				// of any other shape are ignored.
				if (w1.Length != 3 || w2.Length != 3) continue;

				// Both branches measure the third field, so a line differing only in the second
				// field gives zero; the record is replaced only by a strictly larger value, so
				// earlier lines win ties.
				if (w1[1] != w2[1])
				{
					// inst difference
					var dif = getDifference_um(w1[2], w2[2]);
					if (dif > worst.dif_um)
					{
						worst.dif_um = dif;
						worst.fn = fn;
						worst.line = lineNo + 1;
					}
				}
				if (w1[2] != w2[2])
				{
					// value difference
					var dif = getDifference_um(w1[2], w2[2]);
					if (dif > worst.dif_um)
					{
						worst.dif_um = dif;
						worst.fn = fn;
						worst.line = lineNo + 1;
					}
				}
			}
		}

		public static int getDifference_um(string a, string b)
		{
			double d1 = double.Parse(a, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture);
			double d2 = double.Parse(b, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture);
			// Rounds each value to whole millionths before subtracting; "1.5" and "1.4999" give
			// 1500000 and 1499900, a difference of 100.
			int i1 = (int)Math.Round(d1 * 1000000);
			int i2 = (int)Math.Round(d2 * 1000000);
			return Math.Abs(i1-i2);
		}

		private static bool isInteger(string v)
		{
			// A blank or whitespace-only string counts as an integer, since the loop never runs.
			string vt = v.Trim();
			for (int i = 0; i < vt.Length; i++)
			{
				if (!isDigit(vt[i])) return false;
			}
			return true;
		}

		private static bool isDigit(char c)
		{
			return c >= '0' && c <= '9';
		}
	}
}
