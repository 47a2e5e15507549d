/*
 * Collects the history of a Subversion trunk by running svn.exe and a code-metrics tool as child
 * processes, and keeps the results in a JSON file. s_onTrends loads the stored svndb, adds the
 * commits logged since the newest stored commit, then updates a working copy to a fixed month and
 * runs the metrics tool over a solution in it. svndb holds commit entries kept in revision order
 * and month summaries kept in year-month order, and only readdb and writedb move it to and from
 * disk. A month summary comes from one svn diff per calendar month, which is written to a text
 * file and then scanned for added and removed source lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Newtonsoft.Json;
using Alvetro.Utils;

namespace NaviModel.Belrolio
{
	/// <summary>
	/// This class will list all commits on the svn.
	/// Data will be collected around this.
	/// </summary>
	class CodeTrends
	{
		public static void s_onTrends()
		{
			// The database is loaded first because updateLogEntries starts its log query from the
			// newest stored commit time.
			var db = readdb();
			updateLogEntries(db);
			updateMetrics(db);
		}

		/// <summary>
		/// Updates the working copy to the first day of the fixed year and month, then runs the
		/// metrics executable on the solution there. The XML goes to a file named by year and
		/// zero-padded month, e.g. metrics.2020-12.xml, and the svn output is printed before and
		/// after the tool's output.
		/// </summary>
		static void updateMetrics(svndb db)
		{
			int year = 2020;
			int month = 12;
			var revver = updateToRevision(year, month);
			Console.WriteLine(revver);

			string projpath = "C:\\source\\trendstrunk\\RenriNix\\NaviModel.sln";
			string outpath = "C:\\temp\\metrics." + year + "-" + month.ToString("00") + ".xml";
			string args = "/solution:" + projpath + " /out:" + outpath;
			var p = new EProcess
			{
				StartInfo =
				{
					FileName = @"C:\Users\builder\.nuget\packages\microsoft.codeanalysis.metrics\3.3.0\Metrics\Metrics.exe",
					Arguments = args,
					UseShellExecute = false,
					RedirectStandardOutput = true,
					CreateNoWindow = true
				}
			};
			p.Start();
			// Standard output is read to its end before WaitForExit so the child cannot stall on a
			// full output pipe.
			string strOutput = p.StandardOutput.ReadToEnd();
			p.WaitForExit();
			Console.WriteLine(strOutput);

			Console.WriteLine(revver);
		}

		/// <summary>
		/// Moves the working copy to the repository state at the start of the given month, using
		/// svn's {date} revision form. For 2020 and 12 the argument becomes update -r {2020-12-01}
		/// followed by the path. Returns svn's standard output.
		/// </summary>
		static string updateToRevision(int year, int month)
		{
			string t = new DateTime(year, month, 1).ToString("yyyy-MM-dd");
			string path = "C:\\source\\trendstrunk";
			string arg = "update -r {TTT} " + path;
			// Only TTT is replaced, so the braces stay in place and mark the value as a date
			// revision for svn.
			arg = arg.Replace("TTT", t);
			var p = new EProcess
			{
				StartInfo =
				{
					FileName = @"svn.exe",
					Arguments = arg,
					UseShellExecute = false,
					RedirectStandardOutput = true,
					RedirectStandardError = true,
					CreateNoWindow = true
				}
			};
			p.Start();
			string strOutput = p.StandardOutput.ReadToEnd();
			string err = p.StandardError.ReadToEnd();
			p.WaitForExit();
			return strOutput;
		}

		/// <summary>
		/// Fetches the commits from the day of the newest stored commit up to today and adds them.
		/// Nothing runs when both dates fall on the same day, and the file is rewritten only if the
		/// log returned at least one entry. Because the range starts on the newest stored day,
		/// commits already stored come back again and are dropped by the duplicate check in
		/// addCommitEntry.
		/// </summary>
		static void updateLogEntries(svndb db)
		{
			string t0 = db.GetTimeOfLatestCommit().ToString("yyyy-MM-dd");
			string t1 = DateTime.Now.ToString("yyyy-MM-dd");
			if (t0 != t1)
			{
				var entries = getCommitEntries(t0, t1);
				foreach (var e in entries)
				{
					db.addCommitEntry(e);
				}
				if (entries.Any())
				{
					writedb(db);
				}
			}
		}

		/// <summary>
		/// Walks from January 2010 up to, but not including, January 2021. It builds a summary for
		/// each month not yet in the db and saves the db after each one, so finished months are
		/// kept if a run stops partway. Month 13 rolls over to January of the next year.
		/// </summary>
		static void updateMonthSummaries(svndb db)
		{
			int year = 2010;
			int month = 1;
			int endyear = 2021;
			int endmonth = 1;
			while (true)
			{
				if (year == endyear && month == endmonth)
				{
					break;
				}
				if (!db.hasMonthSummaryFor(year, month))
				{
					var ms = getMonthSummary(year, month);
					db.add(ms);
					writedb(db);
				}
				month++;
				if (month == 13)
				{
					month = 1;
					year++;
				}
			}
		}

		/// <summary>
		/// Runs a quiet svn log over a date range and parses the revision lines, which look like
		/// "r1234 | name | 2020-12-01 10:15:30 +0100 (...)" and are separated by dashed lines.
		/// </summary>
		static List<commit_entry> getCommitEntries(string t0, string t1)
		{
			List<commit_entry> entries = new List<commit_entry>();
			string cmdline = "log -q -r {TBEG}:{TEND} https://svn.example/svn/NaviSuite/trunk";
			cmdline = cmdline.Replace("TBEG", t0);
			cmdline = cmdline.Replace("TEND", t1);
			var p = new EProcess
			{
				StartInfo =
				{
					FileName = @"svn.exe",
					Arguments = cmdline,
					UseShellExecute = false,
					RedirectStandardOutput = true,
					CreateNoWindow = true
				}
			};
			p.Start();
			string strOutput = p.StandardOutput.ReadToEnd();
			p.WaitForExit();

			foreach (var t in strOutput.Split('\n'))
			{
				if (t.StartsWith("-----------")) continue;
				if (t.StartsWith("r"))
				{
					// The split must give exactly three parts. tz[0] without its leading r is the
					// revision. tz[2] begins with a space, so its first 20 characters cover the
					// date and the time, e.g. " 2020-12-01 10:15:30".
					var tz = t.Split('|');
					int rev;
					if (tz.Length == 3
						&& int.TryParse(tz[0].Substring(1), out rev))
					{
						var time = EUtil.parseTimeForgiving(tz[2].Substring(0, 20));
						// Lines whose time parses to DateTime.MinValue are skipped, as are r-lines
						// that don't split into three parts with a numeric revision.
						if (time != DateTime.MinValue)
						{
							var ci = new commit_entry();
							ci.rev = rev;
							ci.time = time;
							ci.author = tz[1].Trim();
							entries.Add(ci);
						}
					}
				}
			}

			return entries;
		}

		/// <summary>
		/// Counts added and removed lines in a month's unified diff, but only inside files ending
		/// in .cs, .cpp or .h (case-insensitive), while listing every changed path. An Index: line
		/// switches the current file. The header lines (====, ---, +++, @@) are skipped before the
		/// + and - tests, because otherwise --- and +++ would count as removed and added lines.
		/// </summary>
		static MonthSummary getMonthSummary(int year, int month)
		{
			string fn = saveSummaryFile(year, month);
			bool isSourceCode = false;
			List<string> changedFiles = new List<string>();
			int numLinesAdded = 0;
			int numLinesRemoved = 0;
			var sr = new StreamReader(fn);
			while (true)
			{
				var line = sr.ReadLine();
				if (line == null)
					break;
				if (line.StartsWith("Index: "))
				{
					string t = line.Substring(7).Trim();
					string tl = t.ToLower();
					isSourceCode = tl.EndsWith(".cs") || tl.EndsWith(".cpp") || tl.EndsWith(".h");
					changedFiles.Add(t);
				}
				else
				{
					if (!isSourceCode) continue;
					if (line.StartsWith("===================")) continue;
					if (line.StartsWith("--- ")) continue;
					if (line.StartsWith("+++ ")) continue;
					if (line.StartsWith("@@")) continue;
					if (line.StartsWith("+"))
					{
						numLinesAdded++;
						continue;
					}
					if (line.StartsWith("-"))
					{
						numLinesRemoved++;
						continue;
					}
				}
			}
			sr.Close();
			changedFiles.Sort();
			return new MonthSummary
			{
				year = year,
				month = month,
				changedFiles = changedFiles,
				numLinesAdded = numLinesAdded,
				numLinesRemoved = numLinesRemoved,
			};

		}

		/// <summary>
		/// Writes the svn diff from the first day of the month to the first day of the next month
		/// into dif_YYYY-MM.txt and returns that name. AddMonths rolls December into the next year,
		/// e.g. 2020-12 diffs {2020-12-01}:{2021-01-01}.
		/// </summary>
		static string saveSummaryFile(int year, int month)
		{
			string fn = @"c:\temp\dif_" + year + "-" + month.ToString("00") + ".txt";
			string cmdline = "diff -r {TBEG}:{TEND} https://svn.example/svn/NaviSuite/trunk";
			DateTime tbeg = new DateTime(year, month, 1);
			DateTime tend = tbeg.AddMonths(1);
			cmdline = cmdline.Replace("TBEG", tbeg.ToString("yyyy-MM-dd"));
			cmdline = cmdline.Replace("TEND", tend.ToString("yyyy-MM-dd"));
			var p = new EProcess
			{
				StartInfo =
				{
					FileName = @"svn.exe",
					Arguments = cmdline,
					UseShellExecute = false,
					RedirectStandardOutput = true,
					CreateNoWindow = true
				}
			};
			p.Start();
			string strOutput = p.StandardOutput.ReadToEnd();
			p.WaitForExit();
			File.WriteAllText(fn, strOutput);
			return fn;
		}

		/// <summary>
		/// Store persisted as JSON. entries stays sorted by revision, and both the binary search in
		/// hasentry and the use of the last element in GetTimeOfLatestCommit depend on that order.
		/// </summary>
		class svndb
		{
			public List<commit_entry> entries = new List<commit_entry>();
			public List<MonthSummary> monthSummaries = new List<MonthSummary>();
			
			/// <summary>
			/// Returns false for a revision already present. A revision above the last one is
			/// simply appended; any other revision, including the first one added to an empty list,
			/// is added and the list is re-sorted.
			/// </summary>
			internal bool addCommitEntry(commit_entry ci)
			{
				if (hasentry(ci))
					return false;
				if (largerthanlastitem(ci))
				{
					// most common case
					entries.Add(ci);
					return true;
				}
				// happens rarely, create sorted array
				entries.Add(ci);
				entries.Sort();
				return true;
			}

			/// <summary>
			/// Returns a fixed early date when there are no entries, so the first log query reaches
			/// back over the whole history. Otherwise it returns the time of the highest revision.
			/// </summary>
			public DateTime GetTimeOfLatestCommit()
			{
				if (entries.Count == 0)
				{
					return new DateTime(2005, 1, 1);
				}
				return entries.Last().time;
			}

			private bool largerthanlastitem(commit_entry ci)
			{
				if (entries.Count == 0)
					return false;
				return entries.Last().CompareTo(ci) < 0;
			}

			private bool hasentry(commit_entry ci)
			{
				return entries.BinarySearch(ci) >= 0;
			}

			internal bool hasMonthSummaryFor(int year, int month)
			{
				for (int i = 0; i < monthSummaries.Count; i++)
				{
					var tm = monthSummaries[i];
					if (tm.year == year && tm.month == month)
						return true;
				}
				return false;
			}

			/// <summary>
			/// Re-sorts by sortkey after each add, so the list stays in calendar order.
			/// </summary>
			internal void add(MonthSummary ms)
			{
				monthSummaries.Add(ms);
				monthSummaries = monthSummaries.OrderBy(k => k.sortkey).ToList();
			}
		}

		[System.Diagnostics.DebuggerDisplay("time={sortkey} numLinesAdded={numLinesAdded} numLinesRemoved={numLinesRemoved} newlines={newlines}")]
		class MonthSummary : IComparable<MonthSummary>
		{
			public int year;
			public int month;
			public List<string> changedFiles;
			public int numLinesAdded;
			public int numLinesRemoved;
			/// <summary>
			/// E.g. year 2020 and month 12 give 202012. This orders correctly because month stays
			/// below 100.
			/// </summary>
			public int sortkey => year * 100 + month;
			/// <summary>
			/// Net change in lines, negative when more lines were removed than added.
			/// </summary>
			public int newlines => numLinesAdded - numLinesRemoved;
			public int CompareTo(MonthSummary other)
			{
				return sortkey.CompareTo(other.sortkey);
			}
		}

		[System.Diagnostics.DebuggerDisplay("t={time} rev={rev} author={author}")]
		class commit_entry : IComparable<commit_entry>
		{
			public DateTime time;
			public int rev;
			public string author;
			/// <summary>
			/// Order and equality use only the revision number, so two entries with the same rev
			/// count as duplicates whatever their time or author.
			/// </summary>
			public int CompareTo(commit_entry other)
			{
				return rev.CompareTo(other.rev);
			}
		}

		/// <summary>
		/// Falls back to an empty db when the file is missing or deserializes to null.
		/// </summary>
		private static svndb readdb()
		{
			string fn = @"c:\temp\svndb.txt";
			if (File.Exists(fn))
			{
				var db = JsonConvert.DeserializeObject<svndb>(File.ReadAllText(fn));
				if (db != null)
				{
					return db;
				}
			}
			return new svndb();
		}

		/// <summary>
		/// Overwrites the whole file with indented JSON of both lists.
		/// </summary>
		private static void writedb(svndb db)
		{
			string fn = @"c:\temp\svndb.txt";
			File.WriteAllText(fn, JsonConvert.SerializeObject(db, Formatting.Indented));
		}
	}
}
