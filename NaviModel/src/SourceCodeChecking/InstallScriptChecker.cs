/*
 * Checks install.nsi under the root directory for consistent per-distribution settings. The script
 * is read as a sequence of sections, each opened by a line starting with the CFG_APP_NAME
 * comparison and closed by !endif. Inside a section, the second space-separated word of each line
 * is collected as a key. The first section's key list is the reference, and every later section
 * with a different list is reported. Outside sections, any line that mentions a program name seen
 * in an earlier header is reported, except lines starting with File.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace NaviModel.SourceCodeChecking
{
    class InstallScriptChecker
    {
        public static void checkNsiProblems(IssueRepo errors)
        {
            checkThatAllDistrubutionsHaveConsistensKeysInNsi(errors);
        }

        private static void checkThatAllDistrubutionsHaveConsistensKeysInNsi(IssueRepo errors)
        {
            string nsiFilePath = errors.rootdir + "\\RenriNix\\install.nsi";
            string[] nsiLines = System.IO.File.ReadAllLines(nsiFilePath);

            var controlledPrograms = new List<string>();
            string mainConfig = null;
            string currentConfig = null;
            var currentConfigKeys = new StringBuilder();
            int lnr = 0;
            // The prefix that opens a section; the rest of the line, trimmed of spaces and quotes,
            // becomes the program name.
            string key = @"!if ""${CFG_APP_NAME}"" == ";
            foreach (var line in nsiLines)
            {
                ++lnr;
                // currentConfig is non-null only between a header line and the next !endif.
                if (currentConfig != null)
                {
                    // collect vars
                    if (line.Trim() == "!endif")
                    {
                        // end of section collect
                        if (mainConfig == null)
                        {
                            mainConfig = currentConfigKeys.ToString();
                        }
                        else if (currentConfigKeys.ToString() != mainConfig)
                        {
                            // Keys were joined with ", ", so splitting on commas leaves a leading
                            // space on every key but the first; both lists are split the same way,
                            // so positions still compare. Tabs are shown as \t to make them
                            // visible in the message. Example: A, C against the reference A, B, C
                            // reports missing 1 keys, and A, C, B lists C != B and B != C.
                            var thisKeys = currentConfigKeys.ToString().Replace("\t", @"\t").Split(',');
                            var mainKeys = mainConfig.Replace("\t", @"\t").Split(',');
                            string m = "Error in .nsi header keys. " + currentConfig + " does not have the same set of keys in the header. For better readability, all keys should be present in all distributions, and in the same order. Please synchronize.\n\n";
                            if (mainKeys.Length > thisKeys.Length) m += currentConfig + " is missing " + (mainKeys.Length - thisKeys.Length).ToString() + " keys";
                            else if (mainKeys.Length < thisKeys.Length) m += currentConfig + " has " + (thisKeys.Length - mainKeys.Length).ToString() + " extra keys";
                            else
                            {
                                m += "Same amount of keys, but maybe wrong order of keys?\n";
                                for (int i = 0; i < thisKeys.Length; ++i) if (thisKeys[i] != mainKeys[i]) m += thisKeys[i] + " != " + mainKeys[i] + "\n";
                            }
                            // The !endif line and its number are what gets reported.
                            errors.logProblem(WarningType.NsiKeySet, nsiFilePath, lnr, line, m);
                        }

                        currentConfigKeys.Clear();
                        currentConfig = null;
                    }
                    else
                    {
                        // Splitting on single spaces makes lt[1] the word after the first space,
                        // so a line indented with spaces yields an empty key.
                        var lt = line.Split(' ');
                        if (lt.Length > 1)
                        {
                            if (currentConfigKeys.Length > 0) currentConfigKeys.Append(", ");
                            currentConfigKeys.Append(lt[1]);
                        }
                    }
                }
                else
                {
                    // check vars
                    if (lineContainsProgram(line, controlledPrograms))
                    {
                        // This test runs before the header test, so a header naming a program
                        // already seen in an earlier header is reported here and does not open a
                        // section.
                        errors.logProblem(WarningType.NsiProgramMentioned, nsiFilePath, lnr, line, "A program should only be mentioned in the header of the .nsi. If you want the script to behave differently for some programs, you should make a new key in the header.");
                    }
                    else if (line.StartsWith(key))
                    {
                        currentConfig = line.Substring(key.Length).Trim().Trim('"');
                        if (!controlledPrograms.Contains(currentConfig)) controlledPrograms.Add(currentConfig);
                    }
                }
            }            
        }

        private static bool lineContainsProgram(string line, List<string> programs)
        {
            char[] charsToTrim = { ' ', '\t' };
  
            foreach (var program in programs) {
                // Substring match: any line containing a known program name counts, unless its
                // first non-blank text is File, the NSIS instruction that copies files into the
                // installer.
                if (line.Contains(program) && !line.TrimStart(charsToTrim).StartsWith(@"File")) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Collects the DLL names referenced under bin_Release in the script and compares them with
        /// the DLLs in the core project's bin_Debug and in the loose dependency folder. Each DLL
        /// found in neither the script nor that folder is reported. It also writes dlls.txt beside
        /// install.nsi, with tab-separated columns for in script, in output, in loose folder,
        /// reported, and name.
        /// </summary>
        private static void checkThatAllOutputDLLIncludedInNsi(IssueRepo errors)
        {
            string nsiFilePath = errors.rootdir + "\\RenriNix\\install.nsi";
            IEnumerable<string> validRows = from nsiRow in System.IO.File.ReadAllLines(nsiFilePath)
                                            select nsiRow.Trim() into row
                                            where !row.StartsWith("#") &&
                                            row.Contains(@"bin_Release\") &&  // Ensure it is bin_Release or the dlls list will be a mess
                                            row.Contains(".dll")
                                            select row.Substring(row.LastIndexOf('\\'));

            List<string> includedDllList = new List<string>();
            foreach (var dll in validRows)
            {
                // Example: File "..\bin_Release\Foo.dll" # note is cut to \Foo.dll" # note by the
                // query, then to \Foo.dll" at the #, and finally to Foo.dll by the trims.
                string line = dll;
                if (dll.Contains("#"))
                {
                    line = dll.Substring(0, dll.IndexOf('#')).Trim();
                }
                includedDllList.Add(line.Trim().Trim('\\', '"').Trim());
            }

            List<string> outputDllList = Directory.EnumerateFiles(errors.rootdir + @"\AlvetroCore\bin_Debug", "*.dll", SearchOption.TopDirectoryOnly).Select(x => Path.GetFileName(x)).ToList();
            List<string> nugetPackageLoose = Directory.EnumerateFiles(errors.rootdir + @"\3rd\ODA_Dependecies", "*.dll", SearchOption.TopDirectoryOnly).Select(x => Path.GetFileName(x)).ToList();
            List<string> allDlls = includedDllList.Concat(outputDllList).Concat(nugetPackageLoose).Distinct().OrderBy(x => x).ToList();

            List<string> signatures = new List<string>();
            foreach (var dll in allDlls)
            {
                if (!(includedDllList.Contains(dll) || (nugetPackageLoose.Contains(dll))))
                {
                    errors.logProblem(WarningType.NsiMissingDll, nsiFilePath, 0, dll, "A DLL is present in the output directory, but not included in the install script. Is this intended? Have you added a new NuGet package but not referenced all new dll's?");
                }
                signatures.Add((includedDllList.Contains(dll) ? "X" : "") + "\t" +
                               (outputDllList.Contains(dll) ? "X" : "") + "\t" + 
                               (nugetPackageLoose.Contains(dll) ? "X" : "") + "\t" + 
                               (!includedDllList.Contains(dll) && !nugetPackageLoose.Contains(dll) ? "X" : "") + "\t" + dll);
            }
            System.IO.File.WriteAllLines(errors.rootdir + "\\RenriNix\\dlls.txt", signatures);
        }
    }
}
