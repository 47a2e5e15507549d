/*
 * Builds an HTML status page from a directory of per-script run logs, marking each script as
 * passed or failed in each version column. buildStatusHtml parses every .txt log through
 * loadTestInfo and the 3- or 6-field line parsers. It then renders a table and splices it into a
 * copy of status_template.html written as status.html. The shared versions list is kept sorted by
 * title, and each script's success and failure lists are sorted after loading, because column
 * lookup and cell rendering use binary search. Any exception during the build is swallowed and
 * reported as false.
 */
using Alvetro.Common.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Alvetro.Utils
{
    public class StatusTableBuilder
    {
        /// <summary>
        /// Starts buildStatusHtml on a thread-pool task and returns at once, so the caller never
        /// sees its bool result or any failure.
        /// </summary>
        public static void buildStatusHtmlInTask(string successLogDir)
        {
            Task.Factory.StartNew(() => StatusTableBuilder.buildStatusHtml(successLogDir));
        }

        /// <summary>
        /// Returns true only when the template was read and status.html was written; an exception
        /// from reading logs or files is caught and turned into false.
        /// </summary>
        public static bool buildStatusHtml(string successLogDir)
        {
            try
            {
                return buildStatusHtml_risky(successLogDir);
            }
            catch (Exception)
            {
            }
            return false;
        }

        private static bool buildStatusHtml_risky(string successLogDir)
        {
            String dir = successLogDir;
            SuccessLogData sld = getSuccessLogData(dir);
            List<ScriptRunInfo> scripts = sld.scripts;
            List<TableColumn> versions = sld.versions;
            // Rows are ordered newest last run first.
            scripts = scripts.OrderByDescending(x => x.lastRun).ToList();

            // Only up to ten columns are shown, chosen by most recent latestRun and kept in that
            // descending order; with twelve known columns the two whose latest run is oldest are
            // left out.
            String table = buildTable(versions.OrderByDescending(x => x.latestRun).Take(10).ToList(), scripts);

            StreamReader reader = EFile.readTextFile(dir + "\\status_template.html", false, null);
            if (reader == null)
            {
                return false;
            }
            StreamWriter writer = EFile.writeFile(dir + "\\status.html", TestRobotForm.playingQueue);
            if (writer == null)
            {
                return false;
            }

            // In stage 0 template lines are copied, and a line containing "robot_table" is
            // replaced by the generated table and switches to stage 1. Stage 1 drops lines until
            // one containing "robot_table_end", which is also dropped. For example, "a /
            // robot_table / old / robot_table_end / b" becomes "a / table / b".
            int stage = 0;
            while (true)
            {
                String line = reader.ReadLine();
                if (line == null)
                {
                    break;
                }
                if (stage == 0)
                {
                    if (line.Contains("robot_table"))
                    {
                        writer.WriteLine(table);
                        stage = 1;
                        continue;
                    }
                    writer.WriteLine(line);
                    continue;
                }
                else if (stage == 1)
                {
                    if (line.Contains("robot_table_end"))
                    {
                        stage = 0;
                    }

                }
            }

            reader.Close();
            writer.Close();
            return true;
        }

        private static SuccessLogData getSuccessLogData(String successLogDir)
        {
            // Only files ending in ".txt" are read as logs; other files in the directory are
            // ignored.
            String[] files = Directory.GetFiles(successLogDir);

            List<ScriptRunInfo> v = new List<ScriptRunInfo>();
            List<TableColumn> versions = new List<TableColumn>();
            int i;
            for (i = 0; i < files.Length; i++)
            {
                String fn = files[i];
                if (fn.EndsWith(".txt"))
                {
                    loadTestInfo(fn, v, versions);
                }
            }
            SuccessLogData ret = new SuccessLogData();
            ret.scripts = v;
            ret.versions = versions;
            return ret;
        }

        private static void loadTestInfo(string fn, List<ScriptRunInfo> v, List<TableColumn> versions)
        {
            // The first line of a log must be the test name with exactly one backslash, such as
            // "Suite\Login", which splits into 2 parts; otherwise the file is deleted and
            // contributes nothing.
            ScriptRunInfo ret = null;    // encountered valid row

            foreach (String line in File.ReadAllLines(fn))
            {
                if (ret == null)
                {
                    // get script name
                    String[] splitline = line.Split('\\');
                    if (splitline.Length != 2)
                    {
                        // not valid file. remove
                        EFile.Delete(fn, true);
                        break;
                    }
                    ret = new ScriptRunInfo();
                    ret.testName = line;
                }
                else
                {
                    // Lines that cannot be parsed come back as null and are skipped.
                    RunRecord r = runRecordFromString(line);
                    if (r != null)
                    {
                        // Columns are shared across all log files, so latestRun becomes the newest
                        // date seen for that title in any script.
                        TableColumn tc = getTableColumn(getColumnTitle(r), versions);

                        if (r.date > tc.latestRun)
                        {
                            tc.latestRun = r.date;
                        }

                        // A duration of zero counts as a failure and any other value as a success;
                        // the same title can be added more than once, and to both lists.
                        if (r.duration_ms == 0)
                        {
                            ret.failVersions.Add(tc.title);
                        }
                        else
                        {
                            ret.successVersions.Add(tc.title);
                        }

                        // lastRun takes the date of the last parsable line in the file, which is
                        // not necessarily its latest date.
                        ret.lastRun = r.date;
                    }
                }
            }

            if (ret != null)
            {
                // Scripts with no parsed runs are not added. Sorting is required because
                // hasValidCells and getRowCells look titles up with BinarySearch.
                if (ret.successVersions.Count > 0 || ret.failVersions.Count > 0)
                {
                    ret.successVersions.Sort();
                    ret.failVersions.Sort();
                    v.Add(ret);
                }
            }

        }

        /// <summary>
        /// Without a title, the column is the raw version. With a title and a four-part version
        /// whose last part parses to a number above 9000, that part is appended: title "Nightly"
        /// with "1.2.3.9123" gives "Nightly (9123)". Otherwise the title alone is used.
        /// </summary>
        private static String getColumnTitle(RunRecord record)
        {
            if (record.title == null)
            {
                return record.version;
            }
            String version = record.title;
            String[] tokens = record.version.Split('.');
            if (tokens.Length == 4)
            {
                int day = 0;
                if (int.TryParse(tokens[3], out day))
                {
                    if (day > 9000)
                    {
                        // date version
                        version = version + " (" + tokens[3] + ")";
                    }
                }
            }
            return version;
        }

        private static RunRecord runRecordFromString(string line)
        {
            // Three fields are the older run format and six the newer one; two fields and any
            // other count yield null.
            String[] tokens = line.Split(new char[] { ',' });
            if (tokens.Length == 2)
            {
                // old success/error file
                return null;
            }
            if (tokens.Length == 3)
            {
                return runRecordFrom3Tokens(tokens);
            }
            if (tokens.Length == 6)
            {
                return runRecordFrom6Tokens(tokens);
            }
            return null;
        }

        private static RunRecord runRecordFrom6Tokens(string[] tokens)
        {
            DateTime date = ParsingTool.parseTime(tokens[0], "yyyy-MM-dd HH:mm:ss");
            // The code treats DateTime.MinValue from parseTime as a failed parse and rejects the
            // line.
            if (date == DateTime.MinValue)
            {
                return null;
            }
            double time = 0;
            // The duration is parsed with the invariant culture, so "12.5" must use a dot whatever
            // the machine's locale.
            if (!Double.TryParse(tokens[1], NumberStyles.Float, CultureInfo.InvariantCulture, out time))
            {
                return null;
            }
            String user = tokens[2];
            String program = tokens[3];
            String version = tokens[4];
            String title = tokens[5];

            RunRecord ret = new RunRecord();
            ret.date = date;
            ret.duration_ms = time;
            ret.machine = user;
            ret.program = program;
            ret.version = version;
            ret.title = title;
            return ret;
        }

        private static RunRecord runRecordFrom3Tokens(string[] tokens)
        {
            // Lines whose third field contains "(DEBUG)" are dropped.
            if (tokens[2].Contains("(DEBUG)"))
            {
                // donot sort robot runs in debug list
                return null;
            }
            double time = 0;
            if (!Double.TryParse(tokens[1], NumberStyles.Float, CultureInfo.InvariantCulture, out time))
            {
                return null;
            }
            String[] subTokens = tokens[2].Split(' ');
            if (subTokens.Length < 2)
            {
                return null;
            }
            DateTime date = ParsingTool.parseTime(tokens[0], "yyyy-MM-dd HH:mm:ss");
            if (date == DateTime.MinValue)
            {
                return null;
            }
            RunRecord ret = new RunRecord();
            ret.date = date;
            ret.duration_ms = time;
            ret.machine = subTokens[0];
            ret.version = subTokens[1];
            return ret;
        }

        /// <summary>
        /// BinarySearch is valid only because the list stays sorted by NameComparer. A new column
        /// is appended and the whole list re-sorted, and the returned object is the one stored in
        /// the list, so later latestRun updates land in it.
        /// </summary>
        private static TableColumn getTableColumn(String name, List<TableColumn> versions)
        {
            TableColumn compareHelper = new TableColumn();
            compareHelper.title = name;
            var index = versions.BinarySearch(compareHelper, new TableColumn.NameComparer());
            if (index >= 0)
            {
                // exists
                return versions[index];
            }
            else
            {
                TableColumn newVersion = new TableColumn();
                newVersion.title = name;
                versions.Add(newVersion);
                versions.Sort(new TableColumn.NameComparer());
                return newVersion;
            }
        }

        private static String buildTable(List<TableColumn> columns, List<ScriptRunInfo> v)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<table>");
            sb.AppendLine("<tr>");
            sb.AppendLine("<th>Script</th>");
            sb.AppendLine("<th>Last run</th>");
            for (int i = 0; i < columns.Count; i++)
            {
                // Spaces and underscores in a title become line breaks in the header, so "Nightly
                // (9123)" shows as "Nightly<br>(9123)".
                sb.AppendLine("<th>" + (columns[i].title.Replace(" ", "<br>").Replace("_", "<br>")) + "</th>");
            }
            sb.AppendLine("</tr>");
            for (int i = 0; i < v.Count; i++)
            {
                ScriptRunInfo ts = v[i];
                // A script whose runs all fall in columns left out by the ten-column limit would
                // produce an empty row, so it is skipped.
                if (!hasValidCells(columns, ts))
                {
                    // nonsense row: has no visible cell
                    continue;
                }
                sb.AppendLine("<tr>");
                // Only the part of the test name after its last backslash is displayed.
                var s = ts.testName.Split('\\');

                String cell = s.Last();

                StringBuilder rowCells = getRowCells(columns, ts);

                sb.AppendLine("<td>" + cell + "</td>");
                sb.AppendLine("<td>" + ts.lastRun.ToStringBB() + "</td>");
                sb.Append(rowCells);
                sb.AppendLine("</tr>");
            }
            sb.AppendLine("</table>");
            return sb.ToString();
        }

        private static bool hasValidCells(List<TableColumn> columns, ScriptRunInfo ts)
        {
            for (int i = 0; i < columns.Count; i++)
            {
                TableColumn column = columns[i];
                if (ts.successVersions.BinarySearch(column.title) >= 0)
                {
                    return true;
                }
                if (ts.failVersions.BinarySearch(column.title) >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        private static StringBuilder getRowCells(List<TableColumn> columns, ScriptRunInfo ts)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < columns.Count; i++)
            {
                TableColumn column = columns[i];
                // Success is checked first, so a title present in both lists shows the ok image.
                if (ts.successVersions.BinarySearch(column.title) >= 0)
                {
                    sb.AppendLine("<td><img src=\"status_ok.png\"></td>");
                    continue;
                }
                if (ts.failVersions.BinarySearch(column.title) >= 0)
                {
                    sb.AppendLine("<td><img src=\"status_fail.png\"></td>");
                    continue;
                }
                sb.AppendLine("<td></td>");
            }
            return sb;
        }

        /// <summary>
        /// Holds one log file's results: column titles it passed or failed in, and the date of its
        /// last parsed run.
        /// </summary>
        public class ScriptRunInfo
        {
            public String testName;
            public List<String> successVersions = new List<string>();
            public List<String> failVersions = new List<string>();
            public DateTime lastRun = DateTime.MinValue;
        }

        public class SuccessLogData
        {
            public List<ScriptRunInfo> scripts;
            public List<TableColumn> versions = new List<TableColumn>();
        }

        /// <summary>
        /// Represents one table column: the title is its unique key within the versions list, and
        /// latestRun is the newest run date recorded under it.
        /// </summary>
        public class TableColumn
        {
            public class NameComparer : IComparer<TableColumn>
            {
                public int Compare(TableColumn x, TableColumn y)
                {
                    return x.title.CompareTo(y.title);
                }
            }

            public class TimeComparer : IComparer<TableColumn>
            {
                public int Compare(TableColumn x, TableColumn y)
                {
                    return x.latestRun.CompareTo(y.latestRun);
                }
            }

            public String title;
            public DateTime latestRun = DateTime.MinValue;
        }

        /// <summary>
        /// Holds one parsed log line; duration_ms of zero marks a failed run.
        /// </summary>
        private class RunRecord
        {
            public DateTime date;
            public double duration_ms;
            public String machine;
            public String version;
            public String program;
            public String title;
        }

    }

}
