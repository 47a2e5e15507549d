using System.IO;
using Alvetro.Utils;
using Xunit;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsA4
{
    // Q72: the Help menu's links, in the main window behind the licence check (no browser here: each attempt to open an
    // address or program is logged).
    public class HelpJobs
    {
        /// <summary>The program's log file (none before the program first logs).</summary>
        static string Log() => W.Do(() => ECrashLog.GetLogFile()) is var f && File.Exists(f) ? File.ReadAllText(f) : "";

        static string LogSince(int start) => Log().Substring(start);

        static void Logged(int start, string text) => W.Until(() => LogSince(start).Contains(text) ? text : null);

        [Fact] // Search for Help asks for the words and opens the web search for them (escaped) on the maker's site; a second
               // search opens its own words.
        public void SearchForHelpOpensTheSearchForTheWordsTyped()
        {
            foreach (var (words, query) in new[] { ("pipe & cable", "pipe%20%26%20cable"), ("tide+port", "tide%2Bport") })
            {
                int start = Log().Length;
                W.Menu("SearchforHelp");
                W.Fill("Search for help", ("Enter your search", words));
                Logged(start, "startProcess http://www.google.com/search?q=" + query + "+site:vendor.example");
            }
        }

        [Fact] // Show us a Problem tells of Windows' Problem Steps Recorder: its first button starts psr.exe (not on this machine),
               // its second searches the web for the recorder.
        public void ShowUsAProblemStartsTheRecorderOrSearchesForIt()
        {
            foreach (var (button, started) in new[] { ("Run", "startProcess psr.exe"), ("More Information", "startProcess http://www.google.com/search?q=Problem Steps Recorder") })
            {
                int start = Log().Length;
                W.Answer(button);
                W.Menu("ShowusaProblem");
                Assert.StartsWith("Show us a Problem: The 'Problem Steps Recorder'", W.Message("Show us a Problem"));
                Logged(start, started);
            }
        }
    }
}
