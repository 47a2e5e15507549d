/*
 * Reports the Any CPU build configuration in the two named solution files only, using a plain text
 * search of the whole file; other solutions are not checked.
 */
using System;
using System.IO;
using System.Linq;

namespace NaviModel.SourceCodeChecking
{
    internal class File_sln
    {
        public static void CheckFile_sln(string fn, IssueRepo errors)
        {
            var file = Path.GetFileName(fn);
            if (file == "NaviModel.sln" || file == "RenriNix.sln")
            {
                if (System.IO.File.ReadAllText(fn).Contains("Any CPU."))
                {
                    errors.logProblem(WarningType.AnyCPU, fn, 0, "Any CPU", file + " Solution have added Any CPU. Please remove this Build Configuration");
                }
            }
        }
    }
}
