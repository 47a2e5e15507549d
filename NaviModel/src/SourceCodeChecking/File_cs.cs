/*
 * Scans one C# source file line by line and logs a warning to the IssueRepo for each line that
 * matches a disallowed API, formatting habit or spelling. checkFile_cs first blanks out standalone
 * block comments. For each remaining line it skips whole-line comments and lines ending in
 * ignore_tag, strips any trailing // comment, and runs the rest through the independent text
 * checks below. Every check is a plain substring or regex test on a single line, so a construct
 * split over several lines is mostly not seen. A fresh StackChecker is fed every checked line in
 * order, and the file and line counters on the IssueRepo are incremented as a side effect.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Alvetro.Utils;

namespace NaviModel.SourceCodeChecking {
    class File_cs {
        /// <summary>
        /// Reported line numbers are 1-based positions in the file, and each message quotes the
        /// original line, while every check tests the comment-stripped code.
        /// </summary>
        public static void checkFile_cs(string fn, IssueRepo errors) {
            errors.numfiles_cs++;
            // A new instance is created for each file, so whatever it tracks across lines starts
            // fresh for every file.
            var sc = new StackChecker();
            int lnr = 0;
            foreach (string line in removeLinesInCommentScope(System.IO.File.ReadAllLines(fn))) {
            // Counts non-blank lines before any skipping, so lines ending in ignore_tag and //
            // comment lines are counted, while nulled block-comment lines are not.
            if (!string.IsNullOrWhiteSpace(line)) errors.numlines_cs++;
                // Incremented for null lines too, so lnr always equals the 1-based line number in
                // the file.
                lnr++;
                // A line ending in ignore_tag opts that single line out of every check, including
                // the stack checker.
                if (line == null || line.EndsWith("ignore_tag") || isComment(line)) continue;
                // The trailing comment is removed so commented-out calls after code on the same
                // line do not trigger checks.
                string code = removeDashDashComment(line);

                // The only accepted form is the whole statement
                // if(Debugger.IsAttached)Debugger.Break(); once spaces and tabs are removed; any
                // other line containing the call is reported.
                if (code.Contains("Debugger.Break()") && code.Replace(" ","").Replace("\t", "") != "if(Debugger.IsAttached)Debugger.Break();" ) errors.logProblem(WarningType.DebuggerBreak, fn, lnr, line, "Debugger.Break() found, use EUtil.Break() instead. Debugger.Break() can cause the software to crash in release mode. Ask KTB for details.");


                if (code.Contains("GetExeDir()")) errors.logProblem(WarningType.GetExeDir, fn, lnr, line, "GetExeDir() found. In order reconsider uses of exe dir, we are in the process of replacing GetExeDir() with either GetInstallDir() or GetProgramDataFolder()");
                // Spaces are removed first, so a call written with spaces inside the parentheses
                // still matches.
                if (code.Replace(" ", "").Contains("Path.GetDirectoryName(Application.ExecutablePath)")) errors.logProblem(WarningType.GetExeDir, fn, lnr, line, "Path.GetDirectoryName(Application.ExecutablePath) found. In order reconsider uses of exe dir, we are in the process of replacing GetExeDir() with either GetInstallDir() or GetProgramDataFolder()");
                if (code.Contains("Gl.glIsEnabled")) errors.logProblem(WarningType.glIsEnabled, fn, lnr, line, "Gl.glIsEnabled() may return corrupt result, use OpenTK's version instead GL.IsEnabled()");
                if (code.Contains("Gl.glIsList")) errors.logProblem(WarningType.glIsList, fn, lnr, line, "Gl.glIsList() may return corrupt result, use OpenTK's version instead GL.IsList()");
                // Matched by text alone, so a method named GetTypes on any type is reported.
                if (code.Contains(".GetTypes()")) errors.logProblem(WarningType.ReflectionTypes, fn, lnr, line, "Assembly.GetTypes() throws exception if missing dll's of unused types. User .GetTypesSafe() extension from EUtils instead");
                if (hasUnitInString(code)) errors.logProblem(WarningType.HardcodedUnit, fn, lnr, line, "Unit in string, use dedicated formaters in EUtils to format for user preference.");
                if (newTimer(code)) errors.logProblem(WarningType.TimerLeak, fn, lnr, line, "New Timer. Likely to leak. Use EUtil.addTimerTarget() to register your method.");
                if (hasWrongCultureInfo(code)) errors.logProblem(WarningType.CultureInfo, fn, lnr, line, "Not good idea to define your own specific culture info. Please use CultureInfo.InvariantCulture instead like we do in all other places. If you want to know why then search for this message in source code and see the comment above this message.");
                if (missingInvariantCultureInfo(code)) errors.logProblem(WarningType.CultureInfoMissing, fn, lnr, line, "Missing CultureInfo.InvariantCultureInfo. Remember this is you are reading a file");
                if (containsSaveFileDialog(code)) errors.logProblem(WarningType.SaveFileDialog, fn, lnr, line, "new SaveFileDialog should be replaced by EFile.saveFileDialog(..)");
                if (containsOpenTK(code, fn)) errors.logProblem(WarningType.OpenTK, fn, lnr, line, "OpenTK should be replaced with eGl.");
                if (containsPathGetTempFile(code)) errors.logProblem(WarningType.PathGetTempFileName, fn, lnr, line, "Use DataModel.GetTempFileName() or EUtils.GetTempFileName() instead, as they clean up after program close");
                if (dateTimeToStringWithoutCulture(code)) errors.logProblem(WarningType.DateTimeCultureInfo, fn, lnr, line, "DateTime.ToString() without cultureinfo.");
                if (containsUnidentifiableExceptionMessage(code)) errors.logProblem(WarningType.UnidentifiableExceptionMessage, fn, lnr, line, "Exception message leaves no trace of its origin.");
                if (ContainsUseOfSystemDiagnosticsProcess(code)) errors.logProblem(WarningType.UseOfSystemDiagnosticsProcessNotAllowed, fn, lnr, line, "Use of System.Diagnostics.Process is not allowed. Please use " + typeof(Alvetro.Utils.EProcess).FullName + " instead.");
                if (ContainsLowercaseOK(code)) errors.logProblem(WarningType.LowerCaseOK, fn, lnr, line, "Use OK, not Ok");
                if (ContainsThemeIffing(code)) errors.logProblem(WarningType.ThemeEnum, fn, lnr, line, "Ask theme what to do, instead of doing something based on what theme it is.");
                if (ContainsApplicationTypeIffing(code)) errors.logProblem(WarningType.ProgramTypeEnum, fn, lnr, line, "Ask application what to do, instead of doing something based on what application it is.");
                if (code.ContainsIgnoreCase("recieve")) errors.logProblem(WarningType.Spelly, fn, lnr, line, "[Experimental] Please check a typo (misspelling)");

                // Called for every line that passed the skip test above, in file order, with the
                // same file and line number used for the other warnings.
                sc.line(code, fn, lnr, errors);

                // OrderBy check, from https://codereview.stackexchange.com/questions/250445/detecting-inefficient-sorts-on-file-level
                int orderByPosition = code.IndexOf(".OrderBy");
                // Each of the four tests below compares first occurrences on this line only, so
                // one line can yield several warnings. Example: items.OrderBy(x => x.A).First()
                // has .First( after .OrderBy and is reported, while a line where .First( comes
                // before the .OrderBy is not, because IndexOf returns the earlier match.
                if (orderByPosition != -1) {
                    // The opening parenthesis in the pattern keeps .FirstOrDefault( from also
                    // matching here; it has its own test below.
                    var firstPosition = code.IndexOf(".First(");
                    if (firstPosition != -1 && firstPosition > orderByPosition) {
                        errors.logProblem(WarningType.OrderByFirst, fn, lnr, line, "OrderBy(...).First(). Use MinBy() instead.");
                    }

                    var firstOrDefaultPosition = code.IndexOf(".FirstOrDefault(");
                    if (firstOrDefaultPosition != -1 && firstOrDefaultPosition > orderByPosition) {
                        errors.logProblem(WarningType.OrderByFirst, fn, lnr, line, "OrderBy(...).FirstOrDefault(). Finding min does not require sorting.");
                    }

                    var lastPosition = code.IndexOf(".Last(");
                    if (lastPosition != -1 && lastPosition > orderByPosition) {
                        errors.logProblem(WarningType.OrderByLast, fn, lnr, line, "OrderBy(...).Last(). Use MaxBy() instead.");
                    }

                    var lastOrDefaultPosition = code.IndexOf(".LastOrDefault(");
                    if (lastOrDefaultPosition != -1 && lastOrDefaultPosition > orderByPosition) {
                        errors.logProblem(WarningType.OrderByLast, fn, lnr, line, "OrderBy(...).LastOrDefault(). Finding max does not require sorting.");
                    }
                }
            }
        }

        public static bool isComment(string s) {
            bool start = true;
            int nr = 0;
            foreach (char c in s) {
                if (start) {
                    if (c == ' ' || c == '\t') continue; // skip leading whitespace
                    start = false;
                }
                // The first slash is counted and skipped. On a second slash nr becomes 2 and falls
                // through to the return below, while any other character after a single slash
                // returns false.
                if (c == '/') { nr++; if (nr == 1) continue; }
                if (nr == 2) return true;
                return false;
            }
            return false;

        }

        /// <summary>
        /// Any text ending in CultureInfo( counts, so both new CultureInfo(...) and
        /// GetCultureInfo(...) are reported.
        /// </summary>
        public static bool hasWrongCultureInfo(string s) {
            if (s.Contains("CultureInfo(")) return true;
            if (s.Contains("CreateSpecificCulture(")) return true;
            return false;
        }

        private static string[] removeLinesInCommentScope(string[] a) {
            int pos1 = findline(a, "/*");
            if (pos1 == -1) return a;
            int pos2 = findline(a, "*/");
            if (pos2 == -1) return a;
            // Stops as soon as the first remaining closing line does not come after the first
            // remaining opening line.
            if (pos2 <= pos1) return a;
            pos2++;
            // Sets lines pos1 through pos2 inclusive to null so later line numbers stay the
            // same, then repeats for the next block.
            Array.Clear(a, pos1, pos2 - pos1);
            // The recursion ends because findline skips the nulled lines, so each call finds the
            // next block or returns.
            return removeLinesInCommentScope(a);
        }

        /// <summary>
        /// Returns the index of the first non-null line whose trimmed text equals line, or -1; the
        /// Contains test is only a quick filter before the exact comparison.
        /// </summary>
        private static int findline(string[] a, string line) {
            for (int i = 0; i < a.Length; i++) {
                string s = a[i];
                if (s == null || !s.Contains(line)) continue;
                if (s.Trim() != line) continue;
                return i;
            }
            return -1;
        }

        /// <summary>
        /// Cuts the line at the first // that lies outside a double-quoted string. Each double
        /// quote toggles inQuotes, so in s = "a//b"; // c the slashes inside the string are skipped
        /// and the result is s = "a//b"; with its trailing space.
        /// </summary>
        private static string removeDashDashComment(string s) {
            bool inQuotes = false;
            for (int i = 0; i < s.Length; i++) {
                if (s[i] == '\"') inQuotes = !inQuotes;
                if (inQuotes) continue;
                // IndexOf searching from i returns i only when // starts exactly at position i.
                if (s.IndexOf("//", i) != i) continue;
                return s.Substring(0, i);
            }
            return s;
        }

        private static bool hasUnitInString(string s) {
            if (s.Trim().StartsWith("[DebuggerDisplay(")) return false;
            // Splitting on double quotes puts string contents at the odd indices, assuming the
            // quotes pair up; a line with no quote yields a single part and returns false.
            var a = s.Split('\"');
            if (a.Length == 1) return false;
            for (int i = 1; i < a.Length; i += 2) {
                // The text before the string is checked for //, so strings that follow a comment
                // marker are skipped.
                if (a[i - 1].Contains("//")) continue;
                var str = a[i];
                // A bare m, or a string ending in space-m, is allowed on lines that also call
                // LiveDataHandler.AddData(; the other unit patterns have no such exception.
                // Examples: "Depth (m)" and "5 cm" are reported.
                if (str == "m" && !s.Contains("LiveDataHandler.AddData(")) return true;
                if (str.EndsWith(" m") && !s.Contains("LiveDataHandler.AddData(")) return true;
                if (str.EndsWith(" m)")) return true;
                if (str == "cm") return true;
                if (str.EndsWith(" cm")) return true;
                if (str.Contains("(m)")) return true;
                if (str.Contains("[m]")) return true;
                // Matches a space, m, backslash and n as written in the source text, that is, a
                // unit before an escaped newline.
                if (str.Contains(" m\\n")) return true;
                if (kpInString(str.ToLower())) return true;
            }
            return false;
        }

        /// <summary>
        /// Takes lowercased text and reports kp as a standalone word. A string containing $kp, kp^
        /// or [kp] is exempt as a whole, and the regex word boundaries keep words such as skip or
        /// kpa from matching.
        /// </summary>
        private static bool kpInString(string g) {
            if (!g.Contains("kp")) return false;
            if (g.Contains("$kp")) return false;
            if (g.Contains("kp^")) return false;
            if (g.Contains("[kp]")) return false;
            return Regex.IsMatch(g, @"\bkp\b", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Normalises whitespace, then looks for a Timer constructor assigned directly with =.
        /// Example: var t = new Timer ( ); becomes var t =new Timer( ); and is reported. A Timer
        /// created without a directly preceding =, for example passed as an argument, is not
        /// matched.
        /// </summary>
        private static bool newTimer(string s) {
            // Repeats Replace until the length stops changing, because one pass replaces
            // non-overlapping matches only; for example, =   new needs several passes to become
            // =new.
            string replace(string a, string b, string c) {
                int prevlen;
                do {
                    prevlen = a.Length;
                    a = a.Replace(b, c);
                } while (a.Length != prevlen);
                return a;
            }
            s = s.Replace("\t", " ");
            s = replace(s, "= ", "=");
            s = replace(s, " (", "(");
            s = replace(s, " {", "{");
            if (s.IndexOf("=new Timer(") >= 0) return true;
            if (s.IndexOf("=new Timer{") >= 0) return true;
            return false;
        }
        /// <summary>
        /// Double.Parse is matched case-insensitively and is also accepted when the line mentions
        /// inv_cult or cinf. The other four patterns are case-sensitive and only accept
        /// CultureInfo.InvariantCulture somewhere on the same line.
        /// </summary>
        private static bool missingInvariantCultureInfo(string s) {
            if(s.ToLower().Contains("double.parse") && !s.Contains("CultureInfo.InvariantCulture") && !s.Contains("inv_cult") && !s.Contains("cinf")) return true;
            if(s.Contains("double.TryParse(") && !s.Contains("CultureInfo.InvariantCulture")) return true;
            if(s.Contains("Convert.ToDouble(") && !s.Contains("CultureInfo.InvariantCulture")) return true;
            if(s.Contains("Convert.ToSingle(") && !s.Contains("CultureInfo.InvariantCulture")) return true;
            if(s.Contains("Convert.ToDecimal(") && !s.Contains("CultureInfo.InvariantCulture")) return true;
            return false;
        }

        private static bool containsSaveFileDialog(string s) {
            return s.Contains("new SaveFileDialog") || s.Contains("new System.Windows.Forms.SaveFileDialog");
        }

        /// <summary>
        /// The file whose path ends in \eGl.cs is exempt. The using test only matches a directive
        /// at column zero, since leading whitespace is not trimmed.
        /// </summary>
        private static bool containsOpenTK(string s, string cs_file) {
            if (cs_file.EndsWith(@"\eGl.cs")) return false;
            if (s.StartsWith("using OpenTK")) return true;
            if (s.Contains("GL.Translate(")) return true;
            if (s.Contains("GL.Scale(")) return true;
            if (s.Contains("GL.PushAttrib(")) return true;
            if (s.Contains("GL.PushMatrix(")) return true;
            if (s.Contains("GL.PopMatrix(")) return true;
            return false;
        }

        private static bool containsPathGetTempFile(string s) {
            return s.Contains("Path.GetTempFileName()");
        }

        /// <summary>
        /// Inspects only the first ToString( on the line and decides by text, not by type. It finds
        /// the matching closing parenthesis by counting nesting and reports when the argument text
        /// contains a colon but no CultureInfo. Example: d.ToString("HH:mm") gives the argument
        /// "HH:mm" and is reported; x.ToString() and d.ToString("HH:mm",
        /// CultureInfo.InvariantCulture) are not.
        /// </summary>
        private static bool dateTimeToStringWithoutCulture(string s) {
            int i = s.IndexOf("ToString(");
            if (i == -1) return false;
            int round = 1;
            // ToString( is 9 characters long, so j is the first position after the opening
            // parenthesis; round starts at 1 to count that parenthesis.
            int j = i + 8 + 1;
            int k = 0;
            for (int a = j; a < s.Length; a++) {
                if (s[a] == '(') round++;
                else if (s[a] == ')') {
                    round--;
                    if (round == 0) {
                        k = a;
                        break;
                    }
                }
            }
            // If the parentheses do not close on this line, round stays above zero and nothing is
            // reported.
            if (round == 0) {
                string param = s.Substring(j, k-j);
                if (param.Any() && param.Contains(":") && !param.Contains("CultureInfo")) return true;
            }
            return false;
        }

        /// <summary>
        /// Reports an exception message passed on its own as the last argument of a call, as in
        /// throw new Exception(ex.Message). After spaces are removed, it scans backwards from
        /// .Message). Reaching ( first returns true; reaching + or , first means other text or
        /// arguments accompany the message. Example: Log("Failed: " + ex.Message) hits + and
        /// returns false.
        /// </summary>
        private static bool containsUnidentifiableExceptionMessage(string s) {
            int startPos = s.IndexOf(".Message");
            if (startPos == -1) return false;
            // Spaces are removed before the second search, so ex.Message ) still matches.
            s = s.Replace(" ", "");
            startPos = s.IndexOf(".Message)");
            if (startPos == -1) return false;
            // Lines starting with if( are exempt.
            if (s.Trim().StartsWith("if(")) return false;
            // If the start of the line is reached without finding (, + or , the result is false.
            while (startPos > 0) {
                startPos--;
                if (s[startPos] == '(') return true;
                if (s[startPos] == '+') return false;
                if (s[startPos] == ',') return false;
            }
            return false;
        }

        /// <summary>
        /// Matches many textual forms of constructing or calling System.Diagnostics.Process, with
        /// and without namespace qualifiers.
        /// </summary>
        private static bool ContainsUseOfSystemDiagnosticsProcess(string str)
        {
            // Removing the allowed names first keeps them from feeding the patterns. For example,
            // new EProcess( becomes new (, and System.Diagnostics.ProcessWindowStyle no longer
            // contains System.Diagnostics.Process.
            str = str.Replace("EProcess", "").Replace("ProcessWindowStyle", "");
            // compactd serves the constructor and punctuation-anchored patterns, and its EndsWith
            // tests catch a constructor whose arguments begin on the next line. The patterns
            // tested on str keep a leading space or tab, so a longer identifier such as
            // myProcess.Start does not match.
            string compactd = str.Replace(" ", string.Empty).Replace("\t", string.Empty);

            return
                compactd.Contains("newProcess(")
                || compactd.Contains("newDiagnostics.Process(")
                || compactd.Contains("newSystem.Diagnostics.Process(")

                || compactd.Contains("newProcess{")
                || compactd.Contains("newDiagnostics.Process{")
                || compactd.Contains("newSystem.Diagnostics.Process{")

                || compactd.EndsWith("newProcess")
                || compactd.EndsWith("newDiagnostics.Process")
                || compactd.EndsWith("newSystem.Diagnostics.Process")

                || str.Contains(" System.Diagnostics.Process")
                || str.Contains("\tSystem.Diagnostics.Process")

                || compactd.Contains("(System.Diagnostics.Process")
                || str.Contains(" Diagnostics.Process")
                || str.Contains("\tDiagnostics.Process")

                || compactd.Contains("(Diagnostics.Process")
                || str.Contains(" Process.Start")
                || str.Contains("\tProcess.Start")

                || compactd.Contains("(Process.Start(")
                || str.Contains(" Diagnostics.Process.Start")
                || str.Contains("\tDiagnostics.Process.Start")

                || str.Contains(" System.Diagnostics.Process.Start")
                || str.Contains("\tSystem.Diagnostics.Process.Start")

                || compactd.Contains(",Process.Start(")
                || compactd.Contains(",Diagnostics.Process.Start(")
                || compactd.Contains(",System.Diagnostics.Process.Start(")

                || compactd.Contains(";Process.Start(")
                || compactd.Contains(";Diagnostics.Process.Start(")
                || compactd.Contains(";System.Diagnostics.Process.Start(")

                || compactd.StartsWith("Process.Start(")
                || compactd.StartsWith("Diagnostics.Process.Start(")
                || compactd.StartsWith("System.Diagnostics.Process.Start(")

                || compactd.Contains("newProcess//")
                || compactd.Contains("newDiagnostics.Process//")
                || compactd.Contains("newSystem.Diagnostics.Process//")

                || compactd.Contains("newProcess/*")
                || compactd.Contains("newDiagnostics.Process/*")
                || compactd.Contains("newSystem.Diagnostics.Process/*");
        }


        /// <summary>
        /// Only an exact "Ok" string literal, or Ok directly beside a |, is reported, so
        /// identifiers such as OkButton pass.
        /// </summary>
        private static bool ContainsLowercaseOK(string s)
        {
            if (!s.Contains("Ok")) return false;
            return 
                s.Contains("\"Ok\"") ||
                s.Contains("Ok|") ||
                s.Contains("|Ok");  
        }

        /// <summary>
        /// The line must contain if somewhere, as a plain substring, and must also contain the
        /// theme property. It is reported only when, with spaces removed, the property is compared
        /// with ==.
        /// </summary>
        private static bool ContainsThemeIffing(string s)
        {
            if (s.Contains("if") && s.Contains("AlvetroThemeColors.Theme"))
            {
                s = s.Replace(" ", "");
                return s.Contains("AlvetroThemeColors.Theme==");
            }
            return false;
        }

        /// <summary>
        /// Same approach as the theme test, applied to the application-type getter.
        /// </summary>
        private static bool ContainsApplicationTypeIffing(string s)
        {
            if (s.Contains("if") && s.Contains("GlobalSingleton.RenriNixApplication.GetApplicationType()"))
            {
                s = s.Replace(" ", "");
                return s.Contains("GlobalSingleton.RenriNixApplication.GetApplicationType()==");
            }
            return false;
        }
    }
}
