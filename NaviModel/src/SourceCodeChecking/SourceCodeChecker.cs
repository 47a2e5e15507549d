/*
 * Runs a series of source checks into an IssueRepo rooted at the source folder. The resulting
 * issues are compared with the list saved in SourceCodeChecker.txt beside the install folder, and
 * that file is then overwritten. Issues not found in the saved list are shown in a message box on
 * the main form, which can open a full table. The last repo is kept in _errors for the count and
 * list views. Each saved issue is written as a hash line followed by four indented lines.
 */
using static NaviModel.DataModel;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace NaviModel.SourceCodeChecking
{



    public class SourceCodeChecker
    {
        /// <summary>
        /// Null until run has completed without an exception; onShowSourceCodeErrorCount reads it.
        /// </summary>
        static IssueRepo _errors;

        public static void run()
        {
            try
            {
                // The root comes from SccUtil, which yields null unless the install folder ends in
                // bin_Debug.
                IssueRepo repo = new IssueRepo(SccUtil.getSourceRootFolder());
                IconProblems.checkIconProblems(repo);
                SimilarCsProj.checkProjFilesAreSimilar(repo);
                IllegalCode.checkIllegalCode(repo);
                InstallScriptChecker.checkNsiProblems(repo);
                OutdatedSolutions.checkForOutdatedSolutions(repo);
                handleReferenceCounts(repo, repo.refversions);
                // This can block, polling until the main form exists.
                showMessageIfNumberOfErrorsHasIncreased(repo);
                // Assigned only after every step succeeded; an exception keeps the previous repo.
                _errors = repo;
                GlobalSingleton.LogMessage("bghvk SourceCodeChecker done. " + repo.errors.Count + " issues in list. " + repo.numfiles_cs + " files (cs), " + repo.numlines_cs + " lines of code (.cs)");
            }
            catch (Exception ex)
            {
                GlobalSingleton.LogMessage("5jk43v Source code issue: " + ex.Message);
            }
            // Runs whether or not the checks threw. progress was built with 0, so this stores 0 as
            // the total.
            progress.saveCount();
        }

        static void handleReferenceCounts(IssueRepo issues, Dictionary<string, List<string>> refversions)
        {
            foreach (KeyValuePair<string, List<string>> item in refversions)
            {
                string name = item.Key;
                int count = item.Value.Count;
            }
        }

        static string getErrorFile()
        {
            // The file sits in the parent of the install folder.
            return System.IO.Path.Combine(Alvetro.Utils.EUtil.GetInstallFolder(), "..", "SourceCodeChecker.txt");
        }

        static void showMessageIfNumberOfErrorsHasIncreased(IssueRepo newrepo)
        {
            string errorfile = getErrorFile();

            // The first run only writes a baseline and shows nothing.
            if (!System.IO.File.Exists(errorfile))
            {
                save(errorfile, newrepo.errors);
                return;
            }

            List<IssueRepo.Issue> oldissues = load(errorfile);
            List<IssueRepo.Issue> newissues = newrepo.errors;

            // These are issues in the new list that are not matched in the saved one; the second
            // call gives the reverse, the saved issues that are now gone.
            List<IssueRepo.Issue> newerrors = removeExisting(oldissues, newissues);
            List<IssueRepo.Issue> resolved = removeExisting(newissues, oldissues);

            save(errorfile, newrepo.errors);

            // The message needs the main form, so this waits in one-second steps until it has been
            // created.
            while (GlobalSingleton.MF == null || !GlobalSingleton.MF.Created)
                System.Threading.Thread.Sleep(1000);

            GlobalSingleton.invoke(() => { onDone(newerrors, resolved); });
        }


        static void save(string errorfile, List<IssueRepo.Issue> errors)
        {
            System.IO.StreamWriter sw = new System.IO.StreamWriter(errorfile);
            for (int i = 0; i < errors.Count; i++)
            {
                IssueRepo.Issue x = errors[i];
                Hash h = default(Hash);
                // The hash covers type, file, code line and message; load reads the line back but
                // does not use it.
                h.add((int)x.t);
                h.add(x.fn);
                h.add(x.codeline);
                h.add(x.message);

                sw.WriteLine(h.val.ToString());
                sw.WriteLine("    " + x.fn);
                sw.WriteLine("    " + x.t.ToString());
                sw.WriteLine("    " + x.message);
                sw.WriteLine("    " + x.codeline.Trim());
            }
            sw.Close();
        }

        /// <summary>
        /// Reads five-line records until the end of the file. Type names that fail to parse leave
        /// the default WarningType. Line numbers are not stored, so loaded issues keep the default
        /// lineno. A record cut short makes Trim throw on a null line, which run's catch logs.
        /// </summary>
        static List<IssueRepo.Issue> load(string fn)
        {
            List<IssueRepo.Issue> v = new List<IssueRepo.Issue>();

            System.IO.StreamReader sr = new System.IO.StreamReader(fn);

            while (true)
            {
                string hash = sr.ReadLine();

                if (hash == null)
                    break;

                string file = sr.ReadLine().Trim();
                string type = sr.ReadLine().Trim();
                string message = sr.ReadLine().Trim();
                string code = sr.ReadLine().Trim();

                WarningType t;
                System.Enum.TryParse<WarningType>(type, out t);

                IssueRepo.Issue issue = new IssueRepo.Issue();
                issue.fn = file;
                issue.t = t;
                issue.message = message;
                issue.codeline = code;
                v.Add(issue);
            }
            sr.Close();
            return v;
        }

        static void onDone(System.Collections.Generic.List<IssueRepo.Issue> newerrors, List<IssueRepo.Issue> resolved)
        {

            if (newerrors.Count > 0)
            {
                // Button index 1 is "Open list"; only the new issues are listed.
                int rv = EMessageBox.Show(formatLogMessage(newerrors), "" + newerrors.Count + " new source code issues", "OK|Open list", MessageIcon.Warning);
                if (rv == 1)
                    onShowSourceCodeErrors(newerrors);
            }

        }

        static string formatLogMessage(List<IssueRepo.Issue> issues)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < issues.Count; i++)
            {
                // At most nine issues are written (indices 0 to 8); for example, 12 issues give
                // nine lines followed by "...".
                if (i > 8)
                {
                    sb.Append("...");
                    break;
                }

                IssueRepo.Issue issue = issues[i];
                if (issue.message != null)
                    sb.Append(issue.message);
                if (issue.fn != null)
                {
                    sb.Append(" ");
                    sb.Append(System.IO.Path.GetFileName(issue.fn));
                    sb.Append(" (");
                    sb.Append(issue.lineno);
                    sb.Append(")");
                }
                sb.AppendLine();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns a copy of newlist with one match removed per old item, so duplicates are
        /// counted. Two identical new issues against one old one leave one behind. Matching uses
        /// only file and code line.
        /// </summary>
        static List<IssueRepo.Issue> removeExisting(List<IssueRepo.Issue> oldlist, List<IssueRepo.Issue> newlist)
        {
            List<IssueRepo.Issue> newly = new List<IssueRepo.Issue>(newlist);
            foreach (IssueRepo.Issue item in oldlist)
            {
                int idx = indexofissue(newly, item);
                if (idx >= 0)
                    newly.RemoveAt(idx);
            }

            return newly;
        }

        static int indexofissue(List<IssueRepo.Issue> v, IssueRepo.Issue issue)
        {
            for (int i = 0; i < v.Count; i++)
            {
                IssueRepo.Issue item = v[i];
                if (item.fn == issue.fn && item.codeline == issue.codeline)
                    return i;
            }
            return -1;
        }

        public static SccProgress progress = new SccProgress(0);

        /// <summary>
        /// Builds one row per WarningType, including zero counts, plus a final total row. Selecting
        /// a row opens the issue table for that type, or all issues for the total. It requires run
        /// to have completed, since it reads _errors.
        /// </summary>
        public static void onShowSourceCodeErrorCount()
        {
            List<IssueRepo.Issue> errors = _errors.errors;

            List<string> header = new List<string>();
            List<List<string>> rows = new List<List<string>>();
            header.Add("Type");
            header.Add("Count");

            Dictionary<WarningType, int> cntMap = errors.GroupBy(x => x.t).ToDictionary(x => x.Key, x => x.Count());

            int nn = 0;
            foreach (WarningType type in (WarningType[])Enum.GetValues(typeof(WarningType)))
            {
                int cnt;
                if (cntMap.TryGetValue(type, out cnt))
                {
                    nn += cnt;
                }
                else
                    cnt = 0;
                List<string> row = new List<string>() { type.ToString(), cnt.ToString() };
                rows.Add(row);
            }
            rows.Add(new List<string>() { "Total count", nn.ToString() });

            EUtil.listSelect(header, rows, "Source code issue count", 0, (int i) =>
            {
                List<string> row = rows[i];
                // The "Total count" row, which is last, is not a WarningType name, so picking it
                // shows every issue.
                if (i == rows.Count - 1)
                {
                    onShowSourceCodeErrors(errors);
                    return true;
                }
                // The row's first cell is the enum name written above, so parsing it back gives
                // the type.
                WarningType wType = (WarningType)Enum.Parse(typeof(WarningType), row[0]);

                onShowSourceCodeErrors(errors.Where(x => x.t == wType).ToList());
                return true;
            });
        }

        /// <summary>
        /// Any exception from showing the issues is reported in an error box instead of
        /// propagating.
        /// </summary>
        public static void s_onCodeIssues(ENMSelectable.logWindowParams param)
        {
            try
            {
                SourceCodeChecker.onShowSourceCodeErrors();
            }
            catch (Exception ex)
            {
                EMessageBox.ShowError(ex.Message, "Code Issues");

            }

        }

        /// <summary>
        /// This overload only shows an "Unauthorized!" error.
        /// </summary>
        public static void onShowSourceCodeErrors()
        {
                       EMessageBox.ShowError("Unauthorized!", "Code Issues");
                       
        }
        /// <summary>
        /// Lists the given issues with type, file, line number, message and code line; the
        /// selection callback always returns false.
        /// </summary>
        public static void onShowSourceCodeErrors(List<IssueRepo.Issue> errors)
        {
            List<string> header = new List<string>();
            List<List<string>> rows = new List<List<string>>();
            header.Add("Type");
            header.Add("File");
            header.Add("Line no");
            header.Add("Message");
            header.Add("Line");

            foreach (IssueRepo.Issue item in errors)
            {
                List<string> row = new List<string>();
                row.Add(item.t.ToString());
                row.Add(item.fn);
                row.Add(item.lineno.ToString());
                row.Add(item.message);
                row.Add(item.codeline);
                rows.Add(row);
            }

            EUtil.listSelect(header, rows, "Source code issues", 0, (int idx) =>
            {
                return false;
            });

        }
    }
}
