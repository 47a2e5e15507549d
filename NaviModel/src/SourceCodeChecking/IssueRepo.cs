/*
 * Collects the issues found by the source-code checks, each with a warning type, a file path
 * relative to the root directory, a line number, a code line and a message.
 */
using System.Collections.Generic;

namespace NaviModel.SourceCodeChecking
{
	public class IssueRepo
	{
		public class Issue
		{
			public WarningType t;
			public string fn;
			public int lineno;
			public string codeline;
			public string message;
		}

		public string rootdir;
		public int numfiles_cs;
		public int numlines_cs;
		public Dictionary<string, List<string>> refversions = new Dictionary<string, List<string>>();
		public List<Issue> errors = new List<Issue>();

		public IssueRepo(string rootdir)
		{
			this.rootdir = rootdir;
		}
		/// <summary>
		/// A null message is dropped, and a null code line is stored as empty. The root directory
		/// is removed from the file name, e.g. rootdir\a\b.cs becomes \a\b.cs, and the code line is
		/// trimmed. Every added issue replaces the checker's shared progress with the new count.
		/// </summary>
		internal void logProblem(WarningType t, string fn, int lineno, string codeline, string message)
		{
			if (message == null) return;
			if (codeline == null)
			{
				codeline = "";
			}
			var tw = new Issue();
			tw.t = t;
			if (fn != null)
			{
				fn = fn.Replace(rootdir, "");
			}
			tw.fn = fn;
			tw.lineno = lineno;
			tw.message = message;
			tw.codeline = codeline.Trim();
			errors.Add(tw);
			SourceCodeChecker.progress = new SccProgress(errors.Count);
		}
	}
}
